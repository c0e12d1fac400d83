// Stand-in for the WPF-UI package (namespace Wpf.Ui), which this registry does not serve.
// It holds only what the App calls: ApplicationThemeManager.Apply and the two enums with the values
// the App names. Apply puts the light theme's text and background brushes into the application's
// resources under the keys the App's XAML looks up; plain WPF has no Mica backdrop or accent colour,
// so those arguments change nothing here.
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance
{
    public enum ApplicationTheme
    {
        Light,
    }

    public static class ApplicationThemeManager
    {
        public static void Apply(ApplicationTheme theme, Controls.WindowBackdropType backdrop, bool updateAccent)
        {
            var resources = Application.Current.Resources;
            resources["ApplicationBackgroundBrush"] = Frozen(Color.FromRgb(243, 243, 243));
            resources["TextFillColorPrimaryBrush"] = Frozen(Color.FromArgb(0xE4, 0, 0, 0));
            resources["TextFillColorSecondaryBrush"] = Frozen(Color.FromArgb(0x9E, 0, 0, 0));
            resources["TextFillColorTertiaryBrush"] = Frozen(Color.FromArgb(0x72, 0, 0, 0));
        }

        static SolidColorBrush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}

namespace Wpf.Ui.Controls
{
    public enum WindowBackdropType
    {
        Mica,
    }
}
