/*
 * Lets the user filter departments by name, pick one, and then view its faculty, description and
 * UTME and SSCE requirements. The list is fetched once and filtered locally. Continue swaps the
 * search panel for a loading state and fetches the full record by id. It then fills the detail
 * panel or shows an error state.
 */
using DalveRix;
using DalveRix.UserControls.Shared;
using MireLio.Model.GC;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class DepartmentGuidanceDialog : Page
    {
        /// <summary>
        /// Unfiltered source for every search. The list box shows either this list itself or a
        /// filtered copy of it.
        /// </summary>
        List<Department> allDepartments;
        Department selectedDepartment;

        public DepartmentGuidanceDialog()
        {
            InitializeComponent();
            pageHeader.Title = "Department Guidance";
            allDepartments = GcContentService.allDepartments();
            lbDepartments.ItemsSource = allDepartments;
        }

        private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both sides are lower-cased for a case-insensitive substring match, so " Eng "
            // becomes "eng" and matches "Civil Engineering". An empty term restores the full list.
            // Departments with a null name drop out of any filtered result.
            string term = tbSearch.Text?.Trim().ToLowerInvariant() ?? "";
            lbDepartments.ItemsSource = string.IsNullOrEmpty(term)
                ? allDepartments
                : allDepartments.Where(d => d.name != null && d.name.ToLowerInvariant().Contains(term)).ToList();
        }

        private void lbDepartments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedDepartment = lbDepartments.SelectedItem as Department;
            btnContinue.IsEnabled = selectedDepartment != null;
        }

        private async void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            if (selectedDepartment == null) return;
            btnContinue.IsEnabled = false;
            btnContinue.Content = "Loading...";
            asyncState.Visibility = Visibility.Visible;
            asyncState.show(AsyncStateType.Loading, "Loading department details");
            panelSearch.Visibility = Visibility.Collapsed;

            // The list entry only supplies the id; the faculty and requirements come from this
            // fetched record. On failure the search panel stays hidden, and the error callback
            // re-runs this handler for the same department.
            Department dept = await GcApiService.departmentDetails(selectedDepartment.id);
            btnContinue.IsEnabled = true;
            btnContinue.Content = "Continue";
            if (dept == null)
            {
                asyncState.show(AsyncStateType.Error, "Unable to load department details", "Check your connection and try again.", null,
                    () => btnContinue_Click(btnContinue, new RoutedEventArgs()));
                return;
            }
            asyncState.Visibility = Visibility.Collapsed;
            panelDetail.Visibility = Visibility.Visible;

            tbDeptName.Text = dept.name;
            tbFaculty.Text = dept.faculty?.name ?? "";
            tbDescription.Text = string.IsNullOrWhiteSpace(dept.description) ? "No description available." : dept.description;

            List<DepartmentCourseRequirement> reqs = dept.department_course_requirements ?? new List<DepartmentCourseRequirement>();
            // Requirements are split by an exact-case type match. Each shows the course title, or
            // the course code when the title is null; one with neither is dropped.
            icUtme.ItemsSource = reqs.Where(r => r.type == "UTME").Select(r => r.course?.course_title ?? r.course?.course_code).Where(t => t != null).ToList();
            icSsce.ItemsSource = reqs.Where(r => r.type == "SSCE").Select(r => r.course?.course_title ?? r.course?.course_code).Where(t => t != null).ToList();
        }
    }
}
