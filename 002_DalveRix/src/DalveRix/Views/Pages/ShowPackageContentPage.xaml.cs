/*
 * Drives a page that shows a package's exam contents as expandable cards of course tiles, with an
 * overall progress header, a status banner and a Continue button. A CoursesDownloadController
 * holds the download state. The page subscribes to its events in the constructor and rebuilds the
 * header, cards and button through render whenever it reports a change. Only one card is expanded
 * at a time, tracked by expandedExamContentId, and tiles are built only for that card. Each tile
 * also listens to its own download item, so progress updates restyle the tile in place without a
 * full re-render.
 */
using System.Collections.ObjectModel;
using DalveRix.Views.Dialogs;
using MireLio.Model.Content;
using MireLio.Util;
using MireLio.Util.Content;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DalveRix.Views.Pages
{
    public partial class ShowPackageContentPage : Page
    {
        /// <summary>
        /// The package being set up. Its exam contents and course flags feed every count and card
        /// on the page.
        /// </summary>
        private readonly Package package;
        /// <summary>
        /// Created per page instance and bound to this package. Its events are the only way
        /// download progress reaches the page.
        /// </summary>
        private readonly CoursesDownloadController controller;
        /// <summary>
        /// Id of the single expanded card. It is null when the user has collapsed the open card,
        /// which leaves every card closed.
        /// </summary>
        private int? expandedExamContentId;
        /// <summary>
        /// Tells the first render, which must expand the first card, apart from later renders,
        /// where a null expandedExamContentId means the user collapsed everything.
        /// </summary>
        private bool hasInitializedExpansion;

        /// <summary>
        /// Per-tile view model. Status-driven properties notify through SetProperty, so
        /// applyTileState can restyle a bound tile without replacing it.
        /// </summary>
        public class CourseTileVM : ObservableObject
        {
            private string _statusLabel;
            private object _statusIcon;
            private Visibility _statusIconVisibility;
            private Visibility _spinnerVisibility;
            private Visibility _progressBarVisibility;
            private double _progressValue;
            private Color _accentColor;
            private Color _borderColor;
            private Thickness _borderThickness;

            /// <summary>
            /// Set once in buildCourseTile. These plain properties raise no change notification.
            /// </summary>
            public CourseStatus courseStatus { get; set; }
            public string courseCode { get; set; }
            public string fileSize { get; set; }

            public string statusLabel
            {
                get => _statusLabel;
                set => SetProperty(ref _statusLabel, value);
            }

            public object statusIcon
            {
                get => _statusIcon;
                set => SetProperty(ref _statusIcon, value);
            }

            public Visibility statusIconVisibility
            {
                get => _statusIconVisibility;
                set => SetProperty(ref _statusIconVisibility, value);
            }

            public Visibility spinnerVisibility
            {
                get => _spinnerVisibility;
                set => SetProperty(ref _spinnerVisibility, value);
            }

            public Visibility progressBarVisibility
            {
                get => _progressBarVisibility;
                set => SetProperty(ref _progressBarVisibility, value);
            }

            public double progressValue
            {
                get => _progressValue;
                set => SetProperty(ref _progressValue, value);
            }

            public Color accentColor
            {
                get => _accentColor;
                set => SetProperty(ref _accentColor, value);
            }

            public Color borderColor
            {
                get => _borderColor;
                set => SetProperty(ref _borderColor, value);
            }

            public Thickness borderThickness
            {
                get => _borderThickness;
                set => SetProperty(ref _borderThickness, value);
            }
        }

        /// <summary>
        /// Card view model with no change notification. Every change is made by building new cards
        /// in renderExamContents, so isExpanded and the properties computed from it are read only
        /// when the card is bound.
        /// </summary>
        public class ExamContentCardVM
        {
            public ExamContent examContent { get; set; }
            public string examName { get; set; }
            public string statusSummary { get; set; }
            public bool actionsEnabled { get; set; }
            public bool isExpanded { get; set; }

            /// <summary>
            /// Hides the action buttons and tiles of collapsed cards.
            /// </summary>
            public Visibility tilesVisibility =>
                isExpanded ? Visibility.Visible : Visibility.Collapsed;

            public MaterialDesignThemes.Wpf.PackIconKind expandIcon =>
                isExpanded
                    ? MaterialDesignThemes.Wpf.PackIconKind.ChevronUp
                    : MaterialDesignThemes.Wpf.PackIconKind.ChevronDown;

            /// <summary>
            /// Empty for collapsed cards, so tiles and their download listeners exist only for the
            /// expanded one.
            /// </summary>
            public ObservableCollection<CourseTileVM> courseTiles { get; set; }
        }

        /// <summary>
        /// Bound once as ItemsSource in the constructor. renderExamContents clears and refills it,
        /// so the ItemsControl regenerates every card on each render.
        /// </summary>
        private readonly ObservableCollection<ExamContentCardVM> examContentCards =
            new ObservableCollection<ExamContentCardVM>();

        /// <summary>
        /// Detaches the download item listeners of the tiles built in the last render.
        /// </summary>
        private readonly List<System.Action> tileDetachers = new List<System.Action>();

        /// <summary>
        /// Event hooks are attached before the first render. After that, the controller's changed
        /// event re-runs the whole render.
        /// </summary>
        public ShowPackageContentPage(Package package)
        {
            InitializeComponent();
            this.package = package;
            controller = new CoursesDownloadController(package);
            controller.changed += render;
            controller.error += showError;
            controller.status += showStatus;
            controller.completed += showSuccess;
            controller.startPracticingRequested += startPracticing;

            pageHeader.Title = package.display_name;
            pageHeader.Subtitle = "Choose subjects for offline study";

            // Assigned before render so the first fill of examContentCards already shows.
            icExamContents.ItemsSource = examContentCards;

            render();
        }

        /// <summary>
        /// Exam contents the page works with: every entry of the package except id 5. Counts, cards
        /// and the Continue check all use this list, so they agree.
        /// </summary>
        private List<ExamContent> displayedExamContents()
        {
            return package.exam_contents.Where(ec => ec.id != 5).ToList();
        }

        /// <summary>
        /// Each part reads package and controller state on its own, so the order only affects what
        /// is drawn first.
        /// </summary>
        private void render()
        {
            renderHeader();
            renderExamContents();
            renderContinueButton();
        }

        private void renderHeader()
        {
            tbSetupTitle.Text = $"Set up {package.display_name}";

            // Counts run across all displayed contents. For example, 3 of 8 downloaded gives
            // 0.375, shown as "38%" with the bar at 37.5.
            var allCourses = displayedExamContents().SelectMany(ec => ec.courses).ToList();
            var downloadedCount = allCourses.Count(c => c.downloaded);
            var totalCount = allCourses.Count;
            // An empty package shows 0% instead of dividing zero by zero.
            var overallPercent = totalCount == 0 ? 0 : (double)downloadedCount / totalCount;

            tbReadyCount.Text = $"{downloadedCount} of {totalCount} subjects ready";
            tbPercent.Text = $"{(int)Math.Round(overallPercent * 100)}%";
            progressOverall.Value = overallPercent * 100;

            // Queued items are counted over every controller download. One gives "1 subject
            // queued", two gives "2 subjects queued".
            var queuedCount = controller.downloads.Count(d => d.isQueued);
            if (queuedCount > 0)
            {
                tbQueuedCount.Text =
                    $"Downloading one at a time • {queuedCount} subject{(queuedCount == 1 ? "" : "s")} queued";
                tbQueuedCount.Visibility = Visibility.Visible;
            }
            else
            {
                tbQueuedCount.Visibility = Visibility.Collapsed;
            }
        }

        private void renderExamContents()
        {
            var examContents = displayedExamContents();

            // The early return comes before the Clear, so any earlier cards stay in the collection
            // but hidden behind the empty state.
            if (examContents.Count == 0)
            {
                emptyState.Visibility = Visibility.Visible;
                icExamContents.Visibility = Visibility.Collapsed;
                return;
            }

            emptyState.Visibility = Visibility.Collapsed;
            icExamContents.Visibility = Visibility.Visible;

            // The first render expands the first card. Later, if the expanded id is no longer
            // displayed, expansion falls back to the first card. A null id chosen by the user
            // stays null, because of the HasValue check.
            if (!hasInitializedExpansion)
            {
                expandedExamContentId = examContents[0].id;
                hasInitializedExpansion = true;
            }
            else if (expandedExamContentId.HasValue
                && !examContents.Any(ec => ec.id == expandedExamContentId.Value))
            {
                expandedExamContentId = examContents[0].id;
            }

            // Cards are rebuilt from scratch, which also rebuilds the tiles of the expanded card.
            foreach (var detach in tileDetachers)
            {
                detach();
            }
            tileDetachers.Clear();
            examContentCards.Clear();
            foreach (var examContent in examContents)
            {
                // Counts controller items of this exam content that are downloading, unzipping or
                // queued, e.g. "4 of 10 downloaded • 2 in progress".
                var downloadingCount = controller.downloads.Count(d =>
                    d.courseStatus.exam_content_id == examContent.id
                    && (d.isDownloading || d.isUnzipping || d.isQueued));
                var downloadedCount = examContent.courses.Count(c => c.downloaded);

                var summary = $"{downloadedCount} of {examContent.courses.Count} downloaded";
                if (downloadingCount > 0)
                {
                    summary += $" • {downloadingCount} in progress";
                }

                // A null expandedExamContentId never equals an id, so no card is expanded.
                var isExpanded = examContent.id == expandedExamContentId;

                // Actions are disabled for every card while the controller is processing.
                examContentCards.Add(new ExamContentCardVM
                {
                    examContent = examContent,
                    examName = examContent.exam_name,
                    statusSummary = summary,
                    actionsEnabled = !controller.isProcessing,
                    isExpanded = isExpanded,
                    courseTiles = new ObservableCollection<CourseTileVM>(
                        isExpanded
                            ? examContent.courses.Select(buildCourseTile)
                            : Enumerable.Empty<CourseTileVM>()
                    ),
                });
            }
        }

        private void ExamContentHeader_Click(object sender, MouseButtonEventArgs e)
        {
            toggleExamContent((FrameworkElement)sender);
        }

        private void ExamContentHeader_KeyDown(object sender, KeyEventArgs e)
        {
            // Acts only when the header itself has focus and the key is Enter or Space, so key
            // presses bubbling up from elsewhere are ignored.
            if (e.OriginalSource != sender
                || (e.Key != Key.Return && e.Key != Key.Space))
            {
                return;
            }

            toggleExamContent((FrameworkElement)sender);
            // Marks the key as handled so it does not keep routing after the toggle.
            e.Handled = true;
        }

        /// <summary>
        /// The header's Tag holds its card view model through Tag="{Binding}". Clicking the open
        /// card collapses it; any other card becomes the only open one. Only the cards are
        /// re-rendered, since header and button state do not depend on expansion.
        /// </summary>
        private void toggleExamContent(FrameworkElement header)
        {
            var card = (ExamContentCardVM)header.Tag;
            expandedExamContentId = (expandedExamContentId == card.examContent.id)
                ? (int?)null
                : card.examContent.id;
            renderExamContents();
        }

        /// <summary>
        /// Applies the current state, then follows the download item, if any. Without an item, the
        /// tile stays as built until the next render.
        /// </summary>
        private CourseTileVM buildCourseTile(CourseStatus courseStatus)
        {
            var tile = new CourseTileVM
            {
                courseStatus = courseStatus,
                courseCode = courseStatus.course_code,
                fileSize = courseStatus.fileSizeDisplay,
            };

            applyTileState(tile, courseStatus);

            var item = controller.getDownloadItem(courseStatus);
            if (item != null)
            {
                // Declared as null first so the lambda can refer to itself and detach once the
                // item is both downloaded and unzipped.
                System.ComponentModel.PropertyChangedEventHandler handler = null;
                handler = (s, e) =>
                {
                    applyTileState(tile, courseStatus);

                    if (item.isDownloaded && item.isUnzipped)
                    {
                        item.PropertyChanged -= handler;
                    }
                };
                item.PropertyChanged += handler;
                tileDetachers.Add(() => item.PropertyChanged -= handler);
            }

            return tile;
        }

        /// <summary>
        /// Resets the defaults, then applies the first matching case in priority order: extracting,
        /// downloading, queued, update available, ready, archived, not downloaded. The Primary keys
        /// are read as Color resources; the other two are brushes whose Color is taken.
        /// </summary>
        private void applyTileState(CourseTileVM tile, CourseStatus courseStatus)
        {
            var item = controller.getDownloadItem(courseStatus);
            var primary = (Color)Application.Current.Resources["Primary700"];
            var primaryLight = (Color)Application.Current.Resources["Primary500"];
            var warning = ((SolidColorBrush)Application.Current.Resources["DangerBrush"]).Color;
            var outline = ((SolidColorBrush)Application.Current.Resources["OutlineVariantBrush"]).Color;

            tile.accentColor = primary;
            tile.borderColor = outline;
            tile.borderThickness = new Thickness(1);
            // The reset keeps a tile moving from downloading to ready from keeping its spinner and
            // bar.
            tile.statusIconVisibility = Visibility.Visible;
            tile.spinnerVisibility = Visibility.Collapsed;
            tile.progressBarVisibility = Visibility.Collapsed;

            if (item != null && item.isUnzipping)
            {
                // The int cast truncates, so 42.9 reads "Extracting 42%", while the bar uses the
                // unrounded value. statusIcon is left unchanged but hidden.
                tile.statusLabel = $"Extracting {(int)item.unzipProgress}%";
                tile.spinnerVisibility = Visibility.Visible;
                tile.statusIconVisibility = Visibility.Collapsed;
                tile.progressBarVisibility = Visibility.Visible;
                tile.progressValue = item.unzipProgress;
            }
            else if (item != null && item.isDownloading)
            {
                tile.statusLabel = $"Downloading {(int)item.progress}%";
                tile.spinnerVisibility = Visibility.Visible;
                tile.statusIconVisibility = Visibility.Collapsed;
                tile.progressBarVisibility = Visibility.Visible;
                tile.progressValue = item.progress;
            }
            else if (item != null && item.isQueued)
            {
                // Position follows the controller's order among queued items: the third queued
                // item reads "#3 in line". An item not found gives 0 and a plain "Queued".
                var queuedList = controller.downloads.Where(d => d.isQueued).ToList();
                var position = queuedList.IndexOf(item) + 1;
                tile.statusLabel = position > 0 ? $"Queued • #{position} in line" : "Queued";
                tile.statusIcon = PackIconKind.NewBoxOutline;
                tile.statusIconVisibility = Visibility.Visible;
                tile.spinnerVisibility = Visibility.Collapsed;
            }
            else if (courseStatus.needsUpgrade && courseStatus.downloaded)
            {
                tile.statusLabel = "Update available";
                tile.statusIcon = PackIconKind.ShieldCheckOutline;
                tile.accentColor = warning;
            }
            else if (courseStatus.downloaded)
            {
                tile.statusLabel = "Ready offline";
                tile.statusIcon = PackIconKind.CheckCircle;
                tile.borderColor = primaryLight;
                tile.borderThickness = new Thickness(1.5);
            }
            else if (courseStatus.isArchived)
            {
                tile.statusLabel = "Ready to extract";
                tile.statusIcon = PackIconKind.ArchiveOutline;
            }
            else
            {
                tile.statusLabel = "Tap to download";
                tile.statusIcon = PackIconKind.CloudDownloadOutline;
            }
        }

        /// <summary>
        /// While the controller is processing, Continue is disabled and reads "Preparing..." with
        /// its arrow hidden.
        /// </summary>
        private void renderContinueButton()
        {
            var busy = controller.isProcessing;
            btnContinue.IsEnabled = !busy;
            tbContinueLabel.Text = busy ? "Preparing..." : "Continue";
            continueIcon.Visibility = busy ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The controller decides what a tap means from the course status. The page only redraws
        /// when the controller reports a change.
        /// </summary>
        private void CourseTile_Click(object sender, RoutedEventArgs e)
        {
            var tile = (CourseTileVM)((FrameworkElement)sender).Tag;
            controller.handleCourseDownloadTap(tile.courseStatus);
        }

        private void DownloadAll_Click(object sender, RoutedEventArgs e)
        {
            var card = (ExamContentCardVM)((FrameworkElement)sender).Tag;
            // Hands over every course of the card, downloaded or not. The controller decides which
            // to fetch.
            controller.downloadAll(card.examContent.courses);
        }

        private void ImportFile_Click(object sender, RoutedEventArgs e)
        {
            var card = (ExamContentCardVM)((FrameworkElement)sender).Tag;
            controller.loadFromFile(card.examContent);
        }

        private void HowItWorks_Click(object sender, RoutedEventArgs e)
        {
            // A true result copies the same download address shown in the dialog text to the
            // clipboard and confirms it with a neutral banner.
            if (ConfirmDialog.show(
                "How offline content works",
                "You can download all the subjects at once here (https://downloads.example/packages) and load them in by using the Import file button.\n\nThis is an easier way to install the subjects especially when setting up multiple devices.",
                "Copy Url", "Close", false
            ))
            {
                System.Windows.Clipboard.SetText("https://downloads.example/packages");
                showStatus("Download Url copied.");
            }
        }

        /// <summary>
        /// All three banner kinds share one area, so each call replaces the previous message.
        /// Nothing on this page hides the banner again.
        /// </summary>
        private void showStatus(string message)
        {
            showBanner(message, PackIconKind.InfoCircleOutline, "OutlineVariantBrush");
        }

        private void showError(string message)
        {
            showBanner(message, PackIconKind.AlertOutline, "DangerBrush");
        }

        private void showSuccess(string message)
        {
            showBanner(message, PackIconKind.CheckCircleOutline, "SuccessBrush");
        }

        /// <summary>
        /// The neutral style uses OnSurfaceVariantBrush for the icon and a 1-unit border. Error and
        /// success use their own brush for both icon and border, with a 1.5-unit border.
        /// </summary>
        private void showBanner(string message, PackIconKind icon, string brushKey)
        {
            // FindResource throws if the key is not found, so each brush key passed in must exist
            // in resources.
            var brush = (Brush)FindResource(brushKey);
            tbStatus.Text = message;
            statusIcon.Kind = icon;
            statusIcon.Foreground = brushKey == "OutlineVariantBrush"
                ? (Brush)FindResource("OnSurfaceVariantBrush")
                : brush;
            statusBanner.BorderBrush = brush;
            statusBanner.BorderThickness = new Thickness(brushKey == "OutlineVariantBrush" ? 1 : 1.5);
            statusBanner.Visibility = Visibility.Visible;
            // Naming the banner after the message, together with its polite live setting in the
            // markup, lets assistive technology announce the change.
            AutomationProperties.SetName(statusBanner, message);
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            // Continue requires at least one downloaded course among the displayed contents.
            // Otherwise it only shows a status message.
            var anyDownloaded = displayedExamContents()
                .SelectMany(ec => ec.courses)
                .Any(c => c.downloaded);

            if (!anyDownloaded)
            {
                showStatus("You need to download some subjects first.");
                return;
            }

            startPracticing();
        }

        /// <summary>
        /// Also called directly by the controller's startPracticingRequested, which skips the
        /// downloaded check. Navigation is skipped when no navigation service instance is returned.
        /// </summary>
        private void startPracticing()
        {
            Settings.getInstance().setActivePackageId(package.id);
            PackageService.getInstance().@add(package);
            AppNavigationService.getInstance()?.goHome();
        }
    }
}
