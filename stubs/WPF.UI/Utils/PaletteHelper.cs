// Stand-in for ZdfFlatUI's PaletteHelper (ZdfFlatUI is not served): the light/dark palette switch.
namespace ZdfFlatUI.Utils
{
    public static class PaletteHelper
    {
        /// <summary>
        /// Does nothing: no XAML reads a palette brush, so the controls keep the default WPF look.
        /// </summary>
        public static void SetLightDarkTheme(bool isDark)
        {
        }
    }
}
