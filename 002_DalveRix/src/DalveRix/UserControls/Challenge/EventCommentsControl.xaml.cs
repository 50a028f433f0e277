/*
 * Runs the comment thread for one event. setEvent must be called first, since refresh and posting
 * do nothing without an event, and activate loads once. refresh replaces the list with page 1,
 * "Load earlier" inserts the next page at the top, and posting appends the new comment. The shared
 * fields page, hasMore and total hold the latest server result and drive the load-earlier button.
 * The flags loading, loadingEarlier and posting stop each action from running twice at once, and
 * commentCountChanged reports total after every successful load or post.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DalveRix.UserControls.Shared;
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Util;
using MireLio.Util.Users;

namespace DalveRix.UserControls.Challenge {
    public partial class EventCommentsControl : UserControl {

        /// <summary>
        /// Bound as the ItemsSource in the constructor, so every Add, Insert and Clear shows up in
        /// the list at once.
        /// </summary>
        private readonly ObservableCollection<EventComment> comments = new ObservableCollection<EventComment>();
        private Event eventObj;
        private EventComment replyTo;
        private bool loading;
        private bool loadingEarlier;
        private bool posting;
        private bool hasMore;
        private bool hasLoadedOnce;
        /// <summary>
        /// The last page number the service returned; the code treats higher page numbers as
        /// earlier comments and asks for page + 1.
        /// </summary>
        private int page = 1;
        /// <summary>
        /// Set from the server on each load and increased locally after a post.
        /// </summary>
        private int total;
        public event Action<int> commentCountChanged;

        public bool isLoading {
            get { return loading; }
        }

        public EventCommentsControl() {
            InitializeComponent();
            commentList.ItemsSource = comments;
        }

        public void setEvent(Event eventObj) {
            this.eventObj = eventObj;
        }

        public void activate() {
            // The task is not awaited; refresh catches its own exceptions.
            if (!hasLoadedOnce) refresh();
        }

        public async System.Threading.Tasks.Task refresh() {
            // A call made during a load returns at once rather than waiting for it.
            if (loading || eventObj == null) return;
            loading = true;
            // The full-area spinner appears only when nothing is shown yet, so a reload keeps the
            // current comments visible.
            if (comments.Count == 0) showState(AsyncStateType.Loading, "Loading comments");
            try {
                var result = await EventCommentService.list(eventObj.id, 1);
                // The list is cleared only after the response arrives, and any earlier pages
                // loaded before are dropped, since the list goes back to page 1.
                comments.Clear();
                foreach (var comment in markMine(result.comments)) comments.Add(comment);
                page = result.currentPage;
                hasMore = result.hasMore;
                total = result.total;
                hasLoadedOnce = true;
                commentCountChanged?.Invoke(total);
                if (comments.Count == 0) showState(AsyncStateType.Empty, "Start the conversation", "Share a helpful thought about this event.");
                else hideState();
                scrollToEnd();
            } catch (Exception exception) {
                // Set even on failure, so activate will not retry; a retry comes from the error
                // action or an explicit refresh.
                hasLoadedOnce = true;
                // With comments already on screen, an error goes to a toast instead of replacing
                // them.
                if (comments.Count == 0) showState(AsyncStateType.Error, "Unable to load comments", exception.Message, "Try again", () => refresh());
                else ToastService.show(exception.Message, ToastType.Error);
            } finally {
                loading = false;
                // Runs in finally so the button matches hasMore after both success and failure.
                updateLoadEarlier();
            }
        }

        /// <summary>
        /// A lazy iterator: isMine is set while the caller enumerates. A comment counts as mine
        /// only when authorKind is "app_user" and its non-null authorId equals the base user id.
        /// </summary>
        private IEnumerable<EventComment> markMine(IEnumerable<EventComment> items) {
            var mine = EventCommentService.baseAppUserId();
            foreach (var item in items) {
                item.isMine = item.authorKind == "app_user" && item.authorId.HasValue && item.authorId == mine;
                yield return item;
            }
        }

        private void showState(AsyncStateType type, string title, string description = null, string actionLabel = null, System.Action action = null) {
            asyncState.show(type, title, description, actionLabel, action);
            asyncState.Visibility = Visibility.Visible;
            // The Empty state leaves the scroll viewer visible, with the message at the top and
            // the list at the bottom; the other states cover the list.
            commentScroll.Visibility = type == AsyncStateType.Empty ? Visibility.Visible : Visibility.Collapsed;
            if (type == AsyncStateType.Empty) {
                asyncState.VerticalAlignment = VerticalAlignment.Top;
                commentScroll.VerticalAlignment = VerticalAlignment.Bottom;
            }
        }

        private void hideState() {
            asyncState.Visibility = Visibility.Collapsed;
            commentScroll.Visibility = Visibility.Visible;
            commentScroll.VerticalAlignment = VerticalAlignment.Stretch;
        }

        private void updateLoadEarlier() {
            // The button stays visible during a load even if hasMore is false, but it is disabled.
            btnLoadEarlier.Visibility = hasMore || loadingEarlier ? Visibility.Visible : Visibility.Collapsed;
            btnLoadEarlier.IsEnabled = !loadingEarlier;
            tbLoadEarlier.Text = loadingEarlier ? "Loading…" : "Load earlier comments";
        }

        private void scrollToEnd() {
            // Background priority defers the scroll until the new items have been laid out.
            Dispatcher.BeginInvoke(new System.Action(() => commentScroll.ScrollToEnd()), DispatcherPriority.Background);
        }

        private async void LoadEarlier_Click(object sender, RoutedEventArgs e) {
            if (loadingEarlier || !hasMore) return;
            loadingEarlier = true;
            updateLoadEarlier();
            try {
                var result = await EventCommentService.list(eventObj.id, page + 1);
                var index = 0;
                // The rising index keeps the page's own order. For example, with existing [C] and
                // page [A, B], A goes to 0 and B to 1, giving [A, B, C].
                foreach (var comment in markMine(result.comments)) comments.Insert(index++, comment);
                page = result.currentPage;
                hasMore = result.hasMore;
                total = result.total;
                commentCountChanged?.Invoke(total);
            } catch (Exception exception) {
                ToastService.show(exception.Message, ToastType.Error);
            } finally {
                loadingEarlier = false;
                updateLoadEarlier();
            }
        }

        private void Quote_Click(object sender, RoutedEventArgs e) {
            // Tag is bound to the comment item in the template.
            replyTo = (sender as FrameworkElement)?.Tag as EventComment;
            if (replyTo == null) return;
            replyQuote.Content = new EventCommentQuote { authorName = replyTo.authorName, content = replyTo.content };
            replyPreview.Visibility = Visibility.Visible;
            txtComment.Focus();
        }

        private void CancelQuote_Click(object sender, RoutedEventArgs e) {
            clearQuote();
        }

        private void clearQuote() {
            replyTo = null;
            replyQuote.Content = null;
            replyPreview.Visibility = Visibility.Collapsed;
        }

        private void Comment_TextChanged(object sender, TextChangedEventArgs e) {
            updatePostEnabled();
        }

        private void updatePostEnabled() {
            btnPost.IsEnabled = !posting && eventObj != null && !string.IsNullOrWhiteSpace(txtComment.Text);
        }

        private void Comment_KeyDown(object sender, KeyEventArgs e) {
            // Only Enter with no modifier posts; other key combinations are left to the text box.
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None) {
                e.Handled = true;
                // Post_Click does its own checks, so an empty box or a post already in progress
                // makes this do nothing.
                Post_Click(sender, e);
            }
        }

        private async void Post_Click(object sender, RoutedEventArgs e) {
            var content = txtComment.Text.Trim();
            if (posting || content.Length == 0 || eventObj == null) return;
            setPosting(true);
            try {
                // Makes sure the base user is registered before posting; the returned id is sent
                // as the author.
                var baseUserId = await AppUserRegistrationService.ensureRegisteredBaseUser();
                var comment = await EventCommentService.post(eventObj.id, baseUserId, content, replyTo?.id);
                // Marked locally because the new comment does not pass through markMine.
                comment.isMine = true;
                comments.Add(comment);
                total++;
                txtComment.Clear();
                clearQuote();
                // Removes the empty-state message after the first post.
                hideState();
                commentCountChanged?.Invoke(total);
                scrollToEnd();
                ToastService.show("Your comment has been posted.", ToastType.Success);
            } catch (Exception exception) {
                ToastService.show(exception.Message, ToastType.Error);
            } finally {
                setPosting(false);
            }
        }

        /// <summary>
        /// Locks the text box while posting. The updatePostEnabled call disables the button during
        /// the post, and after a successful post it stays disabled because the box was cleared.
        /// </summary>
        private void setPosting(bool value) {
            posting = value;
            txtComment.IsEnabled = !value;
            postIcon.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            postProgress.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            updatePostEnabled();
        }
    }
}
