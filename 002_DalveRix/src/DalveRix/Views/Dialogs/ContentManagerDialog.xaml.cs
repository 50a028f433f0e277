/*
 * Lists every course of the active content package with its download state, and lets the user
 * download, update or re-download one course, or update all outdated courses in turn. When the
 * page is built, and when "Check for updates" is clicked, it asks the sync service for a
 * reconciled package list and shows the loading text while waiting. It then rebuilds one
 * observable row per course, sorted by course code. Each download marks its row busy and pushes
 * percent progress onto the UI thread. On success it saves the whole package list, then refreshes
 * that row's texts and the "Update all" button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MireLio.Model.Content;
using MireLio.Util;
using MireLio.Util.Content;

namespace DalveRix.Views.Dialogs
{
	public partial class ContentManagerDialog : System.Windows.Controls.Page
	{
		/// <summary>
		/// Replaced on each load. refreshRows, updateUpdateAllVisibility and btnUpdateAll_Click all
		/// derive the active package from it, and downloadRow saves it whole after a successful
		/// download.
		/// </summary>
		private List<Package> packages = new List<Package>();
		private readonly System.Collections.ObjectModel.ObservableCollection<CourseRow> rows = new System.Collections.ObjectModel.ObservableCollection<CourseRow>();

		/// <summary>
		/// Row view model bound by the list template. statusText, progress, isBusy and buttonText
		/// raise change notifications, so updating a row in place redraws it without rebuilding the
		/// list.
		/// </summary>
		public class CourseRow : ObservableObject
		{
			public CourseStatus course { get; set; }
			public string title { get; set; }

			private string _statusText;
			public string statusText
			{
				get { return _statusText; }
				set { SetProperty(ref _statusText, value); }
			}

			private int _progress;
			public int progress
			{
				get { return _progress; }
				set { SetProperty(ref _progress, value); }
			}

			private bool _isBusy;
			public bool isBusy
			{
				get { return _isBusy; }
				// isNotBusy and progressVisibility are computed from isBusy, so they are announced
				// only when SetProperty reports that the value actually changed.
				set { if (SetProperty(ref _isBusy, value)) { NotifyPropertyChanged("isNotBusy"); NotifyPropertyChanged("progressVisibility"); } }
			}

			public bool isNotBusy => !isBusy;
			public System.Windows.Visibility progressVisibility => isBusy ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

			private string _buttonText;
			public string buttonText
			{
				get { return _buttonText; }
				set { SetProperty(ref _buttonText, value); }
			}
		}

		public ContentManagerDialog()
		{
			InitializeComponent();
			lbCourses.ItemsSource = rows;
			// Not awaited, so the constructor returns while the fetch runs and the list stays
			// empty until refreshRows fills it.
			loadAsync();
		}

		private async System.Threading.Tasks.Task loadAsync()
		{
			setLoading(true);
			packages = await ContentSyncService.getInstance().fetchAndReconcile();
			refreshRows();
			setLoading(false);
		}

		private void refreshRows()
		{
			Package active = ContentSyncService.getInstance().getActivePackage(packages);
			List<CourseStatus> allCourses = ContentSyncService.getInstance().getAllCourses(active);
			// Every row is replaced, so progress or failure text left from an earlier download is
			// dropped on reload.
			rows.Clear();
			foreach (CourseStatus course in allCourses.OrderBy(c => c.course_code))
			{
				rows.Add(buildRow(course));
			}
			updateUpdateAllVisibility();
		}

		private CourseRow buildRow(CourseStatus course)
		{
			return new CourseRow
			{
				course = course,
				title = string.IsNullOrEmpty(course.course_title) ? course.course_code : course.course_title,
				statusText = buildStatusText(course),
				buttonText = buildButtonText(course),
			};
		}

		private string buildStatusText(CourseStatus course)
		{
			// The order of checks matters: a course that is not downloaded shows "Not downloaded"
			// even if needsUpgrade is also set.
			if (!course.downloaded) return "Not downloaded - " + course.fileSizeDisplay;
			if (course.needsUpgrade) return "Update available - " + course.fileSizeDisplay;
			return "Downloaded";
		}

		private string buildButtonText(CourseStatus course)
		{
			if (!course.downloaded) return "Download";
			if (course.needsUpgrade) return "Update";
			return "Re-download";
		}

		private void updateUpdateAllVisibility()
		{
			Package active = ContentSyncService.getInstance().getActivePackage(packages);
			List<CourseStatus> upgradable = ContentSyncService.getInstance().getCoursesNeedingUpgrade(active);
			btnUpdateAll.Visibility = upgradable.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
		}

		private void setLoading(bool loading)
		{
			tbLoading.Visibility = loading ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			btnCheckUpdates.IsEnabled = !loading;
		}

		private async void btnCheckUpdates_Click(object sender, RoutedEventArgs e)
		{
			await loadAsync();
		}

		private async void DownloadCourse_Click(object sender, RoutedEventArgs e)
		{
			// The button's Tag is bound to its whole row, which is how the click reaches the
			// course.
			CourseRow row = (CourseRow)((Button)sender).Tag;
			await downloadRow(row);
		}

		private async System.Threading.Tasks.Task downloadRow(CourseRow row)
		{
			row.isBusy = true;
			row.progress = 0;
			row.statusText = "Downloading...";
			bool success = await CourseContentDownloader.downloadAndExtract(row.course, percent =>
			{
				// Setting progress through the Dispatcher keeps the bound property changing on the
				// UI thread, whichever thread reports the percent.
				Dispatcher.Invoke(() => row.progress = percent);
			});
			row.isBusy = false;
			if (success)
			{
				// The full packages list is saved, not just this course; the status and button
				// texts are then rebuilt from the same course object.
				PackageService.getInstance().saveAll(packages);
				row.statusText = buildStatusText(row.course);
				row.buttonText = buildButtonText(row.course);
				updateUpdateAllVisibility();
			}
			else
			{
				// The button text is left as it was, so the user can retry with the same action.
				row.statusText = "Download failed - please check your internet connection and try again";
			}
		}

		private async void btnUpdateAll_Click(object sender, RoutedEventArgs e)
		{
			// Disabled for the whole run so a second click cannot start an overlapping pass;
			// courses download one after another because each call is awaited.
			btnUpdateAll.IsEnabled = false;
			Package active = ContentSyncService.getInstance().getActivePackage(packages);
			List<CourseStatus> upgradable = ContentSyncService.getInstance().getCoursesNeedingUpgrade(active);
			foreach (CourseStatus course in upgradable)
			{
				// Upgradable courses are matched to rows by id; a course with no row is skipped.
				CourseRow row = rows.FirstOrDefault(r => r.course.id == course.id);
				if (row != null) await downloadRow(row);
			}
			btnUpdateAll.IsEnabled = true;
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			AppNavigationService.getInstance()?.goBack();
		}
	}
}
