/*
 * Plain data models for exam events, course sessions, topics, summaries, passages and
 * instructions, mostly filled from JSON through Newtonsoft.Json property-name mapping. The models
 * whose selection a view can toggle (EventCourse, SummaryChapter, SummarySubject, Topic) implement
 * INotifyPropertyChanged, and only their selected property raises the event. Event and EventCourse
 * refer to each other, and EventCourse also links to a CourseYear. SummarySubject turns file paths
 * or Topic objects into observable lists. EventMessage carries a numeric event id and a payload
 * for the event bus, and QuestionPageCtrl uses Topic.getTopicForId and the inclusive question
 * ranges of Passage and Instruction.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MireLio.Model
{
    /// <summary>
    /// One course session inside an event, with its chosen topic ids and question count, and a
    /// selected flag that a bound view can observe.
    /// </summary>
    public class EventCourse : INotifyPropertyChanged
    {
        #region properties
        public int id { get; set; }
        private bool _selected;
        public string event_id { get; set; }
        public string course_session_id { get; set; }
        public List<int> topics { get; set; }
        public int num_of_questions { get; set; }
        /// <summary>
        /// The JSON key "event" is a C# keyword, so this attribute maps it onto eventObj.
        /// </summary>
        [JsonProperty("event")]
        public Event eventObj { get; set; }
        public CourseYear course_session { get; set; }
        #endregion
        #region overideMethods
        /// <summary>
        /// Writes the fields to the console and returns the base result, which is the full type
        /// name, not the printed text.
        /// </summary>
        public override string ToString()
        {
            Console.WriteLine("id = " + id + ", event = " + event_id + ", course_session_id = " + course_session_id + ", num_of_questions = " + num_of_questions);
            return base.ToString();
        }
        #endregion
        public bool selected
        {
            get { return _selected; }
            // Raises PropertyChanged on every assignment, even when the new value equals the old
            // one.
            set { _selected = value; NotifyPropertyChanged("selected"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached; otherwise raises the event with the given
        /// property name as sent.
        /// </summary>
        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

    }

    public class Event
    {
        #region properties
        public int id { get; set; }
        public string code { get; set; }
        public string title { get; set; }
        /// <summary>
        /// A count of minutes, as getDurationInSecs shows.
        /// </summary>
        public int duration { get; set; }
        public int num_of_subjects{ get; set;}
        public bool shuffle { get; set; }
        public List<EventCourse> event_courses { get; set; }
        #endregion
        #region functions
        /// <summary>
        /// Converts minutes to seconds, for example 45 becomes 2700.
        /// </summary>
        public int getDurationInSecs()
        {
            return duration * 60;
        }
        #endregion
        #region overideMethods
        public override string ToString()
        {
            Console.WriteLine("id = " + id + ", code = " + code + ", title = " + title + ", duration = " + duration + ", num_of_subjects = " + num_of_subjects);
            return base.ToString();
        }
        #endregion
    }

    /// <summary>
    /// A selectable chapter entry identified by position and title.
    /// </summary>
    public class SummaryChapter : INotifyPropertyChanged
    {
        private bool _selected;
        #region properties
        public bool selected
        {
            get { return _selected; }
            set { _selected = value; NotifyPropertyChanged("selected"); }
        }

        public int index { get; set; }
        public string title { get; set; }
        #endregion
        #region OverideMethods
        public override string ToString()
        {
            Console.WriteLine("index = " + index + ", selected = " + selected + ", title = " + title);
            return base.ToString();
        }
        #endregion

        //implement Observable Property
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }

    /// <summary>
    /// A selectable summary item built either from a file path or from a Topic.
    /// </summary>
    public class SummarySubject : INotifyPropertyChanged
    {
        private bool _selected;
        #region properties
        public bool selected
        {
            get { return _selected; }
            set { _selected = value; NotifyPropertyChanged("selected"); }
        }
        public int id { get; set; }
        public string title { get; set; }
        public string filename { get; set; }
        public string content { get; set; }
        public Object data { get; set; }
        #endregion
        #region OverideMethods
        public override string ToString()
        {
            Console.WriteLine("id = " + id + ", title = " + title + ", filename = " + filename + ", content = " + content);
            return base.ToString();
        }
        #endregion

        /// <summary>
        /// Builds one item per path, with the file name without its extension as the title and the
        /// full path kept as filename; for example "notes/Algebra.pdf" gives the title "Algebra".
        /// An empty array gives an empty collection, and a null array throws when the loop starts.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<SummarySubject> prepareList(string[] files)
        {
            System.Collections.ObjectModel.ObservableCollection<SummarySubject> collection = new System.Collections.ObjectModel.ObservableCollection<SummarySubject>();
            foreach (string item in files)
            {
                collection.Add(new SummarySubject() { title = System.IO.Path.GetFileNameWithoutExtension(item), filename = item});
            }
            return collection;
        }

        /// <summary>
        /// Copies each topic's title and content across, and stores the topic's description in
        /// filename, not a path. The collection keeps the order of the input list.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<SummarySubject> prepareListFromTopics(List<Topic> topics)
        {
            System.Collections.ObjectModel.ObservableCollection<SummarySubject> collection = new System.Collections.ObjectModel.ObservableCollection<SummarySubject>();
            foreach (Topic topic in topics)
            {
                collection.Add(new SummarySubject() { title = topic.title, filename = topic.description, content = topic.content});
            }
            return collection;
        }


        //implement Observable Property
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }


    public class Announcement
    {
        #region properties
        public int id { get; set; }
        public string message { get; set; }
        #endregion
    }

    /// <summary>
    /// A course topic that starts out selected and can be toggled from a bound view.
    /// </summary>
    public class Topic : INotifyPropertyChanged
    {
        private bool _selected;
        public Topic()
        {
            // Runs before any handler can subscribe, so this first assignment notifies no one.
            selected = true;
        }
        #region properties
        public int id { get; set; }
        public bool selected
        {
            get { return _selected; }
            set { _selected = value; NotifyPropertyChanged("selected"); }
        }
        public int course_id { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string content { get; set; }
        #endregion
        #region OverideMethods
        public override string ToString()
        {
            Console.WriteLine("id = " + id + ", course_id = " + course_id + ", title = " + title + ", description = " + description + ", content = " + content);
            return base.ToString();
        }
        #endregion
        #region func
        /// <summary>
        /// Linear search that returns the first topic whose id matches, so among duplicate ids the
        /// earliest wins. Returns null both for a null list and when nothing matches.
        /// </summary>
        public static Topic getTopicForId(List<Topic> topicList, int topicId)
        {
            if (topicList == null) return null;
            foreach (Topic topic in topicList)
            {
                if (topic.id == topicId) return topic;
            }
            return null;
        }
        #endregion
        //implement Observable Property
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }
    }

    /// <summary>
    /// Reading passage shared by a run of questions; from_ and to_ are inclusive bounds compared
    /// against a question's question_no.
    /// </summary>
    public class Passage
    {
        #region properties
        public string passage { get; set; }
        public int from_ { get; set; }
        public int to_ { get; set; }
        #endregion
        #region OverideMethods
        public override string ToString()
        {
            Console.WriteLine("from_ = " + from_ + ", to_ = " + to_ + ", passage = " + passage);
            return base.ToString();
        }
        #endregion
    }
    /// <summary>
    /// Instruction text for an inclusive range of question numbers, matched the same way as
    /// Passage.
    /// </summary>
    public class Instruction
    {
        #region properties
        public string per_question_instruction { get; set; }
        public int from_ { get; set; }
        public int to_ { get; set; }
        #endregion
        #region OverideMethods
        public override string ToString()
        {
            Console.WriteLine("from_ = " + from_ + ", to_ = " + to_ + ", per_question_instruction = " + per_question_instruction);
            return base.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Message posted on the event bus; eventId holds one of the constants below, and data carries
    /// the payload, such as the Exams object when an answer is picked.
    /// </summary>
    class EventMessage
    {
        public const int EVENT_COURSE_SELECTED = 1;
        public const int EVENT_COURSE_DESELECTED = 2;
        public const int EVENT_START_EXAM = 3;
        public const int EVENT_NEXT_QUESTION = 4;
        public const int EVENT_PREVIOUS_QUESTION = 5;
        public const int EVENT_QUESTION_ANSWER_SELECTED = 6;
        public const int EVENT_EXAM_MODE_CHANGED = 7;
        public const int EVENT_EXAM_WINDOW_CLOSING = 8;
        public const int EVENT_SUBMIT_EXAM = 9;
        public const int EVENT_APP_ACTIVATION = 10;
        public const int EVENT_QUESTION_ANSWER_KEY_PRESSED = 11;
        public int eventId { get; private set; }
        public Object data { get; private set; }
        public String message { get; private set; }
        /// <summary>
        /// Leaves message null; use the three-argument constructor when text is needed.
        /// </summary>
        public EventMessage(int eventId, Object data)
        {
            this.eventId = eventId;
            this.data = data;
        }
        public EventMessage(int eventId, Object data, String message)
        {
            this.eventId = eventId;
            this.data = data;
            this.message = message;
        }
    }

    [Obsolete]
    public class SelectedCourse
    {
        private List<string> _courseYearsList;
        private List<int> _numOfQuestionsList;
        public Course course { get; set; }
        public int numOfQuestion { get; set; }
    }
}
