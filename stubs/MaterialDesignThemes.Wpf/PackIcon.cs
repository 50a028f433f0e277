// Stand-in for the MaterialDesignThemes.Wpf package (not served here): an icon control whose
// Kind names the icon. It draws the kind's name scaled into its box (Themes/Generic.xaml), not a glyph.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new FrameworkPropertyMetadata(default(PackIconKind)));

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }

    /// <summary>The icon kinds the program names, in XAML or code.</summary>
    public enum PackIconKind
    {
        /// <summary>
        /// This stub's enum holds only the kinds listed here, while the library's enum has
        /// thousands of icon kinds.
        /// </summary>
        None,
        Alert, AlertCircleOutline, AlertOutline, AlphaWBoxOutline, ArchiveOutline, ArrowLeft, ArrowRight,
        BackspaceOutline, BookOpen, BookOpenPageVariant, BookOpenVariant, BookOutline, Bookmark,
        BookmarkMultipleOutline, BookmarkOutline, Briefcase, BullseyeArrow,
        CalendarCheck, CalendarClock, CardsVariant, ChartBar, ChartLine, Chat, Check, CheckCircle,
        CheckCircleOutline, ChevronDown, ChevronRight, ChevronUp, ClipboardTextOutline, Clock, Close,
        CloseCircle, CloseCircleOutline, CloudCheck, CloudDownloadOutline, CloudOffOutline, CloudUpload,
        CogsOutline, ContentCopy,
        EyeOffOutline, EyeOutline,
        FileCodeOutline, FileDocumentMultipleOutline, FileDownloadOutline, FileUpload, Fire,
        FormatListChecks, FormatQuoteClose,
        GoodreadsSquare, HandPointingRight, InboxArrowDownOutline, InfoCircleOutline, Information,
        KeyOutline, Lightbulb, LightbulbOutline, Loading, MessageTextOutline, NewBoxOutline,
        NotebookOutline, Numeric, OpenBook, PackageVariant, Pause, PillMultiple, Play, Puzzle,
        QuestionMarkCircle, Refresh, RobotHappy, School, Send, ShareVariant, ShieldCheckOutline, Sigma,
        Speedometer, Stop, Target, TextToSpeech, ThumbDown, ThumbDownOutline, ThumbUp, ThumbUpOutline,
        TimerOutline, TimesCircleOutline, TrendingUp, TrophyOutline, WeatherNight, WhiteBalanceSunny,
    }
}
