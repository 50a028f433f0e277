/*
 * Page listing saved exam results as a ResultRow per result, with a shared state control for
 * loading, empty and error. The default constructor reads results for the active user from
 * ExamResultRepository and renders them. The list constructor first does that load through this(),
 * then renders the given list in its place. Messages that rows raise bubble up to this page and
 * appear in a banner above the list.
 */
using DalveRix.Model.Exam;
using DalveRix.Util.DB;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.UserControls.Result
{
    public partial class ResultHistory : Page
    {
        public List<ExamResult> examResults { get; private set; }

        public ResultHistory()
        {
            InitializeComponent();
            pageHeader.Title = "Saved Results";
            pageHeader.Subtitle = "Review previous exams and continue improving";
            // Catches StatusRequested bubbling up from any ResultRow in the list, since rows have
            // no banner of their own. The cast gives AddHandler the delegate type the event was
            // registered with.
            AddHandler(ResultRow.StatusRequestedEvent, (EventHandler<StatusRequestedEventArgs>)onRowStatus);
            loadResults();
        }

        private void onRowStatus(object sender, StatusRequestedEventArgs e)
        {
            tbStatus.Text = e.Message;
            statusBanner.Visibility = Visibility.Visible;
        }

        public ResultHistory(List<ExamResult> examResults) : this()
        {
            render(examResults);
        }

        private void loadResults()
        {
            // The state control and the scroll viewer share grid row 2, so only one of them is
            // made visible at a time.
            stateControl.Visibility = Visibility.Visible;
            resultsScroll.Visibility = Visibility.Collapsed;
            stateControl.show(Shared.AsyncStateType.Loading, "Loading saved results");
            try
            {
                render(ExamResultRepository.allForActiveUser());
            }
            catch (Exception)
            {
                // On any read failure the error state offers a Try again button that calls
                // loadResults again, which shows Loading and retries.
                stateControl.show(Shared.AsyncStateType.Error, "Unable to load saved results", "The saved-results database could not be read. Try again.", "Try again", loadResults);
            }
        }

        private void render(List<ExamResult> results)
        {
            // Null is treated as an empty list, so examResults is never null after render.
            examResults = results ?? new List<ExamResult>();
            if (examResults.Count == 0)
            {
                resultsScroll.Visibility = Visibility.Collapsed;
                stateControl.Visibility = Visibility.Visible;
                stateControl.show(Shared.AsyncStateType.Empty, "No saved results yet", "Completed exams will appear here so you can review your progress.");
            }
            else
            {
                // The ItemTemplate builds one ResultRow per item and binds the item to its
                // myExamResult property.
                resultsList.ItemsSource = examResults;
                stateControl.Visibility = Visibility.Collapsed;
                resultsScroll.Visibility = Visibility.Visible;
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e) { loadResults(); }
    }
}
