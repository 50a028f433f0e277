/*
 * Lists the submitted exams for one event and shows the selected student's result beside the list.
 * The constructor starts load, which fetches the event's exams through the service and switches
 * between a loading, empty, error or list view. Selecting a row fetches that exam again and hands
 * it to renderDetail, which fills the name, score, status, contact and per-subject lines. The
 * detailRequest counter is shared by all detail fetches, so only the most recent selection's reply
 * reaches the screen.
 */
using DalveRix.UserControls.Shared;
using DalveRix.Views.Dialogs;
using MireLio.Util.OnlineEvents;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Pages.OnlineEvents
{
    public partial class EventExamsPage : Page
    {
        private readonly OnlineEventService service;
        private readonly JObject ev;
        /// <summary>
        /// Incremented for each selection; a fetch whose number no longer matches was overtaken by
        /// a newer selection and is dropped.
        /// </summary>
        private int detailRequest;
        public EventExamsPage(OnlineEventService service, JObject ev)
        {
            this.service = service;
            this.ev = ev;
            InitializeComponent();
            pageHeader.Subtitle = ev["title"]?.ToString();
            // Not awaited; load catches its own exceptions and reports them through asyncState.
            _ = load();
        }

        private async System.Threading.Tasks.Task load()
        {
            content.Visibility = Visibility.Collapsed;
            asyncState.Visibility = Visibility.Visible;
            asyncState.show(AsyncStateType.Loading, "Loading student exams");
            try
            {
                // A missing event id is sent as 0.
                var exams = (await service.exams(ev["id"]?.Value<int>() ?? 0)).Select(e => new StudentExamRow(e)).ToList();
                if (exams.Count == 0)
                {
                    asyncState.show(AsyncStateType.Empty, "No exams submitted yet",
                        "Share the event code with your students. Their results will be listed here after they complete and submit the exam.");
                    return;
                }
                examList.ItemsSource = exams;
                asyncState.Visibility = Visibility.Collapsed;
                content.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // The retry reruns the whole load, starting again from the loading state.
                asyncState.show(AsyncStateType.Error, "Unable to load student exams", ex.Message, "Try again", () => _ = load());
            }
        }

        private async void Exam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves the current detail view as it is.
            if (!(examList.SelectedItem is StudentExamRow row)) return;
            int request = ++detailRequest;
            tbSelectHint.Visibility = Visibility.Collapsed;
            detailPanel.Visibility = Visibility.Collapsed;
            detailState.Visibility = Visibility.Visible;
            detailState.show(AsyncStateType.Loading, "Loading result", null, null, null, true);
            try
            {
                var exam = await service.exam(row.id);
                // If the user picked another row while this fetch ran, detailRequest has moved on,
                // so this reply is ignored; for example, selecting A (1) and then B (2) drops A's
                // reply.
                if (request != detailRequest) return;
                // An exam with no properties falls back to the row's own JSON from the list fetch.
                renderDetail(exam.HasValues ? exam : row.json);
                detailState.Visibility = Visibility.Collapsed;
                detailPanel.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                if (request != detailRequest) return;
                // The retry passes null event args; the handler reads only examList.SelectedItem,
                // so it reloads whatever row is selected then.
                detailState.show(AsyncStateType.Error, "Unable to load result", ex.Message, "Try again", () => Exam_SelectionChanged(examList, null), true);
            }
        }

        private void renderDetail(JObject exam)
        {
            var meta = exam["student_meta"] as JObject ?? new JObject();
            // The name comes from student_meta, then the exam itself, then a fixed label.
            tbStudent.Text = meta["name"]?.ToString() ?? exam["name"]?.ToString() ?? "Student result";
            tbSubmittedFor.Text = $"This result was submitted for {(exam["event"] as JObject)?["title"]?.ToString() ?? ev["title"]?.ToString() ?? "your event"}.";
            var lines = new List<DetailLine>
            {
                new DetailLine { label = "Score", value = exam["score"]?.ToString() ?? "—" },
                new DetailLine { label = "Status", value = exam["status"]?.ToString() ?? "Submitted" }
            };
            // Email and phone rows are added only when the key exists and is not JSON null.
            if (meta["email"] != null && meta["email"].Type != Newtonsoft.Json.Linq.JTokenType.Null) lines.Add(new DetailLine { label = "Email", value = meta["email"].ToString() });
            if (meta["phone"] != null && meta["phone"].Type != Newtonsoft.Json.Linq.JTokenType.Null) lines.Add(new DetailLine { label = "Phone", value = meta["phone"].ToString() });
            detailLines.ItemsSource = lines;
            var exams = (exam["exam_courses"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            courseLines.ItemsSource = exams.Select(item =>
            {
                // A missing course_session or course becomes an empty object, so the label falls
                // back to "Subject".
                var course = (item["course_session"] as JObject ?? new JObject())["course"] as JObject ?? new JObject();
                return new DetailLine
                {
                    label = course["course_code"]?.ToString() ?? "Subject",
                    value = $"Score {item["score"]?.ToString() ?? "—"} • {item["num_of_questions"]?.ToString() ?? "—"} questions"
                };
            }).ToList();
            // Shown only when exam_courses is missing or holds no objects.
            tbNoBreakdown.Visibility = exams.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
