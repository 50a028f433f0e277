/*
 * Shows the forum's thread list with loading, error and empty states, and opens a thread page when
 * one is picked. load drives every refresh: the constructor, the Refresh button, the error retry
 * and a successful new thread all call it. Each thread is wrapped in ThreadListItem so the
 * template binds to ready-made display strings.
 */
using DalveRix;
using DalveRix.UserControls.Shared;
using MireLio.Model.Forum;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class ForumDialog : Page
    {
        /// <summary>
        /// Computed display text for one thread; for example, 1 post and 3 favourites give "1 reply
        /// · 3 favourites".
        /// </summary>
        private class ThreadListItem
        {
            public ForumThread thread { get; set; }
            public string title => thread.title;
            public string content => thread.content;
            public string startedByText => "Started by " + thread.userable?.username;
            public Visibility startedByVisibility => thread.userable != null ? Visibility.Visible : Visibility.Collapsed;
            public string countsText => string.Format("{0} repl{1} · {2} favourite{3}", thread.posts_count, thread.posts_count == 1 ? "y" : "ies", thread.favourites_count, thread.favourites_count == 1 ? "" : "s");
        }

        public ForumDialog()
        {
            InitializeComponent();
            pageHeader.Title = "Forum";
            load();
        }

        private async Task load()
        {
            btnRefresh.IsEnabled = false;
            lbThreads.Visibility = Visibility.Collapsed;
            asyncState.Visibility = Visibility.Visible;
            asyncState.show(AsyncStateType.Loading);

            var result = await ForumService.listThreads();
            List<ThreadListItem> items = result.items.Select(t => new ThreadListItem { thread = t }).ToList();
            lbThreads.ItemsSource = items;
            lbThreads.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // The list and the state control share one grid row, so only one of them is visible at
            // a time.
            asyncState.Visibility = items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            if (!result.isSuccessful)
            {
                asyncState.show(AsyncStateType.Error, "Unable to load discussions", "Check your connection and try again.", null,
                    () => load());
            }
            else if (items.Count == 0)
            {
                asyncState.show(AsyncStateType.Empty, null, "No discussions yet - be the first to start one!");
            }
            btnRefresh.IsEnabled = true;
        }

        private async void btnRefresh_Click(object sender, RoutedEventArgs e) { await load(); }

        private void btnStartDiscussion_Click(object sender, RoutedEventArgs e)
        {
            CreateThreadDialog dialog = new CreateThreadDialog();
            Helpers.ShowOwnedDialog(dialog);
            // Reloads only when the dialog reports that a thread was posted.
            if (dialog.DialogResult == true) load();
        }

        private void lbThreads_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ThreadListItem item = lbThreads.SelectedItem as ThreadListItem;
            // Clearing the selection lets the same thread be opened again later. It raises this
            // handler once more with no item, which the null check ends.
            lbThreads.SelectedIndex = -1;
            if (item == null) return;
            AppNavigationService.getInstance()?.navigateTo(new ForumThreadDialog(item.thread), false);
        }
    }
}
