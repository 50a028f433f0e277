/*
 * Runs a flash-card session over a list of questions, keeping the card on screen in currentIndex,
 * which every other method reads. DisplayCard fills the front face for that index and resets it to
 * its idle look. Picking an option or pressing Show Answer goes through RevealAnswer, which
 * records the pick and runs PlayFlip with ShowAnswerFace at the flip's midpoint to swap in the
 * back face. Moving between cards also goes through PlayFlip, and the isAnimating flag makes
 * clicks during a flip do nothing. On the last card, Next records a streak entry and opens a
 * result dialog; a retake clears the picks, shuffles the list and starts again at card one. The
 * read-aloud control asks spokenCardText for its text whenever reading starts.
 */
using DalveRix.UserControls.Shared;
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.Streak;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Button = System.Windows.Controls.Button;
using MediaBrush = System.Windows.Media.Brush;
using Image = System.Windows.Controls.Image;

namespace MireLio.Views {
    /// <summary>
    /// Paginated, card-style practice. One question per screen; tap an option to
    /// reveal whether it was right along with the official answer and the
    /// explanation. Prev/Next step through the question set.
    /// </summary>
    public partial class FlashCardWindow : Page {
        private readonly Course course;
        private readonly CourseYear courseYear;
        /// <summary>
        /// The constructor keeps the caller's list reference, so the retake shuffle and the
        /// per-question picks change that same list object.
        /// </summary>
        private readonly List<Question> questions;

        /// <summary>
        /// Every handler indexes questions with this, and the constructor shows card 0 at once, so
        /// the list needs at least one question.
        /// </summary>
        private int currentIndex = 0;
        /// <summary>
        /// True for the whole squash-and-expand of a flip and cleared only by the expand
        /// animation's Completed handler.
        /// </summary>
        private bool isAnimating = false;
        /// <summary>
        /// Set by ShowAnswerFace and cleared by ResetCardFace; it blocks a second reveal on the
        /// same card.
        /// </summary>
        private bool answerRevealed = false;
        private string selectedAnswer = null;

        /// <summary>
        /// Keys must match the Tag values on the option buttons in the XAML, because
        /// OptionButton_Click passes the Tag straight through as the letter.
        /// </summary>
        private readonly Dictionary<string, Border> optionBorders;
        /// <summary>
        /// These are captured from the XAML right after InitializeComponent so ResetCardFace can
        /// undo a pick highlight. Only option A's border brush is kept, as the shared default for
        /// all five options.
        /// </summary>
        private readonly Dictionary<string, MediaBrush> optionDefaultBg;
        private readonly MediaBrush optionDefaultBorderBrush;

        public FlashCardWindow(Course course, CourseYear courseYear, List<Question> questions) {
            this.course = course;
            this.courseYear = courseYear;
            this.questions = questions;

            // This must run before any named control is touched, because those fields are null
            // until it does.
            InitializeComponent();

            optionBorders = new Dictionary<string, Border> {
                { "A", optionABorder },
                { "B", optionBBorder },
                { "C", optionCBorder },
                { "D", optionDBorder },
                { "E", optionEBorder }
            };

            optionDefaultBg = new Dictionary<string, MediaBrush>();
            foreach (var pair in optionBorders) {
                optionDefaultBg[pair.Key] = pair.Value.Background;
            }
            optionDefaultBorderBrush = optionABorder.BorderBrush;

            tbTitle.Text = "Flash Cards - " + course.course_code + " (" + courseYear.session + ")";
            // DisplayCard sets Value to index + 1, so the bar runs from 1 to Count and is full on
            // the last card.
            pbProgress.Maximum = questions.Count;

            readAloud.label = "Read flashcard";
            // A delegate is passed rather than a string, so the text always matches the card shown
            // at the moment reading starts.
            readAloud.textProvider = spokenCardText;

            DisplayCard(0);
        }

