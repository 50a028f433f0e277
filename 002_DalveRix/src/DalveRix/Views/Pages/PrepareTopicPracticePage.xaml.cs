/*
 * Lets students check question ranges within chosen topics, and starts an objective exam when a
 * start event arrives on the bus. The constructor gathers up to 100 questions per topic from the
 * course's yearly question files, gives SetOptionsCtrl an ExamSession and subscribes to the event
 * bus. Unloading the page removes that subscription. Range_Click keeps each topic's "select all"
 * box and its chunk boxes exclusive, and startExam collects the checked slices, may shuffle them
 * and opens ExamPage.
 */
using MireLio.UserControls.PrepareExam;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Model.Practice;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace DalveRix.Views.Pages
{
    public partial class PrepareTopicPracticePage : System.Windows.Controls.Page
    {
        private readonly FileReader fileReader;
        private readonly Course course;
        private readonly string activeContent;
        /// <summary>
        /// Stored so the same delegate passed to subscribe can be passed to unSubscribe.
        /// </summary>
        private readonly Action<EventMessage> eventHandler;

        public ObservableCollection<TopicQuestionSelection> topicSelections { get; }

        public PrepareTopicPracticePage(FileReader fileReader, Course course, List<Topic> selectedTopics, string activeContent)
        {
            this.fileReader = fileReader;
            this.course = course;
            this.activeContent = activeContent;
            topicSelections = new ObservableCollection<TopicQuestionSelection>();
            InitializeComponent();
            this.DataContext = this;
            loadTopicQuestions(selectedTopics ?? new List<Topic>());

            // Only seeds the options control; startExam sets content, type and content id again on
            // the session that arrives with the event.
            ExamSession examSession = new ExamSession(activeContent, false)
            {
                examType = "TopicPractice",
                examContentId = getExamContentId(activeContent),
                mode = "Exam"
            };
            setOptionsCtrl.setExamSession(examSession);

            eventHandler = new Action<EventMessage>(handleEvent);
            MyEventBus.subscribe(eventHandler);
            this.Loaded += (s, e) => MyEventBus.subscribe(eventHandler);
            this.Unloaded += Page_Unloaded;
        }

        private void loadTopicQuestions(List<Topic> selectedTopics)
        {
            // Years are read in file order, and no further years are read once a topic reaches 100
            // questions. Take trims the overshoot: 95 + 12 gives 107, cut to 100. Ranges are
            // "select all" plus zero-based, inclusive chunks of ten.
            List<CourseYear> courseYears = fileReader.readCourseYearsFile(course.id.ToString());
            foreach (Topic topic in selectedTopics)
            {
                List<Question> questions = new List<Question>();
                foreach (CourseYear year in courseYears)
                {
                    IEnumerable<Question> topicQuestions = fileReader
                        .readQuestionsFile(course.id, year.id)
                        .Where(question => question.topicId == topic.id);
                    questions.AddRange(topicQuestions);
                    if (questions.Count >= 100)
                    {
                        break;
                    }
                }
                questions = questions.Take(100).ToList();

                ObservableCollection<QuestionRangeOption> ranges = new ObservableCollection<QuestionRangeOption>();
                if (questions.Count > 0)
                {
                    ranges.Add(new QuestionRangeOption
                    {
                        from = 0,
                        to = questions.Count - 1,
                        forAll = true,
                        label = $"Select all 1 - {questions.Count}"
                    });
                    for (int start = 0; start < questions.Count; start += 10)
                    {
                        int end = Math.Min(start + 9, questions.Count - 1);
                        ranges.Add(new QuestionRangeOption { from = start, to = end, label = $"{start + 1} - {end + 1}" });
                    }
                }

                topicSelections.Add(new TopicQuestionSelection { topic = topic, questions = questions, ranges = ranges });
            }
        }

        private void Range_Click(object sender, RoutedEventArgs e)
        {
            // WPF toggles IsChecked before Click, so a false flag means the box was just unchecked
            // and nothing else needs changing.
            if (!(sender is System.Windows.Controls.CheckBox checkbox) ||
                !(checkbox.Tag is QuestionRangeOption range) ||
                !range.selected)
            {
                return;
            }

            foreach (TopicQuestionSelection selection in topicSelections)
            {
                if (!selection.ranges.Contains(range))
                {
                    continue;
                }
                // "Select all" and the chunks clear each other, so startExam does not gather the
                // same question from both.
                if (range.forAll)
                {
                    foreach (QuestionRangeOption otherRange in selection.ranges.Where(item => item != range))
                    {
                        otherRange.selected = false;
                    }
                }
                else
                {
                    QuestionRangeOption allRange = selection.ranges.FirstOrDefault(item => item.forAll);
                    if (allRange != null)
                    {
                        allRange.selected = false;
                    }
                }
                break;
            }
        }

        private void handleEvent(EventMessage eventMessage)
        {
            // Only event id 3 starts an exam; data that is not an ExamSession becomes null and is
            // ignored.
            if (eventMessage.eventId == 3)
            {
                startExam(eventMessage.data as ExamSession);
            }
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void startExam(ExamSession options)
        {
            if (options == null)
            {
                return;
            }
            // Only one ExamPage may be open; a second start shows the banner instead of
            // navigating.
            if (Helpers.IsPageOpen<ExamPage>())
            {
                showStatus("There's an ongoing exam, you need to complete it before starting a new one.");
                return;
            }

            List<Question> selectedQuestions = new List<Question>();
            foreach (TopicQuestionSelection selection in topicSelections)
            {
                // Each slice is Skip(from).Take(to - from + 1), so range 10..19 adds ten
                // questions.
                foreach (QuestionRangeOption range in selection.ranges.Where(range => range.selected).ToList())
                {
                    selectedQuestions.AddRange(selection.questions.Skip(range.from).Take(range.to - range.from + 1));
                }
            }

            if (selectedQuestions.Count == 0)
            {
                showStatus("You have to select some questions to start.");
                return;
            }

            if (options.shuffle)
            {
                // Sorting by fresh GUIDs puts the questions in random order.
                selectedQuestions = selectedQuestions.OrderBy(item => Guid.NewGuid()).ToList();
            }

            // The exam uses the first course year in the file, or null if there is none.
            // topicsList holds every listed topic, including topics with nothing checked.
            CourseYear courseYear = fileReader.readCourseYearsFile(course.id.ToString()).FirstOrDefault();
            Exams exams = new Exams
            {
                course = course,
                courseYear = courseYear,
                topicsList = topicSelections.Select(item => item.topic).ToList(),
                questionsList = selectedQuestions,
                totalNumOfQuestions = selectedQuestions.Count,
                selectedNumOfQuestion = selectedQuestions.Count
            };
            // The incoming options are filled in place and passed to ExamPage with a single Exams
            // entry.
            options.examsList = new List<Exams> { exams };
            options.activeContent = activeContent;
            options.examType = "TopicPractice";
            options.examContentId = getExamContentId(activeContent);
            AppNavigationService.getInstance()?.navigateTo(new ExamPage(options), true);
        }

        private int getExamContentId(string content)
        {
            return ExamSession.examContentIdFor(content);
        }

        /// <summary>
        /// Removes the bus subscription so this page stops reacting to start events once unloaded.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            MyEventBus.unSubscribe(eventHandler);
        }
    }
}
