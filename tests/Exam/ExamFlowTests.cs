using System.Collections.Generic;
using DalveRix.Model.Exam;
using MireLio.Model;
using MireLio.Model.Exam;
using Xunit;

namespace DalveRix.Tests.Exam
{
    public class ExamFlowTests
    {
        static Question question(int id, string answer, string chosen)
        {
            var q = new Question { id = id, question_no = id, answer = answer };
            if (chosen != null) q.selectedOption = chosen;
            return q;
        }

        static ExamSession answeredExam()
        {
            var course = new Course { id = 7, course_code = "ENG" };
            var exam = new Exams
            {
                course = course,
                courseYear = new CourseYear { id = 3, course_id = 7, session = "2020", course = course },
                questionsList = new List<Question> { question(1, "A", "A"), question(2, "B", "C"), question(3, "C", null) },
                selectedNumOfQuestion = 3
            };
            return new ExamSession(ExamSession.CONTENT_MODE_WAEC) { mode = ExamSession.MODE_EXAM, username = "Ada", examsList = new List<Exams> { exam } };
        }

        [Fact]
        public void submittedExamIsScoredIntoItsResult()
        {
            var session = answeredExam();
            session.processResult();
            session.mode = ExamSession.MODE_REVIEW;
            var result = ExamResult.generate(session);

            Assert.Equal(1, result.totalScore);
            Assert.Equal(3, result.totalNumOfQuestions);
            Assert.Equal(2, result.totalAttempted);
            Assert.Equal(ExamSession.MODE_REVIEW, result.mode);
            Assert.True(result.showResult && result.canViewResult());
        }

        [Fact]
        public void answersShowOnlyInReviewOrOnceAPracticeQuestionIsAnswered()
        {
            var session = answeredExam();
            var answered = session.examsList[0].questionsList[0];
            var open = session.examsList[0].questionsList[2];
            Assert.False(session.shouldRevealExplanationForQuestion(answered));
            Assert.True(session.canSave);

            session.mode = ExamSession.MODE_PRACTICE;
            Assert.True(session.shouldHighlightOptionsForQuestion(answered));
            Assert.False(session.shouldRevealExplanationForQuestion(open));

            session.processResult();
            session.mode = ExamSession.MODE_REVIEW;
            Assert.True(session.isReview && session.shouldRevealExplanationForQuestion(open));
            Assert.False(session.canSave);
        }

        [Fact]
        public void mixedSessionQuestionFindsItsOwnSession()
        {
            var own = new CourseYear { id = 5 };
            var synthetic = new CourseYear { id = 0 };
            var exam = new Exams { courseYear = synthetic, sourceSessions = new Dictionary<int, CourseYear> { { 5, own } } };
            Assert.Same(own, exam.getSourceSession(new Question { course_session_id = 5 }));
            Assert.Same(synthetic, exam.getSourceSession(new Question { course_session_id = 9 }));
        }

        [Fact]
        public void theoryAnswerCountsAsAttemptedAndScoresAverageOverAllQuestions()
        {
            var graded = new TheoryQuestion { id = 1, providedAnswer = "Photosynthesis", score_percent = 80 };
            var blank = new TheoryQuestion { id = 2, providedAnswer = "  " };
            Assert.True(graded.isAttempted && graded.isGraded);
            Assert.False(blank.isAttempted || blank.isGraded);
            Assert.Equal(40, TheoryExamResult.generate("Ada", null, 7, "BIO", 3, new List<TheoryQuestion> { graded, blank }).scorePercent);
        }
    }
}
