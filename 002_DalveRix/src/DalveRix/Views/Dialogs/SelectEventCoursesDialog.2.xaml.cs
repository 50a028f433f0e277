/*
 * Shows an event's title, duration and required subject count, lets the user toggle courses in a
 * list, and starts the exam once exactly the required number is chosen. Selections live in a
 * dictionary keyed by course id and are mirrored on each course's selected flag. The list's own
 * selection is cleared after every click, so clicking the same item again untoggles it. Starting
 * replaces the event's course list with the chosen courses, builds a session from the name and
 * registration number boxes and passes everything to StartExam.run, whose callback closes the
 * dialog.
 */
using DalveRix.Action;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DalveRix.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectEventCoursesDialog.xaml
    /// </summary>
    public partial class SelectEventCoursesDialog : Window, INotifyPropertyChanged
    {
        private ObservableCollection<EventCourse> _eventCourseList;
        /// <summary>
        /// The setter raises PropertyChanged, so bindings pick up a replaced collection, not only
        /// changes to the items.
        /// </summary>
        public ObservableCollection<EventCourse> eventCourseList
        {
            get
            {
                return _eventCourseList;
            }
            set
            {
                _eventCourseList = value;
                NotifyPropertyChanged("eventCourseList");
            }
        }

        private Dictionary<int, EventCourse> selectedEventCourses = new Dictionary<int, EventCourse>();
        private Event eventObj;
        public SelectEventCoursesDialog(Event eventObj)
        {
            this.eventObj = eventObj;
            // This copies the event's courses; the event's own list is replaced only when the exam
            // starts.
            eventCourseList = new ObservableCollection<EventCourse>(eventObj.event_courses);
            InitializeComponent();
            DataContext = this;
            tbEventName.Text = eventObj.title;
            tbDuration.Text = eventObj.duration.ToString() + " mins";
            tbNumberOfSubjects.Text = eventObj.num_of_subjects.ToString() ?? "";
        }

        private void lbEventCourses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EventCourse selectedEventCourse = (EventCourse)((ListBox)sender).SelectedItem;
            if(selectedEventCourse == null)
            {
                return;
            }
            // Dictionary membership, not the item's flag, decides between select and deselect:
            // clicking course id 7 adds it, and clicking it again removes it.
            selectedEventCourse.selected = !selectedEventCourses.ContainsKey(selectedEventCourse.id);
            if (selectedEventCourse.selected)
            {
                selectedEventCourses.Add(selectedEventCourse.id, selectedEventCourse);
            } else
            {
                selectedEventCourses.Remove(selectedEventCourse.id);
            }
            tbNumberOfSelectedSubjects.Text = selectedEventCourses.Count.ToString() ?? "";
            // Clearing the selection raises SelectionChanged again with no item, which the null
            // check above ignores; without it, a second click on the same item would not fire the
            // event.
            lbEventCourses.SelectedIndex = -1;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }

        private void btnStartExam_Click(object sender, RoutedEventArgs e)
        {
            // Exactly num_of_subjects courses must be chosen, and both too few and too many show
            // the prompt. For example, with 4 required and 3 chosen, the message asks for 4
            // subject(s).
            if(selectedEventCourses.Count != eventObj.num_of_subjects)
            {
                MessageBox.Show(String.Format("You are expected to select {0} subject(s)", eventObj.num_of_subjects), "Select Subjects");
                return;
            }
            // update eventObj with the locally updated eventCourses
            eventObj.event_courses = new List<EventCourse>(selectedEventCourses.Values);
            FileReader fileReader = new FileReader("JAMB");
            ExamSession studentSession = new ExamSession("JAMB", useOMR: true);
            studentSession.username = tbName.Text;
            studentSession.regNo = tbRegNo.Text;
            StartExam.run(eventObj, studentSession, fileReader, () => {
                DialogResult = true;
            });
        }
    }
}
