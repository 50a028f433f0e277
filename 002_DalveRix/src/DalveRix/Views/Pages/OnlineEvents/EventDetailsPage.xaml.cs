/*
 * Shows one online exam event fetched by id and lets the organiser act on it. The constructor
 * keeps the passed event until load replaces ev with the server copy, and render then rebuilds
 * every text, detail line and subject row from that JSON. The show-results toggle and the delete
 * button call the service directly, while the exams and edit buttons open other pages with the
 * current ev. The updating flag keeps toggle requests from overlapping.
 */
using DalveRix.UserControls.Shared;
using DalveRix.Views.Dialogs;
using MireLio.Util;
using MireLio.Util.OnlineEvents;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Pages.OnlineEvents
{
    public partial class EventDetailsPage : Page
    {
        private readonly OnlineEventService service;
        private readonly int eventId;
        /// <summary>
        /// Latest event JSON, replaced on each successful load and read by the copy, navigation and
        /// toggle handlers.
        /// </summary>
        private JObject ev;
        /// <summary>
        /// True while a show-results update is in flight, so a second click cannot send another
        /// request.
        /// </summary>
        private bool updating;

        public EventDetailsPage(OnlineEventService service, JObject initialEvent)
        {
            this.service = service;
            ev = initialEvent;
            // A missing id gives 0, which is still passed to getEvent.
            eventId = initialEvent["id"]?.Value<int>() ?? 0;
            InitializeComponent();
            // Loaded can fire again when navigation returns to this page, so changes saved on the
            // edit page are fetched anew.
            Loaded += async (s, e) => await load();
        }

        private async System.Threading.Tasks.Task load()
        {
            // The loading spinner appears only while no content is visible yet; a reload after a
            // toggle keeps the old content on screen until the new data arrives.
            if (content.Visibility != Visibility.Visible)
            {
                asyncState.Visibility = Visibility.Visible;
                asyncState.show(AsyncStateType.Loading, "Loading event");
            }
            try
            {
                ev = await service.getEvent(eventId);
                render();
                asyncState.Visibility = Visibility.Collapsed;
                content.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                content.Visibility = Visibility.Collapsed;
                asyncState.Visibility = Visibility.Visible;
                // The retry button calls load again, which shows the spinner because content was
                // just collapsed.
                asyncState.show(AsyncStateType.Error, "Unable to load event", ex.Message, "Try again", () => load());
            }
        }

        private void render()
        {
            tbTitle.Text = ev["title"]?.ToString() ?? "Event";
            string description = ev["description"]?.ToString() ?? "";
            tbDescription.Text = description;
            tbDescription.Visibility = description.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            txtCode.Text = ev["code"]?.ToString() ?? "";

            List<JObject> courses = ev["event_courses"] is JArray arr ? arr.OfType<JObject>().ToList() : new List<JObject>();
            // Counts as on only for JSON true or a value whose text is "1", so true, 1 or "1" turn
            // it on and false, 0 or a missing key leave it off.
            bool showResult = ev["show_result"]?.Type == JTokenType.Boolean && (bool)ev["show_result"] || ev["show_result"]?.ToString() == "1";

            string startText = ev["starts_at"]?.ToString();
            // Example: two event_courses and num_of_subjects 3 give "2 of 3 selected"; without
            // num_of_subjects the line reads "2 of 2 selected". A missing or empty starts_at shows
            // "Not scheduled".
            detailLines.ItemsSource = new List<DetailLine>
            {
                new DetailLine { icon = PackIconKind.CalendarClock, label = "Starts:", value = string.IsNullOrEmpty(startText) ? "Not scheduled" : OnlineEventService.formatDate(startText) },
                new DetailLine { icon = PackIconKind.TimerOutline, label = "Duration:", value = (ev["duration"]?.ToString() ?? "—") + " minutes" },
                new DetailLine { icon = PackIconKind.ClipboardTextOutline, label = "Exam body:", value = (ev["exam_content"] as JObject)?["exam_name"]?.ToString() ?? "—" },
                new DetailLine { icon = PackIconKind.BookOpenVariant, label = "Subjects:", value = $"{courses.Count} of {ev["num_of_subjects"]?.ToString() ?? courses.Count.ToString()} selected" },
                new DetailLine { icon = PackIconKind.CogsOutline, label = "Student results:", value = showResult ? "Visible to students" : "Hidden from students" },
            };
            tgShowResult.IsChecked = showResult;

            int examsCount = ev["exams_count"]?.Value<int?>() ?? 0;
            tbExams.Text = $"View student exams ({examsCount})";
            // Delete is offered only when the event has no student exams; otherwise the note
            // explaining why it cannot be deleted takes its place.
            btnDelete.Visibility = examsCount == 0 ? Visibility.Visible : Visibility.Collapsed;
            tbKeep.Visibility = examsCount == 0 ? Visibility.Collapsed : Visibility.Visible;
            subjectList.ItemsSource = courses.Select(item =>
            {
                // Missing nested objects become empty ones, so the lookups below yield null
                // instead of throwing.
                JObject link = item["course_session"] as JObject ?? new JObject();
                JObject course = link["course"] as JObject ?? new JObject();
                int topics = (item["topics"] as JArray)?.Count ?? 0;
                // Example: num_of_questions 20 and three topics give "20 questions • 3 topics"; a
                // null or missing count with no topics gives "All questions • all topics".
                return new DetailLine
                {
                    label = $"{course["course_code"]?.ToString() ?? "Subject"} • {link["session"]}",
                    value = $"{(item["num_of_questions"]?.Type == JTokenType.Null || item["num_of_questions"] == null ? "All" : item["num_of_questions"].ToString())} questions{(topics == 0 ? " • all topics" : $" • {topics} topics")}"
                };
            }).ToList();
            tbNoSubjects.Visibility = courses.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CopyCode_Click(object sender, RoutedEventArgs e) { Clipboard.SetText(txtCode.Text); ToastService.show("Event code copied", Dialogs.ToastType.Success); }
        /// <summary>
        /// The invite is built from the last loaded event, so it matches what the page shows.
        /// </summary>
        private void CopyInvite_Click(object sender, RoutedEventArgs e) { Clipboard.SetText(OnlineEventService.inviteText(ev, EventCreatedPage.appName)); ToastService.show("Invite message copied. Paste it into a chat or email.", Dialogs.ToastType.Success); }
        private void Exams_Click(object sender, RoutedEventArgs e) { AppNavigationService.getInstance()?.navigateTo(new EventExamsPage(service, ev)); }
        private void Edit_Click(object sender, RoutedEventArgs e) { AppNavigationService.getInstance()?.navigateTo(new EventEditPage(service, ev)); }

        /// <summary>
        /// ToggleButton flips IsChecked before Click runs, so IsChecked already holds the state
        /// being requested.
        /// </summary>
        private async void ShowResult_Click(object sender, RoutedEventArgs e)
        {
            if (updating) return;
            bool visible = tgShowResult.IsChecked == true;
            updating = true;
            tgShowResult.IsEnabled = false;
            try
            {
                // The other editable fields are copied from the loaded event so the request
                // carries them unchanged alongside the new flag.
                await service.updateEvent(eventId, new System.Collections.Generic.Dictionary<string, object>
                {
                    { "title", ev["title"]?.ToString() },
                    { "description", ev["description"]?.ToString() },
                    { "duration", ev["duration"]?.Value<int?>() },
                    { "starts_at", ev["starts_at"]?.ToString() },
                    { "show_result", visible }
                });
                ToastService.show(visible ? "Students can now see their results." : "Student results are now hidden.", ToastType.Success);
                // Re-fetches so the detail lines and the toggle reflect what the server stored.
                await load();
            }
            catch (Exception ex)
            {
                // Restores the toggle to the state it had before the click.
                tgShowResult.IsChecked = !visible;
                ToastService.show(ex.Message, ToastType.Error);
            }
            finally
            {
                // Runs only after load has finished, so the toggle stays disabled through the
                // refresh.
                updating = false;
                tgShowResult.IsEnabled = true;
            }
        }

        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Returns early unless the organiser confirms.
            if (!ConfirmDialog.show("Delete this event?", "This removes the event and its course setup. Events with student submissions cannot be deleted.", "Delete event", "Keep event", true)) return;
            // On success the page leaves through goBack; on failure it stays and shows the
            // server's message.
            try { await service.deleteEvent(eventId); AppNavigationService.getInstance()?.goBack(); }
            catch (Exception ex) { ToastService.show(ex.Message, ToastType.Error); }
        }
    }
}
