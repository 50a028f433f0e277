/*
 * Builds the home side drawer. The constructor fills the header and footer text, decides which
 * package-dependent and activation-dependent entries are visible, sets the theme toggle label, and
 * listens on the event bus until the control unloads. Most click handlers forward to
 * HomeNavigationActions. The home entry also scrolls the main window, and the theme toggle flips
 * the theme and then refreshes its own label. After construction, this file itself re-evaluates
 * only the activation entry (on bus event 10) and the theme label (after a toggle).
 */
using MireLio.Model;
using MireLio.Util;
using MireLio.Util.Content;
using MireLio.Util.Theme;
using MaterialDesignThemes.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace DalveRix.UserControls.Home {
    public partial class SideDrawer : UserControl {
        /// <summary>
        /// The resource lookup is cast straight to string, so a missing key gives null text, while
        /// a non-string resource throws InvalidCastException.
        /// </summary>
        public SideDrawer() {
            InitializeComponent();
            tbAppName.Text = (string)Application.Current.Resources["APP_NAMESPACE"];
            tbWebsite.Text = MireLio.Util.KStrings.WEBSITE;
            tbEmail.Text = MireLio.Util.KStrings.SITE_EMAIL;

            refreshForActivePackage();

            MyEventBus.subscribe(handleEvent);
            // The subscription is paired with removal on Unloaded, so events after unload stop
            // reaching handleEvent through this registration.
            Unloaded += (s, e) => MyEventBus.unSubscribe(handleEvent);

            updateActivationCodeVisibility();
            updateThemeToggleLabel();
        }

        /// <summary>
        /// Shows/hides drawer entries that only make sense for specific packages.
        /// </summary>
        public void refreshForActivePackage() {
            // Picks the active package out of every package PackageService returns; the result may
            // be null, which the null-conditional chain below absorbs.
            var activePackage = ContentSyncService.getInstance().getActivePackage(PackageService.getInstance().all());
            // contentIds is null when there is no active package or it has no exam_contents;
            // otherwise it lists each content id, duplicates included.
            var contentIds = activePackage?.exam_contents?.Select(item => item.id).ToList();

            // The null defaults differ: with no package data the career entry stays eligible
            // (true) and the forum is hidden (false); with ids [2, 5], career is false and forum
            // true.
            bool careerGuidanceEnabled = contentIds?.Contains(1) ?? true;
            bool forumEnabled = contentIds?.Contains(2) ?? false;

            // Each entry needs both the package check and its KStrings partner switch; Collapsed
            // removes it from the stack so the entries below close up.
            btnCareerGuide.Visibility = careerGuidanceEnabled && KStrings.PARTNER_SHOW_CAREER_GUIDE ? Visibility.Visible : Visibility.Collapsed;
            btnForum.Visibility = forumEnabled && KStrings.PARTNER_SHOW_FORUM ? Visibility.Visible : Visibility.Collapsed;
            // The == true comparison maps a null package, and any has_theory value other than
            // true, to Collapsed.
            btnTheoryResults.Visibility = activePackage?.has_theory == true ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Copy Activation Code appears only while ActivationLogic reports activation; handleEvent
        /// reruns this.
        /// </summary>
        private void updateActivationCodeVisibility() {
            bool isActivated = ActivationLogic.getInstance().isActivated;
            btnActivationCode.Visibility = isActivated ? Visibility.Visible : Visibility.Collapsed;
        }

        private void updateThemeToggleLabel()
        {
            // Label and icon describe the mode the toggle will switch to,
            // not the current state: a moon while in light mode, a sun
            // while in dark mode.
            bool dark = ThemeService.getInstance().isDark;
            tbThemeToggle.Text = dark ? "Light Mode" : "Dark Mode";
            themeToggleIcon.Kind = dark ? PackIconKind.WhiteBalanceSunny : PackIconKind.WeatherNight;
            // Copies the label into the button's automation name so assistive tools announce the
            // same action the text shows.
            AutomationProperties.SetName(btnThemeToggle, tbThemeToggle.Text);
        }

        private void handleEvent(EventMessage eventMessage) {
            // Every event id except 10 is ignored, and 10 re-reads only the activation state; the
            // other entries are not touched here.
            if (eventMessage.eventId == 10) {
                updateActivationCodeVisibility();
            }
        }

        // Go home and scroll the root ScrollViewer back to the top.
        private void btnHome_Click(object sender, RoutedEventArgs e) {
            // Both steps tolerate nulls: with no navigation service, no window, or no ScrollViewer
            // named mainScroll, that step is skipped.
            AppNavigationService.getInstance()?.goHome();
            (Window.GetWindow(this)?.FindName("mainScroll") as ScrollViewer)?.ScrollToHome();
        }

        /// <summary>
        /// Every handler from here through btnAbout_Click forwards to one argument-free
        /// HomeNavigationActions member and does nothing else.
        /// </summary>
        private void btnOtherPackages_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showSelectPackage();
        }

        private void btnStudentProfiles_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showStudentProfiles();
        }

        private void btnMyEvents_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showOrganizerEvents();
        }

        private void btnProductKey_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.copyProductKey();
        }

        private void btnActivationCode_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.copyActivationCode();
        }

        private void btnForum_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showForum();
        }

        private void btnCareerGuide_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showCareerGuidance();
        }

        private void btnGames_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showGames();
        }

        private void btnChallengeEvents_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showChallengeEvents();
        }

        private void btnFindTutor_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showFindTutor();
        }

        private void btnReadiness_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showReadinessCheck();
        }

        private void btnFeedback_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showFeedback();
        }

        private void btnSavedResults_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showResultHistory();
        }

        private void btnSearchContent_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showQuestionSearch();
        }

        private void btnTheoryResults_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showTheoryResults();
        }

        private void btnAnalyzePerformance_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showPerformanceAnalysis();
        }

        private void btnProgressReport_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showProgressReport();
        }

        private void btnBookmarks_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showBookmarks();
        }

        private void btnNotifications_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showNotifications();
        }

        private void btnContactUs_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.openContactUs();
        }

        private void btnChatUs_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.openChat();
        }

        private void btnShare_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.shareApp();
        }

        private void btnPrivacy_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.openPrivacyPolicy();
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e) {
            HomeNavigationActions.showAbout();
        }

        private void btnThemeToggle_Click(object sender, RoutedEventArgs e) {
            // Requests the opposite of the current theme; the label refresh follows so it reads
            // isDark after toggleDarkMode has run.
            HomeNavigationActions.toggleDarkMode(!ThemeService.getInstance().isDark);
            updateThemeToggleLabel();
        }
    }
}
