/*
 * Drives the exam page for one Exams object. updateUI stores the exam, rebuilds one numbered tile
 * per question and initializes the question pane. Tile clicks, next and previous all funnel into
 * displayQuestion, which moves exam.currentQuestionIndex, marks the question visited and refreshes
 * every tile. Navigation relies on arrangement_no being the 1-based position assigned while the
 * tiles are populated.
 */
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.UserControls.Exam;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MireLio.ViewModel
{
    class ExamPageVM
    {
        private ExamPageCtrl examPageCtrl;
        Exams exam;
        public ExamPageVM(ExamPageCtrl examPageCtrl)
        {
            this.examPageCtrl = examPageCtrl;
        }

        public void updateUI(Exams exam)
        {
            this.exam = exam;
            populateQuestionTiles(exam);
            examPageCtrl.questionPageCtrl.init(exam);
        }

        void populateQuestionTiles(Exams exam)
        {
            List<Question> questionsList = exam.questionsList;
            Question currentQuestion = exam.getCurrentQuestion();

            examPageCtrl.questionNoTilesContainer.Children.Clear();
            // Numbers questions 1..n in list order; displayQuestion turns this back into an index,
            // so it must run before any navigation.
            int i = 1;
            foreach (var question in questionsList)
            {
                question.arrangement_no = i;
                i++;

                QuestionNumberTilesCtrl btn = new QuestionNumberTilesCtrl(question, currentQuestion.arrangement_no, onQuestionNoClicked);
                examPageCtrl.questionNoTilesContainer.Children.Add(btn);
            }
        }

        void onQuestionNoClicked(Question question)
        {
            displayQuestion(question);
        }

        public void displayQuestion(Question question)
        {
            // Without activation only the first five questions open; question 6 or later shows one
            // activation prompt and leaves the current question unchanged.
            if (!ActivationLogic.getInstance().isActivated && question.arrangement_no > 5)
            {
                if (!Helpers.IsWindowOpen<ActivationPrompt>(""))
                {
                    new ActivationPrompt().ShowDialog();
                }
                return;
            }
            exam.currentQuestionIndex = question.arrangement_no - 1;
            question.visited = true;
            examPageCtrl.questionPageCtrl.displayQuestion(question);
            refreshQuestionNoTiles();
        }

        public void questionOptionKeyPressed(String optionKeyPressed)
        {
            examPageCtrl.questionPageCtrl.questionOptionKeyPressed(optionKeyPressed);
        }

        public void refreshQuestionNoTiles()
        {
            
            // Walks tiles by position, assuming tile i still matches questionsList[i] as built in
            // populateQuestionTiles.
            int max = examPageCtrl.questionNoTilesContainer.Children.Count;
            for (int i = 0; i < max; i++)
            {
                Question question = exam.questionsList[i];
                QuestionNumberTilesCtrl btn = (QuestionNumberTilesCtrl)examPageCtrl.questionNoTilesContainer.Children[i];
                btn.updateUI(question, exam.getCurrentQuestion().arrangement_no);
            }
        }

        void gotoQuestion(int questionIndex)
        {
            if (exam == null) return;
            List<Question> questionsList = exam.questionsList;
            // Out-of-range indexes are ignored, so next on the last question or previous on the
            // first does nothing.
            if (questionIndex < 0 || questionsList.Count() <= questionIndex) return;
            displayQuestion(questionsList[questionIndex]);
        }

        public void nextQuestion()
        {
            // Reads exam before gotoQuestion's null check, so updateUI must have run first.
            gotoQuestion(exam.currentQuestionIndex + 1);
        }

        public void previousQuestion()
        {
            gotoQuestion(exam.currentQuestionIndex - 1);
        }
      

    }
}
