/*
 * Shows a running session as a page: one tab per exam, bound to ExamWindowVM, with read-aloud,
 * calculator, timer and close in the header and previous, submit and next buttons below.
 * Navigation and submit act on the first ExamPageCtrl found in the visual tree. Key presses caught
 * at page level map arrows, N/P, R/S and A–D to those same actions. The question last reported by
 * QuestionPageCtrl.questionDisplayed supplies the read-aloud text. The submit button is relabelled
 * by session mode, including when event 7 arrives on MyEventBus. Unloading unhooks the static and
 * bus handlers, stops speech and lets the view model save pending state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DalveRix.Model.Exam;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.UserControls.Exam;
using MireLio.Util;
using MireLio.ViewModel;
using MireLio.Views;

namespace DalveRix.Views.Pages {
  /// <summary>
  /// Interaction logic for ExamPage.xaml
  /// </summary>
  public partial class ExamPage : Page {
    public ExamSession examSession { get; set; }
    
    
      /// <summary>
      /// Icon glyph strings are read from application resources when the page is built.
      /// FindResource throws if a key is missing.
      /// </summary>
      private string fa_eye_closed = Application.Current.FindResource("fa_eye_closed").ToString();
      private string fa_eye_open = Application.Current.FindResource("fa_eye_open").ToString();
      private string fa_bar_chart = Application.Current.FindResource("fa_bar_chart").ToString();
      private string fa_paper_plane = Application.Current.FindResource("fa_paper_plane").ToString();

      private ExamWindowVM examVM;
      /// <summary>
      /// Exam and question last reported by questionDisplayed. spokenQuestionText reads them, so
      /// both stay null until a question from this session is shown.
      /// </summary>
      private Exams readAloudExam;
      private Question readAloudQuestion;
  /// <summary>
  /// Blocks further navigation keys until the queued dispatcher reset runs, so keyDown acts on at
  /// most one navigation key per dispatcher turn.
  /// </summary>
  private bool navigationKeyHandled;

    public ExamPage(ExamSession examSession) {
      this.examSession = examSession;
      MyEventBus.subscribe(handleEvent);
      InitializeComponent();
      examVM = new ExamWindowVM(examSession, this);
      examTabContainer.ItemsSource = examSession.examsList;
      lbName.Content = examSession.username;
      DataContext = examVM;
      Unloaded += Page_Unloaded;
      Loaded += ExamPage_Loaded;
      updateExamMode();
      readAloud.label = "Read current question aloud";
      readAloud.showStatus = false;
      readAloud.textProvider = spokenQuestionText;
      readAloud.phraseChanged = onReadAloudPhraseChanged;
      // This is a static event. Page_Unloaded removes the handler and Loaded adds it again, so a
      // page that is loaded again still gets questions.
      QuestionPageCtrl.questionDisplayed += onQuestionDisplayed;
      // handledEventsToo is true, so keys already handled by child controls still reach keyDown.
      AddHandler(
        Keyboard.KeyDownEvent,
        new KeyEventHandler(keyDown),
        true);
    }

    private void onReadAloudPhraseChanged(string phrase) {
      var questionPage = findVisualChild<ExamPageCtrl>(examTabContainer);
      questionPage?.setReadAloudPhrase(phrase);
    }

    /// <summary>
    /// The static event fires for every page, so questions from other sessions are ignored. Moving
    /// to a different question stops current speech. The scroll to top is queued and skipped if the
    /// page has unloaded by then.
    /// </summary>
    private void onQuestionDisplayed(Exams exam, Question question) {
      if (!examSession.examsList.Contains(exam)) {
        return;
      }

      if (readAloudQuestion != null && !ReferenceEquals(readAloudQuestion, question)) {
        readAloud.stop();
      }

      readAloudExam = exam;
      readAloudQuestion = question;
      Dispatcher.BeginInvoke(new System.Action(() => {
        if (!IsLoaded) {
          return;
        }

        examScrollViewer.ScrollToTop();
      }));
    }

    /// <summary>
    /// Builds the read-aloud text from the first instruction and the first passage whose from_..to_
    /// range holds the question number, then the question and its options. A–C are always read; D
    /// and E only when not blank. Example: question 12 with a passage for 10–15 reads the passage
    /// before the question. Returns empty before any question is shown.
    /// </summary>
    private string spokenQuestionText() {
      var question = readAloudQuestion;
      var exam = readAloudExam;
      if (question == null || exam == null) {
        return "";
      }

      var source = exam.getSourceSession(question);
      var parts = new List<string>();
      foreach (var instruction in source?.getInstructions() ?? new List<Instruction>()) {
        if (question.question_no >= instruction.from_ && question.question_no <= instruction.to_) {
          parts.Add(instruction.per_question_instruction);
          break;
        }
      }

      foreach (var passage in source?.getPassages() ?? new List<Passage>()) {
        if (question.question_no >= passage.from_ && question.question_no <= passage.to_) {
          parts.Add(passage.passage);
          break;
        }
      }

      parts.Add(question.question);
      parts.Add("Option A. " + question.option_a);
      parts.Add("Option B. " + question.option_b);
      parts.Add("Option C. " + question.option_c);
      if (!string.IsNullOrWhiteSpace(question.option_d)) {
        parts.Add("Option D. " + question.option_d);
      }

      if (!string.IsNullOrWhiteSpace(question.option_e)) {
        parts.Add("Option E. " + question.option_e);
      }

      return string.Join(" ", parts);
    }

    private void ExamPage_Loaded(object sender, RoutedEventArgs e) {
      // Removing before adding leaves exactly one subscription, whether or not the constructor's
      // handler is still attached.
      QuestionPageCtrl.questionDisplayed -= onQuestionDisplayed;
      QuestionPageCtrl.questionDisplayed += onQuestionDisplayed;
      MyEventBus.unSubscribe(handleEvent);
      MyEventBus.subscribe(handleEvent);
      Focusable = true;
      Focus();
      Keyboard.Focus(this);
      // Focus is set again in a queued dispatcher call so page-level key handling works without a
      // click.
      Dispatcher.BeginInvoke(new System.Action(() => {
        if (!IsLoaded) {
          return;
        }

        Focus();
        Keyboard.Focus(this);
      }));
    }

    /// <summary>
    /// Disables submit while busy. Passing false lets updateExamMode put back the label for the
    /// mode.
    /// </summary>
    public void setSubmitting(bool submitting) {
      submitButton.IsEnabled = !submitting;
      if (submitting) {
        lbSubmitText.Text = "Submitting...";
        AutomationProperties.SetName(submitButton, lbSubmitText.Text);
      } else {
        updateExamMode();
      }
    }

    public void showStatus(string message) {
      tbStatus.Text = message;
      statusBanner.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Asks the visible question control to record time spent. Does nothing if none is in the tree
    /// yet.
    /// </summary>
    public void checkpointVisibleQuestionTime() {
      findVisualChild<ExamPageCtrl>(examTabContainer)?.checkpointTimeSpent();
    }

    /// <summary>
    /// Depth-first search that returns the first descendant of type T, testing each child before
    /// its subtree. Returns null for a null parent or no match. A TabControl keeps only the
    /// selected content in its visual tree, so this finds the active ExamPageCtrl.
    /// </summary>
    private static T findVisualChild<T>(DependencyObject parent) where T : DependencyObject {
      if (parent == null) {
        return null;
      }

      for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
        var child = VisualTreeHelper.GetChild(parent, i);
        if (child is T typed) {
          return typed;
        }

        var descendant = findVisualChild<T>(child);
        if (descendant != null) {
          return descendant;
        }
      }

      return null;
    }

    /// <summary>
    /// MistakeReview is checked first and wins over the mode flags. After it come study, review,
    /// exam and practice in that order; if none match, the icon and text keep their earlier values.
    /// </summary>
    public void updateExamMode() {
      var reviewMode = "MistakeReview".Equals(examSession.examType);
      submitButton.Visibility = Visibility.Visible;
      lbTimer.Visibility = examSession.useTimer ? Visibility.Visible : Visibility.Collapsed;
      if (reviewMode) {
        submitIcon.Content = fa_paper_plane;
        lbSubmitText.Text = "Finish review";
      } else if (examSession.isStudy) {
        submitIcon.Content = fa_bar_chart;
        lbSubmitText.Text = "View score";
        AutomationProperties.SetName(submitButton, "View score");
      } else if (examSession.isReview) {
        submitIcon.Content = fa_bar_chart;
        lbSubmitText.Text = "Review";
      } else if (examSession.isExam) {
        submitIcon.Content = fa_paper_plane;
        lbSubmitText.Text = "Submit";
      } else if (examSession.isPractice) {
        submitIcon.Content = fa_paper_plane;
        lbSubmitText.Text = "Finish";
      }
      AutomationProperties.SetName(submitButton, lbSubmitText.Text);
    }

    private void PreviousButton_Click(object sender, RoutedEventArgs e) {
      var questionPage = findVisualChild<ExamPageCtrl>(examTabContainer);
      questionPage?.previousQuestion();
    }

    /// <summary>
    /// Study, but not mistake review, shows an interim score without finishing. Review reopens the
    /// stored result or a freshly generated one. Other modes finish through the view model and
    /// reveal Close.
    /// </summary>
    private void SubmitButton_Click(object sender, RoutedEventArgs e) {
      if (examSession.isStudy && !"MistakeReview".Equals(examSession.examType)) {
        showStudyProgress();
        return;
      }

      if (examSession.isReview) {
        var result = examVM.completedExamResult ?? ExamResult.generate(examSession);
        new ResultWindow(result, examVM.completedReviewSummaries).ShowResultDialog();
        return;
      }

      examVM.submit();
      CloseBtn.Visibility = Visibility.Visible;
      
    }

    /// <summary>
    /// Records the visible question's time first, so the generated result includes it.
    /// </summary>
    private void showStudyProgress() {
      checkpointVisibleQuestionTime();
      examSession.processResult();

      var result = ExamResult.generate(examSession);
      new ResultWindow(result, null).ShowResultDialog();
    }


    private void NextButton_Click(object sender, RoutedEventArgs e) {
      var questionPage = findVisualChild<ExamPageCtrl>(examTabContainer);
      questionPage?.nextQuestion();
    }


    private void ExamTabContainer_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      Console.WriteLine($"ExamTabContainer_SelectionChanged, Sender = {sender}");
    }

    /// <summary>
    /// Unhooks the static and bus handlers so an unloaded page stops reacting. onWindowClosed may
    /// save a timed, unfinished session as pending.
    /// </summary>
    private void Page_Unloaded(object sender, RoutedEventArgs e) {
      QuestionPageCtrl.questionDisplayed -= onQuestionDisplayed;
      readAloud.stop();
      examVM.onWindowClosed();
      MyEventBus.unSubscribe(handleEvent);
    }

    private void Calculator_Button_Click(object sender, RoutedEventArgs e) {
      calculatorCtrl.toggleCalc();
    }

    /// <summary>
    /// Event id 7 triggers a relabel of the submit button; other ids are ignored.
    /// </summary>
    private void handleEvent(EventMessage eventMessage) {
      if (eventMessage.eventId == 7) {
        updateExamMode();
      }
    }

    /// <summary>
    /// Repeated key presses are ignored. Next and previous set the flag and clear it in a queued
    /// dispatcher call. R and S submit. A–D pass the option with the selected tab index and leave
    /// the event unhandled.
    /// </summary>
    private void keyDown(object sender, KeyEventArgs e) {
      if (e.IsRepeat || navigationKeyHandled || e.OriginalSource is TextBox) {
        return;
      }

      switch (e.Key) {
        case Key.Right:
        case Key.N:
          navigationKeyHandled = true;
          NextButton_Click(null, null);
          e.Handled = true;
          Dispatcher.BeginInvoke(new System.Action(() => navigationKeyHandled = false));
          break;
        case Key.Left:
        case Key.P:
          navigationKeyHandled = true;
          PreviousButton_Click(null, null);
          e.Handled = true;
          Dispatcher.BeginInvoke(new System.Action(() => navigationKeyHandled = false));
          break;
        case Key.R:
        case Key.S:
          SubmitButton_Click(null, null);
          e.Handled = true;
          break;
        case Key.A:
          questionOptionKeyPressed("A");
          break;
        case Key.B:
          questionOptionKeyPressed("B");
          break;
        case Key.C:
          questionOptionKeyPressed("C");
          break;
        case Key.D:
          questionOptionKeyPressed("D");
          break;
      }
    }

    private void questionOptionKeyPressed(string selectedOption) {
      examVM.questionOptionKeyPressed(examTabContainer.SelectedIndex, selectedOption);
    }


    /// <summary>
    /// Timed non-review sessions need confirmation. Confirming drops the pending save before going
    /// home.
    /// </summary>
    private void CloseBtn_Click(object sender, RoutedEventArgs e) {
      if (examSession.useTimer && !examSession.isReview) {
        if (!DalveRix.Views.Dialogs.ConfirmDialog.show("Cancel Test", "Do you want to cancel this test?", "Cancel Test", "Keep Going",
          true)) {
          return;
        }

        PendingExamService.getInstance().remove();
        AppNavigationService.getInstance()?.goHome();
      }
      else {
        AppNavigationService.getInstance()?.goHome();
      }
    }

    /// <summary>
    /// Returns true at once for untimed or review sessions. Otherwise it asks, removes the pending
    /// exam if the user leaves, and returns that choice.
    /// </summary>
    public bool confirmNavigationExit() {
      if (!examSession.useTimer || examSession.isReview) {
        return true;
      }

      var leave = DalveRix.Views.Dialogs.ConfirmDialog.show(
        "Cancel exam?",
        "Your current exam progress will be discarded.",
        "Cancel exam",
        "Keep going",
        true);
      if (leave) {
        PendingExamService.getInstance().remove();
      }

      return leave;
    }
  }
}
