/*
 * Runs the home screen. The constructor fits the window to the screen, hooks up theme and
 * navigation callbacks, fills the XAML tile hosts with ItemSlabControl tiles, sets their
 * visibility from the active package and starts background services. When navigation reports the
 * home screen shown, or the event bus posts one of two ids, refreshForActivePackage re-reads the
 * product key and rebuilds the tiles and related-package cards in place. Tile clicks go through
 * AppNavigationService, and the practice tiles refuse to start while an ExamPage is open. Short
 * messages share one banner timed by a single reused DispatcherTimer, and
 * completeStartupNavigation runs after construction to offer a pending exam and launch a queued
 * deep link.
 */
using DalveRix.UserControls;
using DalveRix.UserControls.Home;
using DalveRix.UserControls.Shared;
using DalveRix.Views.Dialogs;
using DalveRix.Views.Pages;
using DalveRix.Views.Summary;
using MireLio.Util;
using MireLio.Util.Theme;
using MireLio.Util.Users;
using MireLio.Util.Notifications;
using MireLio.Util.Content;
using MireLio.Util.Activation;
using MireLio.Util.DeepLink;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static DalveRix.Views.Dialogs.ConfirmDialog;
using MireLio.Model;
using MireLio.Model.Content;
using MireLio.Model.Exam;
using DalveRix.Action;

