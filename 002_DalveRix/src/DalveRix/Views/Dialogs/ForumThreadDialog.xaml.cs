/*
 * Shows one discussion thread with its replies, and lets the user favourite the thread, like or
 * dislike a reply, and post a new reply. The thread passed in is shown at once, while replies load
 * in the background into an ObservableCollection bound to the template. Each write first checks
 * ForumService.canWrite and disables its button while the request runs. On success it swaps the
 * server's returned object into the page; failures and notices go to a shared status banner. The
 * favourite and reply actions also use in-progress flags, so a second click cannot start a second
 * request.
 */
using DalveRix;
using DalveRix.UserControls.Shared;
using DalveRix.Model.http;
using MireLio.Model.Forum;
using MireLio.Util;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class ForumThreadDialog : Page
    {
        /// <summary>
        /// Its properties are computed and raise no change notifications, so a changed post is
        /// shown by replacing the whole item in the collection. The instance is also the Tag that
        /// the like and dislike handlers read from their button.
        /// </summary>
        private class PostListItem
        {
            public Post post { get; set; }
            public string authorText => post.userable?.username ?? "Anonymous";
            public string likeText => string.Format("👍 {0}", post.likes_count);
            public string dislikeText => string.Format("👎 {0}", post.dislikes_count);
        }

        /// <summary>
        /// Replaced by the server's copy after a favourite; its posts_count is bumped locally after
        /// a reply.
        /// </summary>
        private ForumThread thread;
        private ObservableCollection<PostListItem> posts = new ObservableCollection<PostListItem>();
        private bool favouriteInProgress;
        private bool replyInProgress;

        public ForumThreadDialog(ForumThread thread)
        {
            this.thread = thread;
            InitializeComponent();
            pageHeader.Title = "Discussion";
            pageHeader.Subtitle = thread.title;
            icPosts.ItemsSource = posts;
            displayThread();
            // loadPosts is not awaited, so the constructor returns before replies arrive.
            loadPosts();
        }

        private void displayThread()
        {
            tbTitle.Text = thread.title;
            tbStartedBy.Text = thread.userable != null ? "Started by " + thread.userable.username : "";
            tbContent.Text = thread.content;
            tbFavouriteCount.Text = thread.favourites_count.ToString();
            // Uses the thread's own count, which can differ from the number of loaded replies in
            // the header. For example, 1 gives "1 reply" and 0 gives "0 replies".
            tbRepliesCount.Text = thread.posts_count.ToString() + (thread.posts_count == 1 ? " reply" : " replies");
        }

        private async Task loadPosts()
        {
            List<Post> fetched = await ForumService.listPosts(thread.id);
            // Clear runs only after the fetch completes, so the old items stay visible until the
            // new list arrives.
            posts.Clear();
            foreach (Post post in fetched) posts.Add(new PostListItem { post = post });
            tbRepliesHeader.Text = string.Format("Replies ({0})", posts.Count);
            tbEmpty.Visibility = posts.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private async void btnFavourite_Click(object sender, RoutedEventArgs e)
        {
            if (favouriteInProgress)
            {
                return;
            }
            if (!ForumService.canWrite())
            {
                showStatus("This action requires the registered base profile on this device.");
                return;
            }
            favouriteInProgress = true;
            btnFavourite.IsEnabled = false;
            try
            {
                var response = await ForumService.favouriteThread(thread.id);
                if (response.isSuccessful && response.data != null)
                {
                    // The response holds the updated thread, so its new favourite count is
                    // redisplayed rather than computed here.
                    thread = response.data;
                    displayThread();
                }
                else
                {
                    showStatus(response.message ?? "Could not update this discussion. Please try again.");
                }
            }
            catch
            {
                showStatus("Could not update this discussion. Please check your connection and try again.");
            }
            finally
            {
                favouriteInProgress = false;
                btnFavourite.IsEnabled = true;
            }
        }

        private async void btnLike_Click(object sender, RoutedEventArgs e)
        {
            PostListItem item = (PostListItem)((Button)sender).Tag;
            if (!ForumService.canWrite())
            {
                showStatus("This action requires the registered base profile on this device.");
                return;
            }
            Button button = (Button)sender;
            // Only the clicked button is disabled. There is no in-progress flag, so the
            // neighbouring dislike button stays usable during the request.
            button.IsEnabled = false;
            try
            {
                var response = await ForumService.likePost(item.post.id);
                if (response.isSuccessful && response.data != null) replacePost(item.post.id, response.data);
                else showStatus(response.message ?? "Could not update this reply. Please try again.");
            }
            catch
            {
                showStatus("Could not update this reply. Please check your connection and try again.");
            }
            finally { button.IsEnabled = true; }
        }

        private async void btnDislike_Click(object sender, RoutedEventArgs e)
        {
            PostListItem item = (PostListItem)((Button)sender).Tag;
            if (!ForumService.canWrite())
            {
                showStatus("This action requires the registered base profile on this device.");
                return;
            }
            Button button = (Button)sender;
            button.IsEnabled = false;
            try
            {
                var response = await ForumService.dislikePost(item.post.id);
                if (response.isSuccessful && response.data != null) replacePost(item.post.id, response.data);
                else showStatus(response.message ?? "Could not update this reply. Please try again.");
            }
            catch
            {
                showStatus("Could not update this reply. Please check your connection and try again.");
            }
            finally { button.IsEnabled = true; }
        }

        private void replacePost(int postId, Post updated)
        {
            // ObservableCollection has no FindIndex, so a copied list is searched. An id that is
            // not found leaves the collection unchanged.
            int index = new List<PostListItem>(posts).FindIndex(p => p.post.id == postId);
            if (index < 0) return;
            // Assigning by index raises a replace change, so the ItemsControl regenerates just
            // that row with the new counts.
            posts[index] = new PostListItem { post = updated };
        }

        private async void btnReply_Click(object sender, RoutedEventArgs e)
        {
            if (replyInProgress)
            {
                return;
            }
            string text = tbReply.Text?.Trim();
            // Whitespace-only replies are dropped silently, before the write check.
            if (string.IsNullOrEmpty(text)) return;
            if (!ForumService.canWrite())
            {
                showStatus("This action requires the registered base profile on this device.");
                return;
            }

            replyInProgress = true;
            btnReply.IsEnabled = false;
            try
            {
                var response = await ForumService.createPost(thread.id, text);
                if (!response.isSuccessful || response.data == null)
                {
                    showStatus(response.message ?? "Could not post this reply. Please try again.");
                    return;
                }
                tbReply.Text = "";
                // The new reply is appended and counted at once, even though the status may say it
                // awaits approval.
                posts.Add(new PostListItem { post = response.data });
                thread.posts_count++;
                tbRepliesHeader.Text = string.Format("Replies ({0})", posts.Count);
                tbRepliesCount.Text = thread.posts_count.ToString() + (thread.posts_count == 1 ? " reply" : " replies");
                tbEmpty.Visibility = Visibility.Collapsed;
                // Falls back to a pending-approval notice when the server sends no message.
                showStatus(response.message ?? "Comment recorded, waiting approval");
            }
            catch
            {
                showStatus("Could not post this reply. Please check your connection and try again.");
            }
            finally
            {
                replyInProgress = false;
                btnReply.IsEnabled = true;
            }
        }

        private void showStatus(string message)
        {
            // Once shown, the banner stays visible; later calls only replace its text.
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }
    }
}
