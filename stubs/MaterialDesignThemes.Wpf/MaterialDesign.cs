// Stand-in for the MaterialDesignThemes.Wpf package (not served here): the icon, hint, time
// picker and palette types the program uses, drawn with plain WPF.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind { Alert,AlertCircleOutline,AlertOutline,AlphaWBoxOutline,ArchiveOutline,ArrowLeft,ArrowRight,BackspaceOutline,BookOpen,BookOpenPageVariant,BookOpenVariant,BookOutline,Bookmark,BookmarkMultipleOutline,BookmarkOutline,Briefcase,BullseyeArrow,CalendarCheck,CalendarClock,CardsVariant,ChartBar,ChartLine,Chat,Check,CheckCircle,CheckCircleOutline,ChevronDown,ChevronRight,ChevronUp,ClipboardTextOutline,Clock,Close,CloseCircle,CloseCircleOutline,CloudCheck,CloudDownloadOutline,CloudOffOutline,CloudUpload,CogsOutline,ContentCopy,EyeOffOutline,EyeOutline,FileCodeOutline,FileDocumentMultipleOutline,FileDownloadOutline,FileUpload,Fire,FormatListChecks,FormatQuoteClose,GoodreadsSquare,HandPointingRight,InboxArrowDownOutline,InfoCircleOutline,Information,KeyOutline,Lightbulb,LightbulbOutline,Loading,MessageTextOutline,NewBoxOutline,NotebookOutline,Numeric,OpenBook,PackageVariant,Pause,PillMultiple,Play,Puzzle,QuestionMarkCircle,Refresh,RobotHappy,School,Send,ShareVariant,ShieldCheckOutline,Sigma,Speedometer,Stop,Target,TextToSpeech,ThumbDown,ThumbDownOutline,ThumbUp,ThumbUpOutline,TimerOutline,TimesCircleOutline,TrendingUp,TrophyOutline,WeatherNight,WhiteBalanceSunny }

    /// <summary>Shows the kind's name as small text in place of the icon glyph (style in Themes/MaterialDesignTheme.xaml).</summary>
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind)));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }

    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null));

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);
        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
    }

    /// <summary>A text box that parses what is typed as a time of day.</summary>
    public class TimePicker : TextBox
    {
        public DateTime? SelectedTime
        {
            get => DateTime.TryParse(Text, out var time) ? time : (DateTime?)null;
            set => Text = value?.ToString("HH:mm") ?? "";
        }
    }

    public interface IBaseTheme { bool IsDark { get; } }

    public interface ITheme
    {
        ColorPair PrimaryLight { get; set; }
        ColorPair PrimaryMid { get; set; }
        ColorPair PrimaryDark { get; set; }
        ColorPair SecondaryLight { get; set; }
        ColorPair SecondaryMid { get; set; }
        ColorPair SecondaryDark { get; set; }
        bool IsDark { get; }
    }

    public struct ColorPair
    {
        public ColorPair(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class Theme : ITheme
    {
        private class BaseTheme : IBaseTheme { public bool IsDark { get; set; } }

        public static readonly IBaseTheme Light = new BaseTheme();
        public static readonly IBaseTheme Dark = new BaseTheme { IsDark = true };

        public ColorPair PrimaryLight { get; set; }
        public ColorPair PrimaryMid { get; set; }
        public ColorPair PrimaryDark { get; set; }
        public ColorPair SecondaryLight { get; set; }
        public ColorPair SecondaryMid { get; set; }
        public ColorPair SecondaryDark { get; set; }
        public bool IsDark { get; private set; }

        public static Theme Create(IBaseTheme baseTheme, Color primary, Color secondary) => new Theme
        {
            IsDark = baseTheme.IsDark,
            PrimaryLight = new ColorPair(primary), PrimaryMid = new ColorPair(primary), PrimaryDark = new ColorPair(primary),
            SecondaryLight = new ColorPair(secondary), SecondaryMid = new ColorPair(secondary), SecondaryDark = new ColorPair(secondary),
        };
    }

    /// <summary>Keeps the current theme and sets the paper and body brushes from it.</summary>
    public class PaletteHelper
    {
        private static ITheme current = Theme.Create(Theme.Light, Color.FromRgb(62, 64, 147), Color.FromRgb(255, 152, 0));

        public ITheme GetTheme() => current;

        public void SetTheme(ITheme theme)
        {
            current = theme;
            var resources = Application.Current?.Resources;
            if (resources == null) return;
            resources["MaterialDesignPaper"] = new SolidColorBrush(theme.IsDark ? Color.FromRgb(48, 48, 48) : Colors.White);
            resources["MaterialDesignBody"] = new SolidColorBrush(theme.IsDark ? Colors.White : Color.FromRgb(33, 33, 33));
            resources["PrimaryHueMidBrush"] = new SolidColorBrush(theme.PrimaryMid.Color);
        }
    }
}
