// Stand-in for the MaterialDesignThemes.Wpf package (not served here): the light/dark palette
// types the program's theme switcher uses (PaletteHelper, ITheme, IBaseTheme, Theme). SetTheme
// writes the palette as brushes into the application resources under the keys that
// Themes/MaterialDesignTheme.xaml defines, so DynamicResource users follow the change.
using System.Windows;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>One palette entry.</summary>
    public readonly struct ThemeColor
    {
        public ThemeColor(Color color) { Color = color; }
        public Color Color { get; }
    }

    /// <summary>The surface colours of a light or dark base.</summary>
    public interface IBaseTheme
    {
        Color Paper { get; }
        Color Body { get; }
        Color CardBackground { get; }
        Color Divider { get; }
    }

    public interface ITheme
    {
        IBaseTheme Base { get; }
        ThemeColor PrimaryLight { get; }
        ThemeColor PrimaryMid { get; }
        ThemeColor PrimaryDark { get; }
        ThemeColor SecondaryLight { get; }
        ThemeColor SecondaryMid { get; }
        ThemeColor SecondaryDark { get; }
    }

    public class Theme : ITheme
    {
        private sealed class BaseTheme : IBaseTheme
        {
            public Color Paper { get; init; }
            public Color Body { get; init; }
            public Color CardBackground { get; init; }
            public Color Divider { get; init; }
        }

        public static IBaseTheme Light { get; } = new BaseTheme
        {
            Paper = Color.FromRgb(0xFA, 0xFA, 0xFA), Body = Color.FromArgb(0xDD, 0, 0, 0),
            CardBackground = Colors.White, Divider = Color.FromArgb(0x1F, 0, 0, 0),
        };

        public static IBaseTheme Dark { get; } = new BaseTheme
        {
            Paper = Color.FromRgb(0x30, 0x30, 0x30), Body = Colors.White,
            CardBackground = Color.FromRgb(0x42, 0x42, 0x42), Divider = Color.FromArgb(0x1F, 0xFF, 0xFF, 0xFF),
        };

        public IBaseTheme Base { get; set; }
        public ThemeColor PrimaryLight { get; set; }
        public ThemeColor PrimaryMid { get; set; }
        public ThemeColor PrimaryDark { get; set; }
        public ThemeColor SecondaryLight { get; set; }
        public ThemeColor SecondaryMid { get; set; }
        public ThemeColor SecondaryDark { get; set; }

        /// <summary>Light and dark shades are the mid colour mixed 30% with white or black.</summary>
        public static Theme Create(IBaseTheme baseTheme, Color primary, Color secondary) => new Theme
        {
            Base = baseTheme,
            PrimaryLight = new ThemeColor(Mix(primary, Colors.White)),
            PrimaryMid = new ThemeColor(primary),
            PrimaryDark = new ThemeColor(Mix(primary, Colors.Black)),
            SecondaryLight = new ThemeColor(Mix(secondary, Colors.White)),
            SecondaryMid = new ThemeColor(secondary),
            SecondaryDark = new ThemeColor(Mix(secondary, Colors.Black)),
        };

        private static Color Mix(Color c, Color with) => Color.FromRgb(
            (byte)(c.R + (with.R - c.R) * 0.3), (byte)(c.G + (with.G - c.G) * 0.3), (byte)(c.B + (with.B - c.B) * 0.3));
    }

    public class PaletteHelper
    {
        private static ITheme current;

        public ITheme GetTheme()
        {
            if (current != null) return current;
            // Before any SetTheme call, this stub builds a light-based theme from just the primary
            // mid and light brushes, with a fixed secondary colour. The library instead reads the
            // whole palette, including base and secondary, from the application resources.
            var theme = Theme.Create(Theme.Light, BrushColor("PrimaryHueMidBrush", Color.FromRgb(0x39, 0x49, 0xAB)), Color.FromRgb(0xFF, 0x98, 0x00));
            theme.PrimaryLight = new ThemeColor(BrushColor("PrimaryHueLightBrush", theme.PrimaryLight.Color));
            return theme;
        }

        public void SetTheme(ITheme theme)
        {
            current = theme;
            var resources = Application.Current?.Resources;
            if (resources == null) return;
            var mid = theme.PrimaryMid.Color;
            bool lightMid = 0.299 * mid.R + 0.587 * mid.G + 0.114 * mid.B > 160;
            // Only these seven brushes are written. The library also writes the primary dark and
            // the secondary brushes, so in this stub a change of those shades reaches no resource.
            resources["PrimaryHueLightBrush"] = new SolidColorBrush(theme.PrimaryLight.Color);
            resources["PrimaryHueMidBrush"] = new SolidColorBrush(mid);
            resources["PrimaryHueMidForegroundBrush"] = new SolidColorBrush(lightMid ? Colors.Black : Colors.White);
            var b = theme.Base ?? Theme.Light;
            resources["MaterialDesignPaper"] = new SolidColorBrush(b.Paper);
            resources["MaterialDesignBody"] = new SolidColorBrush(b.Body);
            resources["MaterialDesignCardBackground"] = new SolidColorBrush(b.CardBackground);
            resources["MaterialDesignDivider"] = new SolidColorBrush(b.Divider);
        }

        private static Color BrushColor(string key, Color fallback) =>
            Application.Current?.TryFindResource(key) is SolidColorBrush brush ? brush.Color : fallback;
    }
}
