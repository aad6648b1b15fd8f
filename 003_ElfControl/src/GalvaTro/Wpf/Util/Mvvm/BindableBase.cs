using GalvaTro.Models.Base;

namespace GalvaTro.Wpf.Util.Mvvm
{
    /// <summary>
    /// Bindable object with the expression-keyed property bag and change notification of
    /// NotifyPropertyBase (models, device controls, menu entries).
    /// </summary>
    public abstract class BindableBase : NotifyPropertyBase
    {
    }
}
