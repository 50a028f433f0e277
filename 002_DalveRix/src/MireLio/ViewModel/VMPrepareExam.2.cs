/*
 * Prepares an exam from the preparation window. On construction it creates an ExamSession for the
 * window's active content and subscribes to the event bus. It then loads the course list from JSON
 * read by FileReader and marks any default courses as selected. Course select and unselect events
 * toggle a per-course control in the window's selected-courses panel, keyed by course id. A
 * START_EXAM event turns those controls into Exams with prepared questions and opens the exam
 * window. onWindowClosed must be called to leave the bus.
 */
using MireLio.Commands;
using MireLio.Converters;
using MireLio.Extras;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.UserControls;
using MireLio.UserControls.PrepareExam;
using MireLio.Util;
using MireLio.Views;
using DalveRix.ExamBody;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;

namespace MireLio.ViewModel
{
    public class VMPrepareExam : INotifyPropertyChanged
    {
        PrepareExamWindow prepareExamWindow;
        FileReader fileReader;
        /// <summary>
        /// Assigning this field directly skips change notification; assign through coursesList so
        /// bound views update.
        /// </summary>
        public ObservableCollection<Course> _coursesList;
         ExamSession examSession;
        public ObservableCollection<Course> coursesList
        {
            get { return _coursesList; }
            set
            {
                _coursesList = value;
                NotifyPropertyChanged("coursesList");
            }
        }

       
        public ICommand genericCommand { get; private set; }
        /// <summary>
        /// Course id to its control in selectedCourseContainer; courseSelected adds and removes
        /// entries together with the panel children.
        /// </summary>
        Dictionary<int, ItemSelectedCoursesCtrl> itemSelectedCourses = new Dictionary<int, ItemSelectedCoursesCtrl>();
        public ListCourseYearsConverter listCourseYearsConverter;

