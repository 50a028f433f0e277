/*
 * Loads the user's online events from the service when the page loads, wraps each one in a row
 * object for the item list, and switches between that list and a shared state control that shows
 * loading, empty or error messages. A flag makes reload calls from Loaded, Refresh and the retry
 * button return at once while one is already running. The buttons open event setup, or open
 * details for the clicked row's json. CoursePick holds one subject's choices, built from a course
 * JObject. When it is first selected it fills in a random session and the first count option.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DalveRix.UserControls.Shared;
using MireLio.Util;
using MireLio.Util.OnlineEvents;
using Newtonsoft.Json.Linq;

namespace DalveRix.Views.Pages.OnlineEvents
{
    public partial class EventsListPage : Page
    {
        readonly OnlineEventService service;
        bool loading;

        public EventsListPage(OnlineEventService service)
        {
            this.service = service;
            InitializeComponent();
            Loaded += async (s, e) => await reload();
        }

        async Task reload()
        {
            // The flag is cleared in finally, so a failed load or the early return for an empty
            // result does not block later reloads.
            if (loading) return;
            loading = true;
            // The loading state covers the page only when no rows are shown yet; a refresh with
            // rows already listed keeps them visible while it waits.
            if (eventList.Items.Count == 0)
            {
                content.Visibility = Visibility.Collapsed;
                asyncState.Visibility = Visibility.Visible;
                asyncState.show(AsyncStateType.Loading, "Loading your events");
            }
            try
            {
                // The result is turned into a list so its Count can pick between the empty state
                // and the list.
                var events = (await service.events()).Select(e => new OnlineEventRow(e)).ToList();
                eventList.ItemsSource = events;
                if (events.Count == 0)
                {
                    content.Visibility = Visibility.Collapsed;
                    asyncState.Visibility = Visibility.Visible;
                    asyncState.show(AsyncStateType.Empty, "No events yet",
                        "When you create your first event, its code, schedule, courses, and student submissions will appear here.",
                        "Set up an event", openSetup);
                    return;
                }
                // For example, 1 gives "1 event" and 3 gives "3 events".
                tbCount.Text = $"{events.Count} {(events.Count == 1 ? "event" : "events")}";
                asyncState.Visibility = Visibility.Collapsed;
                content.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                content.Visibility = Visibility.Collapsed;
                asyncState.Visibility = Visibility.Visible;
                // The exception message is shown as the detail text, and the retry action runs the
                // same guarded reload.
                asyncState.show(AsyncStateType.Error, "Unable to load events", ex.Message, "Try again", () => reload());
            }
            finally { loading = false; }
        }

        /// <summary>
        /// If getInstance returns null, no navigation happens.
        /// </summary>
        void openSetup() => AppNavigationService.getInstance()?.navigateTo(new EventSetupPage(service));
        void Create_Click(object sender, RoutedEventArgs e) => openSetup();
        async void Refresh_Click(object sender, RoutedEventArgs e) => await reload();

        void Event_Click(object sender, RoutedEventArgs e)
        {
            // The item template binds Tag to the row itself, so any sender without a row Tag is
            // ignored.
            if ((sender as FrameworkElement)?.Tag is OnlineEventRow row)
                AppNavigationService.getInstance()?.navigateTo(new EventDetailsPage(service, row.json));
        }
    }

    public class LabeledOption<T> { public string label { get; set; } public T value { get; set; } }

    public class TopicPick { public int id { get; set; } public string title { get; set; } public bool selected { get; set; } }

    public class CoursePick : INotifyPropertyChanged
    {
        /// <summary>
        /// One static generator is shared by all instances, so courses selected in quick succession
        /// do not each create their own generator.
        /// </summary>
        static readonly Random random = new Random();
        public int id { get; set; }
        public string code { get; set; }
        public string subtitle { get; set; }
        public List<LabeledOption<int>> sessions { get; set; } = new List<LabeledOption<int>>();
        /// <summary>
        /// A null value stands for all available questions; isSelected picks index 0 as the
        /// default.
        /// </summary>
        public List<LabeledOption<int?>> countOptions { get; } = new List<LabeledOption<int?>>
        {
            new LabeledOption<int?> { label = "All available questions", value = null },
            new LabeledOption<int?> { label = "10 questions", value = 10 },
            new LabeledOption<int?> { label = "20 questions", value = 20 },
            new LabeledOption<int?> { label = "30 questions", value = 30 },
            new LabeledOption<int?> { label = "40 questions", value = 40 },
            new LabeledOption<int?> { label = "50 questions", value = 50 },
            new LabeledOption<int?> { label = "60 questions", value = 60 }
        };
        public List<TopicPick> topics { get; set; } = new List<TopicPick>();
        public bool hasSessions => sessions.Count > 0;
        public bool hasTopics => topics.Count > 0;
        public string topicsHeader => "Limit to topics (optional; none selected means all topics)";

        bool _isSelected;
        public bool isSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // Defaults apply only when selecting and nothing is chosen yet, so deselecting and
                // reselecting keeps earlier picks. With 3 sessions, random.Next(3) returns 0, 1 or
                // 2. With no sessions, selectedSession stays null.
                if (value && selectedSession == null && sessions.Count > 0)
                    selectedSession = sessions[random.Next(sessions.Count)];
                if (value && selectedCount == null)
                    selectedCount = countOptions[0];
                notify(nameof(isSelected));
            }
        }

        LabeledOption<int> _selectedSession;
        public LabeledOption<int> selectedSession { get => _selectedSession; set { _selectedSession = value; notify(nameof(selectedSession)); } }
        LabeledOption<int?> _selectedCount;
        public LabeledOption<int?> selectedCount { get => _selectedCount; set { _selectedCount = value; notify(nameof(selectedCount)); } }

        /// <summary>
        /// A missing id becomes 0, and code falls back to course_title and then to "Subject".
        /// Missing arrays become empty lists, so hasSessions and hasTopics are false. Array entries
        /// that are not objects are skipped by OfType.
        /// </summary>
        public static CoursePick fromJson(JObject course) => new CoursePick
        {
            id = course["id"]?.Value<int>() ?? 0,
            code = course["course_code"]?.ToString() ?? course["course_title"]?.ToString() ?? "Subject",
            subtitle = course["course_title"]?.ToString() ?? "Choose whether this subject is part of the event",
            sessions = (course["course_sessions"] as JArray)?.OfType<JObject>().Select(s => new LabeledOption<int>
            {
                label = s["session"]?.ToString(), value = s["id"]?.Value<int>() ?? 0
            }).ToList() ?? new List<LabeledOption<int>>(),
            topics = (course["topics"] as JArray)?.OfType<JObject>().Select(t => new TopicPick { id = t["id"]?.Value<int>() ?? 0, title = t["title"]?.ToString() }).ToList() ?? new List<TopicPick>()
        };

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The isSelected setter sets the session and count before its own notify, so their change
        /// notices are raised before the one for isSelected.
        /// </summary>
        void notify(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
