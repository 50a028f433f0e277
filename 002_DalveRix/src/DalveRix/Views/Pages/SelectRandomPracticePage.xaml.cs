/*
 * Builds a practice exam from randomly picked questions across up to MAX_SUBJECTS subjects. On
 * construction it loads each course that yields at least one allowed question count and wraps it
 * in a RandomPracticeSubject that holds its sessions and counts. If nothing loads, it shows an
 * empty or error state instead. Checkbox clicks toggle selection under the cap, and each selected
 * subject's combo box sets how many questions to take. The exam starts from a MyEventBus event
 * that carries the options control's own session; startExam then builds one exam per selected
 * subject and opens ExamPage with the collected list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DalveRix.UserControls.Shared;
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Model.Content;
using MireLio.Model.Exam;
using MireLio.UserControls.PrepareExam;
using MireLio.Util;
using MireLio.Util.Content;

namespace DalveRix.Views.Pages
{
    /// <summary>
    /// Interaction logic for SelectRandomPracticePage.xaml
    /// </summary>
    public partial class SelectRandomPracticePage : Page
    {
        /// <summary>
        /// Caps how many subjects can be selected at once in Subject_Click.
        /// </summary>
        public const int MAX_SUBJECTS = 4;
        private readonly string activeContent;
        /// <summary>
        /// One reader serves both subject loading and exam building.
        /// </summary>
        private readonly FileReader fileReader;
        /// <summary>
        /// Keeps the exact delegate that was subscribed so that Unloaded removes that same one.
        /// </summary>
        private readonly Action<EventMessage> eventHandler;
        /// <summary>
        /// Bound by the ItemsControl, which sees Clear and Add through collection change
        /// notifications.
        /// </summary>
        public ObservableCollection<RandomPracticeSubject> subjects { get; } = new ObservableCollection<RandomPracticeSubject>();

        public SelectRandomPracticePage(string activeContent)
        {
            this.activeContent = activeContent;
            fileReader = new FileReader(activeContent);
            InitializeComponent();
            DataContext = this;

            // The options control works on this session object, and handleEvent later matches
            // events against it by reference.
            setOptionsCtrl.setExamSession(new ExamSession(activeContent, false)
                { examType = "Normal", mode = "Exam" });
            // Error messages from the options control go to this page's banner.
            setOptionsCtrl.error += showStatus;
            loadSubjects();

            eventHandler = this.handleEvent;
            MyEventBus.subscribe(eventHandler);
            // Unsubscribing on Unloaded stops a left page from reacting to later bus events, and
            // Loaded subscribes again when the page is shown again.
            Loaded += delegate { MyEventBus.subscribe(eventHandler); };
            Unloaded += delegate { MyEventBus.unSubscribe(eventHandler); };
        }

        private void loadSubjects()
        {
            // Clearing first lets the Try again action rerun this method without duplicating
            // subjects.
            subjects.Clear();
            emptyState.Visibility = Visibility.Collapsed;
            try
            {
                var courses = fileReader.getCourses();
                foreach (var course in courses)
                {
                    var sessions = RandomPracticeQuestionPicker.eligibleSessions(
                        fileReader.readCourseYearsFile(course.id.ToString()));
                    var counts = RandomPracticeQuestionPicker.questionCounts(sessions);
                    // Subjects whose eligible sessions give no question counts are left out
                    // entirely.
                    if (counts.Count == 0) continue;
                    subjects.Add(new RandomPracticeSubject(course, sessions, counts));
                }
            }
            catch (Exception e)
            {
                Helpers.log("SelectRandomPracticePage.loadSubjects: " + e.Message);
                subjects.Clear();
                emptyState.show(AsyncStateType.Error, "Unable to load subjects",
                    "Subjects could not be loaded from this content package.", "Try again", loadSubjects);
                emptyState.Visibility = Visibility.Visible;
                return;
            }

            // Reached only when loading succeeded but no course qualified.
            if (subjects.Count == 0)
            {
                emptyState.show(AsyncStateType.Empty, "No subjects available",
                    "Download subject content and try again.", "Download content", openPackageContent);
                emptyState.Visibility = Visibility.Visible;
            }
        }

        private void openPackageContent()
        {
            // Without an active package the Download content action does nothing.
            Package package = ContentSyncService.getInstance().getActivePackage();
            if (package == null) return;
            AppNavigationService.getInstance()?.navigateTo(new ShowPackageContentPage(package), false);
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            // A null or empty message hides the banner, which is how a valid click clears an old
            // warning.
            statusBanner.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Subject_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            // Each checkbox's Tag is bound to its own item, so the clicked subject comes from the
            // Tag.
            if (!(checkBox.Tag is RandomPracticeSubject item)) return;
            // block selecting more than the cap, but always allow deselecting
            if (!item.isSelected && subjects.Count(s => s.isSelected) >= MAX_SUBJECTS)
            {
                // The click has already ticked the box, so it is unticked here; with four subjects
                // selected, a fifth click is reverted this way.
                checkBox.IsChecked = false;
                showStatus($"You can select up to {MAX_SUBJECTS} subjects");
                return;
            }
            // The setter notifies isSelected and countVisibility, which syncs the checkbox and
            // reveals or hides the count combo box.
            item.isSelected = !item.isSelected;
            showStatus(null);
        }

        private void handleEvent(EventMessage eventMessage)
        {
            if (eventMessage.eventId != 3) return;
            // Ignores events carrying a different session, such as one from another page's options
            // control.
            if (!ReferenceEquals(eventMessage.data, setOptionsCtrl.examSession)) return;
            startExam((ExamSession)eventMessage.data);
        }

        private void startExam(ExamSession options)
        {
            // Only one ExamPage may be open at a time.
            if (Helpers.IsPageOpen<ExamPage>())
            {
                showStatus("There's an ongoing exam, you need to complete it before starting a new one.");
                return;
            }

            var selectedSubjects = subjects.Where(s => s.isSelected).ToList();
            if (selectedSubjects.Count == 0)
            {
                showStatus("Select at least one subject");
                return;
            }

            var examsList = new List<Exams>();
            var skippedSubjects = new List<string>();
            foreach (var subject in selectedSubjects)
            {
                // Uses the count chosen in the subject's combo box; a null result means no exam
                // could be built for that subject.
                var exam = RandomPracticeQuestionPicker.buildExam(fileReader, subject.course,
                    subject.sessions, subject.selectedCount);
                if (exam == null)
                {
                    skippedSubjects.Add(subject.title);
                    continue;
                }
                examsList.Add(exam);
            }

            // The exam starts when at least one subject produced an exam, and the skipped ones are
            // reported in a toast.
            if (examsList.Count == 0)
            {
                showStatus("No question found for the selected subjects.");
                return;
            }

            if (skippedSubjects.Count > 0)
                ToastService.show("No questions could be loaded for " + string.Join(", ", skippedSubjects) + ".",
                    ToastType.Info, 3500);

            // Fills in the session object shared with the options control, then opens ExamPage
            // with it.
            options.examsList = examsList;
            options.activeContent = activeContent;
            options.examType = "Normal";
            AppNavigationService.getInstance()?.navigateTo(new ExamPage(options), true);
        }
    }

    /// <summary>
    /// Binding item for one subject card, carrying its course, eligible sessions and allowed
    /// question counts.
    /// </summary>
    public class RandomPracticeSubject : INotifyPropertyChanged
    {
        private bool _isSelected;
        private int _selectedCount;

        public Course course { get; }
        public List<CourseYear> sessions { get; }
        public List<int> questionCounts { get; }

        public string title => course.course_code;
        public string countAutomationName => "Number of questions for " + title;

        public bool isSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                notify("isSelected");
                // countVisibility is derived from isSelected, so it has to be re-announced
                // whenever the selection changes.
                notify("countVisibility");
            }
        }

        public int selectedCount
        {
            get { return _selectedCount; }
            set
            {
                _selectedCount = value;
                notify("selectedCount");
            }
        }

        /// <summary>
        /// The count combo box shows only for selected subjects.
        /// </summary>
        public Visibility countVisibility => isSelected ? Visibility.Visible : Visibility.Collapsed;

        public RandomPracticeSubject(Course course, List<CourseYear> sessions, List<int> questionCounts)
        {
            this.course = course;
            this.sessions = sessions;
            this.questionCounts = questionCounts;
            // Set through the backing field, so no PropertyChanged fires while the object is being
            // built.
            _selectedCount = RandomPracticeQuestionPicker.defaultCount(questionCounts);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void notify(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
