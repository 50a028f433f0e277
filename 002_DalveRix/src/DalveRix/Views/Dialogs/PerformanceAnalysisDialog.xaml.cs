/*
 * Builds a read-only summary of lifetime practice results. load pulls per-course statistics, fills
 * the four summary tiles and the course list, then selects the first course, which drives the
 * detail panels. Each course selection recomputes that course's topic chart, mastery list, weakest
 * topic, insight text and score history. The selected course and weak topic are kept in fields so
 * that the practice button can later resolve them against installed content and start a practice
 * session on that single topic.
 */
using DalveRix.Action;
using MireLio.Model.Exam;
using DalveRix.Util.DB;
using DalveRix.UserControls.Shared;
using MireLio.Util.Users;
using MireLio.Model;
using MireLio.Util;
using MireLio.Util.Performance;
using LiveCharts;
using LiveCharts.Wpf;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace DalveRix.Views.Dialogs
{
    public partial class PerformanceAnalysisDialog : Page
    {
        /// <summary>
        /// Assigned only by the list selection handler and read by the practice button handler.
        /// </summary>
        private CoursePerformance selectedCourse;
        /// <summary>
        /// Assigned in loadTopicBreakdown before buildInsight runs, because buildInsight reads it;
        /// null means the course has no topic that meets the weak rule.
        /// </summary>
        private TopicPerformance selectedWeakTopic;
        public PerformanceAnalysisDialog()
        {
            InitializeComponent();
            pageHeader.Title = "Performance Analysis";
            // Runs after InitializeComponent because it writes to named controls.
            load();
        }

        private void load()
        {
            // Only courses with attempts are kept, sorted with the most practised first, so index
            // 0 in the list is the busiest subject.
            var courses = AnalyzeCoursesPerformance.run()
                .Where(c => c.numOfAttempts > 0)
                .OrderByDescending(c => c.numOfAttempts)
                .ToList();
            // performanceRoot and asyncState are always shown in opposite states, so exactly one
            // of them is visible.
            performanceRoot.Visibility = courses.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            asyncState.Visibility = courses.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            if (courses.Count < 1)
            {
                asyncState.show(AsyncStateType.Empty, null,
                    "You haven't attempted any practice questions yet. Your lifetime performance will show here once you do.",
                    null, null, false);
                return;
            }
            // For 1 course this gives "1 subject", and for 3 courses it gives "3 subjects".
            pageHeader.Subtitle = $"Lifetime performance across {courses.Count} subject{(courses.Count == 1 ? "" : "s")}";
            loadSummaryTiles(courses);
            lbCourses.ItemsSource = courses;
            // Changing the selection from none to index 0 raises SelectionChanged, which fills the
            // right-hand panels; without this line they stay empty.
            lbCourses.SelectedIndex = 0;
        }

        private void loadSummaryTiles(List<CoursePerformance> courses)
        {
            int totalAttempts = courses.Sum(c => c.numOfAttempts);
            int totalCorrect = courses.Sum(c => c.numOfCorrectAttempts);
            // Accuracy is pooled over all attempts rather than averaged per course: 45 correct out
            // of 60 gives 75%. The zero check avoids dividing by zero.
            double accuracy = totalAttempts == 0 ? 0 : (totalCorrect * 100.0) / totalAttempts;
            // Uses the same weak rule as loadTopicBreakdown: at least 3 attempts and under 60%
            // accuracy. Topic analysis runs once for each course.
            int weakTopicCount = courses
                .SelectMany(c => AnalyzeTopicsPerformance.run(c.courseId))
                .Count(t => t.numOfAttempts >= 3 && t.accuracyPercent < 60);
            tileAccuracy.configure("Overall Accuracy", $"{accuracy:N0}%", statusBrush(accuracy), PackIconKind.Target);
            tileAttempted.configure("Questions Practiced", totalAttempts.ToString(), (Brush)FindResource("PC_600"), PackIconKind.Numeric);
            tileSubjects.configure("Subjects Tracked", courses.Count.ToString(), (Brush)FindResource("AC_600"), PackIconKind.BookOpen);
            tileWeakTopics.configure("Topics Needing Focus", weakTopicCount.ToString(),
                weakTopicCount > 0 ? (Brush)FindResource("WarningBrush") : (Brush)FindResource("SuccessBrush"), PackIconKind.Lightbulb);
        }

        private Brush statusBrush(double percent)
        {
            // A value of 80 or more is success, 60 up to 80 is warning and anything lower is
            // danger; for example, 75 maps to WarningBrush.
            string key = percent >= 80 ? "SuccessBrush" : percent >= 60 ? "WarningBrush" : "DangerBrush";
            return (Brush)FindResource(key);
        }

        private void lbCourses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The pattern match skips the handler when the selection is cleared or is not a
            // CoursePerformance.
            if (!(lbCourses.SelectedItem is CoursePerformance course))
            {
                return;
            }
            selectedCourse = course;
            tbSelectedCourse.Text = course.courseTitle;
            tbSelectedCourseSub.Text = $"{course.accuracyPercent:N0}% accuracy over {course.numOfAttempts} question{(course.numOfAttempts == 1 ? "" : "s")}";
            loadTopicBreakdown(course.courseId);
            loadScoreHistory(course.courseId);
        }

        private void loadTopicBreakdown(int courseId)
        {
            var topics = AnalyzeTopicsPerformance.run(courseId);
            var attemptedTopics = topics.Where(t => t.numOfAttempts > 0).ToList();
            // Among weak topics, the one with the lowest mastery wins, and ties go to the topic
            // with more attempts; with no match the result is null and the practice button is
            // hidden.
            selectedWeakTopic = topics
                .Where(item => item.numOfAttempts >= 3 && item.accuracyPercent < 60)
                .OrderBy(item => item.masteryPercent)
                .ThenByDescending(item => item.numOfAttempts)
                .FirstOrDefault();
            btnPracticeWeakTopic.Visibility = selectedWeakTopic == null ? Visibility.Collapsed : Visibility.Visible;
            tbNoTopics.Visibility = attemptedTopics.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            topicChart.Visibility = attemptedTopics.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Produces text such as "3 of 8 topics attempted", or an empty string when the course
            // has no topics.
            tbTopicCount.Text = topics.Count > 0 ? $"{attemptedTopics.Count} of {topics.Count} topics attempted" : "";
            insightCard.Visibility = topics.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            tbInsight.Text = buildInsight(topics);
            // Returns before the chart is configured, so a hidden chart keeps whatever series it
            // had before.
            if (attemptedTopics.Count < 1)
            {
                return;
            }
            // Sorted by ascending accuracy so the weakest columns appear first. Labels and values
            // come from the same list, so they line up index by index.
            var chartRows = attemptedTopics.OrderBy(t => t.accuracyPercent).ToList();
            topicAxisX.Labels = chartRows.Select(t => t.topicTitle).ToArray();
            // Labels are rotated 20 degrees only when there are more than 5 columns.
            topicAxisX.LabelsRotation = chartRows.Count > 5 ? 20 : 0;
            // The mastery list is ordered by mastery, independent of the chart's accuracy order.
            masteryList.ItemsSource = attemptedTopics.OrderBy(item => item.masteryPercent).ToList();
            topicChart.Series = new SeriesCollection
            {
                new ColumnSeries
                {
                    Title = "Accuracy %",
                    Values = new ChartValues<double>(chartRows.Select(t => t.accuracyPercent)),
                    Fill = (Brush)FindResource("AC_500"),
                    Stroke = Brushes.Transparent,
                    MaxColumnWidth = 46,
                    DataLabels = true,
                    FontSize = 10,
                    Foreground = (Brush)FindResource("OnSurfaceVariantBrush"),
                    LabelPoint = point => point.Y.ToString("N0") + "%",
                }
            };
        }

        private string buildInsight(List<TopicPerformance> topics)
        {
            // A weak topic always takes priority over the other two messages.
            if (selectedWeakTopic != null)
            {
                return $"Focus tip: \"{selectedWeakTopic.topicTitle}\" is the weakest spot in this subject - " +
                    $"{selectedWeakTopic.masteryPercent:N0}% mastery after {selectedWeakTopic.numOfAttempts} attempts. " +
                    "A short practice round here could lift your subject average the most.";
            }
            // Only topics with 3 or more attempts are judged. If none qualify, the generic message
            // is used, even when all topics show high mastery.
            var wellPracticed = topics.Where(t => t.numOfAttempts >= 3).ToList();
            if (wellPracticed.Count > 0 && wellPracticed.All(t => t.masteryPercent >= 80))
            {
                return "Great work - every topic you've practiced enough times in this subject is at Mastered level. Keep the streak going!";
            }
            return "Keep practicing across topics in this subject to build a clearer picture of your strengths and weak spots.";
        }

        private void btnPracticeWeakTopic_Click(object sender, RoutedEventArgs e)
        {
            // Both fields must be set; the button is visible only when a weak topic exists.
            if (selectedCourse == null || selectedWeakTopic == null)
            {
                return;
            }
            // Reloads installed content for the active product's mode and matches the course and
            // topic by the ids stored in the analysis records.
            var reader = new FileReader(ExamSession.getModeFromActiveProduct());
            var course = reader.getCourses().FirstOrDefault(item => item.id == selectedCourse.courseId);
            var topic = reader.readCourseTopicFile(selectedCourse.courseId).FirstOrDefault(item => item.id == selectedWeakTopic.topicId);
            // If the content no longer holds that course or topic, the banner is shown and no
            // session starts.
            if (course == null || topic == null)
            {
                showStatus("This weak topic is not available in the installed content.");
                return;
            }
            StartTopicPractice.run(reader, course, new List<Topic> { topic }, new[] { topic.id }, 20, true);
        }

        private void showStatus(string message)
        {
            // Nothing in this page hides the banner again once it is shown.
            tbStatus.Text = message;
            statusBanner.Visibility = System.Windows.Visibility.Visible;
        }

        private void loadScoreHistory(int courseId)
        {
            // Loads results for the active local user; they are charted in the order the
            // repository returns them.
            var history = ExamCourseResultRepository.historyForCourse(ActiveUserService.getInstance().activeLocalUserId, courseId);
            tbNoHistory.Visibility = history.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            historyChart.Visibility = history.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            setHistoryTrend(history);
            if (history.Count < 1)
            {
                return;
            }
            // The x axis is numbered from 1 to n by attempt position, not by date.
            historyAxisX.Labels = Enumerable.Range(1, history.Count).Select(n => n.ToString()).ToArray();
            historyChart.Series = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "Score %",
                    Values = new ChartValues<double>(history.Select(h => (double)h.score_percent)),
                    PointGeometry = DefaultGeometries.Circle,
                    PointGeometrySize = 8,
                    StrokeThickness = 3,
                    LineSmoothness = 0.35,
                    Stroke = (Brush)FindResource("PC_600"),
                    Fill = historyAreaFill(),
                }
            };
        }

        private void setHistoryTrend(List<ExamCourseResult> history)
        {
            // A trend needs at least two results.
            if (history.Count < 2)
            {
                tbHistoryTrend.Text = "";
                return;
            }
            // Compares only the last result with the first. For example, 55 then 72 gives +17 and
            // shows "Up 17 pts". Any change within ±0.5 counts as steady.
            double delta = history.Last().score_percent - history.First().score_percent;
            if (delta > 0.5)
            {
                tbHistoryTrend.Text = $"▲ Up {delta:N0} pts since your first attempt";
                tbHistoryTrend.Foreground = (Brush)FindResource("SuccessBrush");
            }
            else if (delta < -0.5)
            {
                tbHistoryTrend.Text = $"▼ Down {Math.Abs(delta):N0} pts since your first attempt";
                tbHistoryTrend.Foreground = (Brush)FindResource("DangerBrush");
            }
            else
            {
                tbHistoryTrend.Text = "Holding steady since your first attempt";
                tbHistoryTrend.Foreground = (Brush)FindResource("OnSurfaceVariantBrush");
            }
        }

        private Brush historyAreaFill()
        {
            // The cast requires PC_500 to be a SolidColorBrush; its colour fades from alpha 90 at
            // the top to fully transparent at the bottom.
            var accent = ((SolidColorBrush)FindResource("PC_500")).Color;
            return new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1),
                GradientStops =
                {
                    new GradientStop(Color.FromArgb(90, accent.R, accent.G, accent.B), 0),
                    new GradientStop(Color.FromArgb(0, accent.R, accent.G, accent.B), 1),
                }
            };
        }
    }
}
