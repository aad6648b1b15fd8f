using System.Windows;

namespace GalvaTro.Wpf.Util.Mvvm
{
    /// <summary>
    /// A view model that is handed the window showing it (its dialogs use it as owner).
    /// </summary>
    public interface IWindow
    {
        Window Window { get; set; }
    }
}
