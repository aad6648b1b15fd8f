using System.Windows;
using System.Windows.Media;

namespace ZdfFlatUI.Utils
{
    /// <summary>Switches the application between the light and the dark palette.</summary>
    public static class PaletteHelper
    {
        /// <summary>Resource keys set by <see cref="SetLightDarkTheme"/> (use as DynamicResource).</summary>
        public const string BackgroundBrushKey = "ZdfBackgroundBrush";
        public const string ForegroundBrushKey = "ZdfForegroundBrush";
        public const string BorderBrushKey = "ZdfBorderBrush";
        public const string PrimaryBrushKey = "ZdfPrimaryBrush";

        /// <summary>Whether the dark palette is active.</summary>
        public static bool IsDark { get; private set; }

        /// <summary>
        /// Puts the light (<paramref name="isDark"/> false) or dark palette brushes into the
        /// application resources. Does nothing without a running application.
        /// </summary>
        public static void SetLightDarkTheme(bool isDark)
        {
            IsDark = isDark;
            var resources = Application.Current?.Resources;
            if (resources == null) return;

            resources[BackgroundBrushKey] = Frozen(isDark ? Color.FromRgb(0x2D, 0x2D, 0x30) : Colors.White);
            resources[ForegroundBrushKey] = Frozen(isDark ? Color.FromRgb(0xF1, 0xF1, 0xF1) : Color.FromRgb(0x33, 0x33, 0x33));
            resources[BorderBrushKey] = Frozen(isDark ? Color.FromRgb(0x3F, 0x3F, 0x46) : Color.FromRgb(0xDC, 0xDF, 0xE6));
            resources[PrimaryBrushKey] = Frozen(Color.FromRgb(0x1E, 0x90, 0xFF));
        }

        private static SolidColorBrush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
