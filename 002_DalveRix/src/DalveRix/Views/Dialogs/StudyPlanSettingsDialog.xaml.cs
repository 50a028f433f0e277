/*
 * Edits the active user's study plan: subjects, weak subjects, study days, daily minutes and
 * practice style. The constructor loads the course list, marks each course from the saved settings
 * and preselects the day, style and minutes controls. The check boxes are bound two-way to each
 * course's selected and weakSubject flags, so Save reads the edited flags straight from the same
 * course objects. Save validates, builds a new settings object, stores it and closes with
 * DialogResult true; Cancel closes with false.
 */
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.StudyPlan;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class StudyPlanSettingsDialog : Window
    {
        private readonly List<Course> courses;

        public StudyPlanSettingsDialog()
        {
            InitializeComponent();

            var reader = new FileReader(ExamSession.getModeFromActiveProduct());
            courses = reader.getCourses();
            StudyPlanSettings existing = StudyPlanSettingsService.getForActiveUser();

            // Flags are overwritten from the saved settings before binding, so a course not listed
            // there starts unchecked.
            foreach (Course course in courses)
            {
                course.selected = existing.selectedCourseIds.Contains(course.id);
                course.weakSubject = existing.weakSubjectIds.Contains(course.id);
            }

            lbCourses.ItemsSource = courses;

            applyStudyDays(existing.studyDays);
            selectComboByTag(cbStyle, existing.practiceStyle);
            selectMinutes(existing.dailyMinutes);
        }

        /// <summary>
        /// Days are numbered 0 for Sunday through 6 for Saturday, matching the check box order and
        /// the numbers Save writes back.
        /// </summary>
        private void applyStudyDays(List<int> days)
        {
            cbSun.IsChecked = days.Contains(0);
            cbMon.IsChecked = days.Contains(1);
            cbTue.IsChecked = days.Contains(2);
            cbWed.IsChecked = days.Contains(3);
            cbThu.IsChecked = days.Contains(4);
            cbFri.IsChecked = days.Contains(5);
            cbSat.IsChecked = days.Contains(6);
        }

        /// <summary>
        /// If no item's Tag equals the saved value, the selection is left unchanged, which is the
        /// XAML default Mixed.
        /// </summary>
        private void selectComboByTag(ComboBox comboBox, string tag)
        {
            foreach (ComboBoxItem item in comboBox.Items)
            {
                if ((string)item.Tag == tag)
                {
                    comboBox.SelectedItem = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Matches on the item's text, so a saved value of 45 selects the third item; a value not
        /// in the list, such as 20, leaves the XAML default of 30 selected.
        /// </summary>
        private void selectMinutes(int minutes)
        {
            foreach (ComboBoxItem item in cbMinutes.Items)
            {
                if ((string)item.Content == minutes.ToString())
                {
                    cbMinutes.SelectedItem = item;
                    return;
                }
            }
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var selectedCourseIds = courses.Where(c => c.selected).Select(c => c.id).ToList();
            if (selectedCourseIds.Count < 1)
            {
                showStatus("Please select at least one subject");
                return;
            }

            var studyDays = new List<int>();
            if (cbSun.IsChecked == true) studyDays.Add(0);
            if (cbMon.IsChecked == true) studyDays.Add(1);
            if (cbTue.IsChecked == true) studyDays.Add(2);
            if (cbWed.IsChecked == true) studyDays.Add(3);
            if (cbThu.IsChecked == true) studyDays.Add(4);
            if (cbFri.IsChecked == true) studyDays.Add(5);
            if (cbSat.IsChecked == true) studyDays.Add(6);

            if (studyDays.Count < 1)
            {
                showStatus("Please select at least one study day");
                return;
            }

            // Only selected courses can be weak: a course ticked as weak but not as a subject is
            // dropped.
            var weakSubjectIds = courses.Where(c => c.selected && c.weakSubject).Select(c => c.id).ToList();

            // dailyMinutes is parsed from the selected item's text, which comes from the numeric
            // strings defined in the XAML.
            StudyPlanSettings settings = new StudyPlanSettings
            {
                selectedCourseIds = selectedCourseIds,
                weakSubjectIds = weakSubjectIds,
                studyDays = studyDays,
                dailyMinutes = int.Parse((string)((ComboBoxItem)cbMinutes.SelectedItem).Content),
                practiceStyle = (string)((ComboBoxItem)cbStyle.SelectedItem).Tag
            };
            StudyPlanSettingsService.saveForActiveUser(settings);

            // Setting DialogResult closes the modal window and makes ShowDialog report true to the
            // caller, which then reloads its task list.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
