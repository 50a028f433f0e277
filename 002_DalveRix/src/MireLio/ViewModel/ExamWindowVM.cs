/*
 * Runs an exam session hosted by either an ExamPage or an ExamWindow. An optional countdown timer
 * counts elapsed seconds and updates the CountDown text. It also saves the pending session every
 * five seconds and submits automatically when time runs out. Navigation and option keys are posted
 * on the event bus together with the Exams for the given page. Submission, whether confirmed or
 * forced by the timer, finalises the session and stores the result and streak on a background
 * task. It then shows either a completion message or the result dialog.
 */
using DalveRix.Action;
using DalveRix.Model.Exam;
using DalveRix.Util.DB;
using DalveRix.Views.Dialogs;
using DalveRix.Views.Pages;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.SmartReview;
using MireLio.Util.Streak;
using MireLio.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MireLio.ViewModel {
    internal class ExamWindowVM : ObservableObject {
        private const int EVENT_NEXT_QUESTION = 4;
        private const int EVENT_PREVIOUS_QUESTION = 5;
        private const int EVENT_EXAM_WINDOW_CLOSED = 8;
        private const int EVENT_OPTION_KEY_PRESSED = 11;

        private Timer myTimer;
        private string countDown;
        private readonly ExamPage examPage;
        private readonly ExamWindow examWindow;
        /// <summary>
        /// Set at the start of submitNow and cleared only when saving fails, so a second submit
        /// attempt is ignored.
        /// </summary>
        private bool isSubmitting;

        public ExamSession examSession { get; set; }

        public ExamResult completedExamResult { get; private set; }

        public List<PostExamReviewSummary> completedReviewSummaries { get; private set; }

        public string CountDown {
            get {
                return countDown;
            }
            set {
                countDown = value;
                NotifyPropertyChanged("CountDown");
            }
        }

        public ExamWindowVM(ExamSession examSession, ExamPage examPage) {
            this.examSession = examSession;
            this.examPage = examPage;
            if (examSession.useTimer) {
                myTimer = new Timer(timerTick);
                // Starting from duration minus elapsedSeconds lets a resumed session continue with
                // the time it had left.
                myTimer.start(examSession.duration - examSession.elapsedSeconds);
            }
        }

        /// <summary>
        /// This path has no page, so every page call below goes through the null-conditional
        /// operator.
        /// </summary>
        public ExamWindowVM(ExamSession examSession, ExamWindow examWindow) : this(examSession, (ExamPage)null) {
            this.examWindow = examWindow;
        }

        /// <summary>
        /// timeSecs is displayed as remaining time; 3725 gives "01:02:05". Hours come from
        /// TotalHours, so 25 hours shows as 25 and does not wrap.
        /// </summary>
        private void timerTick(long timeSecs) {
            examSession.elapsedSeconds++;
            TimeSpan remaining = TimeSpan.FromSeconds(timeSecs);
            CountDown = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)remaining.TotalHours, remaining.Minutes, remaining.Seconds);
            // Every fifth elapsed second, the visible question's time is checkpointed and the
            // session is saved so it can be resumed.
            if (examSession.elapsedSeconds % 5 == 0) {
                examPage?.checkpointVisibleQuestionTime();
                PendingExamService.getInstance().save(examSession);
            }
            // When the countdown reaches zero, the exam is submitted without the confirmation
            // dialog.
            if (timeSecs <= 0) {
                submitNow();
            }
        }

        public void next(int pageIndex) {
            // pageIndex must be a valid index into examsList, or the indexer throws before
            // anything is posted.
            MyEventBus.post(new EventMessage(EVENT_NEXT_QUESTION, examSession.examsList[pageIndex]));
        }

        public void previous(int pageIndex) {
            MyEventBus.post(new EventMessage(EVENT_PREVIOUS_QUESTION, examSession.examsList[pageIndex]));
        }

        public void questionOptionKeyPressed(int pageIndex, string selectedOption) {
            MyEventBus.post(new EventMessage(EVENT_OPTION_KEY_PRESSED, examSession.examsList[pageIndex], selectedOption));
        }

        public void submit() {
            if (isSubmitting) {
                return;
            }
            // Mistake reviews get their own wording in the confirmation dialog, and every other
            // exam type uses the submit wording.
            bool isMistakeReview = "MistakeReview".Equals(examSession.examType);
            if (!ConfirmDialog.show(
                    isMistakeReview ? "Finish review" : "Submit",
                    isMistakeReview ? "Finish this review and update your review schedule?" : "Do you want to submit and end this test?",
                    isMistakeReview ? "Finish review" : "Submit",
                    "Cancel",
                    false)) {
                return;
            }
            submitNow();
        }

        private async void submitNow() {
            if (isSubmitting) {
                return;
            }
            // Set before any work, so the timer and the submit button cannot both start a
            // submission.
            isSubmitting = true;
            examSession.processResult();
            examSession.mode = "Review";
            if (myTimer != null) {
                myTimer.stop();
            }
            // Removing the pending session keeps it from being offered for resuming after
            // submission.
            PendingExamService.getInstance().remove();
            ExamResult finalExamResult = ExamResult.generate(examSession);
            examPage?.setSubmitting(true);

            List<PostExamReviewSummary> reviewSummaries;
            try {
                // Analysis, storage and streak recording run on a background task. The streak type
                // is TopicPractice or MistakeReview when the session has that type, and Exam
                // otherwise.
                reviewSummaries = await Task.Run(() => {
                    List<PostExamReviewSummary> summaries = examSession.examsList
                        .Select(exams => PostExamReviewAnalyzer.analyze(exams))
                        .ToList();
                    ExamResultRepository.create(finalExamResult, examSession);
                    completedExamResult = finalExamResult;
                    StreakService.record("TopicPractice".Equals(examSession.examType)
                        ? "TopicPractice"
                        : "MistakeReview".Equals(examSession.examType) ? "MistakeReview" : "Exam");
                    return summaries;
                });
            } catch (Exception ex) {
                Helpers.log("ExamWindowVM.submitNow() error: " + ex.Message, false);
                isSubmitting = false;
                examPage?.setSubmitting(false);
                examPage?.showStatus("Could not save your result. Please try submitting again.");
                return;
            }

            // Tutor exams that hide results return home, close the window and show only a
            // completion message. All other exams keep the summaries and open the result dialog.
            // Tutor results are uploaded in both cases, and the upload outcome is ignored.
            if (examSession.IsTutorExam && !examSession.showResult) {
                AppNavigationService.getInstance()?.goHome();
                examWindow?.Close();
                Helpers.ShowOwnedDialog(new ExamCompletionMessage(finalExamResult));
                new UploadExamResult(finalExamResult).run(success => { });
            } else {
                completedReviewSummaries = reviewSummaries;
                if (examSession.IsTutorExam) {
                    new UploadExamResult(finalExamResult).run(success => { });
                }
                new ResultWindow(finalExamResult, reviewSummaries).ShowResultDialog();
                examPage?.setSubmitting(false);
            }
        }

        public void calculator() {
        }

        /// <summary>
        /// Stops the countdown so that no later tick can autosave or submit after the window
        /// closes.
        /// </summary>
        public void onWindowClosed() {
            if (myTimer != null) {
                myTimer.stop();
            }
            MyEventBus.post(new EventMessage(EVENT_EXAM_WINDOW_CLOSED, null));
        }
    }
}
