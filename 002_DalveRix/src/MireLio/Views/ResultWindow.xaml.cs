/*
 * Shows a finished exam's score summary and per-course rows, and launches follow-up actions from
 * them. The constructor computes the headline score from examsList and sets which buttons are
 * visible. Click handlers either act in place and report problems through the status banner, or
 * close the window and navigate. Some handlers navigate right after Close, while others store a
 * page in pageAfterClose for ShowResultDialog to open once its dialog call returns. The Smart
 * Review callbacks find the matching course row with findSummaryExam before they read topic files
 * or repositories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Controls;
using DalveRix.Model.Exam;
using DalveRix.Util.DB;
using DalveRix.Views;
using DalveRix.Views.Pages;
using DalveRix.Views.Summary;
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.PerformanceSharing;
using MireLio.Util.Content;
using MireLio.Util.Users;

namespace MireLio.Views;

/// <summary>
/// Interaction logic for ResultWindow.xaml
/// </summary>
public partial class ResultWindow : Window
{
    /// <summary>
    /// Bound by the XAML ItemsControl through DataContext; each item also becomes the Tag of its
    /// row button and of its Retry Missed button.
    /// </summary>
    public List<Exams> examsList { get; set; }
    private readonly ExamResult examResult;
    private readonly List<PostExamReviewSummary> smartReviewSummaries;
    /// <summary>
    /// Set by handlers that close the window and want navigation to follow; ShowResultDialog uses
    /// it once.
    /// </summary>
    private Page pageAfterClose;
    /// <summary>
    /// The sum of per-course maximums (100 per course) and the rounded-up sum of course
    /// percentages; btnPrint_Click reuses both.
    /// </summary>
    private double totalPercentScore = 0;
    private double percentScoreInt = 0;
    public ResultWindow(ExamResult examResult, List<PostExamReviewSummary> smartReviewSummaries = null)
    {
        InitializeComponent();
        this.examResult = examResult;
        this.smartReviewSummaries = smartReviewSummaries;
        examsList = examResult.examsList;
        DataContext = this;
        populateScoreSummary();
        // The provider is a lambda, so the report is built only when the share button asks for it.
        shareButton.reportProvider = () => ShareablePerformanceReport.forExam(examResult);
        shareButton.Visibility = examResult.canViewResult()
            ? Visibility.Visible
            : Visibility.Collapsed;
        btnSmartReview.Visibility = smartReviewSummaries != null && smartReviewSummaries.Count > 0
            ? Visibility.Visible
            : Visibility.Collapsed;
    }
    public void ShowResultDialog()
    {
        Helpers.ShowOwnedDialog(this);
        // The pending page is taken and the field cleared so a later call can't navigate to it
        // again; ApplicationIdle priority lets the queued navigation run after the dispatcher's
        // higher-priority pending work.
        if (pageAfterClose != null)
        {
            var destination = pageAfterClose;
            pageAfterClose = null;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                AppNavigationService.getInstance()?.navigateTo(destination, true);
            }), DispatcherPriority.ApplicationIdle);
        }
    }

    private void populateScoreSummary()
    {
        var percent = 0f;
        // Example: courses at 72.4 and 55.1 give percent 127.5, which rounds up to 128, so tbScore
        // shows "128/200" and scorePercent is 64.
        totalPercentScore = examsList.Count() * 100;
        foreach (var exam in examsList)
        {
            percent += exam.scorePercent;
        }
        percentScoreInt = Math.Ceiling(percent);
        tbScore.Text = percentScoreInt.ToString() + "/" + totalPercentScore.ToString();

        // The zero guard covers an empty examsList, which would otherwise divide 0 by 0.
        var scorePercent = totalPercentScore == 0 ? 0 : (percentScoreInt / totalPercentScore) * 100;
        scoreProgress.Maximum = 100;
        scoreProgress.Value = scorePercent;
        var performanceLabel = ExamPerformance.getLabel(scorePercent);
        // Below 41 gives the danger brush and a cross icon, 41 up to 71 the warning brush, and 71
        // or more the success brush; the example's 64 gets the warning brush with a check icon.
        var strugglingResult = scorePercent < 41;
        performanceIcon.Kind = strugglingResult
            ? MaterialDesignThemes.Wpf.PackIconKind.CloseCircleOutline
            : MaterialDesignThemes.Wpf.PackIconKind.CheckCircleOutline;
        var resultBrush = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources[
            scorePercent < 41 ? "DangerBrush" : scorePercent < 71 ? "WarningBrush" : "SuccessBrush"];
        performanceIcon.Foreground = resultBrush;
        tbPerformanceLabel.Foreground = resultBrush;
        tbPerformanceLabel.Text = $"{performanceLabel} • {scorePercent:0}% average";
    }

    private void showStatus(string message)
    {
        tbStatus.Text = message;
        statusBanner.Visibility = Visibility.Visible;
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape)
        {
            return;
        }
        Close();
        e.Handled = true;
    }

    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void btnPrint_Click(object sender, RoutedEventArgs e)
    {
        // The list is copied, so the extra "Total" row built from examResult's overall totals
        // reaches only the printout and never the bound examsList.
        Helpers.ShowOwnedDialog(new ResultPrint(new List<Exams>(examsList)
        {
            new Exams
            {
                scoreCount = examResult.totalScore,
                selectedNumOfQuestion = examResult.totalNumOfQuestions,
                totalVisited = examResult.totalVisited,
                totalAttempted = examResult.totalAttempted,
                scorePercent = examResult.totalScorePercent,
                course = new Course { course_code = "Total" }
            }
        }, percentScoreInt, totalPercentScore, examResult.username));
    }

    private void btnSmartReview_Click(object sender, RoutedEventArgs e)
    {
        Helpers.ShowOwnedDialog(new SmartReviewDialog(
            smartReviewSummaries,
            retryMissedFromSummary,
            practiceWeakestTopicFromSummary,
            addSummaryToReviewQueue,
            () =>
            {
                Close();
                AppNavigationService.getInstance()?.navigateTo(new StudyCoachDialog());
            },
            readRelatedMaterialFromSummary));
    }

    private void btnStudyCoach_Click(object sender, RoutedEventArgs e)
    {
        pageAfterClose = new StudyCoachDialog();
        Close();
    }

    private Exams findSummaryExam(PostExamReviewSummary summary)
    {
        // Matches on course id when the summary has a positive courseId, otherwise on course_code;
        // rows without a course are skipped, the first match wins, and null is returned when
        // nothing matches.
        return examsList.FirstOrDefault(item => item.course != null &&
                                                (summary.courseId > 0
                                                    ? item.course.id == summary.courseId
                                                    : item.course.course_code == summary.courseCode));
    }

    private void retryMissedFromSummary(PostExamReviewSummary summary)
    {
        var exam = findSummaryExam(summary);
        if (exam == null)
        {
            return;
        }

        openMissedQuestionPreparation(exam);
    }

    private void practiceWeakestTopicFromSummary(PostExamReviewSummary summary)
    {
        var exam = findSummaryExam(summary);
        // The first lost-marks topic counts as the weakest. A missing exam, course or topic, or a
        // non-positive topicId, ends the action silently; a topic absent from the installed
        // content shows a message instead.
        var weakest = summary.topicsWhereMarksWereLost.FirstOrDefault();
        if (exam?.course == null || weakest == null || weakest.topicId <= 0)
        {
            return;
        }
        var reader = new FileReader(examResult.examContentId);
        var topic = reader.readCourseTopicFile(exam.course.id).FirstOrDefault(item => item.id == weakest.topicId);
        if (topic == null)
        {
            showStatus("This topic is not available in the currently installed content.");
            return;
        }
        Close();
        AppNavigationService.getInstance()?.navigateTo(
            new PrepareTopicPracticePage(reader, exam.course, new List<Topic> { topic }, examResult.activeContent));
    }

    private int addSummaryToReviewQueue(PostExamReviewSummary summary)
    {
        var exam = findSummaryExam(summary);
        if (exam == null)
        {
            return 0;
        }
        // Merges wrong, unattempted and slow questions and keeps the first of each id. Example:
        // wrong 3 and 5, unattempted 5, slow 3 and 8 yield 3, 5, 8, so three items are queued and
        // 3 is returned to the dialog.
        var questions = summary.wrongQuestions
            .Concat(summary.unattemptedQuestions)
            .Concat(summary.slowQuestions)
            .GroupBy(item => item.id)
            .Select(group => group.First())
            .ToList();
        var profileId = ActiveUserService.getInstance().activeLocalUserId;
        foreach (var question in questions)
        {
            MistakeReviewItemRepository.addForManualReview(
                profileId,
                examResult.examContentId,
                exam,
                question);
        }
        return questions.Count;
    }

    private void readRelatedMaterialFromSummary(PostExamReviewSummary summary)
    {
        var exam = findSummaryExam(summary);
        var weakest = summary.topicsWhereMarksWereLost.FirstOrDefault();
        // A topic that isn't found or has blank content shows the status message and keeps the
        // window open.
        if (exam?.course == null || weakest == null)
        {
            return;
        }
        var reader = new FileReader(examResult.examContentId);
        var topic = reader.readCourseTopicFile(exam.course.id).FirstOrDefault(item => item.id == weakest.topicId);
        if (topic == null || string.IsNullOrWhiteSpace(topic.content))
        {
            showStatus("No related study material is available for this topic yet.");
            return;
        }
        Close();
        AppNavigationService.getInstance()?.navigateTo(new SummarySubjectDisplayFrame(
            new System.Collections.ObjectModel.ObservableCollection<SummarySubject>
            {
                new SummarySubject
                {
                    id = topic.id,
                    title = topic.title,
                    content = topic.content,
                    data = topic
                }
            }, topic.title, "", null));
    }

    private void SubjectResult_Click(object sender, RoutedEventArgs e)
    {
        var exam = (sender as FrameworkElement)?.Tag as Exams;
        if (exam == null)
        {
            return;
        }
        // Row clicks are refused when the result can't be viewed, the same condition that hides
        // the share button.
        if (!examResult.canViewResult())   
        {
            showStatus("Results are hidden. The event organiser has chosen not to share results.");
            return;
        }

        // Deferred through pageAfterClose, so the detail page opens after ShowResultDialog's
        // dialog call returns.
        var page = new SubjectResultDetailPage(examResult, exam);
        pageAfterClose = page;
        Close();
    }

    private void RetryMissed_Click(object sender, RoutedEventArgs e)
    {
        // The Retry Missed button sits inside the row button and Click bubbles; marking it handled
        // stops SubjectResult_Click from also opening the detail page.
        e.Handled = true;
        var exam = (sender as FrameworkElement)?.Tag as Exams;
        if (exam == null) return;

        openMissedQuestionPreparation(exam);
    }

    private void openMissedQuestionPreparation(Exams exam)
    {
        // Checks run in order: activation, then a saved result with a positive id for looking up
        // stored attempts, then at least one incorrect attempt; each failure shows a message and
        // keeps the window open.
        if (!ActivationLogic.getInstance().isActivated)
        {
            showStatus("Please activate your subscription to access this feature.");
            return;
        }

        if (examResult.id <= 0)
        {
            showStatus("Save this result before retrying its missed questions.");
            return;
        }

        // Uses 0 as the course id when the row has no course; only incorrect attempts are kept.
        var missedAttempts = QuestionAttemptRepository
            .forResultCourse(examResult.id, exam.course?.id ?? 0)
            .Where(item => !item.is_correct)
            .ToList();

        if (missedAttempts.Count == 0)
        {
            showStatus("There are no missed questions to retry.");
            return;
        }

        Close();
        AppNavigationService.getInstance()?.navigateTo(new PrepareRetakeExamPage(new RetakeExamDto
        {
            title = "Retry Missed Questions",
            subTitle = "Focus only on questions that cost you marks.",
            topic = new Topic { id = -1, course_id = exam.course.id, title = "Missed questions" },
            course = exam.course,
            questionAttempts = missedAttempts,
            examContentId = examResult.examContentId,
            activeContent = examResult.activeContent
        }), true);
    }
}
