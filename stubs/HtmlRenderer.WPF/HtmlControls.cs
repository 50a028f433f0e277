// Stand-in for the HtmlRenderer.WPF package (not served here): HtmlPanel and HtmlLabel show the
// HTML's text with the tags taken out; images are not drawn, so ImageLoad is never raised.
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TheArtOfDev.HtmlRenderer.Core.Entities;

namespace TheArtOfDev.HtmlRenderer.WPF
{
    public class RoutedEvenArgs<T> : RoutedEventArgs where T : class
    {
        public RoutedEvenArgs(T data) { Data = data; }
        public T Data { get; }
    }

    public delegate void RoutedEventHandler<T>(object sender, RoutedEvenArgs<T> args) where T : class;

    public class HtmlControl : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(HtmlControl), new PropertyMetadata(null, (d, e) => ((HtmlControl)d).render()));

        private readonly TextBlock view = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public HtmlControl()
        {
            Template = new ControlTemplate(GetType()) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
            AddLogicalChild(view);
            AddVisualChild(view);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

#pragma warning disable CS0067
        public event RoutedEventHandler<HtmlImageLoadEventArgs> ImageLoad;
#pragma warning restore CS0067

        protected override int VisualChildrenCount => 1;
        protected override Visual GetVisualChild(int index) => view;
        protected override Size MeasureOverride(Size constraint) { view.Measure(constraint); return view.DesiredSize; }
        protected override Size ArrangeOverride(Size arrangeBounds) { view.Arrange(new Rect(arrangeBounds)); return arrangeBounds; }

        private void render()
        {
            string html = Text ?? "";
            string text = Regex.Replace(html, "<br\\s*/?>|</p>|</div>", "\n", RegexOptions.IgnoreCase);
            view.Text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", "")).Trim();
        }
    }

    public class HtmlPanel : HtmlControl { }

    public class HtmlLabel : HtmlControl { }
}
