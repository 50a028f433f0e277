/*
 * Builds a read-only result page for one finished subject test, entirely inside the constructor.
 * Score, rating and counts come from the exam object. Stored per-question attempts, looked up by
 * result id and course id, supply the total time and the per-topic cards, with topic titles read
 * from the content package through FileReader. Earlier results for the active local user and the
 * same course feed a bar chart that stays hidden when there are none. TopicRow and HistoryPoint
 * are view shapes whose lower-case property names are the binding paths in the page's item
 * templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalveRix.Model.Exam;
using DalveRix.UserControls.Shared;
using DalveRix.Util;
using MireLio.Util.Users;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using DalveRix.Util.DB;

namespace DalveRix.Views.Pages
{
    public partial class SubjectResultDetailPage : Page
    {
        /// <summary>
        /// Each property is bound by name in topicList's template, so renaming one leaves that line
        /// of the card blank.
        /// </summary>
        private sealed class TopicRow
        {
            public string title { get; set; }
            public string counts { get; set; }
            public string outcome { get; set; }
            public string time { get; set; }
            public string accuracy { get; set; }
        }

        private sealed class HistoryPoint
        {
            public string scoreLabel { get; set; }
            public string dateLabel { get; set; }
            public double barHeight { get; set; }
        }

        public SubjectResultDetailPage(ExamResult result, Exams exam)
        {
            InitializeComponent();
            string subjectName = exam.course?.course_code ?? "Subject";
            pageHeader.Title = subjectName + " Assessment";
            pageHeader.Subtitle = "Objective performance details";
            tbAssessment.Text = subjectName + " Performance Assessment";
            tbScore.Text = string.Format("{0:0}%", exam.scorePercent);
            tbPerformance.Text = ExamPerformance.getLabel(exam.scorePercent);
            // The colour bands match on raw percent: below 41 uses DangerBrush, 41 up to below 71
            // uses WarningBrush, and the rest uses SuccessBrush, so 40.5 is danger and 70.9 is
            // warning.
            tbPerformance.Foreground = (Brush)Application.Current.Resources[
                exam.scorePercent < 41f ? "DangerBrush" : (exam.scorePercent < 71f ? "WarningBrush" : "SuccessBrush")];
            tbCounts.Text = string.Format("{0} correct • {1} attempted • {2} questions",
                exam.scoreCount, exam.totalAttempted, exam.selectedNumOfQuestion);

            // A result id of zero or less skips the query, which leaves zero time spent and no
            // topic cards; a missing course falls back to course id 0 here and below.
            List<QuestionAttempt> attempts = result.id > 0 ? QuestionAttemptRepository.forResultCourse(result.id, exam.course?.id ?? 0) : new List<QuestionAttempt>();
            tbTime.Text = "Time spent: " + formatDuration(attempts.Sum(item => item.time_spent));

            FileReader reader = new FileReader(result.examContentId);
            // The topic file may repeat an id, so grouping keeps the first title per id and
            // ToDictionary never meets a duplicate key.
            Dictionary<int, string> topicNames = reader.readCourseTopicFile(exam.course?.id ?? 0)
                .GroupBy(item => item.id)
                .ToDictionary(group => group.Key, group => group.First().title);
            // Attempts without a positive topic id are left out of the breakdown but still count
            // toward the total time above.
            HashSet<int> topicIds = new HashSet<int>(attempts.Where(item => item.topic_id > 0).Select(item => item.topic_id));
            List<TopicRow> rows = attempts
                .Where(item => topicIds.Contains(item.topic_id))
                .GroupBy(item => item.topic_id)
                .Select(group =>
                {
                    int available = group.Count();
                    int attempted = group.Count(item => item.is_attempted);
                    int correct = group.Count(item => item.is_correct);
                    int incorrect = group.Count(item => item.is_attempted && !item.is_correct);
                    int notAttempted = available - attempted;
                    // Accuracy divides by available rather than attempted, so skipped questions
                    // lower it: 3 correct of 5 available with 4 attempted gives 60%.
                    double accuracy = available == 0 ? 0 : (correct * 100.0 / available);
                    // The average covers attempted questions only, while the total on the card
                    // includes time on unattempted ones: attempts of 30000 and 45000 ms average
                    // 37500 ms, shown as "37s".
                    long averageTime = attempted == 0 ? 0 : (long)(group.Where(item => item.is_attempted).Sum(item => item.time_spent) / (double)attempted);
                    return new TopicRow
                    {
                        title = topicNames.ContainsKey(group.Key) ? topicNames[group.Key] : string.Format("Topic {0}", group.Key),
                        counts = string.Format("{0} available • {1} attempted", available, attempted),
                        outcome = string.Format("{0} correct • {1} incorrect • {2} not attempted", correct, incorrect, notAttempted),
                        time = "Time spent: " + formatDuration(group.Sum(item => item.time_spent)) + " • Avg attempted: " + formatDuration(averageTime),
                        accuracy = string.Format("Score {0:0}%", accuracy)
                    };
                }).ToList();
            topicList.ItemsSource = rows;
            tbNoTopics.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            List<ExamCourseResult> history = ExamCourseResultRepository.historyForCourse(ActiveUserService.getInstance().activeLocalUserId, exam.course?.id ?? 0);
            if (history.Count > 0)
            {
                tbHistoryTitle.Text = "Previous " + subjectName + " Results";
                List<HistoryPoint> historyPoints = history.Select(item => new HistoryPoint
                {
                    scoreLabel = item.score_percent.ToString("0") + "%",
                    dateLabel = string.IsNullOrWhiteSpace(item.created_at) ? "" : (item.created_at.Length <= 10 ? item.created_at : item.created_at.Substring(0, 10)),
                    barHeight = Math.Max(4, Math.Min(124, item.score_percent * 1.24))
                }).ToList();
                // The text summary names only the last six points in the order the repository
                // returned them, while the chart shows all; with nine points the first three are
                // skipped.
                IEnumerable<HistoryPoint> recent = historyPoints.Skip(Math.Max(0, historyPoints.Count - 6));
                tbHistorySummary.Text = "Recent scores: " + string.Join(" • ", recent.Select(item => item.scoreLabel));
                historyList.ItemsSource = historyPoints;
                historyCard.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Negative input counts as zero. Hours come from TotalHours, so whole days fold in:
        /// 90061000 ms gives "25h 1m 1s". Leftover milliseconds are dropped, so 59999 ms gives
        /// "59s".
        /// </summary>
        private static string formatDuration(long milliseconds)
        {
            TimeSpan span = TimeSpan.FromMilliseconds(Math.Max(0L, milliseconds));
            if (span.TotalHours >= 1)
            {
                return string.Format("{0}h {1}m {2}s", (int)span.TotalHours, span.Minutes, span.Seconds);
            }
            if (span.TotalMinutes >= 1)
            {
                return string.Format("{0}m {1}s", span.Minutes, span.Seconds);
            }
            return string.Format("{0}s", span.Seconds);
        }
    }
}
