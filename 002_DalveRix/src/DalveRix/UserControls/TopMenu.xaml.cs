/*
 * Builds the application's top menu and keeps it in step with shared state. Each menu click is
 * forwarded to a HomeNavigationActions method. The constructor subscribes to MyEventBus, sets up
 * the activation and package-dependent items, and reads the theme for the dark-mode tick. When the
 * hosting window closes, the control unsubscribes from the bus. An activation event re-runs the
 * activation layout, while refreshForActivePackage is public so callers can re-run it after the
 * active package changes.
 */
using MireLio.Model;
using MireLio.Util;
using MireLio.Util.Theme;
using MireLio.Util.Content;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.UserControls
{
    public partial class TopMenu : UserControl
    {
        public TopMenu()
        {
            // Must run first, because the later steps read and write the named menu items that
            // InitializeComponent creates from the XAML.
            InitializeComponent();
            // The host window isn't known until the control is loaded, so the Closing hook that
            // ends the bus subscription is attached there.
            Loaded += UserControl_Loaded;
            MyEventBus.subscribe(handleEvent);
            toggleActivationMenu();
            refreshForActivePackage();
            // Seeds the checkbox from the current theme so the tick matches the theme already in
            // use.
            menuDarkMode.IsChecked = ThemeService.getInstance().isDark;
        }

        /// <summary>
        /// Shows or hides the Career Guidance and Forum items from the content ids of the active
        /// package, each also gated by a KStrings partner flag.
        /// </summary>
        public void refreshForActivePackage()
        {
            MireLio.Model.Content.Package pkg = ContentSyncService.getInstance().getActivePackage(PackageService.getInstance().all());
            // Null when there is no active package or it has no exam_contents, and the
            // null-conditional chain keeps that case from throwing.
            System.Collections.Generic.List<int> contentIds = pkg?.exam_contents?.Select(item => item.id).ToList();
            // True when contentIds is null or contains 1. For example, with no package the
            // comparison is null != false, which is true.
            bool showCareer = contentIds?.Contains(1) != false;
            // Unlike showCareer, this is false when contentIds is null.
            bool showForum = contentIds != null && contentIds.Contains(2);
            menuCareerGuidance.Visibility = showCareer && KStrings.PARTNER_SHOW_CAREER_GUIDE
                ? Visibility.Visible
                : Visibility.Collapsed;
            // Visible only when showForum is false and the partner flag is set. With ids [1, 2]
            // the item is collapsed, and with ids [1] or no package it is shown when the flag
            // allows.
            menuForum.Visibility = !showForum && KStrings.PARTNER_SHOW_FORUM
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void DarkModeClick(object sender, RoutedEventArgs e)
        {
            // WPF flips IsChecked on a checkable MenuItem before raising Click, so the value
            // passed here is the new state.
            HomeNavigationActions.toggleDarkMode(menuDarkMode.IsChecked);
        }

        /// <summary>
        /// Swaps the activation items: once activated, Copy Activation Code is shown and Activate
        /// App is hidden, and the reverse before activation. The underscore in each header marks
        /// the Alt access key.
        /// </summary>
        private void toggleActivationMenu()
        {
            if (ActivationLogic.getInstance().isActivated)
            {
                copyActivationCode.Visibility = Visibility.Visible;
                btnActivateApp.Visibility = Visibility.Collapsed;
                menuActivateHeader.Header = "_Options";
            }
            else
            {
                copyActivationCode.Visibility = Visibility.Collapsed;
                btnActivateApp.Visibility = Visibility.Visible;
                menuActivateHeader.Header = "_Activate";
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Closing += window_Closing;
        }

        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removes the handler added in the constructor, so the bus no longer calls into this
            // control after its window closes.
            MyEventBus.unSubscribe(handleEvent);
        }

        /// <summary>
        /// Each click handler from here to the end of the class only forwards to one
        /// HomeNavigationActions method.
        /// </summary>
        private void SalesPointClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.openSalesPoint();
        }

        private void ResultHistoryClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showResultHistory();
        }

        private void SearchContentClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showQuestionSearch();
        }

        private void MyBookmarksClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showBookmarks();
        }

        private void TheoryResultsClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showTheoryResults();
        }
        private void PerformanceAnalysisClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showPerformanceAnalysis();
        }

        private void MistakeReviewClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showMistakeReview();
        }

        private void StudyPlanClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showStudyPlan();
        }

        private void StudyCoachClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showStudyCoach();
        }

        private void ReadinessCheckClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showReadinessCheck();
        }

        private void ProgressReportClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showProgressReport();
        }

        private void StreaksClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showStreaks();
        }

        private void GamesClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showGames();
        }

        private void FindTutorClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showFindTutor();
        }

        private void ChallengeEventsClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showChallengeEvents();
        }

        private void CareerGuidanceClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showCareerGuidance();
        }

        private void ForumClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showForum();
        }

        private void NotificationsClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showNotifications();
        }

        private void SettingsClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showSettings();
        }

        private void CopyProductKeyClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.copyProductKey();
        }

        private void CopyActivationCodeClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.copyActivationCode();
        }

        private void ActivateAppClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showActivation();
        }

        private void ExitClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.exitApp();
        }

        private void StudentProfilesClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showStudentProfiles();
        }

        private void ManageContentClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showManageContent();
        }

        private void OtherPackagesClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showSelectPackage();
        }

        private void ContactUsClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.openContactUs();
        }

        private void ShareAppClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.shareApp();
        }

        private void PrivacyPolicyClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.openPrivacyPolicy();
        }

        private void AboutClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showAbout();
        }

        private void FacebookClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.openFacebook();
        }

        private void YoutubeChannelClick(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.openYoutubeChannel();
        }

        /// <summary>
        /// Runs for every message on the bus, but only eventId 10 re-runs toggleActivationMenu. All
        /// other ids are ignored.
        /// </summary>
        private void handleEvent(EventMessage eventMessage)
        {
            if (eventMessage.eventId == 10)
            {
                toggleActivationMenu();
            }
        }

    }
}
