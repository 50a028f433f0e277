/*
 * Shows an online chat with a server-side study coach, keeping the visible transcript in rows
 * (bound to messageList) and the open conversation in conversation. activate runs resume once,
 * which opens the first listed conversation that can still be read and creates a new one if none
 * can. send adds an optimistic user row, calls sendMessage and swaps pending rows for the returned
 * messages. On failure it restores the text, offers Retry, or calls reconcile, which rereads the
 * saved conversation to see whether the turn was stored. create, resume, delete, send and
 * reconcile set loading or sending before awaiting and clear it in finally, and render must follow
 * every flag change because it derives all visibility and enabled state from them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Threading;
using MireLio.Util;
using MireLio.Util.AiChat;
using MireLio.Util.StudyCoach;
using DalveRix.UserControls.Shared;
using DalveRix.Views.Dialogs;

namespace DalveRix.UserControls.StudyCoach
{
    public partial class AiOnlineChatPanel : UserControl
    {
        /// <summary>
        /// Every user-visible string built here and in render and the delete dialog uses this name.
        /// </summary>
        public const string ASSISTANT_NAME = "Alice";
        private readonly AiChatRepository repository = new AiChatRepository();
        private readonly ObservableCollection<AiMessageRow> rows = new ObservableCollection<AiMessageRow>();
        private AiConversation conversation;
        private bool loading;
        private bool sending;
        private bool canRetry;
        private bool started;
        /// <summary>
        /// The trimmed prompt whose reply is not yet confirmed; Retry resends it, and reconcile
        /// only offers Retry while it is non-null.
        /// </summary>
        private string pendingPrompt;
        /// <summary>
        /// Count of non-pending rows taken before the first attempt of pendingPrompt, so Check
        /// saved compares against the transcript as it was before that prompt.
        /// </summary>
        private int pendingBaselineLength;

        public AiOnlineChatPanel()
        {
            InitializeComponent();
            messageList.ItemsSource = rows;
            tbIntro.Text = "Chat online with " + ASSISTANT_NAME + ". Replies come from the MireLio server, not from your local study records.";
            materialDesignHint("Ask " + ASSISTANT_NAME + " online…");
            btnSend.ToolTip = "Send to " + ASSISTANT_NAME;
            AutomationProperties.SetName(btnSend, "Send to " + ASSISTANT_NAME);
            AutomationProperties.SetName(txtInput, "Message to " + ASSISTANT_NAME);
            tbTyping.Text = ASSISTANT_NAME + " is preparing a reply…";
        }

        private void materialDesignHint(string hint)
        {
            MaterialDesignThemes.Wpf.HintAssist.SetHint(txtInput, hint);
        }

        public void activate()
        {
            // Only the first activation loads anything; resume is not awaited, and it reports its
            // own errors through the banner.
            if (started) return;
            started = true;
            resume();
        }

        private bool busy { get { return loading || sending; } }

        /// <summary>
        /// A null or empty message hides the banner; the retry flag is also stored in canRetry,
        /// which send reads to recognise a replay.
        /// </summary>
        private void setError(string message, bool retry = false, bool checkSaved = false)
        {
            canRetry = retry;
            tbError.Text = message ?? "";
            errorBanner.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
            btnRetry.Visibility = retry ? Visibility.Visible : Visibility.Collapsed;
            btnCheckSaved.Visibility = checkSaved ? Visibility.Visible : Visibility.Collapsed;
        }

        private void render()
        {
            bool hasConversation = conversation != null;
            // The spinner replaces the list only while loading with no rows, so a reload over an
            // existing transcript keeps it visible.
            asyncState.Visibility = loading && rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            if (asyncState.Visibility == Visibility.Visible)
                asyncState.show(AsyncStateType.Loading, "Loading your conversation");
            messageScroll.Visibility = asyncState.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            tbEmpty.Visibility = !loading && rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            tbEmpty.Text = hasConversation
                ? "Ask " + ASSISTANT_NAME + " a study question to begin this conversation."
                : "Start a conversation to chat with the online study coach.";
            typingPanel.Visibility = sending ? Visibility.Visible : Visibility.Collapsed;
            btnNew.IsEnabled = !busy;
            btnDelete.IsEnabled = !busy && hasConversation;
            tgUseLearningData.IsEnabled = !busy;
            txtInput.IsEnabled = !sending;
            // Input_TextChanged calls render, so Send follows the text on every keystroke and
            // stays off for whitespace-only input.
            btnSend.IsEnabled = !busy && !String.IsNullOrWhiteSpace(txtInput.Text);
        }

        private void showMessages(IEnumerable<AiMessage> messages)
        {
            rows.Clear();
            foreach (AiMessage message in messages) rows.Add(new AiMessageRow(message));
            toBottom();
        }

        private void toBottom()
        {
            // Background priority runs after layout, so the rows just added are measured and
            // ScrollToEnd reaches the real last item.
            Dispatcher.BeginInvoke(new System.Action(delegate { messageScroll.ScrollToEnd(); }), DispatcherPriority.Background);
        }

        private async Task resume()
        {
            loading = true;
            setError(null);
            render();
            try
            {
                // Ids are tried in the order listed; a NotFound on one moves to the next, while
                // any other error ends the whole load with a banner.
                foreach (string id in await repository.listConversationIds())
                {
                    try
                    {
                        conversation = await repository.readConversation(id);
                        showMessages(conversation.messages);
                        return;
                    }
                    catch (AiApiException e) when (e.kind == AiApiErrorKind.NotFound) { }
                }
                // Reached when the list is empty or every listed id came back NotFound.
                await create();
            }
            catch (AiApiException ex) { setError(ex.message()); }
            catch (Exception) { setError("Chat history could not be loaded. Please try again."); }
            finally { loading = false; render(); }
        }

        private async Task create()
        {
            loading = true;
            setError(null);
            render();
            try
            {
                conversation = await repository.createConversation();
                // A fresh conversation drops any pending prompt, so Retry and Check saved no
                // longer refer to the old one.
                pendingPrompt = null;
                showMessages(Enumerable.Empty<AiMessage>());
            }
            catch (AiApiException ex) { setError(ex.message()); }
            catch (Exception) { setError("A new chat could not be started. Please try again."); }
            finally { loading = false; render(); }
        }

        private async void New_Click(object sender, RoutedEventArgs e)
        {
            await create();
        }

        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (conversation == null) return;
            if (!ConfirmDialog.show("Delete this conversation?",
                    ASSISTANT_NAME + " will permanently remove this conversation, its messages, and any ratings you sent.",
                    "Delete", "Keep conversation", true)) return;
            // Setting loading disables New, Delete, the toggle and Send while the delete call is
            // awaited.
            loading = true;
            render();
            try
            {
                await repository.deleteConversation(conversation.id);
                // Clearing the conversation and rows first lets resume show the spinner instead of
                // the deleted transcript.
                conversation = null;
                rows.Clear();
                loading = false;
                await resume();
            }
            catch (AiApiException ex) { setError(ex.message()); }
            catch (Exception) { setError("The conversation could not be deleted. Please try again."); }
            finally { loading = false; render(); }
        }

        private void Input_TextChanged(object sender, TextChangedEventArgs e) { render(); }

        private void Input_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            // Only Shift alone inserts a line break at the caret; Return with no modifier or with
            // any other combination sends.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                int index = txtInput.CaretIndex;
                txtInput.Text = txtInput.Text.Insert(index, Environment.NewLine);
                txtInput.CaretIndex = index + Environment.NewLine.Length;
            }
            else Send_Click(sender, e);
            // Handled in both branches so the TextBox does not also act on the Return key.
            e.Handled = true;
        }

        private async void Send_Click(object sender, RoutedEventArgs e)
        {
            await send(txtInput.Text);
        }

        private async void Retry_Click(object sender, RoutedEventArgs e)
        {
            // send treats this as a replay only while canRetry is still set; otherwise the prompt
            // is added again as a new row.
            if (pendingPrompt != null) await send(pendingPrompt);
        }

        private async void CheckSaved_Click(object sender, RoutedEventArgs e)
        {
            // With no pending prompt the empty string is passed, and reconcile then never reports
            // a saved turn.
            await reconcile(pendingBaselineLength, pendingPrompt ?? "");
        }

        private async Task send(string text)
        {
            string prompt = (text ?? "").Trim();
            // The busy check blocks overlapping sends and sending during a load.
            if (prompt.Length == 0 || busy) return;
            // A conversation is created on demand; if that fails the error is already shown and
            // nothing is sent.
            if (conversation == null) { await create(); if (conversation == null) return; }

            // After a ProviderUnavailable failure on "What is osmosis?", pendingPrompt holds that
            // text and canRetry is true, so Retry resends it without a second bubble and keeps the
            // first attempt's baseline.
            bool replayingFailedPrompt = pendingPrompt == prompt && canRetry;
            // previousLength counts rows whose message is not pending.
            int previousLength = rows.Count(r => !r.message.isPending);

            if (!replayingFailedPrompt)
            {
                // The baseline is recorded only on a first attempt, never on a replay.
                pendingBaselineLength = previousLength;
                txtInput.Clear();
                pendingPrompt = prompt;
                // A visible optimistic row keeps the user's words in view while the
                // server composes a reply.
                rows.Add(new AiMessageRow(new AiMessage
                {
                    id = "pending-" + DateTime.UtcNow.Ticks, isUser = true, content = prompt,
                }));
            }
            sending = true;
            setError(null);
            render();
            toBottom();
            try
            {
                // Study progress is attached only while the toggle is on; otherwise null is sent.
                var ctx = tgUseLearningData.IsChecked == true
                    ? AiChatRepository.buildLearningContext(StudyCoachContextBuilder.buildContext()) : null;
                List<AiMessage> messages = await repository.sendMessage(conversation.id, prompt, ctx);
                // Replace optimistic rows with the server transcript.
                foreach (AiMessageRow old in rows.Where(r => r.message.isPending).ToList()) rows.Remove(old);
                // Earlier non-pending rows are kept and the returned messages are appended after
                // them.
                foreach (AiMessage message in messages) rows.Add(new AiMessageRow(message));
                pendingPrompt = null;
                toBottom();
            }
            catch (AiApiException ex)
            {
                // A validation failure removes the pending rows and puts the prompt back in the
                // box with the caret at its end; no retry is offered.
                if (ex.kind == AiApiErrorKind.Validation)
                {
                    foreach (AiMessageRow old in rows.Where(r => r.message.isPending).ToList()) rows.Remove(old);
                    pendingPrompt = null; txtInput.Text = prompt; txtInput.CaretIndex = prompt.Length;
                    setError(ex.message());
                }
                else if (ex.kind == AiApiErrorKind.ProviderUnavailable)
                {
                    setError(ex.message(), true); // retains pendingPrompt
                }
                else if (ex.kind == AiApiErrorKind.RateLimit || ex.kind == AiApiErrorKind.Authentication ||
                         ex.kind == AiApiErrorKind.Permission || ex.kind == AiApiErrorKind.NotFound)
                {
                    foreach (AiMessageRow old in rows.Where(r => r.message.isPending).ToList()) rows.Remove(old);
                    pendingPrompt = null; txtInput.Text = prompt; txtInput.CaretIndex = prompt.Length;
                    setError(ex.message());
                }
                else
                {
                    // Any other error: the message may already have been saved.
                    sending = false;
                    setError(ex.message());
                    // Passes this attempt's count, so reconcile looks for two new messages after
                    // it.
                    await reconcile(previousLength, prompt);
                }
            }
            catch (Exception)
            {
                // Any non-API exception, such as one while building the learning context, restores
                // the prompt to the box and removes pending rows.
                foreach (AiMessageRow old in rows.Where(r => r.message.isPending).ToList()) rows.Remove(old);
                pendingPrompt = null; txtInput.Text = prompt;
                setError("The chat request could not be prepared. Please try again.");
            }
            finally { sending = false; render(); }
        }

        private async Task reconcile(int previousLength, string prompt)
        {
            if (conversation == null) return;
            loading = true;
            render();
            try
            {
                // The saved copy replaces conversation whether or not the turn is found.
                AiConversation saved = await repository.readConversation(conversation.id);
                List<AiMessage> messages = saved.messages;
                // With previousLength 4 and six saved messages, the turn counts as saved only if
                // message 4 is from the user with exactly this prompt and message 5 is not; an
                // empty prompt never matches.
                bool savedNewTurn = prompt.Length > 0 && messages.Count >= previousLength + 2 &&
                    messages[messages.Count - 2].isUser && messages[messages.Count - 2].content == prompt &&
                    !messages[messages.Count - 1].isUser;
                conversation = saved;
                // When nothing was saved and a prompt is still pending, the banner switches to a
                // retry offer; with no pending prompt the current banner stays.
                if (savedNewTurn) { showMessages(messages); pendingPrompt = null; setError(null); }
                else if (pendingPrompt != null) setError("No saved reply was found. You can safely retry this message.", true);
            }
            catch (AiApiException ex) { setError(ex.message() + " We could not confirm whether the last message was saved.", false, true); }
            catch (Exception) { setError("The saved conversation could not be checked. Please try again.", false, true); }
            finally { loading = false; render(); }
        }

        private void Source_Click(object sender, RoutedEventArgs e)
        {
            // The source template binds each hyperlink's Tag to its AiSource.
            AiSource source = (sender as Hyperlink)?.Tag as AiSource;
            if (source?.uri == null) return;
            // UseShellExecute hands the address to the system's default handler; a failure is only
            // logged.
            try { Process.Start(new ProcessStartInfo(source.uri.AbsoluteUri) { UseShellExecute = true }); }
            catch (Exception ex) { Helpers.log("AiOnlineChatPanel source link: " + ex.Message); }
        }

        private async void Helpful_Click(object sender, RoutedEventArgs e) { await rate(sender, "helpful"); }
        private async void NotHelpful_Click(object sender, RoutedEventArgs e) { await rate(sender, "not_helpful"); }

        private async Task rate(object sender, string rating)
        {
            // The rating buttons' Tag is the row; clicking the rating already chosen does nothing.
            if (!(sender is FrameworkElement element) || !(element.Tag is AiMessageRow row) || conversation == null || row.rating == rating) return;
            string previous = row.rating;
            // The rating is shown at once and reverted to the previous value if the submission
            // throws.
            row.rating = rating;
            try { await repository.submitFeedback(conversation.id, row.message.id, rating); }
            catch (Exception) { row.rating = previous; setError("Feedback could not be saved. Please try again."); }
        }
    }

    internal static class AiApiExceptionExtensions
    {
        /// <summary>
        /// Returns the exception's Message unchanged.
        /// </summary>
        public static string message(this AiApiException e) { return e.Message; }
    }
}
