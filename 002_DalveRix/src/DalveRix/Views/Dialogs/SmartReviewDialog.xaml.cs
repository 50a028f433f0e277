/*
 * Shows a post-exam summary for each subject and passes the chosen follow-up back to the caller.
 * The constructor stores the optional callbacks and binds the summaries to the subject list.
 * Selecting a subject refills the counts and the topic list and works out again which buttons are
 * enabled. Each button handler reads the selected summary again. All handlers except the queue one
 * close the window before invoking their callback, so the caller's follow-up runs with the dialog
 * already gone. A null callback disables its button once a subject is selected, and its click
 * handler returns early.
 */
using MireLio.Model.Exam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class SmartReviewDialog : Window
    {
        /// <summary>
        /// Optional follow-up actions supplied by the caller; each may be null and is checked both
        /// when enabling buttons and when clicked.
        /// </summary>
        private readonly Action<PostExamReviewSummary> retryMissed;
        private readonly Action<PostExamReviewSummary> practiceWeakestTopic;
        /// <summary>
        /// Returns how many questions were added, which the dialog reports in its status line
        /// instead of closing.
        /// </summary>
        private readonly Func<PostExamReviewSummary, int> addToQueue;
        private readonly System.Action openStudyCoach;
        private readonly Action<PostExamReviewSummary> readRelatedMaterial;

        public SmartReviewDialog(List<PostExamReviewSummary> summaries,
            Action<PostExamReviewSummary> retryMissed = null,
            Action<PostExamReviewSummary> practiceWeakestTopic = null,
            Func<PostExamReviewSummary, int> addToQueue = null,
            System.Action openStudyCoach = null,
            Action<PostExamReviewSummary> readRelatedMaterial = null)
        {
            this.retryMissed = retryMissed;
            this.practiceWeakestTopic = practiceWeakestTopic;
            this.addToQueue = addToQueue;
            this.openStudyCoach = openStudyCoach;
            this.readRelatedMaterial = readRelatedMaterial;

            InitializeComponent();

            lbCourses.ItemsSource = summaries;
            // Selecting the first summary raises SelectionChanged, which reads the callback
            // fields, so they must be assigned above first. With a null or empty list nothing is
            // selected: the counts stay blank and the buttons keep their default enabled state,
            // but every click except Study Coach returns early because there is no selected
            // summary.
            if (summaries != null && summaries.Count > 0)
            {
                lbCourses.SelectedIndex = 0;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) return;
            Close();
            e.Handled = true;
        }

        private void lbCourses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var summary = lbCourses.SelectedItem as PostExamReviewSummary;
            // Keeps the previous display when the selection is cleared rather than blanking it.
            if (summary == null) return;

            tbWrongCount.Text = $"{summary.wrongQuestions.Count} wrong";
            tbUnattemptedCount.Text = $"{summary.unattemptedQuestions.Count} unattempted";
            tbSlowCount.Text = $"{summary.slowQuestions.Count} slow ({summary.slowButCorrectQuestions.Count} still correct)";

            tbNoTopics.Visibility = summary.topicsWhereMarksWereLost.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            lbTopics.Visibility = summary.topicsWhereMarksWereLost.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            lbTopics.ItemsSource = summary.topicsWhereMarksWereLost;

            // Example: 2 wrong and 0 unattempted gives 2, so Retry Missed is enabled when its
            // callback exists; slow questions alone do not count here, though they do for the
            // queue button.
            btnRetryMissed.IsEnabled = retryMissed != null && (summary.wrongQuestions.Count + summary.unattemptedQuestions.Count) > 0;
            // Only the first topic in the list is checked, and it must have a positive topicId for
            // the button to be enabled.
            btnPracticeWeakest.IsEnabled = practiceWeakestTopic != null && summary.topicsWhereMarksWereLost.Count > 0 && summary.topicsWhereMarksWereLost[0].topicId > 0;
            btnAddToQueue.IsEnabled = addToQueue != null && (summary.wrongQuestions.Count + summary.unattemptedQuestions.Count + summary.slowQuestions.Count) > 0;
            btnStudyCoach.IsEnabled = openStudyCoach != null;
            btnReadMaterial.IsEnabled = readRelatedMaterial != null && summary.topicsWhereMarksWereLost.Count > 0;
        }

        private void btnRetryMissed_Click(object sender, RoutedEventArgs e)
        {
            var summary = lbCourses.SelectedItem as PostExamReviewSummary;
            if (summary == null || retryMissed == null) return;
            Close();
            retryMissed(summary);
        }

        private void btnPracticeWeakest_Click(object sender, RoutedEventArgs e)
        {
            var summary = lbCourses.SelectedItem as PostExamReviewSummary;
            if (summary == null || practiceWeakestTopic == null) return;
            Close();
            practiceWeakestTopic(summary);
        }

        private void btnAddToQueue_Click(object sender, RoutedEventArgs e)
        {
            var summary = lbCourses.SelectedItem as PostExamReviewSummary;
            if (summary == null || addToQueue == null) return;

            // The button is disabled while the callback runs and re-enabled in finally, so an
            // exception from addToQueue still leaves it usable; the exception itself is not caught
            // here. The window stays open so the added count can be shown.
            btnAddToQueue.IsEnabled = false;
            try
            {
                var added = addToQueue(summary);
                tbQueueStatus.Text = $"{added} question(s) added to your review queue.";
                tbQueueStatus.Visibility = Visibility.Visible;
            }
            finally
            {
                btnAddToQueue.IsEnabled = true;
            }
        }

        private void btnStudyCoach_Click(object sender, RoutedEventArgs e)
        {
            if (openStudyCoach == null) return;
            Close();
            openStudyCoach();
        }

        private void btnReadMaterial_Click(object sender, RoutedEventArgs e)
        {
            var summary = lbCourses.SelectedItem as PostExamReviewSummary;
            if (summary == null || readRelatedMaterial == null) return;
            Close();
            readRelatedMaterial(summary);
        }
    }
}
