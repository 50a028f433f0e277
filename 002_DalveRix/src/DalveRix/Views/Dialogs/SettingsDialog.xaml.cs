/*
 * Edits the active user's practice reminders: an enable flag and a list of times per weekday,
 * keyed 0 for Sunday through 6 for Saturday. The page works on a copy of the stored weekday lists.
 * Add time puts the chosen hour and minute on every day or on the toggled days, each time chip
 * removes its own entry, and every change redraws the whole weekday list. Save requires at least
 * one time when reminders are enabled, then writes the edited lists together with the stored
 * firing bookkeeping; Cancel only navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MireLio.Util;
using MireLio.Util.Notifications;

namespace DalveRix.Views.Dialogs
{
	public partial class SettingsDialog : System.Windows.Controls.Page
	{
		private static readonly string[] DAY_NAMES = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };

		private Dictionary<int, List<TimeSpan>> weekdayReminders;
		private Button[] dayToggleButtons;
		/// <summary>
		/// Day indices 0 to 6 picked on the toggle row; they are read only while allDaysSelected is
		/// false.
		/// </summary>
		private HashSet<int> selectedDays = new HashSet<int>();
		/// <summary>
		/// "All" and an empty selection are kept equivalent: toggling off the last single day turns
		/// All back on.
		/// </summary>
		private bool allDaysSelected = true; // default on settings-page open: All is active and nothing else is

		public SettingsDialog()
		{
			InitializeComponent();
			// Populate time-picker dropdowns
			for (int h = 0; h < 24; h++) cbHour.Items.Add(h.ToString("D2"));
			// Minutes come in 5-minute steps from 00 to 55, so only those times can be added.
			for (int m = 0; m < 60; m += 5) cbMinute.Items.Add(m.ToString("D2"));
			// Defaults for the Add flow
			cbHour.SelectedItem = "18";
			// Items are stored as "D2" strings, so the defaults must use the same form, e.g. "18"
			// and "00".
			cbMinute.SelectedItem = "00";
			dayToggleButtons = new Button[] { tbSun, tbMon, tbTue, tbWed, tbThu, tbFri, tbSat };
			updateDayButtonVisuals();
			// Load and display current settings
			MireLio.Model.PracticeReminderSettings settings = PracticeReminderSettingsService.getForActiveUser();
			cbEnabled.IsChecked = settings.enabled;
			// Each day's list is copied, so edits on this page don't touch the loaded settings
			// object before Save.
			weekdayReminders = settings.weekdayReminders.ToDictionary(kv => kv.Key, kv => new List<TimeSpan>(kv.Value));
			renderWeekdayList();
		}

		private void dayToggle_Click(object sender, RoutedEventArgs e)
		{
			Button tb = (Button)sender;
			if (tb == tbAll)
			{
				allDaysSelected = true;
				selectedDays.Clear();
			}
			else
			{
				int day = Int32.Parse((string)tb.Tag);
				// HashSet.Add returns false for a day already present, which turns the click into
				// a toggle: clicking Mon twice adds 1 and then removes it.
				if (!selectedDays.Add(day)) selectedDays.Remove(day);
				allDaysSelected = selectedDays.Count == 0;
			}
			updateDayButtonVisuals();
		}

		private void updateDayButtonVisuals()
		{
			setDayButtonSelected(tbAll, allDaysSelected);
			// A day button is highlighted only when All is off and its Tag index is in the
			// selection.
			foreach (Button day in dayToggleButtons) setDayButtonSelected(day, !allDaysSelected && selectedDays.Contains(Int32.Parse((string)day.Tag)));
		}

		private void setDayButtonSelected(Button btn, bool selected)
		{
			if (selected)
			{
				btn.Background = (Brush)FindResource("PrimaryHueMidBrush");
				btn.Foreground = (Brush)FindResource("PrimaryHueMidForegroundBrush");
			}
			else
			{
				btn.ClearValue(BackgroundProperty);
				btn.ClearValue(ForegroundProperty);
			}
		}

		private void btnAddTime_Click(object sender, RoutedEventArgs e)
		{
			if (cbHour.SelectedItem == null || cbMinute.SelectedItem == null) return;
			TimeSpan time = new TimeSpan(Int32.Parse((string)cbHour.SelectedItem), Int32.Parse((string)cbMinute.SelectedItem), 0);
			// "All" toggle targets every day; otherwise add the same time once per selected day
			IEnumerable<int> targetDays = allDaysSelected ? Enumerable.Range(0, 7) : selectedDays.AsEnumerable();
			bool added = false;
			foreach (int day in targetDays)
			{
				// A day with no entry yet gets a new list, stored in the dictionary before the
				// time is added.
				if (!weekdayReminders.TryGetValue(day, out List<TimeSpan> times))
				{
					times = new List<TimeSpan>();
					weekdayReminders[day] = times;
				}
				// Duplicates are skipped per day. For example, adding 18:00 with All selected when
				// Mon already has it fills the other six days and still counts as added. Sorting
				// keeps each day's chips in time order.
				if (!times.Contains(time))
				{
					times.Add(time);
					times.Sort();
					added = true;
				}
			}
			// The message appears only when every target day already had the time.
			if (!added)
			{
				showStatus("That time is already set for the selected day(s)");
				return;
			}
			renderWeekdayList();
		}

		private void removeTime_Click(int day, TimeSpan time)
		{
			if (weekdayReminders.TryGetValue(day, out List<TimeSpan> times)) times.Remove(time);
			renderWeekdayList();
		}

		private void renderWeekdayList()
		{
			weekdayListPanel.Children.Clear();
			// Days whose list is null count as zero.
			int totalCount = weekdayReminders.Values.Sum(times => times?.Count ?? 0);
			tbReminderSummary.Text = totalCount + " weekly reminder time" + (totalCount == 1 ? "" : "s") + " configured";
			for (int day = 0; day < 7; day++)
			{
				Grid row = new Grid { Margin = new Thickness(0, 0, 0, 10) };
				row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(85) });
				row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				TextBlock dayLabel = new TextBlock { Text = DAY_NAMES[day], FontWeight = FontWeights.DemiBold, VerticalAlignment = VerticalAlignment.Center };
				Grid.SetColumn(dayLabel, 0);
				row.Children.Add(dayLabel);
				WrapPanel timePanel = new WrapPanel();
				weekdayReminders.TryGetValue(day, out List<TimeSpan> times);
				if (times == null || times.Count == 0)
				{
					timePanel.Children.Add(new TextBlock { Text = "No reminders", Foreground = (Brush)FindResource("OnSurfaceVariantBrush"), VerticalAlignment = VerticalAlignment.Center, FontStyle = FontStyles.Italic });
				}
				else
				{
					foreach (TimeSpan time in times)
					{
						// Formats as two-digit hours and minutes, e.g. 18:00 for eighteen hours.
						string timeStr = time.ToString("hh\\:mm");
						string dayStr = DAY_NAMES[day];
						Button removeBtn = new Button
						{
							Content = timeStr + "  ✕",
							Margin = new Thickness(0, 0, 8, 0),
							Padding = new Thickness(10, 4, 10, 4),
							Style = (Style)FindResource("MaterialDesignOutlinedButton"),
							ToolTip = "Remove " + timeStr + " reminder on " + dayStr
						};
						System.Windows.Automation.AutomationProperties.SetName(removeBtn, "Remove " + timeStr + " reminder on " + dayStr);
						// The loop values are copied into locals so each handler removes its own
						// day and time.
						TimeSpan capturedTime = time;
						int capturedDay = day;
						removeBtn.Click += (s, e) => removeTime_Click(capturedDay, capturedTime);
						timePanel.Children.Add(removeBtn);
					}
				}
				Grid.SetColumn(timePanel, 1);
				row.Children.Add(timePanel);
				weekdayListPanel.Children.Add(row);
			}
		}

		private void showStatus(string message)
		{
			tbStatus.Text = message;
			statusBanner.Visibility = Visibility.Visible;
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			// Save is blocked only when reminders are enabled with no times; saving disabled with
			// empty lists is allowed.
			bool hasReminders = weekdayReminders.Values.Any(times => times != null && times.Count > 0);
			if (cbEnabled.IsChecked == true && !hasReminders)
			{
				showStatus("Please add at least one reminder time");
				return;
			}
			// Fetched again so the firing-state fields carry over unchanged and only enabled and
			// weekdayReminders take new values.
			MireLio.Model.PracticeReminderSettings existing = PracticeReminderSettingsService.getForActiveUser();
			PracticeReminderSettingsService.saveForActiveUser(new MireLio.Model.PracticeReminderSettings
			{
				enabled = cbEnabled.IsChecked == true,
				weekdayReminders = weekdayReminders,
				lastFiredDate = existing.lastFiredDate,
				firedTimesToday = existing.firedTimesToday,
				lastWeeklyReportShownDate = existing.lastWeeklyReportShownDate
			});
			AppNavigationService.getInstance()?.goBack();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			AppNavigationService.getInstance()?.goBack();
		}
	}
}