        public VMPrepareExam(PrepareExamWindow prepareExamWindow)
        {
            this.prepareExamWindow = prepareExamWindow;
            examSession = new ExamSession(prepareExamWindow.activeContent, false);
            genericCommand = new GenericCommand(executeCommand, null);
            fileReader = new FileReader(examSession.activeContent);
            listCourseYearsConverter = new ListCourseYearsConverter();
            // The handler stays registered until onWindowClosed removes it.
            MyEventBus.subscribe(handleEvent);
            showContent();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        private void executeCommand(object param)
        {
            Console.WriteLine("executeCommand, Param = " + param);
        }

        /// <summary>
        /// Hands this session to the options control; it is called separately from the constructor.
        /// </summary>
        public void init()
        {
            prepareExamWindow.setOptionsCtrl.setExamSession(examSession);
        }
       public void onWindowClosed()
        {
            MyEventBus.unSubscribe(handleEvent);
        }
        void showContent()
        {
            ObservableCollection<Course> coursesList = JsonConvert.DeserializeObject<ObservableCollection<Course>>(fileReader.readAllCoursesFile());
            coursesList = filterContent(coursesList);

            // Default codes are matched against course_code; courses not listed keep whatever
            // selected value the JSON gave them.
            if(prepareExamWindow.defaultSelectedCourses != null)
            {
                foreach (var item in coursesList)
                {
                    if (prepareExamWindow.defaultSelectedCourses.Contains(item.course_code))
                    {
                            item.selected = true;
                    }
                }
            }
            this.coursesList = coursesList;
          
        }

        ObservableCollection<Course> filterContent(ObservableCollection<Course> coursesList)
        {
            // Only "JAMB Literature" content is filtered; all other content passes through
            // unchanged.
            if (!"JAMB Literature".Equals(examSession.activeContent))
            {
                return coursesList;
            }

            DalveRix.ExamBody.ExamBody examBody = DalveRix.ExamBody.ExamBody.getInstance();
            ObservableCollection<Course> filtered = new ObservableCollection<Course>();

            // Both id lists are empty here, so every course passes the exclusion check below.
            int[] utmeCourses = new int[]{ //Course ID
            };

            int[] postUtmeCourses = new int[]{ //Course ID

            };
            foreach (var item in coursesList)
            {
                // A course is dropped only if its id is in utmeCourses; both branches below add
                // it, so any other course is kept whatever isPostCourse and examBody.isUtme are.
                if(Array.IndexOf(utmeCourses, item.id) == -1)
                {
                    bool isPostCourse = Array.IndexOf(postUtmeCourses, item.id) != -1;
                    if (postUtmeCourses.Length < 1) isPostCourse = false;
                    if (isPostCourse && examBody.isUtme)
                    {
                        filtered.Add(item);
                    }
                    else
                    {
                        filtered.Add(item);
                    }
                }
               
              
            }
            return filtered;

        }

        void handleEvent(EventMessage eventMessage)
        {
            switch (eventMessage.eventId)
            {
               
                // Select and unselect both go to courseSelected, which toggles based on whether
                // the course id is already tracked.
                case MyEvent.unselectedCourse:
                    courseSelected((Course)eventMessage.data);
                    break;
                case MyEvent.selectedCourse:
                    courseSelected((Course)eventMessage.data);
                    break;
                case MyEvent.START_EXAM:
                    // The session carried by the event, not this view model's field, is what
                    // startExam fills and hands to the exam window.
                    ExamSession examSession = (ExamSession)eventMessage.data;
                    startExam(examSession);
                    break;
            }
             
        }
        void startExam(ExamSession examSession)
        {
            // Refuses while an ExamWindow is open or when no course is selected.
            if (Helpers.IsWindowOpen<ExamWindow>(""))
            {
                MessageBox.Show("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }
            if (itemSelectedCourses.Count < 1)
            {
                MessageBox.Show("Please select exam subjects");
                return;
            }

            List<Exams> examsList = new List<Exams>();

            // Controls are read in panel order, which is the order the courses were added.
            foreach (ItemSelectedCoursesCtrl btnContainer in prepareExamWindow.selectedCourseContainer.Children)
            {

                Exams exam = btnContainer.exam;


                // Each course's questions come from its chosen year, the shuffle setting, the
                // requested count, its available years and its chosen topics.
                PrepareExamUtil prepareExamUtil = new PrepareExamUtil(fileReader, exam.course.id, exam.courseYear.id, examSession.shuffle, exam.selectedNumOfQuestion, btnContainer.courseYearsList, btnContainer.selectedTopics);
                List<Question> questionsList = prepareExamUtil.prepareExamQuestions();

                // A course with no questions is logged and skipped rather than stopping the whole
                // start.
                if (questionsList == null || questionsList.Count <= 0)
                {
                    Console.WriteLine("No questions found for " + exam.course.course_code + ", Session = " + exam.courseYear?.session + ", session Id = " + exam.courseYear?.id);
                    continue;
                }
                exam.questionsList = questionsList;
                // The count is overwritten with what was actually found, e.g. 40 requested with 25
                // available becomes 25.
                exam.selectedNumOfQuestion = questionsList.Count;
                examsList.Add(exam);
            }

            if (examsList.Count <= 0)
            {
                MessageBox.Show("No question found for the selected subjects and topics");
                return;
            }
            examSession.examsList = examsList;

            ExamWindow examWindow = new ExamWindow(examSession);
            examWindow.Show();
            prepareExamWindow.Close();
        }

        void courseSelected(Course course)
        {
            // A second event for a tracked course removes its control, so the same handler both
            // adds and removes.
            if (itemSelectedCourses.ContainsKey(course.id))
            {
              
                prepareExamWindow.selectedCourseContainer.Children.Remove(itemSelectedCourses[course.id]);
                itemSelectedCourses.Remove(course.id);
                toggleVisibility();
                return;
            }

            List<CourseYear>  courseYearsList = fileReader.readCourseYearsFile(course.id +"");
            // Courses with no year entries are ignored silently and get no control.
            if (!courseYearsList.Any())
            {
                return;
            }
            List<Topic> courseTopic = fileReader.readCourseTopicFile(course.id);

            ItemSelectedCoursesCtrl itemSelectedCourse = new ItemSelectedCoursesCtrl(course, courseYearsList, courseTopic);
            itemSelectedCourses.Add(course.id, itemSelectedCourse);
            prepareExamWindow.selectedCourseContainer.Children.Add(itemSelectedCourse);
            toggleVisibility();

        }

        void courseYearSelected(object sender, SelectionChangedEventArgs e)
        {
            // Assumes AddedItems holds at least one CourseYear and logs the first.
            CourseYear course_year = (CourseYear)e.AddedItems[0];
            Console.WriteLine("Selected: {0}, {1}", course_year.session, course_year.id);


           
        }

        /// <summary>
        /// Shows the empty-state text when nothing is selected, and the selected-courses panel
        /// otherwise.
        /// </summary>
        void toggleVisibility()
        {
            if (itemSelectedCourses == null || itemSelectedCourses.Count < 1)
            {
                prepareExamWindow.tbNoItemSelected.Visibility = Visibility.Visible;
                prepareExamWindow.selectedCourseContainer.Visibility = Visibility.Collapsed;
            }
            else
            {
                prepareExamWindow.tbNoItemSelected.Visibility = Visibility.Collapsed;
                prepareExamWindow.selectedCourseContainer.Visibility = Visibility.Visible;
            }
        }

    }
}