        /// <summary>
        /// Full spoken content for the current card: section instruction →
        /// passage → question → each option (period after the letter pauses the
        /// voice the way a comma should).
        /// </summary>
        private string spokenCardText() {
            var q = questions[currentIndex];
            var parts = new List<string>();

            // Ranges are inclusive at both ends. An instruction with from_ 1 and to_ 10 applies to
            // question_no 7. Find returns the first match, so where ranges overlap, the earlier
            // entry wins. A null courseYear yields an empty list and no instruction.
            var instruction = (courseYear?.getInstructions() ?? new List<Instruction>())
                .Find(i => q.question_no >= i.from_ && q.question_no <= i.to_);
            if (instruction != null) parts.Add(instruction.per_question_instruction);

            var passage = (courseYear?.getPassages() ?? new List<Passage>())
                .Find(p => q.question_no >= p.from_ && q.question_no <= p.to_);
            if (passage != null) parts.Add(passage.passage);

            parts.Add(q.question);
            // A to C are always spoken. D is skipped when null or empty, and E also when it is
            // only whitespace; these are the same tests DisplayCard uses to hide the buttons.
            parts.Add("Option A. " + q.option_a);
            parts.Add("Option B. " + q.option_b);
            parts.Add("Option C. " + q.option_c);
            if (!string.IsNullOrEmpty(q.option_d)) parts.Add("Option D. " + q.option_d);
            if (!string.IsNullOrWhiteSpace(q.option_e)) parts.Add("Option E. " + q.option_e);

            return string.Join(" ", parts);
        }

        #region Card display

        private void DisplayCard(int index) {
            // Stops reading the previous card before its content is replaced.
            readAloud?.stop();
            currentIndex = index;
            Question q = questions[currentIndex];

            // Index 0 of 20 questions shows "Card 1 of 20".
            tbCardCount.Text = string.Format("Card {0} of {1}", currentIndex + 1, questions.Count);
            pbProgress.Value = currentIndex + 1;

            questionText.Text = Helpers.wrapInDivTag(q.question);
            optionAText.Text = Helpers.wrapInDivTag(q.option_a);
            optionBText.Text = Helpers.wrapInDivTag(q.option_b);
            optionCText.Text = Helpers.wrapInDivTag(q.option_c);
            optionDText.Text = Helpers.wrapInDivTag(q.option_d);
            optionEText.Text = Helpers.wrapInDivTag(q.option_e);

            // A hidden D or E button cannot be picked, so only letters with content reach
            // RevealAnswer.
            optionDButton.Visibility = string.IsNullOrEmpty(q.option_d) ? Visibility.Collapsed : Visibility.Visible;
            optionEButton.Visibility = string.IsNullOrWhiteSpace(q.option_e) ? Visibility.Collapsed : Visibility.Visible;

            // This has to come after currentIndex is updated, because ResetCardFace reads the
            // question at that index.
            ResetCardFace();
            UpdateNavButtons();
        }

        /// <summary>
        /// Shows the front of the card in its idle state. The learner's earlier
        /// pick on an attempted question is remembered; option borders go back
        /// to their default look.
        /// </summary>
        private void ResetCardFace() {
            answerRevealed = false;
            selectedAnswer = questions[currentIndex].isAttempted ? questions[currentIndex].selectedOption : null;

            frontFace.Visibility = Visibility.Visible;
            backFace.Visibility = Visibility.Collapsed;
            cardScroll.ScrollToTop();

            // Thickness 1.5 matches the XAML value and undoes the 2 set when an option is picked.
            foreach (var pair in optionBorders) {
                pair.Value.Background = optionDefaultBg[pair.Key];
                pair.Value.BorderBrush = optionDefaultBorderBrush;
                pair.Value.BorderThickness = new Thickness(1.5);
            }
        }

        private void UpdateNavButtons() {
            btnPrevious.IsEnabled = currentIndex > 0;
            // btnNext_Click checks the same index to decide whether to finish instead of moving
            // on.
            btnNext.Content = (currentIndex < questions.Count - 1) ? "Next" : "Finish";
        }

        #endregion

        #region Flip animation

