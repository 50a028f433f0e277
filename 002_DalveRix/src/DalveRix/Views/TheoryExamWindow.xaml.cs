/*
 * Lets a learner answer essay questions, autosaves the answers and time spent as a draft, and
 * submits them for online grading. Typing in any answer box raises PropertyChanged on a question,
 * which restarts a 500 ms debounce timer that ends in saveDraftNow. A one-second timer counts time
 * spent and also saves every 15 ticks once a draft exists. draftResult is the state shared by all
 * of these paths, and once it is marked evaluated, further time counting and draft saving stop.
 * Submitting saves a draft first, awaits the grading service, then stores an evaluated snapshot
 * and shows the score.
 */
using DalveRix.Util.DB;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.ReadAloud;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using TheArtOfDev.HtmlRenderer.WPF;

using DalveRix.Views.Dialogs;

namespace DalveRix.Views
{
    public partial class TheoryExamWindow : Page
    {
        private readonly List<TheoryQuestion> questions;
        private readonly Course course;
        private readonly CourseYear courseYear;
        private readonly string username;
        private readonly string regNo;
        /// <summary>
        /// Course years keyed by id, used to find the instructions and passages for each question's
        /// own session rather than the page's session.
        /// </summary>
        private readonly Dictionary<int, CourseYear> courseYears;
        private readonly System.Windows.Threading.DispatcherTimer draftSaveTimer;
        private readonly System.Windows.Threading.DispatcherTimer timeSpentTimer;
        /// <summary>
        /// The last saved record for this attempt, either passed in or set after each save; it
        /// carries the identity reused by createSnapshot, and its isEvaluated flag shuts off timers
        /// and autosave.
        /// </summary>
        private TheoryExamResult draftResult;
        /// <summary>
        /// True only while saveDraftNow runs, so property changes raised during a save do not
        /// schedule another save.
        /// </summary>
        private bool isSavingDraft;
        private int timeSpentSeconds;
        /// <summary>
        /// Seconds counted since the last save triggered by the time timer; reset to zero at each
        /// periodic save.
        /// </summary>
        private int unsavedTimeTicks;

        public TheoryExamWindow(Course course, CourseYear courseYear, List<TheoryQuestion> questions, string username, string regNo = null, IEnumerable<CourseYear> courseYears = null, TheoryExamResult savedResult = null)
        {
            this.course=  course;
            this.courseYear= courseYear;
            this.questions = questions;
            this.username = username;
            this.regNo = regNo;
            draftResult = savedResult;
            timeSpentSeconds = savedResult?.timeSpentSeconds ?? 0;
            // Null entries are dropped, and duplicate ids keep the first one. For example, years
            // with ids 3, 3 and 7 give two keys. A null list falls back to the page's own
            // courseYear.
            this.courseYears = (courseYears ?? new[] { courseYear }).Where(item => item != null).GroupBy(item => item.id).ToDictionary(group => group.Key, group => group.First());

            InitializeComponent();
            tbHeader.Text = $"{course.course_code} - {courseYear.session} Theory ({questions.Count} question(s))";
            applyInstructionsAndPassages();
            icQuestions.ItemsSource = questions;

            draftSaveTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(500)
            };
            draftSaveTimer.Tick += DraftSaveTimer_Tick;

            timeSpentTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            timeSpentTimer.Tick += TimeSpentTimer_Tick;

            foreach (var q in questions)
                q.PropertyChanged += Question_PropertyChanged;

            if (savedResult != null && !savedResult.isEvaluated)
                tbDraftStatus.Text = "Draft saved - you can continue this attempt.";
            // Also treated as graded when at least one question is graded and every attempted
            // question is graded; Any is needed because All is true when nothing is attempted.
            if (savedResult?.isEvaluated == true || (questions.Any(q => q.isGraded) && questions.Where(q => q.isAttempted).All(q => q.isGraded)))
            {
                btnSubmit.Visibility = Visibility.Collapsed;
                // This snapshot is built only to compute the score shown and is not saved.
                var snapshot = TheoryExamResult.generate(username, regNo, course.id, course.course_code, courseYear.id, questions);
                tbScoreSummary.Text = $"Score: {snapshot.scorePercent:0.#}%";
                tbScoreSummary.Visibility = Visibility.Visible;
                tbStatus.Text = "Saved graded result";
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Time is counted only for attempts not yet graded.
            if (draftResult?.isEvaluated != true)
                timeSpentTimer.Start();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            timeSpentTimer.Stop();
            draftSaveTimer.Stop();

            // Leaving the page saves the draft so that time and answers typed since the last save
            // are kept.
            if (draftResult?.isEvaluated != true)
                saveDraftNow();
        }

        private void TimeSpentTimer_Tick(object sender, EventArgs e)
        {
            if (draftResult?.isEvaluated == true)
                return;

            timeSpentSeconds++;
            unsavedTimeTicks++;

            // The time is saved only once a draft record exists. For example, after 15 ticks with
            // a saved draft, the counter resets and one save runs; without a draft, time just
            // accumulates until the first answer save.
            if (unsavedTimeTicks >= 15 && draftResult != null && !draftResult.isEvaluated)
            {
                unsavedTimeTicks = 0;
                saveDraftNow();
            }
        }

