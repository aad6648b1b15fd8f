namespace GalvaTro.Wpf.Util.Mvvm
{
    /// <summary>
    /// Base of the page and window view models. Everything they call (GetProperty, SetProperty,
    /// RaisePropertyChanged, RaisePropertiesChanged) comes from BindableBase; the design-mode
    /// check is the this.IsInDesignMode() extension of WpfExtensionMethods.
    /// </summary>
    public abstract class ViewModelBase : BindableBase
    {
        /// <summary>
        /// Called by the view when it unloads (its Unloaded handler); releases what the view model holds.
        /// </summary>
        public virtual void OnViewUnloaded()
        {
        }
    }
}
