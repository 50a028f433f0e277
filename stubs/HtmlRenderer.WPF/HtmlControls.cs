// Stand-in for the HtmlRenderer.WPF package (not served here): HtmlPanel and HtmlLabel show the
// HTML's text with the tags taken out, in one wrapping TextBlock. Images are not drawn, so
// ImageLoad is never raised; it exists so handlers can be attached.
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TheArtOfDev.HtmlRenderer.Core.Entities;

namespace TheArtOfDev.HtmlRenderer.WPF
{
    /// <summary>Routed event data carrying the rendering engine's own event data.</summary>
    public class RoutedEvenArgs<T> : RoutedEventArgs where T : class
    {
        public RoutedEvenArgs(RoutedEvent routedEvent, T data) : base(routedEvent) { Data = data; }
        public T Data { get; }
    }

    public delegate void RoutedEventHandler<T>(object sender, RoutedEvenArgs<T> args) where T : class;

    public class HtmlControl : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(HtmlControl),
            new FrameworkPropertyMetadata(null, (d, e) => ((HtmlControl)d).view.Text = ToPlainText((string)e.NewValue)));

        public static readonly RoutedEvent ImageLoadEvent = EventManager.RegisterRoutedEvent(
            "ImageLoad", RoutingStrategy.Bubble, typeof(RoutedEventHandler<HtmlImageLoadEventArgs>), typeof(HtmlControl));

        private readonly TextBlock view = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public HtmlControl()
        {
            AddVisualChild(view);
        }

        /// <summary>The HTML to show.</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public event RoutedEventHandler<HtmlImageLoadEventArgs> ImageLoad
        {
            add => AddHandler(ImageLoadEvent, value);
            remove => RemoveHandler(ImageLoadEvent, value);
        }

        protected override int VisualChildrenCount => 1;
        protected override Visual GetVisualChild(int index) => view;
        protected override Size MeasureOverride(Size constraint) { view.Measure(constraint); return view.DesiredSize; }
        protected override Size ArrangeOverride(Size arrangeBounds) { view.Arrange(new Rect(arrangeBounds)); return arrangeBounds; }

        // "<h3>T</h3><p>a&amp;b</p><p>2<sup>3</sup>, a<sup>m+n</sup>, 1101<sub>2</sub></p>" becomes
        // "T\na&b\n2^3, a^(m+n), 1101_2": line-ending tags (headings and lists too) become line breaks,
        // a power or index keeps its ^ or _ (bracketed unless it is one word), the other tags are
        // dropped and entities decoded.
        private static string ToPlainText(string html)
        {
            string text = Regex.Replace(html ?? "", @"<br\s*/?>|</p>|</div>|</li>|</tr>|</h\d>|</[uo]l>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(su[pb])\b[^>]*>(.*?)</\1\s*>", m => (m.Groups[1].Value.ToLowerInvariant() == "sup" ? "^" : "_")
                + (Regex.IsMatch(m.Groups[2].Value, @"^\w+$") ? m.Groups[2].Value : "(" + m.Groups[2].Value + ")"), RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();
        }
    }

    /// <summary>A block of HTML.</summary>
    public class HtmlPanel : HtmlControl { }

    /// <summary>A short run of HTML, sized to its text.</summary>
    public class HtmlLabel : HtmlControl { }
}
