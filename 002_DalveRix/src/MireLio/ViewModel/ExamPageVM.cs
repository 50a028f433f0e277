/*
 * Drives one exam's question page by building a number tile for each question and showing the
 * chosen question. It keeps the tiles and the answered count in step with the current question.
 * Time is added up per question by remembering which question is visible and since when. The
 * elapsed milliseconds are added whenever the view changes or a checkpoint is taken. Question
 * numbers are reassigned from list order on every updateUI, so arrangement_no - 1 serves as the
 * list index.
 */
using DalveRix.Views.Dialogs;
using MireLio.Model.Exam;
using MireLio.UserControls.Exam;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace MireLio.ViewModel {
    internal class ExamPageVM : ObservableObject {
        private readonly ExamPageCtrl examPageCtrl;
        private Exams exam;
        private Question timeTrackedQuestion;
        private DateTime? timeTrackedAt;
        private int? lastHighlightedTileIndex;

        public ExamPageVM(ExamPageCtrl examPageCtrl) {
            this.examPageCtrl = examPageCtrl;
        }

        /// <summary>
        /// Time is credited to the previously visible question before the exam is swapped, so the
        /// new exam's questions do not receive it.
        /// </summary>
        public void updateUI(Exams exam) {
            recordTimeSpentSinceLastDisplay();
            this.exam = exam;
            populateQuestionTiles(exam);
            examPageCtrl.questionPageCtrl.setExam(exam);
            displayQuestion(exam.getCurrentQuestion());
        }

        /// <summary>
        /// The start time is reset after crediting, so repeated calls never count the same span
        /// twice. Example: a question shown at t and recorded at t + 5 s gains 5000 ms.
        /// </summary>
        private void recordTimeSpentSinceLastDisplay() {
            if (timeTrackedQuestion == null || !timeTrackedAt.HasValue) {
                return;
            }
            DateTime now = DateTime.Now;
            int elapsedMs = (int)(now - timeTrackedAt.Value).TotalMilliseconds;
            if (elapsedMs > 0) {
                timeTrackedQuestion.timeSpent += elapsedMs;
            }
            timeTrackedAt = now;
        }

        /// <summary>
        /// Also restarts the clock when a question is being tracked but has no start time.
        /// </summary>
        public void checkpointTimeSpent() {
            recordTimeSpentSinceLastDisplay();
            if (timeTrackedQuestion != null) {
                timeTrackedAt = DateTime.Now;
            }
        }

        private void populateQuestionTiles(Exams exam) {
            List<Question> questions = exam.questionsList;
            Question currentQuestion = exam.getCurrentQuestion();
            examPageCtrl.questionNoTilesContainer.Children.Clear();
            // The tiles are rebuilt, so the index of the previously highlighted tile no longer
            // applies.
            lastHighlightedTileIndex = null;
            int arrangementNo = 1;
            foreach (Question question in questions) {
                question.arrangement_no = arrangementNo;
                arrangementNo++;
                QuestionNumberTilesCtrl tile = new QuestionNumberTilesCtrl(question, currentQuestion.arrangement_no, onQuestionNoClicked);
                examPageCtrl.questionNoTilesContainer.Children.Add(tile);
            }
            updateQuestionMapSummary(exam);
        }

        private void onQuestionNoClicked(Question question) {
            displayQuestion(question);
        }

        public void displayQuestion(Question question) {
            // Without activation only the first five questions open. Asking for question 6 or
            // later shows the prompt, unless it is already open, and leaves the current question
            // and its timing unchanged.
            if (!ActivationLogic.getInstance().isActivated && question.arrangement_no > 5) {
                if (!Helpers.IsWindowOpen<ActivationPrompt>()) {
                    Helpers.ShowOwnedDialog(new ActivationPrompt());
                }
                return;
            }
            recordTimeSpentSinceLastDisplay();
            // Valid because populateQuestionTiles numbered the questions 1..n in list order.
            exam.currentQuestionIndex = question.arrangement_no - 1;
            question.visited = true;
            timeTrackedQuestion = question;
            timeTrackedAt = DateTime.Now;
            examPageCtrl.questionPageCtrl.displayQuestion(question);
            refreshQuestionNoTiles();
        }

        public void questionOptionKeyPressed(string optionKeyPressed) {
            examPageCtrl.questionPageCtrl.questionOptionKeyPressed(optionKeyPressed);
        }

        public void refreshQuestionNoTiles() {
            if (exam?.questionsList == null) {
                return;
            }
            // Only the previously highlighted tile and the new current tile are redrawn. Moving
            // from index 2 to index 3 updates tiles 2 and 3, while staying on index 3 updates that
            // tile once.
            int currentIndex = exam.currentQuestionIndex;
            int currentNo = exam.getCurrentQuestion().arrangement_no;
            updateTileAt(lastHighlightedTileIndex, currentNo);
            if (lastHighlightedTileIndex != currentIndex) {
                updateTileAt(currentIndex, currentNo);
            }
            lastHighlightedTileIndex = currentIndex;
            updateQuestionMapSummary(exam);
        }

        private void updateQuestionMapSummary(Exams currentExam) {
            if (currentExam?.questionsList == null) {
                return;
            }
            int total = currentExam.questionsList.Count;
            int answered = currentExam.questionsList.Count(question => question.isAttempted);
            examPageCtrl.updateQuestionMapSummary(string.Format("Questions · {0} of {1} answered", answered, total));
        }

        private void updateTileAt(int? index, int currentNo) {
            if (!index.HasValue) {
                return;
            }
            UIElementCollection tiles = examPageCtrl.questionNoTilesContainer.Children;
            // Indexes outside the tile collection are skipped.
            if (index.Value < 0 || index.Value >= tiles.Count) {
                return;
            }
            Question question = exam.questionsList[index.Value];
            ((QuestionNumberTilesCtrl)tiles[index.Value]).updateUI(question, currentNo);
        }

        private void gotoQuestion(int questionIndex) {
            if (exam == null) {
                return;
            }
            List<Question> questions = exam.questionsList;
            // Out-of-range targets are ignored, so next on the last question and previous on the
            // first do nothing.
            if (questionIndex < 0 || questions.Count <= questionIndex) {
                return;
            }
            displayQuestion(questions[questionIndex]);
        }

        public void nextQuestion() {
            gotoQuestion(exam.currentQuestionIndex + 1);
        }

        public void previousQuestion() {
            gotoQuestion(exam.currentQuestionIndex - 1);
        }
    }
}