namespace MireLio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class  MainWindow:Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Cached product key. It is never null because a missing key falls back to "". It is shown
        /// in tb_ProductKey, used by the copy button and re-read by refreshForActivePackage.
        /// </summary>
        private string productKey;

        /// <summary>
        /// Display time shared by the status banner and the offline toast in
        /// switchToRelatedPackage: 3500 ms, so a banner stays 3.5 seconds after its latest message.
        /// </summary>
        private const int statusMessageDurationMs = 3500;
        /// <summary>
        /// Created on the first showStatus call and reused afterwards, so only one pending hide
        /// exists at a time.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer statusBannerTimer;

        /// <summary>
        /// Set as the last step of the constructor, so it stays null while the constructor and
        /// anything it calls are still running.
        /// </summary>
        public static MainWindow current { get; private set; }

        /// <summary>
        /// Geometry captured by setTrueFullScreen(true) and read back by setTrueFullScreen(false);
        /// leaving full screen restores whatever the latest entry stored.
        /// </summary>
        private WindowStyle savedWindowStyle;
        private ResizeMode savedResizeMode;
        private WindowState savedWindowState;
        private double savedLeft, savedTop, savedWidth, savedHeight;

        /// <summary>
        /// Backing field for sliderDuration. The constructor sets it to 10 seconds, and the
        /// property raises no change notification.
        /// </summary>
        private Duration _sliderDuration;
        public Duration sliderDuration
        {
            get => _sliderDuration;
            set => _sliderDuration = value;
        }

        
        /// <summary>
        /// Created anew by each initSlab call and used by addSlab to turn hex strings into brushes,
        /// so addSlab depends on initSlab having run first.
        /// </summary>
        BrushConverter bc;

        public MainWindow()
        {
            InitializeComponent();

            // Clamping sets Left, Top, Width and Height, which only apply to a normal window. A
            // maximized state is therefore dropped for the clamp and then put back.
            bool wasMaximized = WindowState == WindowState.Maximized;
            WindowState = WindowState.Normal;
            clampWindowToWorkArea();
            if (wasMaximized) WindowState = WindowState.Maximized;
            // The hero layout reads mainScroll.ActualWidth, which is zero until layout has run, so
            // it is recomputed on load and on every resize of the scroll area.
            Loaded += (s, e) => updateHomeHeroLayout();
            mainScroll.SizeChanged += (s, e) => updateHomeHeroLayout();
            StateChanged += MainWindow_StateChanged;
            // ThemeChanged is a static event and would keep this window reachable after it closes,
            // so the handler is removed on Closed.
            ThemeService.ThemeChanged += updateHomeHeroColors;
            Closed += (s, e) => ThemeService.ThemeChanged -= updateHomeHeroColors;
            updateHomeHeroColors();
            // Makes the window its own binding source; it implements INotifyPropertyChanged for
            // that purpose.
            this.DataContext = this;
            // The navigation service is set up with the frame, scroll viewer, drawer and menu
            // before getInstance registers two callbacks: refreshForActivePackage for when home is
            // shown again, and setTrueFullScreen for full-bleed changes.
            AppNavigationService.init(contentFrame, mainScroll, sideDrawer, topMenu);
            AppNavigationService.getInstance().setOnHomeShown(refreshForActivePackage);
            AppNavigationService.getInstance().setOnFullBleedChanged(setTrueFullScreen);
            // A missing key becomes "", so the text block and the clipboard copy never receive
            // null.
            this.productKey = ActivationLogic.getInstance().getProductKey() ?? "";
            tbCustomerCareNumber.Text = KStrings.CUSTOMER_CARE_NUMBER;
            tbEmail.Text = KStrings.SITE_EMAIL;
            tbWebsite.Text = KStrings.WEBSITE;
            tb_ProductKey.Text = this.productKey;

            // 10000 ms times TicksPerMillisecond (10,000 ticks) gives 100,000,000 ticks, which is
            // a 10-second Duration.
            sliderDuration = new Duration(new TimeSpan(10000 * TimeSpan.TicksPerMillisecond));
            // Order matters here: initSlab fills the tile hosts before handleExamBodyViews sets
            // their visibility, and toggleActivateBtn hides the activation box once the product is
            // activated.
            initSlab();
            handleExamBodyViews();
            renderRelatedPackages();
            toggleActivateBtn();
            PendingUploadRetryService.retryPendingUploads();
            MyEventBus.subscribe(handleEvent);
            // Sets the process-wide ServicePointManager protocol to TLS 1.2 for connections opened
            // after this line.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            playstorUriHyperLink.NavigateUri = new Uri(KStrings.PLAYSTORE_LINK);
            new AnnouncementHandler().init();
            PracticeReminderScheduler.getInstance().start();
            AppUserRegistrationService.registerIfNeeded();
            // The discard assignment starts the update check without awaiting it, so the
            // constructor does not wait on the network.
            _ = ContentUpdateNudgeService.checkAsync();
            current = this;
        }

        /// <summary>
        /// Runs the remaining startup navigation: offers to resume a pending exam and launches
        /// a pending deep-linked exam.
        /// </summary>
        public void completeStartupNavigation()
        {
            // The resume dialog is modal, so it is answered before any deep link is considered.
            checkForPendingExam();
            if (!string.IsNullOrEmpty(DeepLinkState.pendingReference))
            {
                // The pending reference is cleared before the launch, so a repeated call cannot
                // launch the same exam twice. BeginInvoke defers the launch until the dispatcher
                // has finished its current work.
                var reference = DeepLinkState.pendingReference;
                DeepLinkState.pendingReference = null;
                this.Dispatcher.BeginInvoke(new Action(() => DalveRix.Action.DeepLinkExamLauncher.run(reference)));
            }
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateHomeHeroLayout();
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Coming back to Normal re-clamps, so a restored window fits inside the work area and
            // is centred.
            if (WindowState == WindowState.Normal) clampWindowToWorkArea();
            updateHomeHeroLayout();
        }

        private void clampWindowToWorkArea()
        {
            // A zero-size work area leaves the window unchanged. The minimums are lowered first so
            // they do not hold up the new size. Example: a 1366×728 work area at the origin and
            // the default 1280×800 window give Height 728, Left = (1366 − 1280) / 2 = 43 and Top =
            // 0.
            var workArea = SystemParameters.WorkArea;
            if (workArea.Width <= 0 || workArea.Height <= 0) return;
            MinWidth = Math.Min(MinWidth, workArea.Width);
            MinHeight = Math.Min(MinHeight, workArea.Height);
            Width = Math.Min(Width, workArea.Width);
            Height = Math.Min(Height, workArea.Height);
            Left = workArea.Left + Math.Max(0, (workArea.Width - Width) / 2);
            Top = workArea.Top + Math.Max(0, (workArea.Height - Height) / 2);
        }

        private void updateHomeHeroLayout()
        {
            // The null checks cover calls made before the named elements are connected. A zero
            // ActualWidth means layout has not run yet, so the hero is left as it is.
            if (heroGrid == null || heroImage == null || heroCopy == null || mainScroll == null) return;

            var availableWidth = mainScroll.ActualWidth;
            if (availableWidth <= 0) return;

            // Below 760 pixels of scroll width the image moves under the text. At 700 it goes to
            // row 1, spans both columns, shrinks to 175 high and centres; at 900 it sits at the
            // right in column 1, 230 high, matching the XAML defaults.
            var stacked = availableWidth < 760;

            Grid.SetRow(heroCopy, 0);
            Grid.SetColumn(heroCopy, 0);
            Grid.SetColumnSpan(heroCopy, stacked ? 2 : 1);

            Grid.SetRow(heroImage, stacked ? 1 : 0);
            Grid.SetColumn(heroImage, stacked ? 0 : 1);
            Grid.SetColumnSpan(heroImage, stacked ? 2 : 1);
            heroImage.Height = stacked ? 175 : 230;
            heroImage.Margin = stacked ? new Thickness(0, 8, 0, 0) : new Thickness(24, 0, 0, 0);
            heroImage.HorizontalAlignment = stacked ? HorizontalAlignment.Center : HorizontalAlignment.Right;
        }

        private void updateHomeHeroColors()
        {
            if (heroGradientStart == null || heroGradientEnd == null || heroBorder == null) return;

            // In high-contrast mode the gradient and border use system colours instead of theme
            // colours.
            if (SystemParameters.HighContrast)
            {
                heroGradientStart.Color = SystemColors.WindowColor;
                heroGradientEnd.Color = SystemColors.ControlColor;
                heroBorder.BorderBrush = new SolidColorBrush(SystemColors.HighlightColor);
                return;
            }

            var pageColor = homeColor("PageBackgroundBrush", Color.FromRgb(247, 248, 250));
            var primaryColor = homeColor("Primary500", Color.FromRgb(62, 64, 147));
            var accentColor = homeColor("Accent500", Color.FromRgb(246, 134, 52));
            // Integer luma check with weights 299/587/114. The fallback page colour 247,248,250
            // gives (73853 + 145576 + 28500) / 1000 = 247, a light surface. Any value below 128
            // counts as dark and gets the stronger tints.
            var darkSurface = ((pageColor.R * 299 + pageColor.G * 587 + pageColor.B * 114) / 1000) < 128;

            // Tint example on the light fallbacks: primary 62,64,147 blended at 0.10 over
            // 247,248,250 gives 228.5, 229.6 and 239.7, which truncate to 228,229,239.
            heroGradientStart.Color = blendHomeColor(primaryColor, darkSurface ? 0.20 : 0.10, pageColor);
            heroGradientEnd.Color = blendHomeColor(accentColor, darkSurface ? 0.14 : 0.08, pageColor);
            heroBorder.BorderBrush = new SolidColorBrush(blendHomeColor(primaryColor, darkSurface ? 0.42 : 0.20, pageColor));
        }

        private static Color homeColor(string key, Color fallback)
        {
            // Theme resources may be stored as a Color or as a SolidColorBrush; any other type or
            // a missing key yields the fallback.
            var resource = Application.Current.Resources[key];
            if (resource is Color color) return color;
            if (resource is SolidColorBrush brush) return brush.Color;
            return fallback;
        }

        private static Color blendHomeColor(Color foreground, double alpha, Color background)
        {
            // Linear blend per channel. With alpha between 0 and 1 each result stays within 0–255,
            // and the byte cast drops the fraction.
            return Color.FromRgb(
                (byte)(foreground.R * alpha + background.R * (1 - alpha)),
                (byte)(foreground.G * alpha + background.G * (1 - alpha)),
                (byte)(foreground.B * alpha + background.B * (1 - alpha)));
        }

        private void setTrueFullScreen(bool fullScreen)
        {
            if (fullScreen)
            {
                // State is saved before anything is changed, so the restore branch can put back
                // the style, resize mode, state and bounds.
                savedWindowStyle = WindowStyle;
                savedResizeMode = ResizeMode;
                savedWindowState = WindowState;
                savedLeft = Left;
                savedTop = Top;
                savedWidth = Width;
                savedHeight = Height;

                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                // Normal must be set before the bounds, because a maximized window ignores Left,
                // Top, Width and Height. Topmost together with the primary screen size then covers
                // the whole primary display.
                WindowState = WindowState.Normal;

                Topmost = true;
                Left = 0;
                Top = 0;
                Width = SystemParameters.PrimaryScreenWidth;
                Height = SystemParameters.PrimaryScreenHeight;
            }
            else
            {
                Topmost = false;

                WindowStyle = savedWindowStyle;
                ResizeMode = savedResizeMode;
                // A window that was minimized when full screen began comes back maximized. Bounds
                // are restored only for a normal window, since the other states ignore them.
                WindowState = savedWindowState == WindowState.Minimized ? WindowState.Maximized : savedWindowState;
                if (WindowState == WindowState.Normal)
                {
                    Left = savedLeft;
                    Top = savedTop;
                    Width = savedWidth;
                    Height = savedHeight;
                }
            }
        }

        // resets the home shell in place for the newly-active package
        private void refreshForActivePackage()
        {
            // Reached from the navigation home callback and from handleEvent. It re-reads
            // activation first so the key and the activation box match the new package.
            productKey = ActivationLogic.getInstance().getProductKey() ?? "";
            tb_ProductKey.Text = productKey;
            toggleActivateBtn();
            // Clearing must come first: initSlab adds a new control to each host, so without it
            // every refresh would stack another tile in each host.
            clearSlabs();
            initSlab();
            handleExamBodyViews();
            renderRelatedPackages();
            topMenu.refreshForActivePackage();
            sideDrawer.refreshForActivePackage();
        }

        private void clearSlabs()
        {
            // Matches Grids whose name starts with "slab", which is how every tile host in the
            // XAML is named. Only elements already in the visual tree are reached.
            foreach (var host in FindVisualChildren<Grid>(this).Where(item => item.Name != null && item.Name.StartsWith("slab")))
            {
                host.Children.Clear();
            }
        }

        private static System.Collections.Generic.IEnumerable<T> FindVisualChildren<T>(DependencyObject root) where T : DependencyObject
        {
            // Depth-first, pre-order walk that yields every descendant of type T but not the root
            // itself; a null root yields nothing.
            if (root == null) yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is T typed) yield return typed;
                foreach (var descendant in FindVisualChildren<T>(child)) yield return descendant;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyname)
        {
            // With no listeners attached, no event is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        /// <summary>
        /// Offer to resume an unfinished exam.
        /// </summary>
        private void checkForPendingExam()
        {
            // Asking requires both hasPending and a non-null getPending result.
            if (!PendingExamService.getInstance().hasPending()) return;
            var pending = PendingExamService.getInstance().getPending();
            if (pending == null) return;

            // Resume navigates to an ExamPage built from the saved state. Any false answer removes
            // the pending exam so it is not offered again.
            if (ConfirmDialog.show("Resume Exam", "You have an unfinished exam in progress. Would you like to resume it?", "Resume", "Discard", false))
            {
                AppNavigationService.getInstance()?.navigateTo(new ExamPage(pending), true);
                return;
            }

            PendingExamService.getInstance().remove();
        }

        private void toggleActivateBtn()
        {
            // Once activated, the whole box is collapsed, including the key, the copy button and
            // the Activate button. refreshForActivePackage calls this again after a package
            // switch.
            if (ActivationLogic.getInstance().isActivated)
            {
                activationBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                activationBox.Visibility = Visibility.Visible;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Wired to the Activate button in the XAML; it opens the activation flow, passing this
            // window.
            ActivationRouter.show(this);
        }

        /// <summary>
        /// Handles events posted on <see cref="MyEventBus"/> by refreshing the home screen
        /// for the active package.
        /// </summary>
        private void handleEvent(EventMessage eventMessage)
        {
            // Ids 10 and 12 both rebuild the home screen for the active package; every other id is
            // ignored.
            switch (eventMessage.eventId)
            {
                case 10:
                    refreshForActivePackage();
                    break;
                case 12:
                    refreshForActivePackage();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the home slabs
        /// </summary>
        private void initSlab()
        {
            bc = new System.Windows.Media.BrushConverter();
            var activePackage = ContentSyncService.getInstance().getActivePackage(PackageService.getInstance().all());
            // With no active package the label falls back to "UTME", so the first tile reads "UTME
            // Practice".
            string practiceTitle = (activePackage?.display_name ?? "UTME") + " Practice";
            // Each call passes an icon, a title and two hex colours. BrushConverter throws on a
            // malformed string, so new colours must be valid "#rrggbb" values.
            addSlab(slabPraticeQuestions, PackIconKind.HandPointingRight, practiceTitle, "#808080", "#3e4093");
            addSlab(slabPraticeLiteratureQuestions, PackIconKind.BookOpenVariant, "Literature Practice", "#009b59", "#009b59");
            addSlab(slabPraticeTLCQuestions, PackIconKind.AlphaWBoxOutline, "Wounds to Wings", "#2097f3", "#f68634");
            addSlab(slabTutorExam, PackIconKind.PillMultiple, "Tutor Exam", "#2097f3", "#00b0f1");
            addSlab(slabFlashCardPractice, PackIconKind.CardsVariant, "Flash Card Practice", "#16a085", "#0e6655");
            
            addSlab(slabTLCContent, PackIconKind.AlphaWBoxOutline, "Wounds to Wings", "#db6538", "#db6439");
            addSlab(slabLiteratureContent, PackIconKind.FileCodeOutline, "Literature Summary", "#2097f3", "#00b0f1");
            addSlab(slabSubjectContent, PackIconKind.FileDocumentMultipleOutline, "Subject Materials", "#009b59", "#00a85a");
            addSlab(slabSyllabus, PackIconKind.FileDownloadOutline, "Syllabus", "#364b9c", "#354c9c");
            
            addSlab(slabBeceTheory, PackIconKind.GoodreadsSquare, "Bece Theory", "#364b9c", "#354c9c");
            addSlab(slabWaecTheory, PackIconKind.GoodreadsSquare, "WAEC Theory", "#364b9c", "#354c9c");

            addSlab(slabStudyCoach, PackIconKind.RobotHappy, "Study Coach", "#009b59", "#00a85a");
            addSlab(slabFindTutor, PackIconKind.Chat, "Find a Tutor", "#2097f3", "#00b0f1");
            addSlab(slabPerformanceAnalyzer, PackIconKind.ChartBar, "Performance Analyzer", "#808080", "#3e4093");
            addSlab(slabReadinessChecker, PackIconKind.Speedometer, "Readiness Checker", "#db6538", "#a8442a");
            addSlab(slabProgressReport, PackIconKind.ChartLine, "Progress Report", "#f68634", "#db6538");
            addSlab(slabGames, PackIconKind.Puzzle, "Games", "#808080", "#3e4093");
            addSlab(slabStreaks, PackIconKind.Fire, "Streaks", "#16a085", "#0e6655");
            addSlab(slabStudyPlan, PackIconKind.CalendarCheck, "Study Plan", "#009b59", "#00a85a");
            addSlab(slabBookmarks, PackIconKind.BookmarkMultipleOutline, "My Bookmarks", "#8e44ad", "#6c3483");
            addSlab(slabMistakeReview, PackIconKind.Target, "Mistake Review", "#db6538", "#a8442a");
            addSlab(slabOnlineForum, PackIconKind.MessageTextOutline, "Online Forum", "#2097f3", "#00b0f1");
            addSlab(slabCareerGuidance, PackIconKind.Briefcase, "Career Guidance", "#364b9c", "#354c9c");
        }

        private void addSlab(Grid host, PackIconKind icon, string title, string shadeHex, string colorHex)
        {
            var control = new ItemSlabControl(icon, title,
                                 (Brush)bc.ConvertFromString(shadeHex),
                                 (Brush)bc.ConvertFromString(colorHex));
            // The AutomationId copies the host's x:Name, so UI automation finds each tile under
            // the same name as its host.
            AutomationProperties.SetAutomationId(control, host.Name);
            host.Children.Add(control);
        }

        private void handleExamBodyViews()
        {
            // White-label builds hide the tutor exam tile.
            if (KStrings.IS_WHITE_LABEL == true)
            {
                slabTutorExam.Visibility = Visibility.Collapsed;
            }
            var current = ContentSyncService.getInstance().getActivePackage(PackageService.getInstance().all());
            // examContentIds is null when there is no active package or the package has no
            // exam_contents list.
            var examContentIds = current?.exam_contents?.Select(item => item.id).ToList();

            // The null fallbacks choose a default layout. With no ids, isOnlyTheoreticalContent is
            // true, isOnlyBeceContent is false and isLiteratureContent copies the first flag, so
            // literature tiles show and both theory tiles hide. With ids [2, 5] the three flags
            // are false, true and true.
            var isOnlyTheoreticalContent = examContentIds?.Contains(1) ?? true;
            var isOnlyBeceContent = examContentIds?.Contains(2) ?? false;
            var isLiteratureContent = examContentIds?.Contains(5) ?? isOnlyTheoreticalContent;
            // The practice slab always shows.
            slabPraticeQuestions.Visibility = Visibility.Visible;

            slabPraticeLiteratureQuestions.Visibility = isLiteratureContent ? Visibility.Visible : Visibility.Collapsed;
            slabLiteratureContent.Visibility = isLiteratureContent ? Visibility.Visible : Visibility.Collapsed;

            // Both theory tiles need has_theory to be true. With ids [2, 5], WAEC Theory shows and
            // Bece Theory hides because isOnlyBeceContent is true.
            slabWaecTheory.Visibility = (current?.has_theory == true && !isOnlyTheoreticalContent) ? Visibility.Visible : Visibility.Collapsed;
            slabBeceTheory.Visibility = (current?.has_theory == true && !isOnlyBeceContent && !isOnlyTheoreticalContent) ? Visibility.Visible : Visibility.Collapsed;
            // Hidden, unlike Collapsed, keeps the challenge control's space, so the button beside
            // it does not move.
            utmeChallengeBtn.Visibility = isOnlyTheoreticalContent ? Visibility.Visible : Visibility.Hidden;
            slabFindTutor.Visibility = KStrings.IS_WHITE_LABEL ? Visibility.Collapsed : Visibility.Visible;
            // Career guidance and the forum also depend on partner switches in KStrings; the forum
            // hides whenever isOnlyBeceContent is true.
            slabCareerGuidance.Visibility = isOnlyTheoreticalContent && Util.KStrings.PARTNER_SHOW_CAREER_GUIDE ? Visibility.Visible : Visibility.Collapsed;
            slabOnlineForum.Visibility = !isOnlyBeceContent && Util.KStrings.PARTNER_SHOW_FORUM ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows one card per package the active one is related to.
        /// </summary>
        private void renderRelatedPackages()
        {
            // Clearing first keeps repeated refreshes from adding duplicate cards.
            relatedPackagesPanel.Children.Clear();
            var allPackages = PackageService.getInstance().all();
            // When the package list is empty, the default packages are used both for the active
            // lookup and for the id matching below.
            if (allPackages.Count == 0) allPackages = PackageService.getDefaultPackages(); // not synced yet - still useful on first launch
            var current = ContentSyncService.getInstance().getActivePackage(allPackages);
            var related = current?.related_packages;
            // With no active package or no related entries, the whole section collapses, header
            // included.
            if (related == null || related.Count == 0)
            {
                relatedPackagesSection.Visibility = Visibility.Collapsed;
                return;
            }

            relatedPackagesSection.Visibility = Visibility.Visible;
            foreach (var relatedPackage in related)
            {
                // A related package that is missing from the local list gets a null fullPackage,
                // and its card is built in the not-available state.
                var fullPackage = allPackages.FirstOrDefault(p => p.id == relatedPackage.id);
                relatedPackagesPanel.Children.Add(buildRelatedPackageCard(relatedPackage, fullPackage));
            }
        }

        private Button buildRelatedPackageCard(RelatedPackage relatedPackage, Package fullPackage)
        {
            var button = new Button
            {
                Style = (Style)Application.Current.Resources["CardButtonStyle"],
                Width = 210,
                Margin = new Thickness(0, 0, 12, 12),
                Cursor = Cursors.Hand,
                Padding = new Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
            };
            // The automation name, id and help text vary with availability, so assistive tools can
            // tell whether the package can be opened.
            AutomationProperties.SetName(button, "Switch to " + relatedPackage.display_name);
            AutomationProperties.SetAutomationId(button, "relatedPackage_" + relatedPackage.identifier);
            AutomationProperties.SetHelpText(button, fullPackage != null ? "Open package content and setup for " + relatedPackage.display_name : relatedPackage.display_name + " is not available offline yet");

            var card = new Border
            {
                Padding = new Thickness(16),
                CornerRadius = (CornerRadius)Application.Current.Resources["CardRadius"],
                BorderThickness = new Thickness(1),
                Background = (Brush)Application.Current.Resources["PageBackgroundBrush"],
                BorderBrush = (Brush)Application.Current.Resources["OutlineVariantBrush"],
            };

            var stack = new StackPanel();
            var badge = new Border
            {
                Width = 40,
                Height = 40,
                CornerRadius = new CornerRadius(10),
                Background = new SolidColorBrush((Color)Application.Current.Resources["Primary500"]) { Opacity = 0.12 },
            };
            var image = new Image
            {
                Stretch = System.Windows.Media.Stretch.Uniform,
                Margin = new Thickness(8),
            };
            try
            {
                // Logos starting with "http" (https included) load from that address. Anything
                // else, including null or empty, uses the bundled file for the identifier. Any
                // exception while building the Uri or image falls back to the blank logo.
                var logoSource = !string.IsNullOrEmpty(relatedPackage.logo) && relatedPackage.logo.StartsWith("http")
                    ? new Uri(relatedPackage.logo, UriKind.Absolute)
                    : new Uri("pack://application:,,,/" + bundledLogoPathFor(relatedPackage.identifier), UriKind.Absolute);
                image.Source = new BitmapImage(logoSource);
            }
            catch
            {
                image.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/images/exam_body/blank_logo.png", UriKind.Absolute));
            }
            badge.Child = image;

            stack.Children.Add(badge);
            stack.Children.Add(new TextBlock
            {
                Text = relatedPackage.display_name,
                FontWeight = FontWeights.Bold,
                FontSize = 14,
                Margin = new Thickness(0, 12, 0, 4),
                TextWrapping = TextWrapping.Wrap,
            });
            stack.Children.Add(new TextBlock
            {
                Text = fullPackage != null ? "Tap to set up" : "Tap for details",
                FontSize = 12,
                Foreground = (Brush)Application.Current.Resources["OnSurfaceVariantBrush"],
            });

            card.Child = stack;
            button.Content = card;
            // The handler captures the objects from this render; a refresh rebuilds the cards with
            // current data.
            button.Click += (s, e) => switchToRelatedPackage(relatedPackage, fullPackage);
            return button;
        }

        /// <summary>
        /// Bundled logo path for a package identifier, used when the package has no remote
        /// <c>logo</c>.
        /// </summary>
        internal static string bundledLogoPathFor(string identifier)
        {
            // Single-letter identifiers map to bundled files. "W" and "B" share one image, and any
            // other value, including null, falls through to the blank logo.
            switch (identifier)
            {
                case "U": return "Assets/images/exam_body/jamb.png";
                case "W": return "Assets/images/exam_body/waec.png";
                case "N": return "Assets/images/exam_body/ncee.png";
                case "B": return "Assets/images/exam_body/waec.png";
                case "P": return "Assets/images/exam_body/post_utme.jpg";
                default: return "Assets/images/exam_body/blank_logo.png";
            }
        }

        // Only packages that are already available locally can be opened here.
        private void switchToRelatedPackage(RelatedPackage relatedPackage, Package fullPackage)
        {
            // Unavailable packages show a toast for statusMessageDurationMs instead of navigating.
            if (fullPackage == null)
            {
                ToastService.show(relatedPackage.display_name + " isn't available offline yet - reconnect and try again.", ToastType.Info, statusMessageDurationMs);
                return;
            }

            AppNavigationService.getInstance()?.navigateTo(new ShowPackageContentPage(fullPackage), false);
        }

        /// <summary>
        /// Shows a message in the status banner for a few seconds
        /// </summary>
        public void showStatus(string message)
        {
            // Null, empty or whitespace messages are ignored and leave any current banner
            // untouched.
            if (string.IsNullOrWhiteSpace(message)) return;
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
            if (statusBannerTimer == null)
            {
                statusBannerTimer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(statusMessageDurationMs),
                };
                // The Tick handler is attached only when the timer is created, so repeated calls
                // do not add handlers.
                statusBannerTimer.Tick += (sender, args) =>
                {
                    statusBannerTimer.Stop();
                    statusBanner.Visibility = Visibility.Collapsed;
                    tbStatus.Text = string.Empty;
                };
            }
            // Stop then Start restarts the countdown. A second message arriving at 2 seconds
            // replaces the text and keeps the banner for a full 3.5 seconds from that point.
            statusBannerTimer.Stop();
            statusBannerTimer.Start();
        }

        private void setSlabVisibility(IEnumerable<string> slabNames, Visibility visibility)
        {
            foreach (var name in slabNames)
            {
                // FindName searches the window's name scope; names that are missing or not
                // UIElements are skipped.
                if (FindName(name) is UIElement slab)
                {
                    slab.Visibility = visibility;
                }
            }
        }

        /// <summary>
        /// Opens practice type selection for the active package
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void slabPraticeQuestions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // An open ExamPage blocks new practice with a banner instead of a navigation.
            if (Helpers.IsPageOpen<ExamPage>())
            {
                showStatus("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }
            else
            {
                var allPackages = PackageService.getInstance().all();
                var current = ContentSyncService.getInstance().getActivePackage(allPackages);
                // topic_mapped defaults to true when there is no active package.
                AppNavigationService.getInstance()?.navigateTo(new SelectPracticeTypePage(ExamSession.getModeFromActiveProduct(), current?.topic_mapped ?? true, false), true);
            }
        }

        private void slabPraticeLiteratureQuestions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Helpers.IsPageOpen<ExamPage>())
            {
                showStatus("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }

            // Reads the courses of a fixed literature content set. If none are found, a banner
            // shows instead of an empty subject list.
            var fileReader = new FileReader("JAMB Literature");
            var courses = fileReader.getCourses();
            if (courses.Count == 0)
            {
                showStatus("No Literature subjects are available. Download the Literature content and try again.");
                return;
            }

            ObservableCollection<SummarySubject> subjects = new ObservableCollection<SummarySubject>(
                courses.Select(course => new SummarySubject
                {
                    id = course.id,
                    title = course.course_code,
                    data = course
                }));

            // Two steps: the subject page calls back with the chosen item, whose data holds the
            // Course, and that course code starts a PrepareExamPage.
            AppNavigationService.getInstance()?.navigateTo(new SummarySubjectSelectPage(subjects, "Literature Practice - Select a Subject", selected =>
            {
                var course = (Course)selected.data;
                AppNavigationService.getInstance()?.navigateTo(new PrepareExamPage("JAMB Literature", new[] { course.course_code }), true);
            }), false);
        }

        private void slabPraticeTLCQuestions_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Helpers.IsPageOpen<ExamPage>())
            {
                showStatus("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }
            else
            {
                // Uses a fixed content name and one fixed topic label, not the active package.
                AppNavigationService.getInstance()?.navigateTo(new PrepareExamPage("JAMB", new[] { "Wounds to Wings" }), true);
            }
        }

        private void slabLiteratureContent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FileReader fileReader = new FileReader("JAMB Literature");
            var literatureCourses = fileReader.getCourses();
            var subjects = new ObservableCollection<SummarySubject>();
            foreach (var course in literatureCourses)
            {
                // Each entry carries the course syllabus as its content, and no loader is passed,
                // so the text comes from local data only.
                subjects.Add(new SummarySubject
                {
                    title = course.course_code,
                    id = course.id,
                    data = course,
                    content = course.syllabus,
                });
            }
            AppNavigationService.getInstance()?.navigateTo(new SummarySubjectDisplayFrame(subjects, "Literature Content","", null), false);
        }


        private void slabSyllabus_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FileReader fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
            var courses = fileReader.getCourses();
            var current = ContentSyncService.getInstance().getActivePackage(PackageService.getInstance().all());
            // The title falls back to "UTME" with no active package, giving for example "UTME
            // Syllabus".
            var packageTitle = (current?.display_name ?? "UTME");
            if (courses.Count == 0)
            {
                showStatus("No content found");
                return;
            }
            ObservableCollection<SummarySubject> subjects = new ObservableCollection<SummarySubject>();
            foreach (var course in courses)
            {
                subjects.Add(new SummarySubject
                {
                    title = course.course_code,
                    id = course.id,
                    data = course
                });
            }
            // Passing fetchSyllabusLive makes the display frame load each course's syllabus from
            // the server rather than from local data.
            AppNavigationService.getInstance()?.navigateTo(new SummarySubjectDisplayFrame(subjects, packageTitle + " Syllabus", "", fetchSyllabusLive), false);
        }

        /// <summary>
        /// Fetches the syllabus of the tapped course from the server; an empty result falls
        /// back to a "No Record Found" preview.
        /// </summary>
        private static async Task<string> fetchSyllabusLive(SummarySubject subject)
        {
            // A null response or a blank syllabus yields the "No Record Found" text.
            var fetched = await NetworkClient.get<Course>(Util.KStrings.urlShowCourse(((Course)subject.data).id), null);
            return string.IsNullOrWhiteSpace(fetched?.syllabus) ? "No Record Found" : fetched.syllabus;
        }

        /// <summary>
        /// Study content is read from each course's own topic file, so no network round-trip
        /// is needed here.
        /// </summary>
        private void slabSubjectContent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FileReader fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
            var courses = fileReader.getCourses();
            ObservableCollection<SummarySubject> subjects = new ObservableCollection<SummarySubject>();
            foreach (var course in courses)
            {
                subjects.Add(new SummarySubject
                {
                    title = course.course_code,
                    id = course.id,
                    data = course
                });
            }
            // The callback reuses the same fileReader, so topics are read from the content set the
            // subject list came from.
            AppNavigationService.getInstance()?.navigateTo(new SummarySubjectSelectPage(subjects, "Study Materials", selected =>
            {
                var course = (Course)selected.data;
                var topics = fileReader.readCourseTopicFile(course.id);
                // Drops topics whose content is null, empty or whitespace; for null content the
                // lifted comparison null > 0 is false. If nothing remains, the banner shows and no
                // topic list opens.
                topics = topics.Where(item => item.content?.Trim().Length > 0).ToList();
                if (topics.Count == 0)
                {
                    showStatus("No content found");
                    return;
                }
                ObservableCollection<SummarySubject> topicSubjects = new ObservableCollection<SummarySubject>();
                foreach (var topic in topics)
                {
                    topicSubjects.Add(new SummarySubject
                    {
                        title = topic.title,
                        id = topic.id,
                        data = topic,
                        content = topic.content
                    });
                }
                AppNavigationService.getInstance()?.navigateTo(new SummarySubjectDisplayFrame(topicSubjects, "Study Materials", "", null), false);
            }), false);
        }

        private void slabTLCContent_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Uses a fixed content set and course id; prepareListFromTopics builds the display
            // list from the topics as read.
            FileReader fileReader = new FileReader("JAMB");
            var topics = fileReader.readCourseTopicFile(335);
            AppNavigationService.getInstance()?.navigateTo(new SummarySubjectDisplayFrame(SummarySubject.prepareListFromTopics(topics), $"Wounds to Wings", "JAMB", null), false);
        }

        /// <summary>
        /// Handle feedback modal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_feedback_Click(object sender, RoutedEventArgs e)
        {
            Helpers.ShowOwnedDialog(new FeedbackDialog());
        }


        /// <summary>
        /// Copy product key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void event_copyProductKey(object sender, RoutedEventArgs e)
        {
            // Only reachable while the activation box is visible, that is, before activation. The
            // banner repeats the copied key.
            Clipboard.SetText(this.productKey);
            showStatus("Product key " + this.productKey + " copied to clipboard");
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link in the system's default handler; Handled stops the hyperlink from
            // attempting its own navigation.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void slabBeceTheory_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            showTheoryQuestions("BECE Theory");
        }
        private void slabWaecTheory_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            showTheoryQuestions("WAEC Theory");
        }

        private void showTheoryQuestions(string title)
        {
            if (Helpers.IsPageOpen<ExamPage>())
            {
                showStatus("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }
            // Both theory tiles open the same practice type page with both flags set to true.
            AppNavigationService.getInstance()?.navigateTo(new SelectPracticeTypePage(ExamSession.getModeFromActiveProduct(), true, true), true);
        }

        private void slabTutorExam_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Tutor exams start from an event code entered in a dialog.
            Helpers.ShowOwnedDialog(new EnterEventCodeDialog());
        }

        private void slabFlashCardPractice_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
            var setup = FlashCardSetupDialog.show(fileReader);
            // A null result from the setup dialog means the setup was not confirmed, so nothing
            // starts.
            if (setup == null) return;
            DalveRix.Action.StartFlashCardPractice.run(fileReader, setup.selectedCourse, setup.selectedSession, setup.selectedCount);
        }

        private void startTopicPracticeExam(FileReader fileReader, Course selectedCourse, Classification preselectedClass)
        {
            // An empty topic list stops with a banner. Otherwise the selection page's callback
            // collects the ids of the selected topics and starts practice with them.
            var topics = fileReader.readCourseTopicFile(selectedCourse.id);
            if (topics.Count == 0)
            {
                showStatus("No topics found for this subject");
                return;
            }
            AppNavigationService.getInstance()?.navigateTo(new PracticeTopicSelectPage(fileReader, selectedCourse, topics, preselectedClass, topicPage =>
            {
                var selectedTopicIds = topicPage.topicList.Where(t => t.selected).Select(t => t.id).ToArray();
                DalveRix.Action.StartTopicPractice.run(fileReader, selectedCourse, topics, selectedTopicIds, 0, false);
            }), true);
        }

        private void slabFindTutor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Tool tiles navigate with false as the second argument, while the exam-starting tiles
            // pass true; none of them check for an open ExamPage.
            AppNavigationService.getInstance()?.navigateTo(new SelectTutorTypeDialog(), false);
        }

        private void slabPerformanceAnalyzer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new PerformanceAnalysisDialog(), false);
        }

        private void slabReadinessChecker_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new ReadinessDialog(), false);
        }

        private void slabProgressReport_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new ProgressReportDialog(), false);
        }

        private void slabGames_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new GamesDialog(), false);
        }

        private void slabStreaks_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Streaks require activation; otherwise the activation prompt opens instead.
            if (!ActivationLogic.getInstance().isActivated)
            {
                Helpers.ShowOwnedDialog(new ActivationPrompt());
                return;
            }

            AppNavigationService.getInstance()?.navigateTo(new StreaksDialog(), false);
        }

        private void slabStudyPlan_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new StudyPlanDialog(), false);
        }

        private void slabStudyCoach_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new StudyCoachDialog(), false);
        }

        private void slabBookmarks_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new BookmarksDialog(), false);
        }

        private void slabMistakeReview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mistake review starts through its action class rather than through a page navigation
            // here.
            DalveRix.Action.StartMistakeReview.run();
        }
        private void slabOnlineForum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new ForumDialog(), false);
        }

        private void slabCareerGuidance_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new CareerGuidanceDialog(), false);
        }

        private void YoutubeCard_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // Opens the configured video page address in the system's default handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(KStrings.YOUTUBE_PAGE) { UseShellExecute = true });
        }

        
    }
}
