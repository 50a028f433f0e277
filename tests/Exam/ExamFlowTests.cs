/*
 * Drives exam sessions through scoring, answer-visibility rules and saving. answeredExam builds a
 * WAEC exam of three ENG questions: one right, one wrong and one skipped. Tests score it with
 * processResult and ExamResult.generate, save it through the repositories into a temporary SQLite
 * database from openDb, and read it back. Other tests cover mapping a question to its own session
 * in a mixed-session exam, theory scoring, and the mistake-review ladder kept per user and
 * question.
 */
using System.Collections.Generic;
using DalveRix.Model.Exam;
using MireLio.Model;
using MireLio.Model.Exam;
using Xunit;

namespace DalveRix.Tests.Exam
{
    public class ExamFlowTests
    {
        /// <summary>
        /// A null chosen option leaves selectedOption unset, which makes the question a skipped
        /// one.
        /// </summary>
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
            // The session starts in exam mode, the state before submission.
            return new ExamSession(ExamSession.CONTENT_MODE_WAEC) { mode = ExamSession.MODE_EXAM, username = "Ada", examsList = new List<Exams> { exam } };
        }

        [Fact]
        public void submittedExamIsScoredIntoItsResultAndSaved()
        {
            var session = answeredExam();
            // processResult runs before the switch to review, and generate then copies the
            // session's current mode into the result.
            session.processResult();
            session.mode = ExamSession.MODE_REVIEW;
            var result = ExamResult.generate(session);

            // Question 1 chose A against answer A (correct), question 2 chose C against B (wrong),
            // and question 3 was skipped. That gives score 1, attempted 2 and total 3.
            Assert.Equal(1, result.totalScore);
            Assert.Equal(3, result.totalNumOfQuestions);
            Assert.Equal(2, result.totalAttempted);
            Assert.Equal(ExamSession.MODE_REVIEW, result.mode);
            Assert.True(result.showResult && result.canViewResult());

            // Only the four CREATE_TABLE statements are applied, which is the schema that create
            // writes into.
            using var cnn = openDb(DalveRix.Util.DB.ExamResultRepository.CREATE_TABLE, DalveRix.Util.DB.ExamCourseResultRepository.CREATE_TABLE,
                DalveRix.Util.DB.QuestionAttemptRepository.CREATE_TABLE, DalveRix.Util.DB.MistakeReviewItemRepository.CREATE_TABLE);
            DalveRix.Util.DB.ExamResultRepository.create(cnn, "ada", result, session);
            // Joins the course result row to its per-question attempts. The summed is_attempted
            // and is_correct must match the result's own counts of 2 attempted and 1 correct.
            using (var saved = new System.Data.SQLite.SQLiteCommand("SELECT c.score_count, c.total_attempted, SUM(a.is_attempted), SUM(a.is_correct) FROM exam_course_results c JOIN question_attempts a ON a.exam_course_result_id = c.id", cnn).ExecuteReader())
            {
                Assert.True(saved.Read());
                Assert.Equal((1, 2, 2, 1), (saved.GetInt32(0), saved.GetInt32(1), saved.GetInt32(2), saved.GetInt32(3)));
            }

            // Saved Results reads the WAEC result back under its content name, the code standing as the subject name.
            var back = Assert.Single(DalveRix.Util.DB.ExamResultRepository.allForUser(cnn, "ada"));
            Assert.Equal(ExamSession.CONTENT_MODE_WAEC, back.activeContent);
            Assert.Equal("ENG", back.examsList[0].course.course_title);
        }

