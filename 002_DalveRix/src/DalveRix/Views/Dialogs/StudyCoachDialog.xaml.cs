/*
 * Runs a study-coach chat page that can switch between an offline panel and an online panel, and
 * it picks online when a network is available. In offline mode, each message the user sends
 * rebuilds the practice context from StudyCoachContextBuilder and refreshes the summary line. The
 * detected intent and that context then go to StudyCoachTemplateService, whose reply is added to
 * the chat as a coach bubble. Quick-action buttons are told apart by their Tag string and either
 * navigate to other pages or start practice on the first weak topic.
 */
using DalveRix.Action;
using DalveRix.UserControls.StudyCoach;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.StudyCoach;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DalveRix.Views.Dialogs;

public partial class StudyCoachDialog : Page
{
    /// <summary>
    /// Replaced on each send and on weak-topic practice, so replies and the summary use the latest
    /// practice data rather than what existed when the page opened.
    /// </summary>
    private StudyCoachContext context;
    /// <summary>
    /// Bound to icMessages in the constructor, so adding an item here is all it takes to show a new
    /// bubble.
    /// </summary>
    private readonly ObservableCollection<ChatMessage> messages = new ObservableCollection<ChatMessage>();

    /// <summary>
    /// One chat bubble. Coach and user bubbles differ only in the values that addCoachMessage and
    /// addUserMessage set on it.
    /// </summary>
    private class ChatMessage
    {
        public string text { get; set; }
        public Brush bubbleColor { get; set; }
        public Brush textColor { get; set; }
        public Brush borderColor { get; set; }
        public HorizontalAlignment alignment { get; set; }
        public bool showAvatar { get; set; }
    }

    public StudyCoachDialog()
    {
        InitializeComponent();
        pageHeader.Title = "Study Coach";
        pageHeader.Subtitle = "Your personal study assistant";

        icMessages.ItemsSource = messages;
        // The context is built before the summary and greeting, because buildSummaryText reads it.
        context = StudyCoachContextBuilder.buildContext();
        tbSummary.Text = buildSummaryText(context);
        addCoachMessage("Hi! I'm your Study Coach. Ask me what to study today, your weak topics, or how you're doing - type \"help\" any time for the full list.");

        // Prefer online Alice when a network connection is available, otherwise fall back to offline.
        tbOnlineTab.Text = "Ask Alice";
        // Setting IsChecked raises Mode_Checked, which shows the matching panel and activates the
        // online one when it is chosen.
        if (NetworkInterface.GetIsNetworkAvailable())
            tabOnline.IsChecked = true;
        else
            tabOffline.IsChecked = true;
    }

    private void Mode_Checked(object sender, RoutedEventArgs e)
    {
        // Skips calls made before both panel fields are set, for example a Checked event raised
        // while the XAML is still loading.
        if (onlinePanel == null || offlinePanel == null) return;

        bool online = tabOnline.IsChecked == true;
        onlinePanel.Visibility = online ? Visibility.Visible : Visibility.Collapsed;
        offlinePanel.Visibility = online ? Visibility.Collapsed : Visibility.Visible;
        // activate is called on every switch to online, not just the first one.
        if (online) onlinePanel.activate();
    }

    /// <summary>
    /// With zero attempts it returns the getting-started text. Otherwise it joins the parts with a
    /// dot separator and drops the weak-topic and bookmark parts when their count is zero. Example:
    /// 72.4% accuracy, 50 attempts, 1 weak topic and 0 bookmarks give "72% accuracy over 50
    /// questions  ·  1 topic to work on. Ask me anything below, or use a quick action."
    /// </summary>
    private static string buildSummaryText(StudyCoachContext ctx)
    {
        if (ctx.overallAttempts == 0)
            return "Practice a few questions and I'll start tracking your accuracy, weak topics and bookmarks here so my tips can be tailored to you.";

        var parts = new List<string>
        {
            $"{ctx.overallAccuracyPercent:N0}% accuracy over {ctx.overallAttempts} question{(ctx.overallAttempts == 1 ? "" : "s")}"
        };
        if (ctx.weakTopics.Count > 0) parts.Add($"{ctx.weakTopics.Count} topic{(ctx.weakTopics.Count == 1 ? "" : "s")} to work on");
        if (ctx.bookmarkCount > 0) parts.Add($"{ctx.bookmarkCount} bookmark{(ctx.bookmarkCount == 1 ? "" : "s")} saved");
        return string.Join("  ·  ", parts) + ". Ask me anything below, or use a quick action.";
    }

