/*
 * Builds a practice exam for one subject from the learner's choice of past session and question
 * count. The constructor adds a "Random" entry after the real sessions and builds an exam from the
 * first session. It then binds the two combo boxes and selects the first session. Changing the
 * session sets the exam's session and rebuilds the question-count options. Changing the count
 * writes it into the same exam object. Without activation, any session other than the first is
 * reverted to the first.
 */
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MireLio.UserControls.PrepareExam
{
    /// <summary>
    /// Interaction logic for ItemSelectedCoursesCtrl.xaml
    /// </summary>
    public partial class ItemSelectedCoursesCtrl : UserControl
    {
        /// <summary>
        /// Created in processData before any combo handler can fire, then updated by both handlers;
        /// it holds the learner's current choices.
        /// </summary>
        public Exams exam;

        private ObservableCollection<int> _numOfQuestionsList;
        public ObservableCollection<int> numOfQuestionsList
        {
            get => _numOfQuestionsList;
            set
            {
                _numOfQuestionsList = value; NotifyPropertyChanged("numOfQuestionsList");
            }
        }
        private List<CourseYear> _courseYearsList;
        public List<CourseYear> courseYearsList
        {
            get => _courseYearsList;
            set
            {
                _courseYearsList = value; NotifyPropertyChanged("courseYearsList");
            }
        }
        private Course _course;
        public Course course
        {
            get => _course;
            set
            {
                _course = value; NotifyPropertyChanged("course");
            }
        }

        public List<Topic> topicList;

        public int[] selectedTopics;

        public ItemSelectedCoursesCtrl(Course course, List<CourseYear> courseYearsList, List<Topic> topicList)
        {
            this.course = course;
            this.courseYearsList = courseYearsList;
            this.topicList = topicList;

            // Appended last so index 0 stays the first real session and the random pick can leave
            // this entry out; the list passed in gains this entry too.
            this.courseYearsList.Add(new CourseYear { session = "Random" });

            // Must run before InitializeComponent and the selections below, because the
            // SelectionChanged handlers dereference exam.
            processData();

            InitializeComponent();
            comboNumOfQuestion.SelectedItem = numOfQuestionsList.Last();
            DataContext = this;

            // Fires ComboSelectYear_SelectionChanged, which sets exam.courseYear and refills the
            // question-count options for that session.
            comboSelectYear.SelectedItem = this.courseYearsList.First();
            btnTopic.Visibility = topicList != null && topicList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnTopic_Click(object sender, RoutedEventArgs e)
        {
            TopicSelectDialog topicSelectDialog = new TopicSelectDialog(course, topicList);
            // A cancelled dialog leaves the previous topic selection unchanged.
            if (!topicSelectDialog.ShowDialog().GetValueOrDefault())
            {
                return;
            }
            selectedTopics = topicSelectDialog.topicList.Where(topic => topic.selected).Select(topic => topic.id).ToArray();
            var numOfSelectedTopics = topicSelectDialog.getNumOfSelectedTopics();
            // -1 means all topics, so no topic filter is applied.
            if (numOfSelectedTopics == -1)
            {
                selectedTopics = null;
                tbTopic.Text = "All Topics Selected";
            }
            else
            {
                tbTopic.Text = numOfSelectedTopics + " Topics Selected";
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            course.selected = false;
            MyEventBus.post(new EventMessage(EventMessage.EVENT_COURSE_DESELECTED, course));
        }

        private void ComboNumOfQuestion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem == null) return;
            var selectedItemString = ((ComboBox)sender).SelectedItem.ToString();
            // Items are the ints from numOfQuestionsList, so their text always parses back.
            exam.selectedNumOfQuestion = int.Parse(selectedItemString);

        }

        private void ComboSelectYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedCourseYear = (CourseYear)((ComboBox)sender).SelectedItem;

            if (selectedCourseYear == null) return;

            // Without activation only the first session may be practiced;
            // any other choice shows a warning and reverts to the first session.
            if (!ActivationLogic.getInstance().isActivated
                && courseYearsList.Count > 0
                && !ReferenceEquals(selectedCourseYear, courseYearsList[0]))
            {
                ToastService.show("Activate the app to practice a different session for this subject.",
                    ToastType.Warning, 3500);
                // Reselecting re-enters this handler with the first session, which passes the
                // check and sets the exam normally.
                comboSelectYear.SelectedItem = courseYearsList[0];
                return;
            }

            if ("Random".Equals(selectedCourseYear.session))
            {   // Let's select another course year 
                var random = new Random();
                // Next(n) returns 0 to n-1, so with 3 sessions plus "Random" (Count 4), Next(3)
                // picks index 0, 1 or 2 and never the "Random" entry itself.
                exam.courseYear = courseYearsList[random.Next(courseYearsList.Count() - 1)];
            }
            else
            {
                exam.courseYear = selectedCourseYear;
            }
            

            // The count options follow the session actually chosen, including the one drawn at
            // random.
            int finalNumOfQuestions = exam.courseYear.questions_count;
            exam.totalNumOfQuestions = finalNumOfQuestions;
            numOfQuestionsList = CourseUtil.getQuestionNumSelectionsList(finalNumOfQuestions);
            if (numOfQuestionsList == null || numOfQuestionsList.Count == 0) return;
            comboNumOfQuestion.ItemsSource = numOfQuestionsList;
            // Selecting the last offered option also fires ComboNumOfQuestion_SelectionChanged,
            // which stores it in exam.
            comboNumOfQuestion.SelectedItem = numOfQuestionsList.Last();

        }
        private void processData()
        {
            // Load Default data here
            int totalNumOfQuestions = courseYearsList.First().questions_count;
            numOfQuestionsList = CourseUtil.getQuestionNumSelectionsList(totalNumOfQuestions);
            // The question count starts at the first session's total until a combo selection
            // overwrites it.
            exam = new Exams { course = this.course, totalNumOfQuestions = totalNumOfQuestions,
                selectedNumOfQuestion = totalNumOfQuestions, topicsList = topicList };
            
            

        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyname) { if (PropertyChanged != null) { PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname)); } }
    }
}
