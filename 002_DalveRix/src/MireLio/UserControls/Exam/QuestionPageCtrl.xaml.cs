/*
 * Renders one exam question and keeps its on-screen state in step with the question and the exam
 * session. init or setExam supplies the exam and setExamSession supplies the session, and
 * displayQuestion draws nothing until both are set. Each call to displayQuestion rebuilds the
 * whole page: option texts, instruction and passage, explanation, selection colours, correct and
 * wrong markers, topic and toolbar buttons. Option clicks and keyboard input both go through
 * questionAnswerSelected, which stores the letter, redraws, saves the pending session and posts an
 * event. The read-aloud phrase and the per-question bookmark state are kept in fields so later
 * calls can reapply them.
 */
using DalveRix.Util.DB;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.ReadAloud;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TheArtOfDev.HtmlRenderer.WPF;

namespace MireLio.UserControls.Exam
{
    /// <summary>
    /// Interaction logic for QuestionPageCtrl.xaml
    /// </summary>
    public partial class QuestionPageCtrl : UserControl
    {
        private Exams exam;
        private Question question;
        private ExamSession examSession;
        /// <summary>
        /// Unhighlighted HTML currently shown in the instruction and passage panels.
        /// setReadAloudPhrase re-highlights from these instead of from panel text that is already
        /// highlighted. showInstructionAndPassage resets both to empty before it searches for a
        /// match.
        /// </summary>
        private string currentInstructionHtml = "";
        private string currentPassageHtml = "";

        /// <summary>
        /// Null or empty means no highlighting, and highlightSpoken then returns its input
        /// unchanged.
        /// </summary>
        private string activeReadAloudPhrase = null;

        /// <summary>
        /// Static, so it is shared by every instance of this control. It is raised at the start of
        /// each displayQuestion call that passes the guard, before any rendering.
        /// </summary>
        public static event Action<Exams, Question> questionDisplayed;

        /// <summary>
        /// These three maps are keyed by option letter "A" to "E" and are filled in the
        /// constructor. Selection code uses them to find the button, radio button and icon for a
        /// letter such as question.selectedOption or question.answer.
        /// </summary>
        private Dictionary<string, Button> questionOptionsBox = new Dictionary<string, Button>();
        private Dictionary<string, RadioButton> radioButtons = new Dictionary<string, RadioButton>();
        private Dictionary<string, PackIcon> icons = new Dictionary<string, PackIcon>();
        /// <summary>
        /// Maps a question id to whether it is bookmarked, so the repository is queried at most
        /// once per id for this control. The shown code only adds entries or sets them to true.
        /// </summary>
        private readonly Dictionary<int, bool> bookmarkStatusCache = new Dictionary<int, bool>();

        /// <summary>
        /// Looked up once at construction; FindResource throws if either resource key is missing
        /// from the application resources.
        /// </summary>
        String fa_check = Application.Current.FindResource("fa_check").ToString(),
               fa_times = Application.Current.FindResource("fa_times").ToString();

        public QuestionPageCtrl()
        {
            InitializeComponent();
            // Font sizes are set only from this handler, so panels keep their XAML defaults until
            // the first size change.
            SizeChanged += QuestionPageCtrl_SizeChanged;

            // The keys must match the letters passed by the click handlers and the values stored
            // in question.answer and question.selectedOption.
            radioButtons.Add("A", rd_A);
            radioButtons.Add("B", rd_B);
            radioButtons.Add("C", rd_C);
            radioButtons.Add("D", rd_D);
            radioButtons.Add("E", rd_E);
            
            icons.Add("A", Icon_A);
            icons.Add("B", Icon_B);
            icons.Add("C", Icon_C);
            icons.Add("D", Icon_D);
            icons.Add("E", Icon_E);

            questionOptionsBox.Add("A", btnABox);
            questionOptionsBox.Add("B", btnBBox);
            questionOptionsBox.Add("C", btnCBox);
            questionOptionsBox.Add("D", btnDBox);
            questionOptionsBox.Add("E", btnEBox);
            topicText.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Make font size grow based on width
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuestionPageCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Two fixed steps around a 1000-pixel width: at 1200 wide the question and passage use
            // 19 and the options 16; at 800 wide they use 17 and 15.
            var questionFontSize = ActualWidth >= 1000 ? 19 : 17;
            var optionFontSize = ActualWidth >= 1000 ? 16 : 15;

            questionText.FontSize = questionFontSize;
            InstructionText.FontSize = questionFontSize;
            PassageText.FontSize = questionFontSize;

            optionAText.FontSize = optionFontSize;
            optionBText.FontSize = optionFontSize;
            optionCText.FontSize = optionFontSize;
            optionDText.FontSize = optionFontSize;
            optionEText.FontSize = optionFontSize;
        }

