/*
 * Shows the ranked results of one event one page at a time, next to a comments tab handled by a
 * separate control. load fetches up to 100 entries for the chosen page, tags rows matching the
 * active profile, and then updates the page summary and the Previous and Next buttons. currentPage
 * holds the last page that loaded: until one exists, a failure replaces the list with the error
 * state, and after that the shown rows stay with an inline error below them. Refresh acts on
 * whichever tab is checked, and the comments control reports its count back so the tab label can
 * show it.
 */
using DalveRix.Model.http;
using DalveRix.UserControls.Challenge;
using DalveRix.UserControls.Shared;
using MireLio.Model;
using MireLio.Util;
using MireLio.Util.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class ChallengeLeaderboardDialog : Page
    {
        private readonly Event eventObj;
        private const int PageSize = 100;
        /// <summary>
        /// Null until the first successful load; failed loads leave it unchanged, so Refresh and
        /// paging carry on from the page still on screen.
        /// </summary>
        private PaginatedData<ChallengeLeaderboardEntry> currentPage;
        /// <summary>
        /// Set for the whole of a load, including its error paths, so a second request made
        /// meanwhile is ignored.
        /// </summary>
        private bool isLoading;

        public ChallengeLeaderboardDialog(Event eventObj)
        {
            this.eventObj = eventObj;
            InitializeComponent();
            pageHeader.Title = "Leaderboard - " + eventObj.title;

            commentsTab.setEvent(eventObj);
            // The tab label follows the control's count; for example, a count of 12 reads
            // "Comments (12)".
            commentsTab.commentCountChanged += (int count) =>
            {
                tbCommentsTab.Text = $"Comments ({count})";
            };

            // Not awaited, so the page is shown in its loading state while the first page is
            // fetched.
            load();
        }

        /// <summary>
        /// A null radio button or a null IsChecked both count as the leaderboard tab.
        /// </summary>
        private bool isCommentsTabActive => tabComments?.IsChecked == true;

        private void Tab_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the page is still loading, before the tab panels are connected.
            if (commentsTab == null || leaderboardTab == null) return;

            var showingComments = isCommentsTabActive;
            commentsTab.Visibility = showingComments ? Visibility.Visible : Visibility.Collapsed;
            leaderboardTab.Visibility = showingComments ? Visibility.Collapsed : Visibility.Visible;

            // The tooltip and the automation name both follow the checked tab, so assistive tools
            // announce what Refresh will reload.
            var refreshLabel = showingComments ? "Refresh comments" : "Refresh leaderboard";
            btnRefresh.ToolTip = refreshLabel;
            System.Windows.Automation.AutomationProperties.SetName(btnRefresh, refreshLabel);

            if (showingComments)
                commentsTab.activate();
        }

        private async Task load(int? requestedPage = null)
        {
            if (isLoading) return;
            isLoading = true;

            // Page choice falls back in order: an explicit request, then the page on screen, then
            // 1. The first load gives 1, and a refresh while on page 3 gives 3.
            var page = requestedPage ?? currentPage?.current_page ?? 1;
            btnRefresh.IsEnabled = false;
            btnPrevious.IsEnabled = false;
            btnNext.IsEnabled = false;

            // The full loading state appears only before any page has loaded; later loads keep the
            // current rows visible while fetching.
            if (currentPage == null)
            {
                lbEntries.Visibility = Visibility.Collapsed;
                asyncState.Visibility = Visibility.Visible;
                asyncState.show(AsyncStateType.Loading);
            }

            try
            {
                // A successful result with no page is handled as a failure, with the service
                // message shown when there is one.
                var result = await ChallengeEventService.leaderboard(eventObj.id, page, PageSize);
                if (!result.isSuccessful || result.page == null)
                {
                    tbLoadError.Text = result.message ?? "Unable to load leaderboard. Check your connection and try again.";
                    tbLoadError.Visibility = Visibility.Visible;
                    if (currentPage == null)
                    {
                        asyncState.Visibility = Visibility.Visible;
                        asyncState.show(AsyncStateType.Error, null, tbLoadError.Text);
                    }
                    // Returning inside try still runs finally, which clears isLoading and restores
                    // the buttons.
                    return;
                }

                currentPage = result.page;
                var profile = ActiveUserService.getInstance().getActiveProfile();
                var rows = new List<LeaderboardRow>();
                foreach (var entry in currentPage.data)
                {
                    // An entry is tagged as the user when its display name equals either the
                    // profile username or the profile name, so every entry matching one of them is
                    // tagged.
                    var isCurrentUser = entry.displayName == profile.username
                        || entry.displayName == profile.name;
                    rows.Add(new LeaderboardRow { entry = entry, isCurrentUser = isCurrentUser });
                }

                lbEntries.ItemsSource = rows;
                lbEntries.Visibility = rows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                asyncState.Visibility = rows.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
                if (rows.Count == 0)
                    asyncState.show(AsyncStateType.Empty, null, "No results yet for this challenge.");
                // Clears an error left by an earlier failed load once a page succeeds.
                tbLoadError.Visibility = Visibility.Collapsed;
                updatePaginationSummary();
            }
            catch
            {
                tbLoadError.Text = "Unable to load leaderboard. Check your connection and try again.";
                tbLoadError.Visibility = Visibility.Visible;
                if (currentPage == null)
                {
                    asyncState.Visibility = Visibility.Visible;
                    asyncState.show(AsyncStateType.Error, null, tbLoadError.Text);
                }
            }
            finally
            {
                isLoading = false;
                btnRefresh.IsEnabled = true;
                // Previous is enabled only above page 1, and Next only below last_page. Page 2 of
                // 5 enables both, page 5 of 5 only Previous, and with no page loaded neither is
                // enabled.
                btnPrevious.IsEnabled = currentPage != null && currentPage.current_page > 1;
                btnNext.IsEnabled = currentPage != null && currentPage.current_page < currentPage.last_page;
            }
        }

        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // On the comments tab the click goes to the comments control instead, and it is
            // ignored while that control is already loading.
            if (isCommentsTabActive)
            {
                if (commentsTab.isLoading) return;
                btnRefresh.IsEnabled = false;
                try
                {
                    await commentsTab.refresh();
                }
                finally
                {
                    btnRefresh.IsEnabled = true;
                }
                return;
            }

            await load(currentPage?.current_page ?? 1);
        }

        private async void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // currentPage is set here, because finally enables Previous and Next only when a page
            // exists.
            await load(currentPage.current_page - 1);
        }

        private async void btnNext_Click(object sender, RoutedEventArgs e)
        {
            await load(currentPage.current_page + 1);
        }

        private void updatePaginationSummary()
        {
            // Missing from/to values are derived from the page position. Page 3 with per_page 100
            // and 57 rows gives from 201 and to 257; a total of 0 shows "No results" instead.
            var from = currentPage.from ?? ((currentPage.current_page - 1) * currentPage.per_page + 1);
            var to = currentPage.to ?? (from + currentPage.data.Count - 1);
            tbPageSummary.Text = currentPage.total == 0
                ? "No results"
                : $"Showing {from}-{to} of {currentPage.total}  ·  Page {currentPage.current_page} of {currentPage.last_page}";
        }

        /// <summary>
        /// Binding wrapper for one entry, with the extra flag marking the active user's row.
        /// </summary>
        private class LeaderboardRow
        {
            public ChallengeLeaderboardEntry entry { get; set; }
            public bool isCurrentUser { get; set; }
            public int rank { get { return entry.rank; } }
            public double scorePercent { get { return entry.scorePercent; } }

            public string displayNameWithYouTag
            {
                get { return isCurrentUser ? entry.displayName + " (You)" : entry.displayName; }
            }

            public System.Windows.Media.Brush rowBackground
            {
                get
                {
                    // The user's highlight takes precedence over the top-three colour, so a user
                    // ranked 2 gets the first colour; brushes are parsed again on every read.
                    if (isCurrentUser)
                        return (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#DDF7E2");
                    if (rank <= 3)
                        return (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FFF3E2");
                    return System.Windows.Media.Brushes.Transparent;
                }
            }
        }
    }
}