    private void addCoachMessage(string text)
    {
        messages.Add(new ChatMessage
        {
            text = text,
            bubbleColor = (Brush)FindResource("RaisedSurfaceBrush"),
            textColor = SystemColors.WindowTextBrush,
            borderColor = (Brush)FindResource("OutlineVariantBrush"),
            alignment = HorizontalAlignment.Left,
            showAvatar = true
        });
        scrollToEnd();
    }

    private void addUserMessage(string text)
    {
        messages.Add(new ChatMessage
        {
            text = text,
            bubbleColor = (Brush)FindResource("PC_600"),
            textColor = Brushes.White,
            borderColor = Brushes.Transparent,
            alignment = HorizontalAlignment.Right,
            showAvatar = false
        });
        scrollToEnd();
    }

    private void scrollToEnd()
    {
        // Queues the scroll on the dispatcher instead of running it inline, so it runs after the
        // current handler has returned.
        Dispatcher.InvokeAsync(() => chatScroll.ScrollToEnd());
    }

    private void send()
    {
        // Input that is null, empty or only whitespace is ignored. The box is cleared before the
        // reply is built.
        string input = tbInput.Text?.Trim();
        if (string.IsNullOrEmpty(input)) return;
        tbInput.Text = "";

        addUserMessage(input);

        // Refresh the context so answers reflect the user's latest practice.
        context = StudyCoachContextBuilder.buildContext();
        tbSummary.Text = buildSummaryText(context);

        // The subject and topic names from the fresh context are passed so the detector can
        // recognise them in the user's text.
        StudyCoachDetectedIntent intent = StudyCoachIntentDetector.detect(input, context.subjectNames, context.topicNames);
        string reply = StudyCoachTemplateService.respond(intent, context);
        addCoachMessage(reply);
    }

    private void btnSend_Click(object sender, RoutedEventArgs e)
    {
        send();
    }

    private void tbInput_KeyDown(object sender, KeyEventArgs e)
    {
        // Only Enter sends the message; other keys fall through to the text box as usual.
        if (e.Key == Key.Return)
            send();
    }

    private void quickAction_Click(object sender, RoutedEventArgs e)
    {
        // A sender that is not a Button, a missing Tag, or an unknown Tag matches no case and does
        // nothing.
        string tag = (sender as Button)?.Tag as string;
        switch (tag)
        {
            case "Plan":
                AppNavigationService.getInstance()?.navigateTo(new StudyPlanDialog(), false);
                break;
            case "Review":
                StartMistakeReview.run();
                break;
            case "Bookmarks":
                AppNavigationService.getInstance()?.navigateTo(new BookmarksDialog(), false);
                break;
            case "Performance":
                AppNavigationService.getInstance()?.navigateTo(new PerformanceAnalysisDialog(), false);
                break;
            case "WeakTopic":
                startWeakTopicPractice();
                break;
            case "Readiness":
                HomeNavigationActions.showReadinessCheck();
                break;
            case "Results":
                HomeNavigationActions.showResultHistory();
                break;
            case "Practice":
                AppNavigationService.getInstance()?.navigateTo(new Pages.SelectPracticeTypePage(ExamSession.getModeFromActiveProduct(), true, false), true);
                break;
        }
    }

    private void startWeakTopicPractice()
    {
        context = StudyCoachContextBuilder.buildContext();
        // Takes the first entry of weakTopics, so the order of that list decides which topic gets
        // practised.
        var weakest = context.weakTopics.FirstOrDefault();
        if (weakest == null)
        {
            addCoachMessage("Practice a few questions first so I can identify a weak topic.");
            return;
        }

        var fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
        var course = fileReader.getCourses().FirstOrDefault(item => item.id == weakest.courseId);
        // Course and topic are looked up by id in the installed content. If either is missing, a
        // coach message explains this instead of starting practice.
        var topic = fileReader.readCourseTopicFile(weakest.courseId).FirstOrDefault(item => item.id == weakest.topic.topicId);
        if (course == null || topic == null)
        {
            addCoachMessage("The recommended topic isn't available in the installed content.");
            return;
        }

        StartTopicPractice.run(fileReader, course, new System.Collections.Generic.List<Topic> { topic }, new[] { topic.id }, 20, true);
    }
}
