/*
 * Prepares an exam from the active content package, hosted by either a PrepareExamPage or a
 * PrepareExamWindow. Each public constructor sets one host and passes null for the other, and the
 * private accessors read controls from whichever host is set. Construction reads the course list,
 * filters it, pre-marks the host's default courses and subscribes to the event bus. Course events
 * toggle one selection control per course id. A start event turns every selection control into an
 * Exams with prepared questions, then opens the exam. init must run once the host's controls
 * exist, so that the pre-marked courses get their controls.
 */
using DalveRix.Views.Pages;
using MireLio.Commands;
using MireLio.Converters;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.UserControls.PrepareExam;
using MireLio.Util;
using MireLio.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MireLio.ViewModel {
    public class VMPrepareExam : ObservableObject {
        private const int EVENT_COURSE_SELECTED = 1;
        private const int EVENT_COURSE_UNSELECTED = 2;
        private const int EVENT_START_EXAM = 3;

        private PrepareExamPage prepareExamPage;
        private PrepareExamWindow prepareExamWindow;
        private FileReader fileReader;
        public ObservableCollection<Course> _coursesList;
        private ExamSession examSession;
        public ListCourseYearsConverter listCourseYearsConverter;

        public ObservableCollection<Course> coursesList {
            get {
                return _coursesList;
            }
            set {
                _coursesList = value;
                NotifyPropertyChanged("coursesList");
            }
        }

        public ICommand genericCommand { get; private set; }

        /// <summary>
        /// Keyed by course id; courseSelected adds or removes an entry together with its control in
        /// selectedCourseContainer.
        /// </summary>
        private Dictionary<int, ItemSelectedCoursesCtrl> itemSelectedCourses = new Dictionary<int, ItemSelectedCoursesCtrl>();

        public VMPrepareExam(PrepareExamPage prepareExamPage) : this(prepareExamPage.activeContent, prepareExamPage, null) {
        }

        public VMPrepareExam(PrepareExamWindow prepareExamWindow) : this(prepareExamWindow.activeContent, null, prepareExamWindow) {
        }

        private VMPrepareExam(string activeContent, PrepareExamPage prepareExamPage, PrepareExamWindow prepareExamWindow) {
            this.prepareExamPage = prepareExamPage;
            this.prepareExamWindow = prepareExamWindow;
            examSession = new ExamSession(activeContent, false);
            genericCommand = new GenericCommand(executeCommand, null);
            fileReader = new FileReader(examSession.activeContent);
            listCourseYearsConverter = new ListCourseYearsConverter();
            MyEventBus.subscribe(handleEvent);
            showContent();
        }

        /// <summary>
        /// Uses the window's control when no page is set.
        /// </summary>
        private SetOptionsCtrl setOptionsCtrl => prepareExamPage?.setOptionsCtrl ?? prepareExamWindow.setOptionsCtrl;
        private Panel selectedCourseContainer => prepareExamPage?.selectedCourseContainer ?? prepareExamWindow.selectedCourseContainer;
        private TextBlock tbNoItemSelected => prepareExamPage?.tbNoItemSelected ?? prepareExamWindow.tbNoItemSelected;
        private string[] defaultSelectedCourses => prepareExamPage != null ? prepareExamPage.defaultSelectedCourses : prepareExamWindow.defaultSelectedCourses;

        private void showStatus(string message) {
            if (prepareExamPage != null) prepareExamPage.showStatus(message); else MessageBox.Show(message);
        }

        private void executeCommand(object param) {
            Console.WriteLine("executeCommand, Param = " + (param != null ? param.ToString() : null));
        }

        public void init() {
            setOptionsCtrl.setExamSession(examSession);
            // Creates selection controls for the courses pre-marked in showContent. A null list,
            // left by a failed load, is skipped.
            coursesList?.Where(course => course.selected).ToList().ForEach(courseSelected);
        }

        public void onWindowShown() {
            // Pairs with onWindowClosed, so events stop reaching this instance once its window has
            // closed.
            MyEventBus.subscribe(handleEvent);
        }

        public void onWindowClosed() {
            MyEventBus.unSubscribe(handleEvent);
        }

        private void showContent() {
            ObservableCollection<Course> courses;
            try {
                courses = new ObservableCollection<Course>(fileReader.getCourses());
            } catch (JsonException) {
                MessageBox.Show("The selected package's course index could not be read. Please download the package content again.", "Content unavailable");
                AppNavigationService.getInstance()?.goBack();
                return;
            }
            if (courses.Count == 0) {
                MessageBox.Show("The selected package's question content is not installed yet. Open Manage Content and download at least one subject before practising.", "Content required");
                AppNavigationService.getInstance()?.goBack();
                return;
            }
            courses = filterContent(courses);
            // Courses whose code appears in the host's default list start out selected.
            if (defaultSelectedCourses != null) {
                foreach (Course course in courses) {
                    if (defaultSelectedCourses.Contains(course.course_code)) {
                        course.selected = true;
                    }
                }
            }
            coursesList = courses;
        }

        private ObservableCollection<Course> filterContent(ObservableCollection<Course> coursesList) {
            // Only the JAMB Literature content is filtered, keeping the courses whose id is not in
            // excludedCourseIds; any other content is returned as given.
            if (!"JAMB Literature".Equals(examSession.activeContent)) {
                return coursesList;
            }
            ObservableCollection<Course> filtered = new ObservableCollection<Course>();
            int[] excludedCourseIds = new int[0];
            foreach (Course course in coursesList) {
                if (Array.IndexOf(excludedCourseIds, course.id) == -1) {
                    filtered.Add(course);
                }
            }
            return filtered;
        }

        private void handleEvent(EventMessage eventMessage) {
            switch (eventMessage.eventId) {
                // courseSelected toggles a course, so both the select and the unselect events are
                // routed to it.
                case EVENT_COURSE_SELECTED:
                    courseSelected((Course)eventMessage.data);
                    return;
                case EVENT_COURSE_UNSELECTED:
                    courseSelected((Course)eventMessage.data);
                    return;
                case EVENT_START_EXAM:
                    startExam((ExamSession)eventMessage.data);
                    return;
                default:
                    return;
            }
        }

        private void startExam(ExamSession examSession) {
            // Only one ExamPage may be open at a time.
            if (Helpers.IsPageOpen<ExamPage>()) {
                showStatus("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }
            if (itemSelectedCourses.Count < 1) {
                showStatus("Please select exam subjects");
                return;
            }
            List<Exams> examsList = new List<Exams>();
            // Every child of the container is cast to ItemSelectedCoursesCtrl, so the container
            // must hold only those controls.
            foreach (ItemSelectedCoursesCtrl item in selectedCourseContainer.Children) {
                Exams exam = item.exam;
                PrepareExamUtil prepareExamUtil = new PrepareExamUtil(fileReader, exam.course.id, exam.courseYear.id, examSession.shuffle, exam.selectedNumOfQuestion, item.courseYearsList, item.selectedTopics);
                List<Question> questions = prepareExamUtil.prepareExamQuestions();
                // Subjects that yield no questions are logged and left out, and the exam still
                // starts with the others.
                if (questions == null || questions.Count <= 0) {
                    Console.WriteLine("No questions found for " + exam.course.course_code
                        + ", Session = " + exam.courseYear?.session
                        + ", session Id = " + exam.courseYear?.id);
                } else {
                    exam.questionsList = questions;
                    // Records the number of questions actually found; asking for 40 when only 25
                    // are available gives 25.
                    exam.selectedNumOfQuestion = questions.Count;
                    examsList.Add(exam);
                }
            }
            if (examsList.Count <= 0) {
                showStatus("No question found for the selected subjects and topics");
                return;
            }
            // Uses the session carried by the event, not the one created in the constructor.
            examSession.examsList = examsList;
            // A window host opens a separate ExamWindow and then closes itself, while a page host
            // navigates to an ExamPage.
            if (prepareExamWindow != null) {
                new ExamWindow(examSession).Show();
                prepareExamWindow.Close();
                return;
            }
            AppNavigationService.getInstance()?.navigateTo(new ExamPage(examSession), true);
        }

        private void courseSelected(Course course) {
            // Selecting a course that is already selected removes its control, which is how
            // unselecting works.
            if (itemSelectedCourses.ContainsKey(course.id)) {
                selectedCourseContainer.Children.Remove(itemSelectedCourses[course.id]);
                itemSelectedCourses.Remove(course.id);
                toggleVisibility();
                return;
            }
            List<CourseYear> courseYears = fileReader.readCourseYearsFile(course.id.ToString());
            // A course with no years gets no control.
            if (!courseYears.Any()) {
                return;
            }
            List<Topic> topics = fileReader.readCourseTopicFile(course.id);
            ItemSelectedCoursesCtrl item = new ItemSelectedCoursesCtrl(course, courseYears, topics);
            itemSelectedCourses.Add(course.id, item);
            selectedCourseContainer.Children.Add(item);
            toggleVisibility();
        }

        /// <summary>
        /// Shows the placeholder text when nothing is selected, and the selection container
        /// otherwise.
        /// </summary>
        private void toggleVisibility() {
            if (itemSelectedCourses == null || itemSelectedCourses.Count < 1) {
                tbNoItemSelected.Visibility = Visibility.Visible;
                selectedCourseContainer.Visibility = Visibility.Hidden;
                return;
            }
            tbNoItemSelected.Visibility = Visibility.Hidden;
            selectedCourseContainer.Visibility = Visibility.Visible;
        }
    }
}
