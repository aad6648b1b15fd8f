namespace GalvaTro.Wpf.Util.Windows
{
}
