/*
 * Runs the two-step creation of an online event. The constructor seeds defaults and starts
 * loadPackages, which finds the active package and fills the exam-body list; choosing an exam body
 * fetches its courses and re-fits the subjects-per-student cap. The primary button checks the
 * details and moves to the subject step, then calls create, which checks everything again, builds
 * a dictionary payload and posts it through OnlineEventService. The loading and saving flags
 * together decide whether the primary button is enabled. The courses list is shared by the subject
 * list control and create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DalveRix.UserControls.Shared;
using MireLio.Model.Content;
using MireLio.Util;
using MireLio.Util.Content;
using MireLio.Util.OnlineEvents;
using Newtonsoft.Json.Linq;

namespace DalveRix.Views.Pages.OnlineEvents
{
    // Two-step setup: step 0 = event details and exam body,
    // step 1 = the courses a student will choose from and the
    // per-subject session/topic choices. A session is required for
    // every selected subject.
    public partial class EventSetupPage : Page
    {
        private readonly OnlineEventService service;
        /// <summary>
        /// Replaced, not cleared, on every exam-body change, and also bound to courseList, so
        /// create reads the same CoursePick objects whose checkboxes the user ticked.
        /// </summary>
        private List<CoursePick> courses = new List<CoursePick>();
        /// <summary>
        /// Stays null when the active package is not found in the service list, and validateDetails
        /// then blocks both steps.
        /// </summary>
        private int? packageId;
        private int step;
        /// <summary>
        /// loading and saving are kept apart so that a course fetch finishing during a save cannot
        /// enable the button again, and a save finishing during a fetch cannot either.
        /// </summary>
        private bool loading;
        private bool saving;
        /// <summary>
        /// Built once per page instance, so every create attempt from this page sends the same
        /// value, even after a failed try.
        /// </summary>
        private readonly string requestKey = $"{DateTime.UtcNow.Ticks}-{Guid.NewGuid():N}";

        public EventSetupPage(OnlineEventService service)
        {
            this.service = service;
            InitializeComponent();

            // The default start is tomorrow at the current clock time, and DisplayDateStart keeps
            // earlier days out of the picker.
            var start = DateTime.Now.AddDays(1);
            dpStart.DisplayDateStart = DateTime.Today;
            dpStart.SelectedDate = start.Date;
            tpStart.SelectedTime = start;

            // The list starts at 1..4 with 4 selected, until the courses for an exam body are
            // known.
            fillSubjectLimit(4, 4);
            loadPackages();
        }

        // Fills the student subject-limit dropdown with 1..max and selects `selected`.
        // Re-run when courses change so the cap can never exceed the available pool.
        private void fillSubjectLimit(int max, int selected)
        {
            cbSubjectLimit.ItemsSource = Enumerable.Range(1, Math.Max(1, max)).ToList();
            // Example: with max 2 and a current pick of 4, the items are 1..2 and 2 is selected.
            // Math.Max keeps at least one item when max is 0 or negative.
            cbSubjectLimit.SelectedItem = Math.Min(selected, Math.Max(1, max));
        }

        /// <summary>
        /// Falls back to 4 whenever nothing is selected, which is the same as the constructor's
        /// default.
        /// </summary>
        private int studentSubjectLimit => cbSubjectLimit.SelectedItem is int n ? n : 4;

        private void showError(string message)
        {
            tbError.Text = message;
            errorPanel.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void setBusy(bool value)
        {
            loading = value;
            btnPrimary.IsEnabled = !loading && !saving;
        }

        private async Task loadPackages()
        {
            asyncState.Visibility = Visibility.Visible;
            asyncState.show(AsyncStateType.Loading, "Loading packages");
            setBusy(true);
            try
            {
                var packages = await service.packages();
                var active = ContentSyncService.getInstance().getActivePackage();
                txtPackage.Text = active?.display_name ?? "Unavailable";
                // The active package can match by id or by name. Either match picks the server's
                // entry, whose id is the one sent later as the package.
                var pkg = active == null ? null : packages.FirstOrDefault(p =>
                    p["id"]?.Value<int>() == active.id || p["name"]?.ToString() == active.name);
                if (pkg != null)
                {
                    packageId = pkg["id"]?.Value<int>();
                    txtPackage.Text = pkg["display_name"]?.ToString() ?? txtPackage.Text;
                    // Each exam option takes its label from fullname, or from exam_name if
                    // fullname is missing. A missing id becomes 0.
                    var exams = (pkg["exam_contents"] as JArray)?.OfType<JObject>().Select(b =>
                        new LabeledOption<int>
                        {
                            label = b["fullname"]?.ToString() ?? b["exam_name"]?.ToString(),
                            value = b["id"]?.Value<int>() ?? 0
                        }).ToList() ?? new List<LabeledOption<int>>();
                    cbExamBody.ItemsSource = exams;
                    if (exams.Count > 0)
                    {
                        // Selecting the first body raises ExamBody_SelectionChanged, which loads
                        // that body's courses without any other user action.
                        cbExamBody.SelectedIndex = 0;
                    }
                }
                else
                {
                    showError("The current package is unavailable for events.");
                }
                return;
            }
            catch (Exception error)
            {
                showError(error.Message);
            }
            finally
            {
                asyncState.Visibility = Visibility.Collapsed;
                // Content is shown even after a failure, so the error panel and the inputs stay
                // reachable.
                content.Visibility = Visibility.Visible;
                setBusy(false);
            }
        }

        private async void ExamBody_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var body = cbExamBody.SelectedItem as LabeledOption<int>;
            // The old courses are dropped before the fetch, so a failed or empty fetch leaves
            // nothing selectable and Primary_Click then refuses step 1.
            courses = new List<CoursePick>();
            courseList.ItemsSource = null;
            if (body == null)
            {
                return;
            }
            setBusy(true);
            showError(null);

            try
            {
                var list = await service.courses(body.value);
                if (cbExamBody.SelectedItem != body)
                {
                    return;
                }
                courses = list.Select(CoursePick.fromJson).ToList();
                courseList.ItemsSource = courses;

                // The subject-count cap can never exceed how many subjects
                // exist. Keep the limit dropdown within the available pool
                // and re-fit it.
                if (courses.Count > 0)
                {
                    // Example: 7 courses give a list of 1..7 and keep a pick of 4, while 40
                    // courses are capped at 30 choices.
                    int max = Math.Max(1, Math.Min(courses.Count, 30));
                    fillSubjectLimit(max, studentSubjectLimit);
                }
            }
            catch (Exception error)
            {
                showError(error.Message);
            }
            finally
            {
                setBusy(false);
            }
        }

        // Validates the event-details step before moving on.
        private bool validateDetails()
        {
            if (!packageId.HasValue)
            {
                showError("The current package is unavailable.");
                return false;
            }
            if (cbExamBody.SelectedItem == null)
            {
                showError("Choose the exam body for this event.");
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtTitle.Text))
            {
                showError("Please enter a title for this event.");
                txtTitle.Focus();
                return false;
            }
            // The duration must parse as a whole number of at least 1. Text such as "1.5" or "0"
            // is rejected here, so the later int.Parse in create only sees text that already
            // passed.
            if (!int.TryParse(txtDuration.Text.Trim(), out int mins) || mins < 1)
            {
                showError("Enter a duration of at least one minute.");
                return false;
            }
            if (startsAt() == null)
            {
                showError("Choose the start date and time.");
                return false;
            }
            return true;
        }

        // Combines the calendar date and clock time into one local DateTime.
        private DateTime? startsAt()
        {
            if (dpStart.SelectedDate == null || tpStart.SelectedTime == null)
            {
                return null;
            }
            var time = tpStart.SelectedTime.Value;
            var day = dpStart.SelectedDate.Value.Date;
            // Seconds are dropped. Example: a picked time of 14:37:52 gives the chosen day at
            // 14:37:00.
            return day.AddHours(time.Hour).AddMinutes(time.Minute);
        }

        // Switches between the two setup steps.
        private void showStep(int value)
        {
            step = value;
            stepDetails.Visibility = step == 0 ? Visibility.Visible : Visibility.Collapsed;
            stepSubjects.Visibility = step == 1 ? Visibility.Visible : Visibility.Collapsed;
            btnBack.Visibility = step == 1 ? Visibility.Visible : Visibility.Collapsed;
            pageHeader.Title = step == 0 ? "Create an event" : "Choose subjects";
            pageHeader.Subtitle = $"STEP {step + 1} OF 2";
            tbPrimary.Text = step == 0 ? "Continue to event subjects" : "Create Event";
            primaryIcon.Kind = step == 0 ? MaterialDesignThemes.Wpf.PackIconKind.ArrowRight
                                         : MaterialDesignThemes.Wpf.PackIconKind.Send;
            // The hint is rebuilt on every step change, so it shows the limit chosen on step 0.
            tbSubjectHint.Text = $"Students choose {studentSubjectLimit} from this list.";
            content.ScrollToTop();
        }

        // "Back" returns to the event-details step.
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            showError(null);
            showStep(0);
        }

        // Primary button — continues from step 0, then creates the event on step 1.
        private async void Primary_Click(object sender, RoutedEventArgs e)
        {
            if (step == 0)
            {
                if (!validateDetails())
                {
                    return;
                }
                // Courses load asynchronously after the exam body changes. An empty list means the
                // fetch has not finished, failed, or returned nothing.
                if (courses.Count == 0)
                {
                    showError("There are no available subjects for this exam body yet.");
                    return;
                }
                showError(null);
                showStep(1);
                return;
            }
            await create();
        }

        // ── Create ──
        private async Task create()
        {
            // The details are checked again because the user may have gone Back and edited them.
            // On failure the view jumps to step 0, where the offending field is.
            if (!validateDetails())
            {
                showStep(0);
                return;
            }
            var picked = courses.Where(c => c.isSelected).ToList();
            // Students pick studentSubjectLimit subjects from the ticked ones, so the pool must be
            // at least that large. Example: a limit of 4 with 3 ticked is refused.
            if (picked.Count < studentSubjectLimit)
            {
                showError($"Add at least {studentSubjectLimit} subjects for students to choose from.");
                return;
            }
            if (picked.Any(c => c.selectedSession == null))
            {
                showError("Choose a question session for every selected subject.");
                return;
            }

            saving = true;
            // Disabled before the await so a second click cannot send another create while this
            // one runs.
            btnPrimary.IsEnabled = false;
            tbPrimary.Text = "Creating event…";
            showError(null);
            try
            {
                var payload = new Dictionary<string, object>
                {
                    { "request_key", requestKey },
                    { "package_id", packageId.Value },
                    { "title", txtTitle.Text.Trim() },
                    { "description", txtDescription.Text.Trim() },
                    { "duration", int.Parse(txtDuration.Text.Trim()) },
                    { "starts_at", startsAt().Value.ToUniversalTime().ToString("o") },
                    { "num_of_subjects", studentSubjectLimit },
                    { "exam_content_id", ((LabeledOption<int>)cbExamBody.SelectedItem).value },
                    { "show_result", tgShowResult.IsChecked ?? false },
                    {
                        "courses",
                        picked.Select(c => new Dictionary<string, object>
                        {
                            { "course_session_id", c.selectedSession.value },
                            { "num_of_questions", c.selectedCount?.value },
                            { "topics", c.topics.Where(t => t.selected).Select(t => t.id).ToList() }
                        }).ToList()
                    }
                };
                var created = await service.createEvent(payload);

                var nav = AppNavigationService.getInstance();
                // The server's response becomes the EventCreatedPage model, passed through the
                // navigation service's replaceSelf.
                nav?.replaceSelf(() => nav.navigateTo(new EventCreatedPage(created), false));
            }
            catch (Exception error)
            {
                showError(error.Message);
            }
            finally
            {
                saving = false;
                // The button stays disabled if a course fetch is still loading.
                btnPrimary.IsEnabled = !loading;
                tbPrimary.Text = "Create Event";
            }
        }
    }
}
