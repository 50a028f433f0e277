/*
 * Displays a label and a value with an accent-coloured icon. The tile's background and border are
 * the accent mixed into the current theme's raised-surface colour. configure stores the accent and
 * paints once. While the tile is loaded, it also repaints on every ThemeService.ThemeChanged, and
 * unloading drops that subscription.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MireLio.Util.Theme;
using MaterialDesignThemes.Wpf;

namespace DalveRix.UserControls.Shared
{
    /// <summary>
    /// Reusable stat tile: a label, a value and an icon in an accent colour, over a background and a
    /// border tinted with that colour.
    /// </summary>
    public partial class StatTileControl : UserControl
    {
        public StatTileControl()
        {
            InitializeComponent();
            this.Loaded += (s, e) => ThemeService.ThemeChanged += recomputeThemeColors;
            this.Unloaded += (s, e) => ThemeService.ThemeChanged -= recomputeThemeColors;
        }

        /// <summary>
        /// Null until configure runs, which stops theme events from painting a tile that has no
        /// accent yet.
        /// </summary>
        private Color? configuredColor;

        /// <summary>
        /// Bind the tile to its content and accent colour. The background and border are a solid tint of that
        /// colour blended into the resolved theme surface, so both track the active colour scheme.
        /// </summary>
        public void configure(string label, string value, Brush color, PackIconKind icon)
        {
            labelText.Text = label;
            valueText.Text = value;
            System.Windows.Automation.AutomationProperties.SetName(this, label + ": " + value);
            tileIcon.Kind = icon;
            // A null or non-solid brush falls back to gray for the tint, while the icon and value
            // still use the brush as given.
            configuredColor = (color as SolidColorBrush)?.Color ?? Colors.Gray;
            tileIcon.Foreground = color;
            valueText.Foreground = color;
            recomputeThemeColors();
        }

        private void recomputeThemeColors()
        {
            if (!configuredColor.HasValue) return;
            // The surface colour comes from the application resources, or white when the key is
            // missing or is not a solid brush.
            Color surface = resourceColor("RaisedSurfaceBrush", Colors.White);
            // 8% tint background, 30% tint border, blended into the surface rather than over it.
            tileBorder.Background = new SolidColorBrush(alphaBlend(configuredColor.Value, 0.08, surface));
            tileBorder.BorderBrush = new SolidColorBrush(alphaBlend(configuredColor.Value, 0.30, surface));
        }

        private Color resourceColor(string key, Color fallback)
        {
            SolidColorBrush brush = Application.Current.Resources[key] as SolidColorBrush;
            return brush != null ? brush.Color : fallback;
        }

        private static Color alphaBlend(Color foreground, double alpha, Color background)
        {
            // The result is opaque, and the byte cast truncates: a pure red accent at 0.08 over
            // white gives a green channel of 255 × 0.92 ≈ 234.6, which becomes 234.
            return Color.FromRgb(
                (byte)(foreground.R * alpha + background.R * (1 - alpha)),
                (byte)(foreground.G * alpha + background.G * (1 - alpha)),
                (byte)(foreground.B * alpha + background.B * (1 - alpha)));
        }
    }
}
