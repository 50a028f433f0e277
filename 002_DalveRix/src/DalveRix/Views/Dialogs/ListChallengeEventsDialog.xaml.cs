/*
 * Loads the challenge events and shows them as a list, or shows the shared loading, error or empty
 * state when there is nothing to list. Each event is wrapped in a list item whose status is worked
 * out against the server time returned with the result, and the item's display text is derived
 * from that status. Picking an item acts on the same status: live events open the course-selection
 * dialog, ended ones navigate to the leaderboard, and any other status shows a banner message. The
 * constructor starts the first load, and Refresh runs it again.
 */
using MireLio.Model;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class ListChallengeEventsDialog : Page
    {
        public ListChallengeEventsDialog()
        {
            InitializeComponent();
            pageHeader.Title = "Challenge Events";
            // load is started but not awaited, so the constructor returns while the fetch is still
            // running; the Loading state set at the top of load is what the user sees meanwhile.
            load();
        }

        /// <summary>
        /// Refresh stays disabled from here until the list and state panel are rebuilt, which keeps
        /// a second click from starting an overlapping load.
        /// </summary>
        private async Task load()
        {
            btnRefresh.IsEnabled = false;
            lbEvents.Visibility = Visibility.Collapsed;
            asyncState.Visibility = Visibility.Visible;
            asyncState.show(UserControls.Shared.AsyncStateType.Loading);

            var result = await ChallengeEventService.listEvents();

            // Items are built from the events the result carries before isSuccessful is checked
            // below.
            var items = new List<EventListItem>();
            foreach (var evt in result.events)
            {
                items.Add(new EventListItem
                {
                    eventObj = evt,
                    status = evt.getStatusByTime(result.serverNow)
                });
            }

            lbEvents.ItemsSource = items;
            // The list and the state panel are shown one at a time: one or more items show the
            // list, zero items show the panel with the error or empty message set next.
            lbEvents.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            asyncState.Visibility = items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

            if (!result.isSuccessful)
            {
                // The retry callback reruns the whole load, so the list and its statuses are
                // rebuilt from a fresh server time.
                asyncState.show(UserControls.Shared.AsyncStateType.Error,
                    "Unable to load challenges", "Check your connection and try again.",
                    null, () => load(), false);
            }
            else if (items.Count == 0)
            {
                asyncState.show(UserControls.Shared.AsyncStateType.Empty, null, "No challenge events found.");
            }

            btnRefresh.IsEnabled = true;
        }

        private async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await load();
        }

        private void lbEvents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = lbEvents.SelectedItem as EventListItem;
            // Clearing the selection lets the same event be picked again; it also raises
            // SelectionChanged once more with no selected item, which the null check turns into a
            // no-op.
            lbEvents.SelectedIndex = -1;
            if (item == null) return;

            openEvent(item);
        }

        private void openEvent(EventListItem item)
        {
            // Status is the string returned by getStatusByTime; anything other than "active" or
            // "ended", including null, falls through to the not-yet-open message.
            switch (item.status)
            {
                case "active":
                    Helpers.ShowOwnedDialog(new SelectEventCoursesDialog(item.eventObj, true));
                    break;
                case "ended":
                    var nav = AppNavigationService.getInstance();
                    // Without a navigation service instance, picking an ended event does nothing.
                    if (nav == null) return;
                    nav.navigateTo(new ChallengeLeaderboardDialog(item.eventObj));
                    break;
                default:
                    showStatus("This event has not been activated yet.");
                    break;
            }
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Binding wrapper for the item template; title, dates and subject count read through to
        /// the wrapped event on each access.
        /// </summary>
        private class EventListItem
        {
            public Event eventObj { get; set; }
            public string title { get { return eventObj.title; } }
            public int duration { get { return eventObj.duration; } }
            public string status { get; set; }

            public string startDate
            {
                get
                {
                    // An unparsable or null starts_at gives null, so the date line is left empty;
                    // a parsed value shows day, short month name, year and 12-hour time with an
                    // AM/PM marker.
                    if (DateTime.TryParse(eventObj.starts_at, out var dt))
                        return dt.ToString("dd MMM yyyy, h:mm tt");
                    return null;
                }
            }

            public string subjectSummary
            {
                // One subject reads "1 subject"; zero or several take the plural, for example "0
                // subjects" or "3 subjects".
                get { return eventObj.num_of_subjects + (eventObj.num_of_subjects == 1 ? " subject" : " subjects"); }
            }

            public string actionText
            {
                get
                {
                    // Uses the same status mapping as openEvent, so the action text matches what
                    // picking the item does.
                    switch (status)
                    {
                        case "active": return "Start challenge";
                        case "ended": return "View leaderboard";
                        default: return "Not open yet";
                    }
                }
            }

            public string displayStatus
            {
                get
                {
                    switch (status)
                    {
                        case "active": return "Live now";
                        case "ended": return "Completed";
                        default: return "Upcoming";
                    }
                }
            }
        }
    }
}
