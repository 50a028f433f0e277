/*
 * Edit form for an online event: the constructor fills the fields from the event JSON, and
 * Save_Click validates them, sends all five editable fields to the service and goes back on
 * success. The saving flag and the disabled button stop a second save while one is running, and
 * errors appear in the inline error text rather than a toast.
 */
using DalveRix.UserControls.Shared;
using MireLio.Util;
using MireLio.Util.OnlineEvents;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Pages.OnlineEvents
{
    public partial class EventEditPage : Page
    {
        private readonly OnlineEventService service;
        private readonly JObject ev;
        private bool saving;

        public EventEditPage(OnlineEventService service, JObject ev)
        {
            this.service = service;
            this.ev = ev;
            InitializeComponent();

            txtTitle.Text = ev["title"]?.ToString();
            txtDescription.Text = ev["description"]?.ToString();
            txtDuration.Text = ev["duration"]?.ToString();
            // A missing or unparseable start defaults to this time tomorrow, and a UTC value is
            // shown in local time.
            if (!DateTime.TryParse(ev["starts_at"]?.ToString(), out DateTime start)) start = DateTime.Now.AddDays(1);
            if (start.Kind == DateTimeKind.Utc) start = start.ToLocalTime();
            // The calendar offers no days before today.
            dpStart.DisplayDateStart = DateTime.Today;
            dpStart.SelectedDate = start.Date;
            tpStart.SelectedTime = start;
            tgShowResult.IsChecked = ev["show_result"]?.Type == JTokenType.Boolean && (bool)ev["show_result"] || ev["show_result"]?.ToString() == "1";
        }

        private void showError(string message)
        {
            tbError.Text = message;
            tbError.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            if (saving) return;
            if (string.IsNullOrWhiteSpace(txtTitle.Text)) { showError("Please enter a title for this event."); txtTitle.Focus(); return; }
            // Duration must be a whole number of at least 1 after trimming, so "0", "-5" or "1.5"
            // are rejected.
            if (!int.TryParse(txtDuration.Text.Trim(), out int duration) || duration < 1) { showError("Enter a duration of at least one minute."); return; }
            if (!dpStart.SelectedDate.HasValue || !tpStart.SelectedTime.HasValue) { showError("Choose the start date and time."); return; }
            DateTime time = tpStart.SelectedTime.Value;
            // Only hour and minute come from the time picker: a picked 14:30 adds 14 hours and 30
            // minutes to the chosen date's midnight, dropping seconds.
            DateTime local = dpStart.SelectedDate.Value.Date.AddHours(time.Hour).AddMinutes(time.Minute);
            saving = true; btnSave.IsEnabled = false; tbSave.Text = "Saving changes…"; showError(null);
            try
            {
                // starts_at is sent as UTC in round-trip ISO 8601 form, and a missing id is sent
                // as 0.
                await service.updateEvent(ev["id"]?.Value<int>() ?? 0, new System.Collections.Generic.Dictionary<string, object>
                {
                    { "title", txtTitle.Text.Trim() },
                    { "description", txtDescription.Text.Trim() },
                    { "duration", duration },
                    { "starts_at", local.ToUniversalTime().ToString("o") },
                    { "show_result", tgShowResult.IsChecked == true }
                });
                // Returning to the details page fires its Loaded handler, which reloads the event.
                AppNavigationService.getInstance()?.goBack();
            }
            catch (Exception ex) { showError(ex.Message); }
            finally { saving = false; btnSave.IsEnabled = true; tbSave.Text = "Save changes"; }
        }
    }
}
