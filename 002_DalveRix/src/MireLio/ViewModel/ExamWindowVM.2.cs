/*
 * Runs one exam session on behalf of its page: it counts progress, sends progress and key-press
 * messages on MyEventBus, and finishes the session. The page creates it with the session, forwards
 * option keys through questionOptionKeyPressed and calls submit. questionTimeDidFinish moves Study
 * sessions forward and starts finishing once progress reaches the number of user-visible
 * questions. Finishing marks the pending exam complete, processes and saves results, may upload or
 * share them, shows the result window and resets the progress bar. On unload, onWindowClosed hands
 * a timed, unfinished, non-review session to PendingExamService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using DalveRix.Model.Exam;
using DalveRix.Views.Dialogs;
using DalveRix.Views.Pages;
using MireLio.Data;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Views;

namespace MireLio.ViewModel {
  public class ExamWindowVM : INotifyPropertyChanged {
    /// <summary>
    /// Count of questions done so far. It is sent to the progress bar and compared with the
    /// user-visible question total to decide when the session ends. It is reset to 0 after
    /// finishing and on close.
    /// </summary>
    public int progress;
    public CourseYear courseYear;

    public ExamSession ExamSession { get; set; }
    /// <summary>
    /// Set in the constructor, and its argument is not read. Study sessions advance progress before
    /// the end check; other types only check whether progress has already reached the visible
    /// total.
    /// </summary>
    public Action<object> questionTimeDidFinish { get; set; }
    private void notifyProgressBarAboutChanges() {
      MyEventBus.notify(new EventMessage(EventMessage.UPDATE_ACTIVITY_PROGRESSBAR,
        progress));
    }

    /// <summary>
    /// Set only after onFinish gets past its confirmations, so onWindowClosed will not store a
    /// finished session as pending.
    /// </summary>
    private bool sessionCompleted;
    /// <summary>
    /// Kept after finishing so the page's Review button can reopen the same result. Summaries stay
    /// null unless the session is a review.
    /// </summary>
    public ExamResult completedExamResult;
    public IReadOnlyList<ExamReviewQuestionSummary> completedReviewSummaries;

    public void onWindowClosed() {
      progressBarEnabled = false;
      progress = 0;
      if (progressBarEnabled) {
        notifyProgressBarAboutChanges();
      }

      // Only timed, non-review, unfinished sessions are saved as pending; a finished one was
      // already marked complete in onFinish.
      if (ExamSession.useTimer && !ExamSession.isReview && !sessionCompleted) {
        PendingExamService.getInstance().save(ExamSession);
      }
    }

    private bool progressBarEnabled;

    public ExamWindowVM(ExamSession examSession, ExamPage examPage) {
      var activity = "Writing an exam (";
      var session = examSession;
      if (examSession.isExam) {
        activity = "Writing an exam (";
        session = examSession;
      }
      else if (examSession.isPractice) {
        activity = "Doing a practice (";
        session = examSession;
      }
      else if (examSession.isStudy) {
        activity = "Studying (";
        session = examSession;
      }
      else if (examSession.isReview) {
        activity = "Reviewing (";
        session = examSession;
      }

      // Progress starts at 0 for each view model. ExamSession ends up as the object passed in,
      // whichever branch above ran.
      progress = 0;
      ExamSession = session;
      this.courseYear = examSession.courseYear;
      questionTimeDidFinish = (userSelectedOption) => {
        var type = examSession.examType;
        switch (type) {
          case "Study":
            progress++;
            // For study sessions checkProgress replaces the plain increment with a count derived
            // from completed questions. Example: with 10 visible questions, a returned value of 10
            // ends the session.
            progress = checkProgress(progress);
            notifyProgressBarAboutChanges();
            if (progress >= examSession.getTotalUserVisibleQuestions()) {
              onFinish();
            }
            break;
          default:
            if (progress >= examSession.getTotalUserVisibleQuestions()) {
              onFinish();
            }
            break;
        }
      };
    }

    public void submit() {
      onFinish();
    }

    /// <summary>
    /// tabIndex is the exam tab selected on the page. Only exam and practice sessions forward
    /// answer keys; other modes ignore them.
    /// </summary>
    public void questionOptionKeyPressed(int tabIndex, string selectedOption) {
      if (ExamSession.isExam || ExamSession.isPractice) {
        MyEventBus.notify(new EventMessage(EventMessage.KEY_A_PRESSED, null, tabIndex,
          selectedOption));
      }
    }


    /// <summary>
    /// There is no await in this method, so it runs to completion within the caller, one dialog
    /// after another.
    /// </summary>
    private async void onFinish() {
      MyEventBus.notify(new EventMessage(EventMessage.CHECK_CHECKED_ITEM, null, 0));
      var val = false;
      if (ExamSession.isExam || ExamSession.isPractice) {
        MyEventBus.notify(new EventMessage(EventMessage.PROGRESS, null, progress));
        MyEventBus.notify(new EventMessage(EventMessage.KEY_A_PRESSED));

        // Progress below total_mark counts as unanswered questions. Declining returns before
        // anything is completed or saved, so the session stays open.
        if (ExamSession.isExam && progress < ExamSession.total_mark) {
          if (DalveRix.Views.Dialogs.ConfirmDialog.show("Submit Test",
            "You have some unanswered questions. Are you sure you want to submit this test?",
            "Submit", "Keep Studying", true)) {
            MyEventBus.notify(new EventMessage(EventMessage.KEY_A_PRESSED));
          }
          else {
            return;
          }
        }
      } else if (ExamSession.isMockTest) {
        MyEventBus.notify(new EventMessage(EventMessage.CHECK_CHECKED_ITEM, null, 0));
        if (ExamSession.isExam && progress < ExamSession.total_mark) {
          val = DalveRix.Views.Dialogs.ConfirmDialog.show("Submit Test",
            "You have some unanswered questions. Are you sure you want to submit this test",
            "Submit", "No");
          if (val) {
            MyEventBus.notify(new EventMessage(EventMessage.KEY_A_PRESSED));
          }
          else {
            return;
          }
        }
      }

      // The pending entry is completed and sessionCompleted set before results are processed, so a
      // later onWindowClosed does not save this session again.
      PendingExamService.getInstance().complete(ExamSession);
      sessionCompleted = true;
      ExamSession.processResult();
      ExamResult result;
      // The course keeps the higher of the new score and its stored best, and its exam count goes
      // up by one. For example, a best of 40 and a score of 55 store 55.
      if (ExamSession.isExam) {
        result = ExamResult.generate(ExamSession);
        var course = ExamSession.getCourse();
        course.exam.best_marks = Math.Max(result.scored, course.exam.best_marks);
        course.exam.exams += 1;
      }

      saveHistory();
      result = ExamResult.generate(ExamSession);
      IReadOnlyList<ExamReviewQuestionSummary> summaries = ExamSession.isReview
        ? ExamSession.reviewQuestionSummaries()
        : null;
      completedExamResult = result;
      completedReviewSummaries = summaries;
      // Upload is tried only for external or mock-exam sessions. A false return shows a message
      // but does not stop the rest of finishing.
      if (ExamSession.isExternal || ExamSession.isMockExam) {
        if (!ExternalFeatureService.uploadResult(ExamSession.getSession(), result)) {
          new DalveRix.Views.Dialogs.MessageDialog().showDialog("Message",
            "DalveRix did not share this result with the linked teacher dashboard. Check the teacher's authorized backend setup."
          );
        }
      }

      // Every finished session is passed to the sharing controller together with the saved
      // preparation and a callback that shows a window modally.
      new MockTestResultSharingController().submitAttempt(
        ExamSession.getSession(),
        result,
        PrepareExamCompetitionPage.readPreparation(),
        window => window.ShowDialog());

      // Only the "Exam" type with a passing result celebrates, and it offers sharing only for
      // non-external sessions. Every path shows the result window once.
      if (ExamSession.examType == "Exam") {
        CourseYear course = ExamSession.getCourse();

        if (result.passed) {
          MyEventBus.notify(new EventMessage(EventMessage.CELEBRATE, null));
          new ResultWindow(result, summaries).ShowResultDialog();
          if (ExamSession.isExternal == false) {
            new DalveRix.Views.Dialogs.MessageDialog().showDialogWithChoices("Message",
              "Share your exam score?",
              () => new ShareResult().execute(result), "Video",
              () => AppNavigationService.getInstance()?.open(new ShareResultPage()), "Yes",
              "No");
          }
        }
        else {
          new ResultWindow(result, summaries).ShowResultDialog();
        }
      }
      else {
        new ResultWindow(result, summaries).ShowResultDialog();
      }

      // Resetting and broadcasting clears the progress bar after finishing.
      progress = 0;
      notifyProgressBarAboutChanges();
    }

    /// <summary>
    /// For study sessions, the newly completed count is the session's completed total minus the
    /// questions already complete in the course year. The current question of exams toCheck down to
    /// 0 is then marked complete, checked and recorded in its topic. Example: 7 completed and 5
    /// already complete give toCheck 1, so exams 1 and 0 are processed. A negative toCheck skips
    /// the loop. Other sessions get progress back unchanged.
    /// </summary>
    private int checkProgress(int progress) {
      if (ExamSession.isStudy) {
        var completeQuestions = ExamSession.getCompletedQuestions();
        var oldComplete = (from question in ExamSession.courseYear.questions
          where question.complete
          select question).Count();
        var toCheck = (completeQuestions - oldComplete) - 1;
        for (var i = toCheck; i >= 0; --i) {
          ExamSession.examsList[i].getCurrentQuestion().complete = true;
          ExamSession.examsList[i].getCurrentQuestion().check();
          ExamSession.recordCompletedQuestionInTopic(ExamSession.examsList[i].getCurrentQuestion());
        }

        // Plus one, so the returned value is one past the completed count.
        return ExamSession.getCompletedQuestions() + 1;
      }

      return progress;
    }

    public event PropertyChangedEventHandler PropertyChanged;


    /// <summary>
    /// Writes every exam in the session through DataProvider. A streak entry is added only for exam
    /// sessions from the Real study source.
    /// </summary>
    private void saveHistory() {
      new DataProvider().saveUserExamResults(ExamSession.examsList);

      if (ExamSession.isExam && ExamSession.activeSource == StudySource.Real) {
        new StreakService().recordRealExam();
      }
    }
  }
}
