/*
 * Shows one exam question with up to five options, A to E, and records the option the user picks.
 * Three dictionaries key the radio buttons, option buttons and icons by the same letters, so a
 * question's selectedOption or answer indexes all three. Both init and setExamSession must be
 * called, in either order, because displayQuestion returns without drawing until both an exam and
 * a session are set. A click or a key press goes through questionAnswerSelected, which stores the
 * choice, redraws the page and posts an EVENT_QUESTION_ANSWER_SELECTED message. Each redraw first
 * resets every option and then applies markings, explanation, instruction, passage and topic from
 * the question and the session flags.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using System.Windows.Media.Animation;
using MaterialDesignThemes.Wpf;

namespace MireLio.UserControls.Exam
{
    /// <summary>
    /// Interaction logic for QuestionPageCtrl.xaml
    /// </summary>
    public partial class QuestionPageCtrl : UserControl
    {
        /// <summary>
        /// Set by init; the current question, the course session and the topics list all come from
        /// it.
        /// </summary>
        private Exams exam;
        private Question question;
        private ExamSession examSession;
        /// <summary>
        /// Letter-keyed maps filled in the constructor; all three share the keys A to E.
        /// </summary>
        private Dictionary<string, Button> questionOptionsBox = new Dictionary<string, Button>();
        private Dictionary<string, RadioButton> radioButtons = new Dictionary<string, RadioButton>();
        private Dictionary<string, PackIcon> icons = new Dictionary<string, PackIcon>();
        /// <summary>
        /// Resolved once when the control is created, from application resources; FindResource
        /// throws if the key is missing.
        /// </summary>
        string fa_check = Application.Current.FindResource("fa_check").ToString();
        string fa_times = Application.Current.FindResource("fa_times").ToString();

        public QuestionPageCtrl()
        {
            this.InitializeComponent();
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
            topicText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Redraws only if an exam is already set, so calling this before init shows nothing until
        /// init runs.
        /// </summary>
        public void setExamSession(ExamSession examSession)
        {
            this.examSession = examSession;
            if (exam != null)
            {
                this.displayQuestion(exam.getCurrentQuestion());
            }
        }

        public void init(Exams exam)
        {
            this.exam = exam;
            this.displayQuestion(exam.getCurrentQuestion());
        }

        /// <summary>
        /// Returns early while exam or session is null. The label reads, for example, "Question 3
        /// of 40" from arrangement_no and the exam's selectedNumOfQuestion.
        /// </summary>
        public void displayQuestion(Question question)
        {
            if (exam == null || examSession == null)
            {
                return;
            }
            this.question = question;
            questionNoText.Content =  "Question " + question.arrangement_no + " of " +  this.exam.selectedNumOfQuestion;

            questionText.Text = Helpers.wrapInDivTag(question.question);
            optionAText.Text = Helpers.wrapInDivTag(question.option_a);
            optionBText.Text = Helpers.wrapInDivTag(question.option_b);
            optionCText.Text = Helpers.wrapInDivTag(question.option_c);
            optionDText.Text = Helpers.wrapInDivTag(question.option_d);
            optionEText.Text = Helpers.wrapInDivTag(question.option_e);
            // The rendered explanation ends with the correct letter in bold, so revealing it also
            // reveals the answer.
            explanationText.Text = Helpers.wrapInDivTag(question.answer_meta) + "<br/><div><strong>Answer: " + question.answer + "</strong></div>";
            showInstructionAndPassage(exam, question);
            if (string.IsNullOrEmpty(question.option_d))
            {
                btnDBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnDBox.Visibility = Visibility.Visible;
            }
            // IsNullOrWhiteSpace also covers null and empty, so option E is hidden when it is
            // missing or blank.
            if (string.IsNullOrEmpty(question.option_e) || string.IsNullOrWhiteSpace(question.option_e))
            {
                btnEBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnEBox.Visibility = Visibility.Visible;
            }
            // A single question can reveal its explanation through its own flag, as in practice
            // mode, even when the session setting is off.
            if (question.showExamplanation || this.examSession.showExplanation)
            {
                explanationContainer.Visibility = Visibility.Visible;
            }
            else
            {
                explanationContainer.Visibility = Visibility.Collapsed;
            }

            if (this.examSession.showRadioButtons)
            {
                foreach (KeyValuePair<string, RadioButton> entry in radioButtons)
                {
                    entry.Value.IsChecked = false;
                }
            }
            else
            {
                foreach (KeyValuePair<string, RadioButton> entry in radioButtons)
                {
                    entry.Value.Visibility = Visibility.Collapsed;
                }
            }
            // Clears the highlights and icons left by the previously shown question before
            // applying this one's state.
            foreach (KeyValuePair<string, Button> entry in questionOptionsBox)
            {
                entry.Value.Background = Brushes.Transparent;
            }
            foreach (KeyValuePair<string, PackIcon> entry in icons)
            {
                entry.Value.Visibility = Visibility.Collapsed;
            }
            // Letters outside A to E, such as a stray key press, fail this check and leave no
            // option highlighted.
            if (question.isAttempted && radioButtons.ContainsKey(question.selectedOption))
            {
                RadioButton rd = radioButtons[question.selectedOption];
                Button btn = questionOptionsBox[question.selectedOption];
                PackIcon icon = icons[question.selectedOption];
                // When markings are on, the picked option is painted as wrong first; if it is also
                // the answer, the next block repaints it as correct. For example, picking C when
                // the answer is A leaves C red with a cross and A green with a thumb.
                if (this.examSession.showMarkings())
                {
                    btn.Background = KStrings.WRONG_ANSWER_COLOR;
                    icon.Kind = PackIconKind.TimesCircleOutline;
                    icon.Foreground = Brushes.Red;
                    icon.Visibility = Visibility.Visible;
                }else
                {
                    btn.Background = KStrings.SELECTED_OPTION;
                }
                rd.IsChecked = true;
            }
            // In practice mode the correct answer is revealed only after an attempt; in marking
            // mode it is revealed for every question.
            if (this.examSession.showMarkings() || (examSession.isPractice && question.isAttempted))
            {
                if (radioButtons.ContainsKey(question.answer))
                {
                    radioButtons[question.answer].IsChecked = true;
                    questionOptionsBox[question.answer].Background = KStrings.CORRECT_ANSWER_COLOR;
                    PackIcon icon = icons[question.answer];
                    icon.Kind = PackIconKind.ThumbUpOutline;
                    icon.Foreground = Brushes.Green;
                    icon.Visibility = Visibility.Visible;
                }
                if (question.isCorrect())
                {
                    markerCorrect.Visibility = Visibility.Visible;
                    // Hidden keeps the marker's layout space while markings are on, whereas the
                    // else branch collapses both markers so they take no space.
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
        }

        /// <summary>
        /// Hides both blocks first, then shows the first instruction and the first passage whose
        /// inclusive range holds question_no, not arrangement_no. For example, question_no 7
        /// matches a range of 5 to 10. The getters return empty lists when nothing is set, so the
        /// loops never see null.
        /// </summary>
        private void showInstructionAndPassage(Exams exam, Question question)
        {
            int currentQuestionNo = question.question_no;
            InstructionText.Visibility = Visibility.Collapsed;
            PassageText.Visibility = Visibility.Collapsed;
            List<Instruction> instructionslist = exam.courseYear.getInstructions();
            List<Passage> passageslist = exam.courseYear.getPassages();

            foreach (Instruction instruction in instructionslist)
            {
                if (currentQuestionNo >= instruction.from_ && currentQuestionNo <= instruction.to_)
                {
                    InstructionText.Text = instruction.per_question_instruction;
                    InstructionText.Visibility = Visibility.Visible;
                    break;
                }
            }
            foreach (Passage passage in passageslist)
            {
                if (currentQuestionNo >= passage.from_ && currentQuestionNo <= passage.to_)
                {
                    PassageText.Text = passage.passage;
                    PassageText.Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// Supplies images for the rendered HTML: takes the file name from the image source, looks
        /// it up under the current question's course session, and falls back to the exam's course
        /// year id when that id is 0. Any failure, including a path that cannot form an absolute
        /// Uri, is written to the console and no image is supplied.
        /// </summary>
        private void QuestionText_ImageLoad(object sender, TheArtOfDev.HtmlRenderer.WPF.RoutedEvenArgs<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs> args)
        {
            try
            {
                int courseSessionId = exam.getCurrentQuestion().course_session_id;
                if (courseSessionId == 0)
                {
                    courseSessionId = exam.courseYear.id;
                }
                string path = FileReader.getCourseSessionImagePath(Helpers.getFilenameFromPath(args.Data.Src), courseSessionId);
                args.Data.Callback(new BitmapImage(new Uri(path)));
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }

        private void btnABox_Click(object sender, RoutedEventArgs e)
        {
            questionAnswerSelected("A");
        }

        private void btnBBox_Click(object sender, RoutedEventArgs e)
        {
            questionAnswerSelected("B");
        }

        private void btnCBox_Click(object sender, RoutedEventArgs e)
        {
            questionAnswerSelected("C");
        }

        private void btnDBox_Click(object sender, RoutedEventArgs e)
        {
            questionAnswerSelected("D");
        }

        private void btnEBox_Click(object sender, RoutedEventArgs e)
        {
            questionAnswerSelected("E");
        }

        /// <summary>
        /// Ignored when the session hides radio buttons. In practice mode it also turns on this
        /// question's explanation, and it redraws the page before posting the event, with the exam
        /// as payload.
        /// </summary>
        private void questionAnswerSelected(string selectedOption)
        {
            if (!examSession.showRadioButtons) return;
            if (examSession.isPractice)
            {
                question.showExamplanation = true;
            }
            question.selectedOption = selectedOption;
            displayQuestion(question);
            MyEventBus.post(new EventMessage(EventMessage.EVENT_QUESTION_ANSWER_SELECTED, exam));
        }

        /// <summary>
        /// Passes the key string straight through, so only "A" to "E" highlight an option.
        /// </summary>
        public void questionOptionKeyPressed(string optionKeyPressed)
        {
            questionAnswerSelected(optionKeyPressed);
        }

        /// <summary>
        /// Shows the topic title only when topicId is positive, the session runs without a timer,
        /// and the id is found in the exam's topics list; a null list simply yields no topic.
        /// </summary>
        private void showTopic(Question question)
        {
            topicText.Visibility = Visibility.Collapsed;
            int topicId = question.topicId;
            if (topicId <= 0)
            {
                return;
            }
            if (!examSession.useTimer)
            {
                Topic topic = Topic.getTopicForId(exam.topicsList, topicId);
                if (topic == null)
                {
                    return;
                }
                topicText.Visibility = Visibility.Visible;
                topicText.Content = topic.title;
            }
        }
    }
}
