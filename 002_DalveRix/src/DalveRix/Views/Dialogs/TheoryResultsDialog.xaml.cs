/*
 * Lists the active user's submitted theory exam results and opens one for review when it is
 * selected, showing an empty-state message when there are none.
 */
using DalveRix.UserControls.Shared;
using DalveRix.Util.DB;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class TheoryResultsDialog : Page
    {
        public TheoryResultsDialog()
        {
            InitializeComponent();
            pageHeader.Title = "Theory Results";
            load();
        }

        private void lbResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var result = lbResults.SelectedItem as TheoryExamResult;
            // Clearing the selection lets the same result be chosen again; it re-raises this
            // handler with no selected item, which the null check ends.
            lbResults.SelectedIndex = -1;
            if (result == null) return;
            // Course and session are rebuilt from the fields stored on the result, with a fixed
            // Saved result label in place of a session name.
            var course = new Course { id = result.course_id, course_code = result.course_code };
            var courseYear = new CourseYear
            {
                id = result.course_session_id,
                course_id = result.course_id,
                session = "Saved result",
                course = course
            };
            var review = new TheoryExamWindow(course, courseYear, result.questions, result.username, result.regNo, null, result);
            AppNavigationService.getInstance()?.navigateTo(review, false);
        }
        private void load()
        {
            var results = TheoryExamResultRepository.allForActiveUser();
            lbResults.ItemsSource = results;
            // Only one of the list and the empty-state control is visible at a time.
            lbResults.Visibility = results.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            asyncState.Visibility = results.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            if (results.Count == 0)
            {
                asyncState.show(AsyncStateType.Empty, null,
                    "You haven't submitted any theory exams for grading yet.", null, null, false);
            }
        }
    }
}
