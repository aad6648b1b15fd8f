namespace GalvaTro.Wpf.Ui.Controls
{
}