        static System.Data.SQLite.SQLiteConnection openDb(params string[] tables)
        {
            // Each call opens a new file named by a Guid, so tests never share rows.
            var cnn = new System.Data.SQLite.SQLiteConnection("Data Source=" + System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid() + ".db"));
            cnn.Open();
            foreach (string table in tables) new System.Data.SQLite.SQLiteCommand(table, cnn).ExecuteNonQuery();
            return cnn;
        }

        [Fact]
        public void answersShowOnlyInReviewOrOnceAPracticeQuestionIsAnswered()
        {
            var session = answeredExam();
            var answered = session.examsList[0].questionsList[0];
            var open = session.examsList[0].questionsList[2];
            // In exam mode even an answered question shows no explanation, and an unsubmitted
            // session can still be saved.
            Assert.False(session.shouldRevealExplanationForQuestion(answered));
            Assert.True(session.canSave);

            session.mode = ExamSession.MODE_PRACTICE;
            // Practice mode highlights options once a question is answered but still hides the
            // explanation of an open one.
            Assert.True(session.shouldHighlightOptionsForQuestion(answered));
            Assert.False(session.shouldRevealExplanationForQuestion(open));

            session.processResult();
            session.mode = ExamSession.MODE_REVIEW;
            // After processing and switching to review, even the unanswered question reveals its
            // explanation, and saving is no longer allowed.
            Assert.True(session.isReview && session.shouldRevealExplanationForQuestion(open));
            Assert.False(session.canSave);
        }

        [Fact]
        public void mixedSessionQuestionFindsItsOwnSession()
        {
            var own = new CourseYear { id = 5 };
            var synthetic = new CourseYear { id = 0 };
            // The exam's own session has id 0 and mixes questions. sourceSessions maps each real
            // session id to its CourseYear.
            var exam = new Exams { courseYear = synthetic, sourceSessions = new Dictionary<int, CourseYear> { { 5, own } } };
            Assert.Same(own, exam.getSourceSession(new Question { course_session_id = 5 }));
            // A question whose session id (9) is not in the map falls back to the exam's
            // courseYear.
            Assert.Same(synthetic, exam.getSourceSession(new Question { course_session_id = 9 }));
        }

        [Fact]
        public void mixedSessionAttemptIsSavedUnderTheQuestionsOwnSession()
        {
            using var cnn = openDb(DalveRix.Util.DB.QuestionAttemptRepository.CREATE_TABLE);
            var own = new CourseYear { id = 5 };
            var exam = new Exams { course = new Course { id = 7 }, courseYear = new CourseYear { id = 0 }, sourceSessions = new Dictionary<int, CourseYear> { { 5, own } } };
            // The question's course_session_id 5 must be stored, not the id 0 of the exam's
            // synthetic session.
            DalveRix.Util.DB.QuestionAttemptRepository.create(cnn, null, 1, 1, "ada", 3, exam, new Question { id = 2, answer = "B", course_session_id = 5 });
            // SQLite returns INTEGER columns as Int64, hence 5L.
            Assert.Equal(5L, new System.Data.SQLite.SQLiteCommand("SELECT course_session_id FROM question_attempts", cnn).ExecuteScalar());
        }

        [Fact]
        public void theoryAnswerCountsAsAttemptedAndScoresAverageOverAllQuestions()
        {
            // A scored, non-blank answer counts as both attempted and graded.
            var graded = new TheoryQuestion { id = 1, providedAnswer = "Photosynthesis", score_percent = 80 };
            // An answer of only whitespace counts as neither attempted nor graded.
            var blank = new TheoryQuestion { id = 2, providedAnswer = "  " };
            Assert.True(graded.isAttempted && graded.isGraded);
            Assert.False(blank.isAttempted || blank.isGraded);
            // The average runs over both questions, with the blank one counting as 0: (80 + 0) / 2
            // = 40.
            Assert.Equal(40, TheoryExamResult.generate("Ada", null, 7, "BIO", 3, new List<TheoryQuestion> { graded, blank }).scorePercent);
        }

        [Fact]
        public void mistakeReviewLadderClimbsOnCorrectStepsBackOnWrongAndKeepsUsersApart()
        {
            using var cnn = openDb(DalveRix.Util.DB.MistakeReviewItemRepository.CREATE_TABLE);
            var exam = answeredExam().examsList[0];
            // Records user's answer to question 2 (answer B) and returns the item's
            // interval_index, or -1 when no item exists.
            int step(string user, string chosen)
            {
                DalveRix.Util.DB.MistakeReviewItemRepository.record(cnn, null, user, 3, exam, question(2, "B", chosen));
                return DalveRix.Util.DB.MistakeReviewItemRepository.findByQuestion(cnn, null, user, 3, 2)?.interval_index ?? -1;
            }

            Assert.Equal(-1, step("ada", "B"));   // a correct answer never missed makes no item
            Assert.Equal(-1, step("ada", null));  // nor does a skipped one
            // A wrong answer creates the item at interval 0.
            Assert.Equal(0, step("ada", "C"));
            // Each correct answer climbs one step, and the ladder stops at 3.
            Assert.Equal(new[] { 1, 2, 3, 3 }, new[] { step("ada", "B"), step("ada", "B"), step("ada", "B"), step("ada", "B") });
            // A wrong answer at step 3 drops one step to 2 rather than resetting.
            Assert.Equal(2, step("ada", "A"));
            // Both wrong answers, C and A, were counted.
            Assert.Equal(2, DalveRix.Util.DB.MistakeReviewItemRepository.findByQuestion(cnn, null, "ada", 3, 2).missed_count);
            // Items are kept per user, so ben has none for the same question.
            Assert.Equal(-1, step("ben", "B"));
        }

        [Fact]
        public void mistakeReviewDueDateKeepsTheSqliteLayoutUnderAnotherCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Switching the current culture checks that the stored date does not follow the
            // culture's own date and time format.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
            try
            {
                using var cnn = openDb(DalveRix.Util.DB.MistakeReviewItemRepository.CREATE_TABLE);
                DalveRix.Util.DB.MistakeReviewItemRepository.record(cnn, null, "ada", 3, answeredExam().examsList[0], question(2, "B", "C"));
                // next_review_date must keep the yyyy-MM-dd HH:mm:ss layout that SQLite's date and
                // time functions read.
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", DalveRix.Util.DB.MistakeReviewItemRepository.findByQuestion(cnn, null, "ada", 3, 2).next_review_date);
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }
    }
}