        /// <summary>
        /// Squashes the card away horizontally, runs <paramref name="atMidpoint"/>
        /// once it collapses to a sliver (swapping the visible face), then expands
        /// it back — a flip-card effect via the control's ScaleTransform.
        /// </summary>
        private void PlayFlip(Action atMidpoint) {
            // A request made during a running flip is dropped, and its atMidpoint never runs.
            if (isAnimating) {
                return;
            }
            isAnimating = true;

            // The flip lasts 300 ms in total: 140 ms to squash and 160 ms to expand. ScaleX
            // shrinks around the card's centre because the XAML sets RenderTransformOrigin to
            // 0.5,0.5.
            DoubleAnimation squash = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(140)) {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseIn }
            };
            squash.Completed += (s, e) => {
                // Runs while the card is zero width, so the face swap is not seen. The expand
                // starts only after this returns, so isAnimating stays true the whole time.
                atMidpoint();

                DoubleAnimation expand = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(160)) {
                    EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
                };
                expand.Completed += (s2, e2) => isAnimating = false;
                flipScale.BeginAnimation(ScaleTransform.ScaleXProperty, expand);
            };
            flipScale.BeginAnimation(ScaleTransform.ScaleXProperty, squash);
        }

        #endregion

        #region Answering

        /// <summary>
        /// The learner picked an option (or tapped "Show Answer" with no pick).
        /// Notes the pick, then flips to reveal the official answer.
        /// </summary>
        private void RevealAnswer(string chosenLetter) {
            if (isAnimating || answerRevealed) {
                return;
            }
            readAloud.stop();
            selectedAnswer = chosenLetter;

            // A null from Show Answer records nothing and highlights nothing. A real letter is
            // stored on the question, where scoring and a later revisit can read it.
            if (chosenLetter != null && optionBorders.ContainsKey(chosenLetter)) {
                questions[currentIndex].selectedOption = chosenLetter;
                optionBorders[chosenLetter].BorderBrush = (MediaBrush)FindResource("PC_500");
                optionBorders[chosenLetter].BorderThickness = new Thickness(2);
            }

            // The highlight is applied before the flip, so it shows during the squash.
            PlayFlip(ShowAnswerFace);
        }

        /// <summary>
        /// Swaps to the back face: Correct!/Not quite banner, the correct option
        /// text, and the explanation.
        /// </summary>
        private void ShowAnswerFace() {
            Question q = questions[currentIndex];
            // This is set at the midpoint, not on the click; until then, RevealAnswer's
            // isAnimating check blocks a second reveal.
            answerRevealed = true;

            bool attempted = selectedAnswer != null;
            // The comparison ignores case, so a pick of "B" matches an answer stored as "b".
            bool correct = attempted && string.Equals(selectedAnswer, q.answer, StringComparison.OrdinalIgnoreCase);

            if (attempted) {
                // Icon and text take one of two fixed colours chosen by correctness; the banner
                // background comes from KStrings.
                MediaBrush resultBrush = (MediaBrush)new BrushConverter().ConvertFromString(correct ? "#2e7d32" : "#c62828");
                resultBanner.Visibility = Visibility.Visible;
                resultBanner.Background = correct ? KStrings.CORRECT_ANSWER_COLOR : KStrings.WRONG_ANSWER_COLOR;
                resultIcon.Kind = correct ? PackIconKind.CheckCircle : PackIconKind.CloseCircle;
                resultIcon.Foreground = resultBrush;
                tbResult.Text = correct ? "Correct!" : "Not quite";
                tbResult.Foreground = resultBrush;
            } else {
                resultBanner.Visibility = Visibility.Collapsed;
            }

            // An answer of "C" shows "C) " followed by option_c. A letter outside A to E gets
            // empty text from GetOptionText.
            correctAnswerText.Text = Helpers.wrapInDivTag(q.answer + ") " + GetOptionText(q, q.answer));
            explanationText.Text = string.IsNullOrWhiteSpace(q.answer_meta)
                ? "<div><em>No explanation available for this question.</em></div>"
                : Helpers.wrapInDivTag(q.answer_meta);
            btnWatchVideo.Visibility = string.IsNullOrWhiteSpace(q.video_link) ? Visibility.Collapsed : Visibility.Visible;

            frontFace.Visibility = Visibility.Collapsed;
            backFace.Visibility = Visibility.Visible;
            cardScroll.ScrollToTop();
        }

        /// <summary>
        /// Only uppercase letters match, so a lowercase answer returns "".
        /// </summary>
        private static string GetOptionText(Question question, string letter) {
            switch (letter) {
                case "A": return question.option_a;
                case "B": return question.option_b;
                case "C": return question.option_c;
                case "D": return question.option_d;
                case "E": return question.option_e;
                default: return "";
            }
        }

        private void OptionButton_Click(object sender, RoutedEventArgs e) {
            string letter = (string)((FrameworkElement)sender).Tag;
            RevealAnswer(letter);
        }

        private void btnShowAnswer_Click(object sender, RoutedEventArgs e) {
            RevealAnswer(null);
        }

        private void btnWatchVideo_Click(object sender, RoutedEventArgs e) {
            Question q = questions[currentIndex];
            if (string.IsNullOrWhiteSpace(q.video_link)) {
                return;
            }
            Uri videoUri;
            // Only absolute http or https addresses are passed to Process.Start, which opens them
            // with the system's default handler. Any other address is ignored silently.
            if (!Uri.TryCreate(q.video_link, UriKind.Absolute, out videoUri)
                || (videoUri.Scheme != Uri.UriSchemeHttp && videoUri.Scheme != Uri.UriSchemeHttps)) {
                return;
            }
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(videoUri.AbsoluteUri) { UseShellExecute = true });
        }

        #endregion

        #region Navigation

        private void btnPrevious_Click(object sender, RoutedEventArgs e) {
            if (isAnimating || currentIndex <= 0) {
                return;
            }
            // The lambda reads currentIndex at the midpoint. No other flip can start in between,
            // so it still holds the value from the click.
            PlayFlip(() => DisplayCard(currentIndex - 1));
        }

        private void btnNext_Click(object sender, RoutedEventArgs e) {
            if (isAnimating) {
                return;
            }
            // Finishing skips the flip and goes straight to the result dialog.
            if (currentIndex >= questions.Count - 1) {
                StreakService.record("Flashcard");
                ShowCompletionResult();
                return;
            }
            PlayFlip(() => DisplayCard(currentIndex + 1));
        }

        /// <summary>
        /// End of the deck — shows the standard result dialog. Retake wipes the
        /// attempt state, shuffles, and restarts from card one; closing just shows
        /// the last card in its answered state.
        /// </summary>
        private void ShowCompletionResult() {
            // Counts only questions marked attempted for which isCorrect() returns true.
            int correct = questions.Count(question => question.isAttempted && question.isCorrect());
            // The title falls back to course_code when course_title is null, and the session is
            // null when courseYear is null. A true result starts the retake branch.
            if (FlashCardResultDialog.show(correct, questions.Count, course.course_title ?? course.course_code, courseYear?.session)) {
                foreach (Question question in questions) {
                    question.selectedOption = null;
                    question.isAttempted = false;
                }
                Helpers.ShuffleList(questions);
                // The first card is shown at once, with no flip.
                DisplayCard(0);
            }
        }

        #endregion

        /// <summary>
        /// Handles ImageLoad for every HTML panel on the card. It reduces the image src to a file
        /// name, resolves it against the current question's course_session_id, and passes a bitmap
        /// back through the callback. Any failure is written to the console, and this handler
        /// supplies no image.
        /// </summary>
        private void QuestionText_ImageLoad(object sender, TheArtOfDev.HtmlRenderer.WPF.RoutedEvenArgs<HtmlImageLoadEventArgs> args) {
            try {
                int course_session_id = questions[currentIndex].course_session_id;
                string filename = Helpers.getFilenameFromPath(args.Data.Src);
                string imagePath = FileReader.getCourseSessionImagePath(filename, course_session_id);
                args.Data.Callback(new System.Windows.Media.Imaging.BitmapImage(new Uri(imagePath)));
            } catch (Exception ex) {
                Console.WriteLine("Error: " + ex.Message);
            }
        }
    }
}
