/*
 * Shows the active user's daily study tasks and starts the one the user picks. load either shows a
 * set-up prompt, when the saved settings are not configured, or binds the generated task list. The
 * settings dialog reloads the page only when it was saved. Starting a task branches on its
 * actionType: mistake review, topic practice or a ten-question shuffled drill, each navigating
 * home before the practice begins.
 */
using DalveRix.Action;
using DalveRix.UserControls;
using DalveRix.UserControls.Shared;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.StudyPlan;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class StudyPlanDialog : Page
    {
        public StudyPlanDialog()
        {
            InitializeComponent();

            pageHeader.Title = "Study Plan";
            load();
        }

        private void load()
        {
            if (!StudyPlanSettingsService.getForActiveUser().isConfigured)
            {
                lbTasks.Visibility = Visibility.Collapsed;
                asyncState.Visibility = Visibility.Visible;
                // The prompt's button opens the same settings dialog as the Settings button,
                // passing null sender and arguments.
                asyncState.show(AsyncStateType.Empty, "Set up your Study Plan", "Choose which subjects, days, and practice style you'd like, and we'll build you a daily task list.", "Set Up", () => btnSettings_Click(null, null));
                return;
            }

            var tasks = StudyPlanGenerator.build();
            lbTasks.Visibility = Visibility.Visible;
            asyncState.Visibility = Visibility.Collapsed;
            lbTasks.ItemsSource = tasks;
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new StudyPlanSettingsDialog { Owner = Application.Current.MainWindow };
            dialog.ShowDialog();
            // A cancelled dialog leaves the page as it was.
            if (dialog.DialogResult == true)
            {
                load();
            }
        }

        private void btnStartTask_Click(object sender, RoutedEventArgs e)
        {
            // Each Start button's Tag is bound to its task item, so the clicked task is read back
            // from the sender.
            var task = (StudyPlanTask)((Button)sender).Tag;
            switch (task.actionType)
            {
                case "MistakeReview":
                    AppNavigationService.getInstance()?.goHome();
                    StartMistakeReview.run();
                    break;
                case "TopicPractice":
                    startPractice(task.courseId, task.topicIds, 0, false);
                    break;
                case "QuickDrill":
                    startPractice(task.courseId, new int[0], 10, true);
                    break;
                default:
                    // Any other actionType only shows a status message and starts nothing.
                    showStatus("Nothing scheduled for this task - enjoy your rest day!");
                    break;
            }
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void startPractice(int courseId, int[] topicIds, int numOfQuestions, bool shuffle)
        {
            FileReader reader = new FileReader(ExamSession.getModeFromActiveProduct());
            // The course list is read again here, so a task whose courseId no longer matches any
            // course shows a message instead of starting.
            Course course = reader.getCourses().FirstOrDefault(c => c.id == courseId);
            if (course == null)
            {
                showStatus("This subject's content could not be found - it may have been updated.");
                return;
            }

            var topics = reader.readCourseTopicFile(courseId);

            // The ?. skips navigation when no navigation service instance exists, but the practice
            // still starts.
            AppNavigationService.getInstance()?.goHome();
            StartTopicPractice.run(reader, course, topics, topicIds, numOfQuestions, shuffle);
        }
    }
}