        public void setExamSession(ExamSession examSession)
        {
            // setExamSession and init may be called in either order. Whichever comes second
            // triggers the first display, because displayQuestion returns early until both fields
            // are set.
            this.examSession = examSession;
            if (exam != null)
            {
                displayQuestion(exam.getCurrentQuestion());
            }
        }

        public void init(Exams exam)
        {
            this.exam = exam;
            displayQuestion(exam.getCurrentQuestion());
        }
        
        
        /// <summary>
        /// Stores the exam only and does not render, unlike init.
        /// </summary>
        public void setExam(Exams exam)
        {
            this.exam = exam;
        }

        /// <summary>
        /// Display the given question
        /// </summary>
        public void displayQuestion(Question question)
        {
            // Nothing is rendered and the questionDisplayed event is not raised until both an exam
            // and a session are present.
            if (exam == null || examSession == null)
                return;
            
            this.question = question;
            // Copies the delegate to a local first, so a handler that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            Action<Exams, Question> captureQuestion = questionDisplayed;
            captureQuestion?.Invoke(exam, question);

            // For example, arrangement_no 3 in an exam with selectedNumOfQuestion 40 gives
            // "Question 3 of 40".
            questionNoText.Content = "Question " + question.arrangement_no + " of " + exam.selectedNumOfQuestion;
            questionText.Text = Helpers.wrapInDivTag(highlightSpoken(question.question));

            /// Set the options
            optionAText.Text = Helpers.wrapInDivTag(highlightSpoken(question.option_a));
            optionBText.Text = Helpers.wrapInDivTag(highlightSpoken(question.option_b));
            optionCText.Text = Helpers.wrapInDivTag(highlightSpoken(question.option_c));
            // Accessible names are set for all five options, including D and E when they are
            // hidden, so stale names from the previous question are replaced.
            setAnswerOptionAccessibilityName("A", "A", question.option_a);
            setAnswerOptionAccessibilityName("B", "B", question.option_b);
            setAnswerOptionAccessibilityName("C", "C", question.option_c);

            /// Set option D
            var canShowOptionD = !String.IsNullOrEmpty(question.option_d);
            // D is shown for any non-empty text, while E is shown only for text that is not blank.
            // When hidden, the option's HTML panel keeps its old text but the whole button is
            // collapsed.
            btnDBox.Visibility = canShowOptionD ? Visibility.Visible : Visibility.Collapsed;
            setAnswerOptionAccessibilityName("D", "D", question.option_d);

            if (canShowOptionD)
                optionDText.Text = Helpers.wrapInDivTag(highlightSpoken(question.option_d));

            /// Set option E
            var canShowOptionE = !String.IsNullOrWhiteSpace(question.option_e);
            btnEBox.Visibility = canShowOptionE ? Visibility.Visible : Visibility.Collapsed;
            setAnswerOptionAccessibilityName("E", "E", question.option_e);

            if (canShowOptionE)
                optionEText.Text = Helpers.wrapInDivTag(highlightSpoken(question.option_e));

            /// Set the instruction and passage
            showInstructionAndPassage(exam, question);

            // The session decides whether this question's explanation and video may be revealed.
            var showExplanation = examSession.shouldRevealExplanationForQuestion(question);

            /// Set the explanation
            if (showExplanation)
            {
                // The explanation is built from the question's answer_meta HTML plus a bold line
                // with the answer letter. It is not passed through read-aloud highlighting.
                explanationText.Text = Helpers.wrapInDivTag(question.answer_meta) + "<br/><div><strong>Answer: " + question.answer + "</strong></div>";
                explanationContainer.Visibility = Visibility.Visible;
            }
            else
            {
                explanationContainer.Visibility = Visibility.Collapsed;
            }

            // The video button needs both a revealed explanation and a non-blank link.
            btnWatchVideo.Visibility = (showExplanation && !String.IsNullOrWhiteSpace(question.video_link))
                                       ? Visibility.Visible
                                       : Visibility.Collapsed;

            // When radio buttons are used, all of them are cleared here and the stored selection
            // is reapplied further down; otherwise they are collapsed.
            if (examSession.showRadioButtons)
            {
                //all radio buttons are unselected when question set
                foreach (KeyValuePair<string, RadioButton> entry in radioButtons)
                {
                    entry.Value.IsChecked = false;
                }
            }
            else
            {
                //hide all radio buttons
                foreach (KeyValuePair<string, RadioButton> entry in radioButtons)
                {
                    entry.Value.Visibility = Visibility.Collapsed;
                }
            }

            //set all the options color to transparent
            foreach (KeyValuePair<string, Button> entry in questionOptionsBox)
            {
                entry.Value.Background = Brushes.Transparent;
                AutomationProperties.SetItemStatus(entry.Value, "Not selected");
            }

            /// Hide all icons when question set
            foreach (KeyValuePair<string, PackIcon> entry in icons)
            {
                entry.Value.Visibility = Visibility.Collapsed;
            }

            var showExplanationWithAnswerHighlighted = examSession.shouldHighlightOptionsForQuestion(question);

            /// Set previous chosen answer on question
            if (question.isAttempted && radioButtons.ContainsKey(question.selectedOption))
            {
                var radio = radioButtons[question.selectedOption];
                var optionBox = questionOptionsBox[question.selectedOption];
                var icon = icons[question.selectedOption];
                AutomationProperties.SetItemStatus(optionBox, "Selected");

                // The chosen option is first painted as wrong. If it is also the correct answer,
                // the block below repaints it as correct. For example, choosing B when the answer
                // is C leaves B red with a Close icon and C green with a Check icon, and both
                // radios are checked. Choosing C when the answer is C leaves only C, shown in
                // green.
                if (showExplanationWithAnswerHighlighted)
                {
                    optionBox.Background = KStrings.WRONG_ANSWER_COLOR;
                    icon.Kind = PackIconKind.Close;
                    icon.Foreground = Brushes.Red;
                    icon.Visibility = Visibility.Visible;
                }
                else
                {
                    // Without answer highlighting, the choice is shown in a neutral brand colour,
                    // so correctness is not revealed.
                    optionBox.Background = (Brush)FindResource("SubtleBrandSurfaceBrush");
                }

                radio.IsChecked = true;
            }

            if (showExplanationWithAnswerHighlighted)
            {
                if (radioButtons.ContainsKey(question.answer))
                {
                    // The correct option's radio is checked as well, so in highlight mode two
                    // radios can appear checked at once.
                    radioButtons[question.answer].IsChecked = true;
                    questionOptionsBox[question.answer].Background = KStrings.CORRECT_ANSWER_COLOR;
                    var icon = icons[question.answer];
                    icon.Kind = PackIconKind.Check;
                    icon.Foreground = Brushes.Green;
                    icon.Visibility = Visibility.Visible;
                }

                if (question.isCorrect())
                {
                    // The two markers overlap in one grid cell, so the one not in use is Hidden.
                    // In the else branch both are Collapsed, so the marker row takes no space.
                    markerCorrect.Visibility = Visibility.Visible;
                    markerWrong.Visibility = Visibility.Hidden;
                }
                else
                {
                    markerWrong.Visibility = Visibility.Visible;
                    markerCorrect.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                markerWrong.Visibility = Visibility.Collapsed;
                markerCorrect.Visibility = Visibility.Collapsed;
            }

            showTopic(question);
            // Any toolbar status message from the previous question is cleared on every redraw.
            questionToolStatus.Visibility = Visibility.Collapsed;
            updateBookmarkButton();
            // Questions without a positive id get neither error reporting nor bookmarking;
            // updateBookmarkButton applies the same id check.
            btnReportError.Visibility = question.id > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private string highlightSpoken(string html)
        {
            return String.IsNullOrEmpty(activeReadAloudPhrase) ? html : ReadAloudContent.highlightPhrase(html, activeReadAloudPhrase);
        }

        /// <summary>
        /// Reapply the read-aloud highlight for the given phrase to the
        /// question, its options and the visible instruction and passage.
        /// </summary>
        public void setReadAloudPhrase(string phrase)
        {
            // The phrase is stored even when no question is shown yet, so the next displayQuestion
            // call applies it.
            activeReadAloudPhrase = phrase;
            if (question == null)
                return;

            questionText.Text = Helpers.wrapInDivTag(highlightSpoken(question.question));
            optionAText.Text = Helpers.wrapInDivTag(highlightSpoken(question.option_a));
            optionBText.Text = Helpers.wrapInDivTag(highlightSpoken(question.option_b));
            optionCText.Text = Helpers.wrapInDivTag(highlightSpoken(question.option_c));
            // Option panels hidden for blank D or E text are not rewritten.
            if (!String.IsNullOrWhiteSpace(question.option_d))
                optionDText.Text = Helpers.wrapInDivTag(highlightSpoken(question.option_d));
            if (!String.IsNullOrWhiteSpace(question.option_e))
                optionEText.Text = Helpers.wrapInDivTag(highlightSpoken(question.option_e));
            // Instruction and passage are rewritten only when their panels are visible. They use
            // the cached source HTML without the div wrapper, matching how
            // showInstructionAndPassage sets them.
            if (InstructionText.Visibility == Visibility.Visible)
                InstructionText.Text = highlightSpoken(currentInstructionHtml);
            if (PassageText.Visibility == Visibility.Visible)
                PassageText.Text = highlightSpoken(currentPassageHtml);
        }

        private void setAnswerOptionAccessibilityName(string optionKey, string optionLabel, string optionText)
        {
            Button optionBox;
            if (!questionOptionsBox.TryGetValue(optionKey, out optionBox))
                return;

            // Tags are replaced by spaces before entities are decoded, so encoded text such as
            // "&lt;b&gt;" survives as a literal "<b>". For example, "<p>4 &amp; 5</p>" becomes " 4
            // & 5 ", and after whitespace is collapsed and trimmed it becomes "4 & 5". Null option
            // text is treated as empty.
            var plainText = WebUtility.HtmlDecode(Regex.Replace(optionText ?? string.Empty, "<[^>]+>", " "));
            plainText = Regex.Replace(plainText, @"\s+", " ").Trim();

            // Caps the name text at 120 characters. A 130-character text keeps its first 117
            // characters, trimmed at the end, plus "...".
            if (plainText.Length > 120)
                plainText = plainText.Substring(0, 117).TrimEnd() + "...";

            var accessibleName = $"Option {optionLabel}";
            // An empty option yields just "Option D", with no colon.
            if (!string.IsNullOrEmpty(plainText))
                accessibleName = $"{accessibleName}: {plainText}";

            AutomationProperties.SetName(optionBox, accessibleName);
            AutomationProperties.SetHelpText(optionBox, "Select this answer option.");
        }

        private void updateBookmarkButton()
        {
            // Without a session, a question or a positive question id there is nothing to key a
            // bookmark on, so the button is hidden.
            if (examSession == null || question == null || question.id <= 0)
            {
                btnBookmark.Visibility = Visibility.Collapsed;
                return;
            }

            btnBookmark.Visibility = Visibility.Visible;

            bool isBookmarked;
            if (!bookmarkStatusCache.TryGetValue(question.id, out isBookmarked))
            {
                // The lookup is scoped by the active local user, the session's exam content id and
                // the question id, and its result is cached for this question id.
                isBookmarked = BookmarkedQuestionRepository.exists(
                    MireLio.Util.Users.ActiveUserService.getInstance().activeLocalUserId,
                    examSession.examContentId,
                    question.id);
                bookmarkStatusCache[question.id] = isBookmarked;
            }
            bookmarkIcon.Kind = isBookmarked ? PackIconKind.Bookmark : PackIconKind.BookmarkOutline;
            bookmarkText.Text = isBookmarked ? "Bookmarked" : "Bookmark";
        }

        private void btnBookmark_Click(object sender, RoutedEventArgs e)
        {
            if (exam == null || question == null || question.id <= 0)
                return;

            try
            {
                // Stores a snapshot of the question text together with course, session and topic
                // metadata. The course id becomes 0 and the course code null when the exam has no
                // course.
                var bookmark = new MireLio.Model.BookmarkedQuestion
                {
                    exam_content_id = examSession.examContentId,
                    question_id = question.id,
                    course_id = exam.course?.id ?? 0,
                    course_code = exam.course?.course_code,
                    course_session_id = exam.getSourceSessionId(question),
                    question_no = question.question_no,
                    question_text = question.question,
                    question = question.question,
                    topic_id = question.topicId,
                    topic = MireLio.Model.Topic.getTopicForId(exam.topicsList, question.topicId)?.title,
                    session = exam.getSourceSession(question)?.session
                };

                // createIfNotExists reports whether a new row was written. Both outcomes mean the
                // question is now bookmarked, so the cache is set to true either way.
                var created = BookmarkedQuestionRepository.createIfNotExists(bookmark);
                bookmarkStatusCache[question.id] = true;
                updateBookmarkButton();
                showQuestionToolStatus(created ? "Question bookmarked." : "This question is already bookmarked.");
            }
            catch (Exception)
            {
                // Any failure only shows a message, and the cached bookmark state is left
                // unchanged.
                showQuestionToolStatus("Could not bookmark this question. Please try again.");
            }
        }

        private void btnReportError_Click(object sender, RoutedEventArgs e)
        {
            if (exam == null || question == null || question.id <= 0)
                return;

            Helpers.ShowOwnedDialog(new DalveRix.Views.Dialogs.ReportErrorDialog(exam, question));
        }

        /// <summary>
        /// Get the instruction and passage for the given question and display them.
        /// Also if there is a image inside the instruction or passage, show it.
        /// </summary>
        /// <param name="question"></param>
        private void showInstructionAndPassage(Exams exam, Question question)
        {
            var questionNo = question.question_no;
            // Both panels and their cached HTML are reset first, so a question with no matching
            // range does not keep the previous question's instruction or passage.
            InstructionText.Visibility = Visibility.Collapsed;
            PassageText.Visibility = Visibility.Collapsed;
            currentInstructionHtml = "";
            currentPassageHtml = "";

            // Instructions and passages come from the question's source session. A null session
            // yields empty lists, and nothing is shown.
            var sourceSession = exam.getSourceSession(question);
            var instructions = sourceSession?.getInstructions() ?? new List<Model.Instruction>();
            var passages = sourceSession?.getPassages() ?? new List<Model.Passage>();

            foreach (var instruction in instructions)
            {
                // Ranges are inclusive and compared against question_no, not arrangement_no, and
                // the first matching entry wins. For example, an instruction with from_ 1 and to_
                // 5 covers question_no 5 but not 6.
                if (questionNo >= instruction.from_ && questionNo <= instruction.to_)
                {
                    currentInstructionHtml = instruction.per_question_instruction;
                    InstructionText.Text = highlightSpoken(currentInstructionHtml);
                    InstructionText.Visibility = Visibility.Visible;
                    break;
                }
            }

            foreach (var passage in passages)
            {
                if (questionNo >= passage.from_ && questionNo <= passage.to_)
                {
                    currentPassageHtml = passage.passage;
                    PassageText.Text = highlightSpoken(currentPassageHtml);
                    PassageText.Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// Custom action hooked when <img/> is used in the HTML panels.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void QuestionText_ImageLoad(object sender, TheArtOfDev.HtmlRenderer.WPF.RoutedEvenArgs<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs> args)
        {
            try
            {
                // The course session id is taken from the exam's current question. A value of 0
                // falls back to the exam's courseYear id.
                int courseSessionId = exam.getCurrentQuestion().course_session_id;
                if (courseSessionId == 0)
                    courseSessionId = exam.courseYear.id;
                // Only the file name from the img src is used; it is resolved against the local
                // image folder for that course session.
                var name = Helpers.getFilenameFromPath(args.Data.Src);
                var imagePath = FileReader.getCourseSessionImagePath(name, courseSessionId);
                BitmapImage bi3 = new BitmapImage(new Uri(imagePath));
                // Hands the loaded bitmap back to the HTML renderer. If any step throws, the error
                // is written to the console and the image stays unloaded.
                args.Data.Callback(bi3);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// When answer 'A' is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnABox_Click(object sender, RoutedEventArgs e)
        {
            // Each option button only forwards its letter; all selection logic is in
            // questionAnswerSelected.
            questionAnswerSelected("A");
        }

        /// <summary>
        /// When answer 'B' is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBBox_Click(object sender, RoutedEventArgs e)
        {
            questionAnswerSelected("B");
        }

        /// <summary>
        /// When answer 'C' is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCBox_Click(object sender, RoutedEventArgs e)
        {
            questionAnswerSelected("C");
        }

        /// <summary>
        /// When answer 'D' is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDBox_Click(object sender, RoutedEventArgs e)
        {
            questionAnswerSelected("D");
        }

        /// <summary>
        /// When answer 'E' is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEBox_Click(object sender, RoutedEventArgs e)
        {
            questionAnswerSelected("E");
        }

        /// <summary>
        /// Called when question option is pressed
        /// </summary>
        /// <param name="selectedOption"></param>
        private void questionAnswerSelected(String selectedOption)
        {
            // When the session hides radio buttons, clicks and key presses leave the answer
            // unchanged.
            if (!examSession.showRadioButtons) return;
            question.selectedOption = selectedOption;
            // Redrawing after the letter is stored recomputes colours, markers and explanation
            // visibility under the session's rules for the new selection.
            displayQuestion(question);
            // The session is saved after the redraw, and the ANSWER_SELECT event is posted last,
            // carrying the exam.
            PendingExamService.getInstance().save(examSession);
            MyEventBus.post(new Model.EventMessage(Model.EventMessageType.ANSWER_SELECT, exam));
        }

        /// <summary>
        /// Watch explanation video link on browser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWatchVideo_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(question?.video_link))
                return;

            Uri videoUri;
            // Only absolute http or https URLs are opened. A link without a scheme, or one with
            // any other scheme, shows the error message instead.
            if (!Uri.TryCreate(question.video_link, UriKind.Absolute, out videoUri)
                || (videoUri.Scheme != Uri.UriSchemeHttp && videoUri.Scheme != Uri.UriSchemeHttps))
            {
                showQuestionToolStatus("Could not open the video explanation.");
                return;
            }

            try
            {
                // On .NET Framework, starting a process with a URL hands it to the shell, which
                // opens it in the default browser.
                Process.Start(new System.Diagnostics.ProcessStartInfo(videoUri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception)
            {
                showQuestionToolStatus("Could not open the video explanation.");
            }
        }

        /// <summary>
        /// Show a compact message under the per-question toolbar.
        /// </summary>
        private void showQuestionToolStatus(String message)
        {
            // The message stays visible until the next displayQuestion call hides it.
            questionToolStatus.Text = message;
            questionToolStatus.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// called when typed on keyboard
        /// </summary>
        /// <param name="optionKeyPressed"></param>
        public void questionOptionKeyPressed(String optionKeyPressed)
        {
            // A letter outside A to E is still stored as the selection, but displayQuestion then
            // shows no option as selected.
            questionAnswerSelected(optionKeyPressed);
        }

        /// <summary>
        /// Show the topic linked with question
        /// </summary>
        /// <param name="question"></param>
        private void showTopic(Question question)
        {
            // The topic label is hidden first, so it stays hidden when the topic id is not
            // positive, the session uses a timer, or no topic matches the id.
            topicText.Visibility = Visibility.Hidden;
            int topicId = question.topicId;
            if (topicId <= 0) return;

            if (!examSession.useTimer)
            {
                /// Only show if user is on `examSession` page not on `timedExamSession` page
                var topic = Model.Topic.getTopicForId(exam.topicsList, topicId);
                if (topic == null) return;

                topicText.Visibility = Visibility.Visible;
                topicText.Content = topic.title;
            }
        }
    }
}
