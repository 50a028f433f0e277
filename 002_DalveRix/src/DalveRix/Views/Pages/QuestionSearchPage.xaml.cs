/*
 * Keyword search over installed content. On first load the subject filter is filled on a
 * background thread. Each text change restarts a 450 ms DispatcherTimer, so the search service
 * runs only after typing pauses, while a change to either filter searches at once. Searches run
 * off the UI thread, and their results or errors are shown only if the query still equals
 * currentQuery, which the text handler updates on every change. The status area and the results
 * list share one region: showState hides the list, and a successful non-empty search hides the
 * state control again. Choosing a result opens a question preview or a study-notes view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DalveRix.Model.Exam;
using DalveRix.UserControls.Shared;
using DalveRix.Util;
using MireLio.Model;
using MireLio.Model.Search;
using MireLio.Util;
using MireLio.Util.Search;

namespace DalveRix.Views.Pages
{
    public partial class QuestionSearchPage : Page
    {
        private readonly string activeContent;
        private readonly QuestionSearchService searchService;
        private readonly DispatcherTimer debounce;
        /// <summary>
        /// Holds the trimmed box text from the latest change; runSearch compares its own query with
        /// it after awaiting, so that stale results are dropped.
        /// </summary>
        private string currentQuery = "";
        /// <summary>
        /// Counts started searches; a search whose number is no longer the latest drops its results.
        /// </summary>
        private int searchGeneration;

        public QuestionSearchPage(string activeContent)
        {
            this.activeContent = activeContent;
            searchService = new QuestionSearchService(activeContent);
            InitializeComponent();
            pageHeader.Title = "Search Questions";
            pageHeader.Subtitle = activeContent;
            debounce = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(450) };
            debounce.Tick += debounce_Tick;
            Loaded += QuestionSearchPage_Loaded;
        }

        private async void QuestionSearchPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooking keeps a later Loaded, such as when the page is shown again, from refilling
            // the subjects and resetting the chosen filter.
            Loaded -= QuestionSearchPage_Loaded;
            await loadCourses();
            tbQuery.Focus();
        }

        private async Task loadCourses()
        {
            showState(AsyncStateType.Loading, "Preparing search");
            try
            {
                List<Course> courses = await Task.Run(() => searchService.listCourses());
                cbCourse.Items.Clear();
                // The id-0 entry means no subject filter; runSearch turns it into a null course.
                cbCourse.Items.Add(new Course { id = 0, course_code = "All subjects", course_title = "All subjects" });
                foreach (Course course in courses)
                {
                    cbCourse.Items.Add(course);
                }
                cbCourse.SelectedIndex = 0;
                showState(AsyncStateType.Empty, "Search installed content", "Search past questions or study materials by keyword.");
            }
            catch
            {
                // The retry call is not awaited; loadCourses catches its own failures and shows
                // them through this same state.
                showState(AsyncStateType.Error, "Unable to prepare search", "Subjects could not be loaded from this content package.", "Try again", () => { loadCourses(); });
            }
        }

        private void tbQuery_TextChanged(object sender, TextChangedEventArgs e)
        {
            currentQuery = (tbQuery.Text ?? "").Trim();
            // Stopping before starting again restarts the 450 ms wait on each keystroke, so keys
            // 200 ms apart fire nothing until 450 ms after the last one.
            debounce.Stop();
            // Fewer than two characters clears the list and shows the starting prompt without
            // searching.
            if (currentQuery.Length < 2)
            {
                lbResults.ItemsSource = null;
                tbStatus.Text = "";
                showState(AsyncStateType.Empty, "Search installed content", "Search past questions or study materials by keyword.");
                return;
            }
            tbStatus.Text = "Waiting for you to pause...";
            debounce.Start();
        }

        private async void debounce_Tick(object sender, EventArgs e)
        {
            // Stopping makes each pause fire only one search.
            debounce.Stop();
            await runSearch(currentQuery);
        }

        private async Task runSearch(string query)
        {
            // Filter changes and the retry action call in directly, so the two-character rule is
            // checked again here.
            if (query.Length < 2)
            {
                return;
            }
            string requestedQuery = query;
            int generation = ++searchGeneration;
            tbStatus.Text = "Fetching results...";
            showState(AsyncStateType.Loading, "Searching", compact: true);
            try
            {
                ComboBoxItem selectedType = cbContentType.SelectedItem as ComboBoxItem;
                // Only the "StudyMaterials" tag selects study materials; any other tag or no
                // selection searches questions.
                QuestionSearchContentType type = selectedType?.Tag?.ToString() == "StudyMaterials"
                    ? QuestionSearchContentType.StudyMaterials
                    : QuestionSearchContentType.Questions;
                Course selectedCourse = cbCourse.SelectedItem as Course;
                if (selectedCourse?.id == 0)
                {
                    selectedCourse = null;
                }
                List<QuestionSearchResult> results = await Task.Run(() => searchService.search(requestedQuery, type, selectedCourse, 60));
                // If the box changed or a newer search started while this search ran, these results
                // are thrown away and the newer search fills the list.
                if (requestedQuery != currentQuery || generation != searchGeneration)
                {
                    return;
                }
                lbResults.ItemsSource = results;
                tbStatus.Text = string.Format("{0} result{1}", results.Count, results.Count == 1 ? "" : "s");
                if (results.Count == 0)
                {
                    showState(AsyncStateType.Empty, "No matching content found");
                }
                else
                {
                    asyncState.Visibility = Visibility.Collapsed;
                    lbResults.Visibility = Visibility.Visible;
                }
            }
            catch
            {
                // A failure from an outdated query is hidden for the same reason, so it cannot
                // overwrite a newer search's display.
                if (requestedQuery != currentQuery || generation != searchGeneration)
                {
                    return;
                }
                tbStatus.Text = "";
                // Retry searches whatever the box holds when clicked, which may differ from the
                // query that failed.
                showState(AsyncStateType.Error, "Unable to search", "Search could not be completed. Your query has been preserved.", "Try again", () => { runSearch(currentQuery); });
            }
        }

        private void filter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Filter selections made before the page has loaded, or while the query is too short,
            // start no search.
            if (!IsLoaded || currentQuery.Length < 2)
            {
                return;
            }
            debounce.Stop();
            // Searches straight away, and the timer is stopped above so the same text is not
            // searched twice; the task is not awaited, and runSearch handles its own errors.
            runSearch(currentQuery);
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing raises TextChanged, which resets the list and status through the
            // under-two-characters path.
            tbQuery.Clear();
        }

        private void lbResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            QuestionSearchResult result = lbResults.SelectedItem as QuestionSearchResult;
            if (result == null)
            {
                return;
            }
            // Clearing the selection lets the same item be opened again later; the
            // SelectionChanged this raises sees no item and returns early.
            lbResults.SelectedItem = null;
            if (result.isQuestion)
            {
                AppNavigationService.getInstance()?.navigateTo(new SearchQuestionPreviewPage(result), false);
            }
            else
            {
                // A study-material result opens as a one-item subject collection built from its
                // topic.
                System.Collections.ObjectModel.ObservableCollection<SummarySubject> subject = new System.Collections.ObjectModel.ObservableCollection<SummarySubject>
                {
                    new SummarySubject { id = result.topic.id, title = result.topic.title, content = result.topic.content, data = result.topic }
                };
                AppNavigationService.getInstance()?.navigateTo(new DalveRix.Views.Summary.SummarySubjectDisplayFrame(subject, result.topic.title, "", null), false);
            }
        }

        /// <summary>
        /// Every state change hides the results list first; only the success branch of runSearch
        /// shows it again.
        /// </summary>
        private void showState(AsyncStateType type, string title, string description = null, string actionLabel = null, System.Action action = null, bool compact = false)
        {
            lbResults.Visibility = Visibility.Collapsed;
            asyncState.Visibility = Visibility.Visible;
            asyncState.show(type, title, description, actionLabel, action, compact);
        }
    }
}
