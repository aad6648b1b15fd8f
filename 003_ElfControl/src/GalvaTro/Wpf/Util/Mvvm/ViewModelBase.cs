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
        /// The view's busy indicator binds to these two.
        /// </summary>
        public bool IsBusy
        {
            get => GetProperty(() => IsBusy);
            set => SetProperty(() => IsBusy, value);
        }

        public string BusyContent
        {
            get => GetProperty(() => BusyContent);
            set => SetProperty(() => BusyContent, value);
        }

        /// <summary>
        /// Called by the view when it unloads (its Unloaded handler); releases what the view model holds.
        /// </summary>
        public virtual void OnViewUnloaded()
        {
        }
    }
}
