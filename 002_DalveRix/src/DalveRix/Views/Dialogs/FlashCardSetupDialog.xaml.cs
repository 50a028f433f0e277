/*
 * Modal setup for flash card practice: a subject from the installed content, one of its sessions
 * and a card count. show returns the choice after Start, or null when the window is closed any
 * other way. Start does nothing until a subject and a session are picked.
 */
using MireLio.Model;
using MireLio.Util;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class FlashCardSetupDialog : Window
    {
        public class Result
        {
            public Course selectedCourse { get; set; }
            public CourseYear selectedSession { get; set; }
            public int selectedCount { get; set; }
        }

        private readonly FileReader fileReader;
        private Result result;

        public FlashCardSetupDialog(FileReader fileReader)
        {
            this.fileReader = fileReader;
            InitializeComponent();
            cbCount.ItemsSource = new[] { 5, 10, 15, 20 };
            cbCount.SelectedItem = 20;
            cbCourse.ItemsSource = fileReader.getCourses();
            cbCourse.SelectedIndex = 0;
        }

        public static Result show(FileReader fileReader)
        {
            var dialog = new FlashCardSetupDialog(fileReader);
            return Helpers.ShowOwnedDialog(dialog) == true ? dialog.result : null;
        }

        private void cbCourse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbSession.ItemsSource = cbCourse.SelectedItem is Course course
                ? fileReader.readCourseYearsFile(course.id.ToString())
                : null;
            cbSession.SelectedIndex = 0;
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            if (!(cbCourse.SelectedItem is Course course) || !(cbSession.SelectedItem is CourseYear session))
                return;
            result = new Result { selectedCourse = course, selectedSession = session, selectedCount = (int)cbCount.SelectedItem };
            DialogResult = true;
        }
    }
}