        private void applyInstructionsAndPassages()
        {
            foreach (var ques in questions)
            {
                // A question whose session id is not in the dictionary uses the page's courseYear
                // instead.
                var mqCourseYear = courseYears.TryGetValue(ques.course_session_id, out var matched) ? matched : courseYear;
                var inst = mqCourseYear.getInstructions();
                var passage = mqCourseYear.getPassages();

                string html = "";
                // Ranges are inclusive. For example, question 4 picks up an instruction with from_
                // 3 and to_ 5. Matches are joined with line breaks, instructions before passages.
                foreach (var i in inst)
                    if (ques.question_no >= i.from_ && ques.question_no <= i.to_)
                        html += i.per_question_instruction + "<br/>";

                foreach (var p in passage)
                    if (ques.question_no >= p.from_ && ques.question_no <= p.to_)
                        html += p.passage + "<br/>";

                ques.instructionAndPassageHtml = html;
            }
        }

        private async void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            var attempted = questions.Count(q => q.isAttempted);
            if (attempted == 0)
            {
                tbStatus.Text = "Answer at least one question before submitting.";
                return;
            }

            if (!ConfirmDialog.show("Submit for Grading", $"Submit {attempted} attempted answer(s) for grading? This requires an internet connection.", "Submit", "Cancel", false))
                return;

            // Both timers are stopped so that no tick saves again while the submit save and the
            // grading are in progress.
            draftSaveTimer.Stop();
            timeSpentTimer.Stop();
            // Grading starts only after a successful save. On failure only the time timer is
            // restarted, and autosave resumes on the next answer change.
            if (!saveDraftNow())
            {
                timeSpentTimer.Start();
                return;
            }

            // The button is disabled during the await so that it cannot be clicked twice; the
            // callback shows or hides the grading indicator.
            btnSubmit.IsEnabled = false;
            icQuestions.IsEnabled = false;
            var gradeResult = await EvaluateTheoryQuestionsService.run(questions, isLoading => tbLoading.Visibility = isLoading ? Visibility.Visible : Visibility.Collapsed);
            icQuestions.IsEnabled = true;
            btnSubmit.IsEnabled = true;

            if (!gradeResult.isSuccessful)
            {
                tbStatus.Text = gradeResult.message ?? "Evaluation failed. Check your connection and try again.";
                timeSpentTimer.Start();
                return;
            }

            // The graded snapshot keeps the draft's identity through createSnapshot. Storing it in
            // draftResult marks the attempt evaluated, which stops time counting and autosave.
            var snapshot = createSnapshot();
            snapshot.isEvaluated = true;
            TheoryExamResultRepository.complete(snapshot);
            draftResult = snapshot;

            btnSubmit.Visibility = Visibility.Collapsed;
            tbScoreSummary.Text = $"Score: {snapshot.scorePercent:0.#}%";
            tbScoreSummary.Visibility = Visibility.Visible;
            tbStatus.Text = $"Grading complete. Score: {snapshot.scorePercent:0.#}%";
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (confirmNavigationExit())
                AppNavigationService.getInstance()?.goHome();
        }

        /// <summary>
        /// Returns whether leaving is allowed and saves where needed. A hidden submit button means
        /// the attempt is already graded, so leaving needs no prompt.
        /// </summary>
        public bool confirmNavigationExit()
        {
            if (btnSubmit.Visibility != Visibility.Visible)
                return true;
            // With nothing attempted, leaving is allowed without a prompt. An existing draft is
            // still saved so that its time is updated, and a failed save blocks leaving.
            if (!questions.Any(q => q.isAttempted))
                return draftResult == null || saveDraftNow();

            var confirmed = DalveRix.Views.Dialogs.ConfirmDialog.show(
                "Leave Theory Practice?",
                "Your answers are saved in Theory Results. You can continue this attempt later.",
                "Leave",
                "Keep answering",
                isDestructive: true);
            if (!confirmed)
                return false;

            // A pending debounced save is cancelled and replaced by an immediate one; its result
            // decides whether navigation goes ahead.
            draftSaveTimer.Stop();
            return saveDraftNow();
        }

        private void Question_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only answer edits trigger a save, and none are triggered while a save is running or
            // after grading.
            if (e.PropertyName != nameof(TheoryQuestion.providedAnswer) || isSavingDraft || draftResult?.isEvaluated == true)
                return;

            tbDraftStatus.Text = "Saving draft...";
            // Restarting the timer debounces typing. Each keystroke pushes the save 500 ms later,
            // so a save runs only after a pause.
            draftSaveTimer.Stop();
            draftSaveTimer.Start();
        }

        private void DraftSaveTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped so that it fires once per pause instead of every 500 ms.
            draftSaveTimer.Stop();
            saveDraftNow();
        }

        private TheoryExamResult createSnapshot()
        {
            var snapshot = TheoryExamResult.generate(username, regNo, course.id, course.course_code, courseYear.id, questions);
            // Copying id, reference, user and creation time from the previous record keeps each
            // save tied to the same attempt.
            if (draftResult != null)
            {
                snapshot.id = draftResult.id;
                snapshot.reference = draftResult.reference;
                snapshot.local_user_id = draftResult.local_user_id;
                snapshot.created_at = draftResult.created_at;
            }
            snapshot.timeSpentSeconds = timeSpentSeconds;
            return snapshot;
        }

        private bool saveDraftNow()
        {
            // Nothing is saved until something is answered or a draft already exists.
            if (!questions.Any(q => q.isAttempted) && draftResult == null)
                return true;

            try
            {
                isSavingDraft = true;
                var snapshot = createSnapshot();
                TheoryExamResultRepository.saveDraft(snapshot);
                draftResult = snapshot;
                tbDraftStatus.Text = "Draft saved";
                return true;
            }
            catch (Exception ex)
            {
                Helpers.log("TheoryExamWindow.saveDraftNow() error: " + ex.Message);
                tbDraftStatus.Text = "Draft save failed. Your answers are still in this window.";
                return false;
            }
            finally
            {
                isSavingDraft = false;
            }
        }
    }
}
