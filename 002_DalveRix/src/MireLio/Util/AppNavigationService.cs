/*
 * Drives a single WPF Frame that shows pages in place of a home view, and arranges the frame, side
 * drawer and top menu around it. init must run before getInstance returns anything but null.
 * fullBleedStack holds one full-bleed flag per page entry: navigateTo pushes, goBack and
 * pruneReplacedEntry pop, goHome clears, and the top flag decides the layout after each move.
 * frame_Navigating cancels journal moves it did not start and sends Back through goBack, so exit
 * prompts and the flag stack stay matched to the journal.
 */
using DalveRix.UserControls.Result;
using DalveRix.UserControls.Shared;
using DalveRix.Views;
using DalveRix.Views.Dialogs;
using DalveRix.Views.Pages;
using DalveRix.Views.Pages.OnlineEvents;
using MireLio.Views;
using MireLio.Views.Games;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace MireLio.Util {
    public class AppNavigationService {
        /// <summary>
        /// Matched by exact runtime type, so a subclass of a listed page does not get the sidebar.
        /// </summary>
        public static readonly HashSet<Type> SidebarVisiblePageTypes = new HashSet<Type>() {
                    typeof(ResultHistory),
                    typeof(UserProfilesDialog),
                    typeof(ForumDialog),
                    typeof(ForumThreadDialog),
                    typeof(CareerGuidanceDialog),
                    typeof(SchoolFinderDialog),
                    typeof(DepartmentGuidanceDialog),
                    typeof(GamesDialog),
                    typeof(WordChallengeWindow),
                    typeof(MathsSprintWindow),
                    typeof(SpeedChallengeWindow),
                    typeof(ListChallengeEventsDialog),
                    typeof(ChallengeLeaderboardDialog),
                    typeof(SelectTutorTypeDialog),
                    typeof(TutorialCentersDialog),
                    typeof(ReadinessDialog),
                    typeof(TheoryResultsDialog),
                    typeof(OrganizerEventsPage),
                    typeof(PerformanceAnalysisDialog),
                    typeof(ProgressReportDialog),
                    typeof(BookmarksDialog),
                    typeof(NotificationsDialog),
                    typeof(ContentManagerDialog),
                    typeof(QuestionSearchPage),
                    typeof(SearchQuestionPreviewPage),
                    typeof(ContactUsPage),
                    typeof(AboutPage),
                    typeof(TermsAndConditionsPage),
                    typeof(SelectPracticeTypePage),
                    typeof(MistakeReviewStatusPage),
                    typeof(TopicSelectPage),
                    typeof(FlashCardWindow),
                    typeof(StudyPlanDialog),
                    typeof(StudyCoachDialog),
                    typeof(StreaksDialog),
        };

        private static AppNavigationService instance;

        private readonly Frame frame;
        private readonly UIElement homeContent;
        private readonly UIElement sideDrawer;
        private readonly UIElement topMenu;
        /// <summary>
        /// True only while goBack calls frame.GoBack, which lets frame_Navigating pass that one
        /// journal move.
        /// </summary>
        private bool allowJournalNavigation;
        /// <summary>
        /// Runs parallel to the frame's back journal; its top entry belongs to the page currently
        /// shown.
        /// </summary>
        private readonly Stack<bool> fullBleedStack = new Stack<bool>();
        private Action onHomeShown;
        private Action<bool> onFullBleedChanged;
        /// <summary>
        /// Last full-bleed state reported, so onFullBleedChanged fires only when the state changes.
        /// </summary>
        private bool isTrueFullScreen;

        private AppNavigationService(Frame frame, UIElement homeContent, UIElement sideDrawer, UIElement topMenu) {
            this.frame = frame;
            this.homeContent = homeContent;
            this.sideDrawer = sideDrawer;
            this.topMenu = topMenu;
            this.frame.Navigating += frame_Navigating;
        }

        public static void init(Frame frame, UIElement homeContent, UIElement sideDrawer, UIElement topMenu) {
            instance = new AppNavigationService(frame, homeContent, sideDrawer, topMenu);
        }

        public static AppNavigationService getInstance() {
            return instance;
        }

        /// <summary>
        /// Null when the frame shows nothing, as after goHome.
        /// </summary>
        public Type currentPageType => frame.Content?.GetType();

        public void setOnHomeShown(Action callback) {
            onHomeShown = callback;
        }

        /// <summary>Register a callback invoked whenever the frame enters or leaves full-bleed mode.</summary>
        public void setOnFullBleedChanged(Action<bool> callback) {
            onFullBleedChanged = callback;
        }

        public void navigateTo(Page page, bool fullBleed = false) {
            // The header is added before navigation so the page renders with it; full-bleed mode
            // is then decided by the page's type name alone.
            addGenericHeaderIfNeeded(page);
            // A frame passes no inherited values to its pages, so each page takes the theme's text
            // colour itself, as the main window does.
            page?.SetResourceReference(Page.ForegroundProperty, "MaterialDesignBody");
            fullBleed = isImmersivePage(page);
            homeContent.Visibility = Visibility.Collapsed;
            frame.Visibility = Visibility.Visible;

            // Each navigateTo adds exactly one flag, which goBack later pops for this same page.
            fullBleedStack.Push(fullBleed);
            frame.Navigate(page);
            applyFullBleed(fullBleed, page);
        }

        /// <summary>
        /// Runs navigateForward so the new page takes the current page's place in history: the
        /// first Navigated event after it removes the previous back entry and its flag. If that has
        /// not happened by the time the dispatcher reaches Background priority, the handler is
        /// detached unused. The handled flag ensures only one of the two paths acts.
        /// </summary>
        public void replaceSelf(Action navigateForward) {
            var handled = false;
            NavigatedEventHandler handler = null;

            handler = (sender, e) => {
                if (handled)
                    return;
                handled = true;
                frame.Navigated -= handler;
                pruneReplacedEntry();
            };

            frame.Navigated += handler;
            navigateForward?.Invoke();

            frame.Dispatcher.BeginInvoke(new Action(() => {
                if (handled)
                    return;
                handled = true;
                frame.Navigated -= handler;
            }), DispatcherPriority.Background);
        }

        private void pruneReplacedEntry() {
            if (!frame.CanGoBack)
                return;

            // Example: after showing X, then A, then B from A, the stack from bottom to top is
            // [false, true, false]; removing A's journal entry pops B's flag, drops A's true and
            // pushes B's flag back, leaving [false, false].
            frame.RemoveBackEntry();
            // With one flag or fewer there is no entry below the current page to drop.
            if (fullBleedStack.Count > 1) {
                var current = fullBleedStack.Pop();
                fullBleedStack.Pop();
                fullBleedStack.Push(current);
            }
        }

        /// <summary>
        /// Compared by simple type name, so a class with one of these names in any namespace counts
        /// as immersive.
        /// </summary>
        private bool isImmersivePage(Page page) {
            if (page == null)
                return false;
            var typeName = page.GetType().Name;
            return typeName == "ExamPage" ||
                typeName == "TheoryExamWindow" ||
                typeName == "SubjectResultDetailPage";
        }

        /// <summary>
        /// Wraps the page's content in a two-row grid: an auto-height header row above a star row
        /// that fills the rest. Skipped for ExamPage, for empty pages, for pages with a
        /// PageHeaderControl registered as pageHeader, and for content that is not a UIElement.
        /// </summary>
        private void addGenericHeaderIfNeeded(Page page) {
            if (page == null)
                return;
            if (page.GetType().Name == "ExamPage")
                return;
            if (page.Content == null)
                return;
            if (page.FindName("pageHeader") is PageHeaderControl)
                return;
            if (!(page.Content is UIElement originalContent))
                return;

            // The content is detached from the page first, because a WPF element that already has
            // a logical parent cannot be added to another panel.
            page.Content = null;

            var headerGrid = new Grid();
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var header = new PageHeaderControl {
                Title = getPageTitle(page),
                Subtitle = "",
            };

            Grid.SetRow(header, 0);
            Grid.SetRow(originalContent, 1);

            headerGrid.Children.Add(header);
            headerGrid.Children.Add(originalContent);

            page.Content = headerGrid;
        }


        /// <summary>
        /// Uses the page's Title if set. Otherwise it strips a trailing Page, Window or Dialog from
        /// the type name, in that order, so TopicSelectPage gives TopicSelect and GamesDialog gives
        /// Games.
        /// </summary>
        private string getPageTitle(Page page) {
            if (!string.IsNullOrWhiteSpace(page.Title))
                return page.Title;
            var title = page.GetType().Name;
            if (title.EndsWith("Page"))
                title = title.Substring(0, title.Length - 4);
            if (title.EndsWith("Window"))
                title = title.Substring(0, title.Length - 6);
            if (title.EndsWith("Dialog"))
                title = title.Substring(0, title.Length - 6);
            return title;
        }

        /// <summary>
        /// An exam page that confirms exit goes straight home instead of one step back; the other
        /// timed pages only need confirmation before the normal back step.
        /// </summary>
        public void goBack() {
            if (frame.Content is ExamPage examPage) {
                if (!examPage.confirmNavigationExit())
                    return;
                goHome();
                return;
            }

            if (frame.Content is MathsSprintWindow mathsSprintWindow &&
                    !mathsSprintWindow.confirmNavigationExit())
                return;

            if (frame.Content is SpeedChallengeWindow speedChallengeWindow &&
                    !speedChallengeWindow.confirmNavigationExit())
                return;

            if (frame.Content is TheoryExamWindow theoryExamWindow &&
                    !theoryExamWindow.confirmNavigationExit())
                return;

            // Steps back only when a previous page is both on the flag stack and in the journal;
            // otherwise leaving the last page returns to the home view.
            if (fullBleedStack.Count > 1 && frame.CanGoBack) {
                fullBleedStack.Pop();
                // The layout is reapplied once the frame has finished the move, from the flag of
                // the page now on top, or full layout when the stack is empty.
                NavigatedEventHandler onBackNavigated = null;
                onBackNavigated = (sender, e) => {
                    frame.Navigated -= onBackNavigated;
                    applyFullBleed(fullBleedStack.Count > 0 && fullBleedStack.Peek(), e.Content as Page);
                };
                frame.Navigated += onBackNavigated;
                allowJournalNavigation = true;
                try {
                    frame.GoBack();
                } finally {
                    // Reset in finally so a GoBack that throws cannot leave journal navigation
                    // unblocked.
                    allowJournalNavigation = false;
                }
            } else {
                goHome();
            }
        }

        private void frame_Navigating(object sender, NavigatingCancelEventArgs e) {
            // New navigations come from navigateTo and pass; back, forward and refresh moves
            // raised by the frame itself are cancelled.
            if (allowJournalNavigation || e.NavigationMode == NavigationMode.New)
                return;

            e.Cancel = true;
            // Back is re-issued through goBack after the current event finishes, so it gets the
            // same exit prompts and flag handling.
            if (e.NavigationMode == NavigationMode.Back)
                frame.Dispatcher.BeginInvoke(new Action(goBack));
        }

        public void goHome() {
            frame.Visibility = Visibility.Collapsed;
            homeContent.Visibility = Visibility.Visible;

            // The flag stack is emptied along with the journal, so the next navigateTo starts a
            // fresh stack.
            fullBleedStack.Clear();
            applyFullBleed(false, null);

            while (frame.CanGoBack) {
                frame.RemoveBackEntry();
            }
            frame.Content = null;

            while (frame.CanGoBack) {
                frame.RemoveBackEntry();
            }
            onHomeShown?.Invoke();
        }

        private void applyFullBleed(bool fullBleed, Page page) {
            // The home view (null page) always shows the sidebar; any other page needs its type in
            // SidebarVisiblePageTypes.
            var showSidebar = page == null || SidebarVisiblePageTypes.Contains(page.GetType());

            sideDrawer.Visibility = showSidebar ? Visibility.Visible : Visibility.Collapsed;
            topMenu.Visibility = fullBleed ? Visibility.Collapsed : Visibility.Visible;

            if (fullBleed != isTrueFullScreen) {
                isTrueFullScreen = fullBleed;
                onFullBleedChanged?.Invoke(fullBleed);
            }

            // The grid cells assume a parent with two rows and two columns. Full-bleed spans all
            // four cells; otherwise the frame sits in row 1, either in column 1 beside the sidebar
            // or across both columns without it.
            if (fullBleed) {
                Grid.SetRow(frame, 0);
                Grid.SetRowSpan(frame, 2);
                Grid.SetColumn(frame, 0);
                Grid.SetColumnSpan(frame, 2);
            } else {
                Grid.SetRow(frame, 1);
                Grid.SetRowSpan(frame, 1);
                Grid.SetColumn(frame, showSidebar ? 1 : 0);
                Grid.SetColumnSpan(frame, showSidebar ? 1 : 2);
            }
        }
    }
}
