/*
 * Renders one clickable tile from an icon kind, a title and two solid brushes, coloring it from
 * theme resources. recomputeThemeColors builds the resting, hover and focus brushes and pushes
 * icons and borders toward a 3:1 contrast ratio through alphaBlend, ensureContrast and the
 * luminance helpers. The mouse and focus handlers only swap among those cached brushes, and
 * isKeyboardFocused lets the focus border win over hover. Enter, Space and a UI Automation Invoke
 * all end in invokeHostedAction, which raises a synthetic left-button MouseUp from the tile, the
 * same routed event a click produces.
 */
using MireLio.Util.Theme;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace DalveRix.UserControls.Shared
{
    /// <summary>
    /// A single icon slab used in the home page grid.
    /// Provides hover/focus visual state.
    /// </summary>
    public partial class ItemSlabControl : UserControl
    {
        /// <summary>
        /// Plain colors taken from the constructor brushes; every brush is rebuilt from them on a
        /// theme change.
        /// </summary>
        private readonly Color iconColor;
        private readonly Color iconShadeColor;

        // Theme-dependent hover/focus stops, rebuilt on a theme change.
        private Brush defaultBackground;
        private Brush defaultBorder;
        private Brush hoverBackground;
        private Brush hoverBorder;
        private Brush focusBorder;

        // Tracks whether the control currently holds keyboard focus.
        private bool isKeyboardFocused;

        public ItemSlabControl(PackIconKind icon, string title, Brush iconShadeColor, Brush iconColor)
        {
            InitializeComponent();

            // Both brush arguments must be SolidColorBrush: another brush type throws
            // InvalidCastException, and null throws NullReferenceException.
            this.iconColor = ((SolidColorBrush)iconColor).Color;
            this.iconShadeColor = ((SolidColorBrush)iconShadeColor).Color;

            titleText.Text = title;
            // The title doubles as the automation name and the help text prefixes it, so a title
            // of Bookmarks reads as Open Bookmarks.
            AutomationProperties.SetName(this, title);
            AutomationProperties.SetHelpText(this, "Open " + title);

            // Keep the focus border in sync with whether the control
            // actually holds focus from the keyboard.
            GotKeyboardFocus += (s, e) =>
            {
                isKeyboardFocused = true;
                outerBorder.BorderBrush = focusBorder;
            };
            LostKeyboardFocus += (s, e) =>
            {
                isKeyboardFocused = false;
                outerBorder.BorderBrush = defaultBorder;
            };

            slabIcon.Kind = icon;
            slabIcon.Foreground = iconColor;
            arrowIcon.Foreground = iconColor;

            // Runs once here so the tile is colored from the start; it replaces the icon
            // foregrounds just set with contrast-adjusted or system colors.
            recomputeThemeColors();

            // Only react to theme changes while this slab is part of the
            // visual tree, and detach on Unloaded.
            Loaded += (s, e) =>
            {
                ThemeService.ThemeChanged += recomputeThemeColors;
                recomputeThemeColors();
            };
            Unloaded += (s, e) => ThemeService.ThemeChanged -= recomputeThemeColors;
        }

        private void ItemSlabControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.Return covers Enter; any other key is left unhandled and keeps routing to
            // parents.
            if (e.Key != Key.Return && e.Key != Key.Space)
            {
                return;
            }

            invokeHostedAction();
            e.Handled = true;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ItemSlabAutomationPeer(this);
        }

        internal void InvokeFromAutomation()
        {
            // A disabled tile ignores automation invokes; WPF does not deliver keyboard input to a
            // disabled element, so KeyDown needs no such check.
            if (!IsEnabled)
            {
                return;
            }

            // Defer mouse-up semantics until UIA's provider call completes.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(invokeHostedAction));
        }

        private void invokeHostedAction()
        {
            // Uses Environment.TickCount as the timestamp and this as Source; MouseUp bubbles, so
            // handlers on the tile and its ancestors see it as a left-button release.
            RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, Environment.TickCount, MouseButton.Left)
            {
                RoutedEvent = Mouse.MouseUpEvent,
                Source = this
            });
        }

        /// <summary>
        /// Rebuilds the container background/border, the badge and the icon
        /// colors, keeping the icons and focus/hover borders at a 3:1
        /// contrast floor against what they sit on.
        /// </summary>
        private void recomputeThemeColors()
        {
            // In high contrast the theme resources and passed colors are set aside for system
            // colors, no contrast adjustment runs, and hover and focus both use the highlight
            // color.
            if (SystemParameters.HighContrast)
            {
                var window = SystemColors.WindowColor;
                var control = SystemColors.ControlColor;
                defaultBackground = new SolidColorBrush(window);
                defaultBorder = new SolidColorBrush(SystemColors.ControlTextColor);
                focusBorder = new SolidColorBrush(SystemColors.HighlightColor);
                hoverBackground = new SolidColorBrush(control);
                hoverBorder = new SolidColorBrush(SystemColors.HighlightColor);
                iconBadge.Background = new SolidColorBrush(control);
                slabIcon.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                arrowIcon.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                outerBorder.Background = defaultBackground;
                outerBorder.BorderBrush = isKeyboardFocused ? focusBorder : defaultBorder;
                return;
            }

            // Each lookup falls back to the given color when the key is missing or holds neither a
            // SolidColorBrush nor a Color.
            Color sidePaintColor = resourceColor("RaisedSurfaceBrush", Colors.White);
            Color background = resourceColor("PageBackgroundBrush", Color.FromRgb(247, 248, 250));
            Color border = resourceColor("OutlineVariantBrush", Color.FromRgb(226, 232, 240));
            // Tints the raised surface twice, shade at 14% then icon at 11%: with a white surface,
            // black shade and icon (0,0,255), 255*0.86 gives 219, then red and green become
            // 219*0.89 = 194 and blue 28.05 + 194.91 = 222, so (194,194,222).
            Color badge = alphaBlend(iconColor, 0.11, alphaBlend(iconShadeColor, 0.14, sidePaintColor));
            iconBadge.Background = new SolidColorBrush(badge);

            // The icon is checked against the badge it sits on, not the page background.
            Color iconOnBadge = ensureContrast(iconColor, badge, 3.0);
            slabIcon.Foreground = new SolidColorBrush(iconOnBadge);
            arrowIcon.Foreground = new SolidColorBrush(iconOnBadge);

            defaultBackground = new SolidColorBrush(background);
            defaultBorder = new SolidColorBrush(border);
            // Prefers the Primary500 resource and falls back to the tile's icon color, then checks
            // it against the page background.
            focusBorder = new SolidColorBrush(ensureContrast(resourceColor("Primary500", iconColor), background, 3.0));
            hoverBackground = new SolidColorBrush(alphaBlend(iconColor, 0.11, background));
            // Mixes 55% icon color into the raised surface and tests the result against the
            // resting page background, not hoverBackground.
            hoverBorder = new SolidColorBrush(ensureContrast(alphaBlend(iconColor, 0.55, sidePaintColor), background, 3.0));
            outerBorder.Background = defaultBackground;
            // isKeyboardFocused carries the focus state across a rebuild.
            outerBorder.BorderBrush = isKeyboardFocused ? focusBorder : defaultBorder;
        }

        private Color resourceColor(string key, Color fallback)
        {
            var value = Application.Current.Resources[key];
            if (value is SolidColorBrush brush)
            {
                return brush.Color;
            }
            if (value is Color color)
            {
                return color;
            }
            return fallback;
        }

        /// <summary>
        /// Straight per-channel alpha blend: result = foreground * alpha + background * (1 - alpha).
        /// </summary>
        private static Color alphaBlend(Color foreground, double alpha, Color background)
        {
            // The byte cast truncates, so 255*0.55 = 140.25 becomes 140; the result is always
            // opaque because FromRgb ignores the inputs' alpha.
            byte r = (byte)(foreground.R * alpha + background.R * (1 - alpha));
            byte g = (byte)(foreground.G * alpha + background.G * (1 - alpha));
            byte b = (byte)(foreground.B * alpha + background.B * (1 - alpha));
            return Color.FromRgb(r, g, b);
        }

        private static Color ensureContrast(Color candidate, Color background, double minimumRatio)
        {
            if (contrastRatio(candidate, background) >= minimumRatio)
            {
                return candidate;
            }
            // Pushes toward whichever of black or white contrasts more with the background, in 5%
            // steps. The first step meeting the ratio wins, and step 20 is the pure
            // extreme.
            Color extreme = contrastRatio(Colors.Black, background) >= contrastRatio(Colors.White, background) ? Colors.Black : Colors.White;
            for (int i = 1; i <= 20; i++)
            {
                double amount = i / 20.0;
                Color adjusted = alphaBlend(extreme, amount, candidate);
                if (contrastRatio(adjusted, background) >= minimumRatio)
                {
                    return adjusted;
                }
            }
            return extreme;
        }

        private static double contrastRatio(Color first, Color second)
        {
            double firstLuminance = relativeLuminance(first);
            double secondLuminance = relativeLuminance(second);
            double lighter = Math.Max(firstLuminance, secondLuminance);
            double darker = Math.Min(firstLuminance, secondLuminance);
            // Symmetric in its arguments, ranging from 1 for equal colors to 21 for white against
            // black: (1 + 0.05) / (0 + 0.05).
            return (lighter + 0.05) / (darker + 0.05);
        }

        private static double relativeLuminance(Color color)
        {
            // The weights sum to 1, so the result runs from 0 for black to 1 for white, with green
            // counting most.
            return 0.2126 * linearChannel(color.R) + 0.7152 * linearChannel(color.G) + 0.0722 * linearChannel(color.B);
        }

        private static double linearChannel(byte channel)
        {
            double normalized = channel / 255.0;
            // Undoes the sRGB curve: low values scale linearly and the rest follow the power
            // curve, so 128 maps to about 0.216.
            return normalized <= 0.04045 ? normalized / 12.92 : Math.Pow((normalized + 0.055) / 1.055, 2.4);
        }

        private void outerBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            outerBorder.Background = hoverBackground;
            // Hover never hides keyboard focus: a focused tile keeps its focus border and gains
            // only the hover background and shadow.
            outerBorder.BorderBrush = isKeyboardFocused ? focusBorder : hoverBorder;
            // A fresh shadow in the raw icon color, cast straight down (270 degrees), is created
            // on every enter and removed on leave.
            outerBorder.Effect = new DropShadowEffect
            {
                Color = iconColor,
                Opacity = 0.24,
                BlurRadius = 18,
                ShadowDepth = 6,
                Direction = 270
            };
        }

        private void outerBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            outerBorder.Background = defaultBackground;
            outerBorder.BorderBrush = isKeyboardFocused ? focusBorder : defaultBorder;
            outerBorder.Effect = null;
        }
    }

    /// <summary>
    /// Presents the tile to UI Automation as an invocable Button, so assistive tools can activate
    /// it without a mouse.
    /// </summary>
    internal sealed class ItemSlabAutomationPeer : FrameworkElementAutomationPeer, IInvokeProvider
    {
        private readonly ItemSlabControl control;

        public ItemSlabAutomationPeer(ItemSlabControl owner)
            : base(owner)
        {
            control = owner;
        }

        protected override string GetClassNameCore()
        {
            // Button is the closest conventional class name for an
            // invocable tile.
            return "Button";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Button;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            // Answers the Invoke pattern with the peer itself, which implements IInvokeProvider;
            // other patterns go to the base peer.
            if (patternInterface == PatternInterface.Invoke)
            {
                return this;
            }

            return base.GetPattern(patternInterface);
        }

        public void Invoke()
        {
            // Routes through InvokeFromAutomation, so the enabled check and the deferred dispatch
            // both apply.
            control.InvokeFromAutomation();
        }
    }
}
