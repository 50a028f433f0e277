/*
 * Lets the user filter a department list by typed text, pick one and an institution type, then
 * fetch the institutions offering that department with their cut-off marks. The search and results
 * panels share one grid row, and Continue hides the first and shows the second. selectedDepartment
 * follows the list selection, and Continue is enabled only while it is set. Offerings become
 * display rows whose cut-off line appears only when a mark exists.
 */
using DalveRix.UserControls.Shared;
using MireLio.Model.GC;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class SchoolFinderDialog : Page
    {
        /// <summary>
        /// The full list is kept so that each filter starts from every department, not from the
        /// previous filter's result.
        /// </summary>
        private readonly List<Department> allDepartments;
        private Department selectedDepartment;

        public SchoolFinderDialog()
        {
            InitializeComponent();
            pageHeader.Title = "School Finder";

            allDepartments = GcContentService.allDepartments();
            lbDepartments.ItemsSource = allDepartments;
        }

        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Matching ignores case and surrounding spaces and tests for a substring; for example,
            // "  Med " becomes "med" and matches a name containing "medicine".
            var term = tbSearch.Text?.Trim().ToLowerInvariant() ?? "";
            lbDepartments.ItemsSource = string.IsNullOrEmpty(term)
                ? allDepartments
                : allDepartments.ConvertAll(d => d).FindAll(d => d.name != null && d.name.ToLowerInvariant().Contains(term));
        }

        private void lbDepartments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedDepartment = lbDepartments.SelectedItem as Department;
            btnContinue.IsEnabled = selectedDepartment != null;
        }

        private async void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            if (selectedDepartment == null) return;

            // The Tag string of the chosen type item is sent as the category; the combo box starts
            // on its first item.
            var category = (string)((ComboBoxItem)cbCategory.SelectedItem).Tag;

            btnContinue.IsEnabled = false;
            btnContinue.Content = "Loading...";
            // The button reads "Loading..." only while this request is pending and is restored
            // before results or errors are shown.
            var result = await GcApiService.institutesOffering(selectedDepartment.id, category);
            var offerings = result.offerings;
            btnContinue.IsEnabled = true;
            btnContinue.Content = "Continue";

            panelSearch.Visibility = Visibility.Collapsed;
            panelResults.Visibility = Visibility.Visible;
            tbResultsTitle.Text = "Institutions offering " + selectedDepartment.name;

            var items = new List<ResultItem>();
            foreach (var o in offerings)
            {
                items.Add(new ResultItem
                {
                    tertiary_institution = o.tertiary_institution,
                    cutOffText = o.cut_off_mark != null ? $"Cut-off: {o.cut_off_mark}" : "",
                    cutOffVisibility = o.cut_off_mark != null ? Visibility.Visible : Visibility.Collapsed
                });
            }

            lbResults.ItemsSource = items;
            lbResults.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            asyncState.Visibility = items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

            if (!result.isSuccessful)
            {
                asyncState.show(UserControls.Shared.AsyncStateType.Error,
                    "Unable to load institutions", "Check your connection and try again.",
                    null, () => btnContinue_Click(btnContinue, new RoutedEventArgs()), false);
            }
            else if (items.Count == 0)
            {
                asyncState.show(UserControls.Shared.AsyncStateType.Empty, null,
                    "No institutions found offering this department for the selected type.");
            }
        }

        private class ResultItem
        {
            public TertiaryInstitution tertiary_institution { get; set; }
            public string cutOffText { get; set; }
            public Visibility cutOffVisibility { get; set; }
        }
    }
}
