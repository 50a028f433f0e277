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

        // "<p>a&amp;b</p><p>c</p>" becomes "a&b\nc": line-ending tags become line breaks, the
        // other tags are dropped and entities decoded.
        private static string ToPlainText(string html)
        {
            string text = Regex.Replace(html ?? "", @"<br\s*/?>|</p>|</div>|</li>|</tr>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();
        }
    }

    /// <summary>A block of HTML.</summary>
    public class HtmlPanel : HtmlControl { }

    /// <summary>A short run of HTML, sized to its text.</summary>
    public class HtmlLabel : HtmlControl { }
}
