/*
 * Shows an overall readiness gauge, per-subject scores and a coverage warning, all taken from
 * ReadinessCalculator. It also offers practice on the lowest-mastery topic among all installed
 * subjects. load stores that topic in the two fields, and the button handler reads them to resolve
 * the course and topic from installed content and start practice.
 */
using DalveRix.Action;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.Performance;
using MireLio.Util.Readiness;
using System.Linq;
using System.Windows;

namespace DalveRix.Views.Dialogs;

public partial class ReadinessDialog
{
    /// <summary>
    /// Set by load together with weakTopic. They stay unset when no topic qualifies, and the click
    /// handler then returns early.
    /// </summary>
    private int weakCourseId;
    private TopicPerformance weakTopic;

    public ReadinessDialog()
    {
        InitializeComponent();
        pageHeader.Title = "Readiness Check";
        load();
    }

    private void load()
    {
        var result = ReadinessCalculator.calculateForActiveUser();

        // With no subjects, the gauge and list are hidden and the empty state is shown instead.
        if (result.subjects.Count < 1)
        {
            // No content installed yet, so there's nothing to score - show the guard state
            // instead of an overall-exam prediction that would mislead a new user.
            guageChart.Visibility = Visibility.Collapsed;
            lbSubjects.Visibility = Visibility.Collapsed;
            asyncState.Visibility = Visibility.Visible;
            asyncState.show(UserControls.Shared.AsyncStateType.Empty, null, "No subject content is installed yet, so a readiness score can't be computed. Download content from Manage Content first.");
            return;
        }

        guageChart.Value = result.displayedScore;
        warningBox.Visibility = result.isCoverageAcceptable ? Visibility.Collapsed : Visibility.Visible;
        // The message text is set even when the warning box is collapsed.
        tbWarning.Text = result.warningMessage;

        lbSubjects.ItemsSource = result.subjects;

        // Looks only at topics with at least 3 attempts and picks the one with the lowest
        // masteryPercent across all subjects. Example: topics at 40% (2 attempts), 55% (5
        // attempts) and 60% (4 attempts) give the 55% one, because the 40% topic has too few
        // attempts.
        var weakest = result.subjects
            .SelectMany(subject => AnalyzeTopicsPerformance.run(subject.courseId)
                .Where(topic => topic.numOfAttempts >= 3)
                .Select(topic => new { subject.courseId, topic }))
            .OrderBy(item => item.topic.masteryPercent)
            .FirstOrDefault();
        // When no topic qualifies, load leaves the practice button untouched.
        if (weakest != null)
        {
            weakCourseId = weakest.courseId;
            weakTopic = weakest.topic;
            btnPracticeWeakTopic.Content = "Practice " + weakest.topic.topicTitle;
            btnPracticeWeakTopic.Visibility = Visibility.Visible;
        }
    }

    private void btnPracticeWeakTopic_Click(object sender, RoutedEventArgs e)
    {
        if (weakTopic == null) return;

        var fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
        var course = fileReader.getCourses().FirstOrDefault(item => item.id == weakCourseId);
        // The topic is re-resolved from installed content at click time. A missing course or topic
        // shows the status banner instead of starting practice.
        var topic = fileReader.readCourseTopicFile(weakCourseId).FirstOrDefault(item => item.id == weakTopic.topicId);
        if (course == null || topic == null)
        {
            showStatus("This recommended topic is not available in the installed content.");
            return;
        }

        StartTopicPractice.run(fileReader, course, new System.Collections.Generic.List<Topic> { topic }, new[] { topic.id }, 20, true);
    }

    private void showStatus(string message)
    {
        tbStatus.Text = message;
        statusBanner.Visibility = Visibility.Visible;
    }
}
