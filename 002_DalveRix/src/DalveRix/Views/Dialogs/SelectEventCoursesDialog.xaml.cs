/*
 * Lets the user pick exactly as many subjects as the event requires, then starts either a normal
 * exam or a challenge exam. Clicking a list item toggles that course. A dictionary keyed by course
 * id tracks the picks, and each course's selected flag mirrors whether it is in that dictionary.
 * On start, the event's course list is replaced by the picks, and the chosen runner gets a
 * callback that closes the dialog with a true result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalveRix.Action;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.Users;
namespace DalveRix.Views.Dialogs
{ 
    public partial class SelectEventCoursesDialog : Window, INotifyPropertyChanged
    {
        private Event eventObj;
        private ObservableCollection<EventCourse> _eventCourseList;
        private bool isChallenge;
        public ObservableCollection<EventCourse> eventCourseList
        {
            get { return _eventCourseList; }

            set
            {
                _eventCourseList = value;
                NotifyPropertyChanged("eventCourseList");
            }
        }

        public SelectEventCoursesDialog(Event eventObj, bool isChallenge = false)
        {
            this.eventObj = eventObj;
            this.isChallenge = isChallenge;
            // Built before InitializeComponent and exposed as a notifying property. DataContext is
            // set to this window so the XAML bindings read eventCourseList.
            eventCourseList = new ObservableCollection<EventCourse>(eventObj.event_courses);
            InitializeComponent();

            this.DataContext = this;
            tbEventName.Text = eventObj.title;
            tbDuration.Text = eventObj.duration.ToString() + " mins";
            tbNumberOfSubjects.Text = eventObj.num_of_subjects.ToString() ?? "";
            if (isChallenge)
            {
                tbName.Text = ActiveUserService.getInstance().getActiveProfile().name;
            }
        }

        /// <summary>
        /// Keyed by course id, so a course can appear in the selection at most once.
        /// </summary>
        private Dictionary<int, EventCourse> selectedEventCourses = new Dictionary<int, EventCourse>();
        private void lbEventCourses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var eventCourse = (EventCourse)((ListBox)sender).SelectedItem;
            if (eventCourse == null)
            {
                return;
            }

            // Acts as a toggle: a course not yet in the dictionary is marked selected and added; a
            // course already there is unmarked and removed.
            eventCourse.selected = !selectedEventCourses.ContainsKey(eventCourse.id);
            if (eventCourse.selected)
            {
                selectedEventCourses.Add(eventCourse.id, eventCourse);
            }
            else
            {
                selectedEventCourses.Remove(eventCourse.id);
            }

            tbNumberOfSelectedSubjects.Text = selectedEventCourses.Count.ToString() ?? "";

            // Clearing the selection lets the same item be clicked again to toggle it back. The
            // SelectionChanged event this raises has a null SelectedItem and stops at the null
            // check.
            lbEventCourses.SelectedIndex = -1;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void btnStartExam_Click(object sender, RoutedEventArgs e)
        {
            // The count must match exactly. For example, with num_of_subjects 4, picking 3 or 5
            // subjects shows the message and starts nothing.
            if (selectedEventCourses.Count != eventObj.num_of_subjects)
            {
                showStatus("You are expected to select " + eventObj.num_of_subjects + " subject(s)");
                return;
            }

            // Overwrites the course list on the caller's Event object, so the runner sees only the
            // picked subjects.
            eventObj.event_courses = new List<EventCourse>(selectedEventCourses.Values);
            FileReader fileReader = new FileReader(eventObj.exam_content_id);
            ExamSession examSession = new ExamSession(contentMode(eventObj.exam_content_id), true);
            examSession.username = tbName.Text;
            examSession.regNo = tbRegNo.Text;
            if (isChallenge)
            {
                StartChallengeExam.run(eventObj, examSession, fileReader, () =>
                {
                    this.DialogResult = true;
                });
            }
            else
            {
                StartExam.run(eventObj, examSession, fileReader, () =>
                {
                    this.DialogResult = true;
                });
            }

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
                return;

            DialogResult = false;
            e.Handled = true;
        }

        /// <summary>
        /// Maps a content id to a mode name. For example, id 3 gives "WAEC", and any id not listed,
        /// such as 1, gives "JAMB".
        /// </summary>
        private static string contentMode(int examContentId)
        {
            switch (examContentId)
            {
                case 3: return "WAEC";
                case 4: return "BECE";
                case 2: return "NCEE";
                case 5: return "JAMB Literature";
                default: return "JAMB";
            }
        }
    }
}
