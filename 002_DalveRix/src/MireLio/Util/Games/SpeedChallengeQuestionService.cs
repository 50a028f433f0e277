/*
 * Builds a timed quiz set for one course. It gathers the questions of every year listed for the
 * course, drops entries whose question text is blank, shuffles the pool and trims it to the
 * requested size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MireLio.Model;
using MireLio.Model.Exam;

namespace MireLio.Util.Games
{
    public static class SpeedChallengeQuestionService
    {
        public static List<Question> loadQuestions(FileReader fileReader, Course course, int questionCount)
        {
            List<CourseYear> courseYears = fileReader.readCourseYearsFile(course.id.ToString());
            List<Question> allQuestions = new List<Question>();

            foreach (CourseYear courseYear in courseYears)
            {
                List<Question> yearQuestions;
                // The try covers only this one year, so a year whose file throws is skipped and
                // the other years still fill the pool.
                try
                {
                    yearQuestions = fileReader.readQuestionsFile(course.id, courseYear.id);
                }
                catch
                {
                    // A year with no readable questions should not break the game.
                    continue;
                }

                if (yearQuestions != null)
                {
                    allQuestions.AddRange(yearQuestions.Where(q => !String.IsNullOrWhiteSpace(q.question)));
                }
            }

            Helpers.ShuffleList(allQuestions);

            // With a pool of 120 and questionCount 20, only the first 20 after shuffling are kept.
            // A pool of 12 is returned whole, so callers can get fewer questions than they asked
            // for.
            if (allQuestions.Count > questionCount)
            {
                return allQuestions.GetRange(0, questionCount);
            }

            return allQuestions;
        }
    }
}
