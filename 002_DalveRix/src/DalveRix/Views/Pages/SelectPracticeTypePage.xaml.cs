/*
 * Turns the practice buttons into chains of selection pages, where each step hands
 * SummarySubjectSelectPage a list of SummarySubject wrappers and a callback that opens the next
 * page. The topic path goes from subject to topics to a preparation page, and the class path picks
 * a class first and then joins that same topic path. The theory year path goes from subject to
 * session to TheoryExamWindow. The three readonly fields set in the constructor decide which
 * buttons show and which pages the callbacks open. A dead end writes a message into the status
 * banner instead of navigating.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MireLio.Util;
using DalveRix.Views.Dialogs;
using MireLio.Model.Exam;
using MaterialDesignThemes.Wpf;
using MireLio.Model;
using MireLio.Util.Users;
using Button = System.Windows.Controls.Button;
using DalveRix.Views.Pages;

namespace DalveRix.Views.Pages
{
    /// <summary>
    /// Interaction logic for SelectPracticeTypePage.xaml
    /// </summary>
    public partial class SelectPracticeTypePage : Page
    {
        /// <summary>
        /// Passed to each FileReader this page creates and to the non-theory pages it opens.
        /// </summary>
        private readonly string activeContent;
        /// <summary>
        /// When false, the topic and class buttons collapse through TopicOptionsVisibility, leaving
        /// year and, outside theory mode, random.
        /// </summary>
        private readonly bool topicMapped;
        /// <summary>
        /// Theory mode changes the title, hides random practice, keeps only courses that have
        /// theory content, and routes year and topic choices to theory pages.
        /// </summary>
        private readonly bool forTheory;

        /// <summary>
        /// Raises no change notification, so the bindings see only the value fixed by the readonly
        /// topicMapped at construction.
        /// </summary>
        public Visibility TopicOptionsVisibility => topicMapped
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        /// With the default arguments all four buttons show and every path ends on a non-theory
        /// page.
        /// </summary>
        public SelectPracticeTypePage(string activeContent, bool topicMapped = true, bool forTheory = false)
        {
            this.activeContent = activeContent;
            this.topicMapped = topicMapped;
            this.forTheory = forTheory;
            InitializeComponent();
            pageHeader.Title = forTheory ? "Practice Type - Theory" : "Practice Type";
            randomPracticeButton.Visibility = forTheory ? Visibility.Collapsed : Visibility.Visible;
            // Assigned after the fields are set, so the first evaluation of TopicOptionsVisibility
            // already sees topicMapped.
            DataContext = this;
        }

        private void PracticeRandom_Click(object sender, RoutedEventArgs e)
        {
            // Stops on a content package with no courses before the random page is built.
            if (!ensureContentAvailable()) return;
            AppNavigationService.getInstance()?.navigateTo(new SelectRandomPracticePage(activeContent), true);
        }

        /// <summary>
        /// Only ever shows the banner; nothing in this page hides it again, so the last message
        /// stays until the page is left.
        /// </summary>
        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void PracticeByYear_Click(object sender, RoutedEventArgs e)
        {
            if (!ensureContentAvailable()) return;
            // In theory mode, practice by year picks a subject and session instead of opening
            // PrepareExamPage.
            if (forTheory)
            {
                selectTheoryCourseByYear();
                return;
            }

            AppNavigationService.getInstance()?.navigateTo(new PrepareExamPage(activeContent), true);
        }

        private void PracticeByTopic_Click(object sender, RoutedEventArgs e)
        {
            // A topic run is a class run with no class: the null only changes later page titles
            // and is passed on to PracticeTopicSelectPage.
            selectCourse();
        }

        private void PracticeByClass_Click(object sender, RoutedEventArgs e)
        {
            var reader = new FileReader(activeContent);
            var classes = reader.listClasses();
            // With no classes the user stays here with a message rather than seeing an empty list.
            if (classes.Count == 0)
            {
                showStatus("No classes are available to practise by for this exam content.");
                return;
            }

            // The Classification itself travels in data and is cast back when the user picks an
            // entry.
            var classItems = new ObservableCollection<SummarySubject>(classes.Select(item => new SummarySubject
            {
                id = item.id,
                title = item.title,
                data = item
            }));
            AppNavigationService.getInstance()?.navigateTo(new SummarySubjectSelectPage(classItems,
                title: "Select a Class",
                onSelect: selected => selectCourse((Classification)selected.data)), false);
        }

        /// <summary>
        /// Shared by the topic and class buttons, and selectedClass decides which title the subject
        /// page gets.
        /// </summary>
        private void selectCourse(Classification selectedClass = null)
        {
            var reader = new FileReader(activeContent);
            var courses = reader.getCourses();
            if (forTheory)
            {
                // Theory mode drops courses that have no theory content, so the empty check below
                // also covers a package without theory.
                courses = courses
                    .Where(course => TheoryContentService.hasContent(reader, course))
                    .ToList();
            }

            if (courses.Count == 0)
            {
                showStatus("No subjects are available for this exam content.");
                return;
            }

            // load course-objects
            var courseList = new ObservableCollection<SummarySubject>(courses.Select(item => new SummarySubject
            {
                id = item.id,
                title = item.course_code,
                data = item
            }));
            // For a class titled Grade 5 this yields "Practice for Grade 5 - Select a Subject".
            var pageTitle = selectedClass == null
                ? "Practice by Topic - Select a Subject"
                : "Practice for " + selectedClass.title + " - Select a Subject";
            AppNavigationService.getInstance()?.navigateTo(new SummarySubjectSelectPage(courseList,
                title: pageTitle, onSelect: selected =>
            {
                // The subscription is checked only after a subject is picked, so the subject list
                // opens even without activation.
                if (forTheory && !ActivationLogic.getInstance().isActivated)
                {
                    showStatus("Please activate your subscription to access this feature.");
                    return;
                }

                var course = (Course)selected.data;

                // The reader captured from the outer method is reused for topic loading and the
                // preparation pages.
                var topicList = reader.readCourseTopicFile(course.id);
                if (topicList.Count == 0)
                {
                    showStatus("No topics found for this subject.");
                    return;
                }

                // ask for the topics
                AppNavigationService.getInstance()?.navigateTo(new PracticeTopicSelectPage(reader, course, topicList, selectedClass, topicPage =>
                {
                    // Only topics flagged selected on the returned topic page reach the
                    // preparation page.
                    var selectedTopics = topicPage.topicList.Where(item => item.selected).ToList();
                    var appNav = AppNavigationService.getInstance();
                    // Without a navigation service the callback does nothing.
                    if (appNav == null) return;
                    Page page;
                    if (!forTheory)
                    {
                        page = new PrepareTopicPracticePage(reader, course, selectedTopics, activeContent);
                    }
                    else
                    {
                        page = new PrepareTheoryTopicPracticePage(reader, course, selectedTopics);
                    }
                    appNav.navigateTo(page, true);
                }), true);
            }), false);
        }

        /// <summary>
        /// Offers only courses with theory content, then the sessions TheoryContentService lists
        /// for the chosen course.
        /// </summary>
        private void selectTheoryCourseByYear()
        {
            var reader = new FileReader(activeContent);
            var courses = reader.getCourses()
                .Where(course => TheoryContentService.hasContent(reader, course))
                .ToList();

            if (courses.Count == 0)
            {
                showStatus("No subjects are available for this exam content.");
                return;
            }

            var courseList = new ObservableCollection<SummarySubject>(courses.Select(course => new SummarySubject
            {
                id = course.id,
                title = course.course_code,
                data = course
            }));

            AppNavigationService.getInstance()?.navigateTo(new SummarySubjectSelectPage(courseList,
                title: "Theory - Select a Subject",
                onSelect: selected =>
                {
                    var course = (Course)selected.data;
                    var sessionList = new ObservableCollection<SummarySubject>(TheoryContentService
                        .getSessions(reader, course)
                        .Select(year => new SummarySubject
                        {
                            id = year.id,
                            title = year.session,
                            data = year
                        }));

                    AppNavigationService.getInstance()?.navigateTo(new SummarySubjectSelectPage(sessionList,
                        title: course.course_code + " - Select Session",
                        onSelect: value =>
                        {
                            var year = (CourseYear)value.data;
                            // Questions are looked up by the session id through a static call, not
                            // through the captured reader.
                            var questions = FileReader.listTheoryQuestions(year.id);
                            if (questions.Count == 0)
                            {
                                showStatus("No theory questions found for this session.");
                                return;
                            }

                            // The active profile's name is handed to the exam window along with
                            // the course, session and questions.
                            var userName = ActiveUserService.getInstance().getActiveProfile().name;
                            AppNavigationService.getInstance()?.navigateTo(new TheoryExamWindow(course, year, questions, userName), true);
                        }), false);
                }), false);
        }

        /// <summary>
        /// Creates a separate reader just to check that at least one course is installed.
        /// </summary>
        private bool ensureContentAvailable()
        {
            var reader = new FileReader(activeContent);
            if (reader.getCourses().Count > 0) return true;

            showStatus("This package does not have installed question content yet. Use Manage Content to download subjects before practising.");
            return false;
        }
    }
}
