/*
 * Builds one course row of the exam preparation screen and keeps an Exams object in step with the
 * user's choices of year, question count and topics. The constructor appends a "Random" year and
 * lets processData build the first question-count choices and the Exams object. It then loads the
 * XAML and sets the initial selections, which fire the SelectionChanged handlers that write into
 * exam. Picking a year rebuilds the count choices, and picking a count writes it back to exam.
 * selectedTopics is kept apart from exam. It stays null until topics are picked, and is cleared
 * again when the dialog reports all topics.
 */
using DalveRix.DB.Tables;
using DalveRix.Session;
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Session;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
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
        /// Created in processData before InitializeComponent, because the selection handlers use it
        /// without a null check.
        /// </summary>
        public Exams exam;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
        }

        private ObservableCollection<int> _numOfQuestionsList;
        public ObservableCollection<int> numOfQuestionsList
        {
            get { return _numOfQuestionsList; }
            set
            {
                _numOfQuestionsList = value;
                NotifyPropertyChanged("numOfQuestionsList");
            }
        }

        private List<CourseYear> _courseYearsList;
        public List<CourseYear> courseYearsList
        {
            get { return _courseYearsList; }
            set
            {
                _courseYearsList = value;
                NotifyPropertyChanged("courseYearsList");
            }
        }

        private Course _course;
        public Course course
        {
            get { return _course; }
            set
            {
                _course = value;
                NotifyPropertyChanged("course");
            }
        }

        public List<Topic> topicList;

        public int[] selectedTopics;

        public ItemSelectedCoursesCtrl(Course course, List<CourseYear> courseYearsList, List<Topic> topicList)
        {
            this.course = course;
            this.courseYearsList = courseYearsList;
            this.topicList = topicList;

            // Appended to the caller's own list, not a copy. It sits last so that, when real years
            // exist, First() here and in processData picks a real year, and the random pick in
            // ComboSelectYear_SelectionChanged can skip it.
            this.courseYearsList.Add(new CourseYear() { session = "Random" });

            // Must run before InitializeComponent and the SelectedItem assignments below, since
            // those raise handlers that write into exam.
            processData();
            InitializeComponent();

            comboNumOfQuestion.SelectedItem = numOfQuestionsList.Last();
            DataContext = this;

            // Selecting the first year raises ComboSelectYear_SelectionChanged, which sets
            // exam.courseYear and rebuilds the count choices.
            comboSelectYear.SelectedItem = this.courseYearsList.First();

            // The topic button is shown only when the course has at least one topic.
            btnTopic.Visibility = topicList != null && topicList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ComboNumOfQuestion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while ItemsSource is being replaced on a year change; the year
            // handler then selects the new last item and this handler runs again.
            if ((sender as ComboBox).SelectedItem == null)
            {
                return;
            }

            var selectedNumOfQuestion = (sender as ComboBox).SelectedItem.ToString();

            exam.selectedNumOfQuestion = Int32.Parse(selectedNumOfQuestion);
        }

        private void ComboSelectYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var courseYear = (CourseYear)(sender as ComboBox).SelectedItem;

            if ("Random".Equals(courseYear.session))
            {
                // Next(Count - 1) yields 0 to Count - 2, which leaves out the trailing Random
                // entry: with three real years plus Random, Count is 4 and the index is 0, 1 or 2.
                exam.courseYear = courseYearsList[new Random().Next(this.courseYearsList.Count() - 1)];
            }
            else
            {
                exam.courseYear = courseYear;
            }

            var questionCount = exam.courseYear.questions_count;
            exam.totalNumOfQuestions = questionCount;
            numOfQuestionsList = CourseUtil.getQuestionNumSelectionsList(questionCount);

            // When no choices come back, the count combo keeps its old items, while
            // exam.totalNumOfQuestions already holds the new year's count.
            if (numOfQuestionsList == null || numOfQuestionsList.Count == 0)
            {
                return;
            }
            comboNumOfQuestion.ItemsSource = numOfQuestionsList;
            comboNumOfQuestion.SelectedItem = numOfQuestionsList.Last();
        }

        private void processData()
        {
            var questionCount = this.courseYearsList.First().questions_count;

            numOfQuestionsList = CourseUtil.getQuestionNumSelectionsList(questionCount);

            exam = new Exams() { course = course, totalNumOfQuestions = questionCount, selectedNumOfQuestion = questionCount, topicsList = topicList };
        }

        private void btnTopic_Click(object sender, RoutedEventArgs e)
        {
            TopicSelectDialog topicSelectDialog = new TopicSelectDialog(course, topicList);
            var result = topicSelectDialog.ShowDialog();
            if (!result.GetValueOrDefault())
            {
                return;
            }

            List<int> selectionList = new List<int>();
            // Collects the ids of the topics marked selected in the dialog's list.
            topicSelectDialog.topicList.ForEach(topic =>
            {
                if (topic.selected)
                {
                    selectionList.Add(topic.id);
                }
            });
            selectedTopics = selectionList.ToArray();

            var numOfSelectedTopics = topicSelectDialog.getNumOfSelectedTopics();

            // A result of -1 from the dialog is shown as all topics and clears selectedTopics, so
            // no topic filter is passed on.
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
    }
}
