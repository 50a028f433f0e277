/*
 * Lists local user profiles for switching, editing, adding and deleting. When the GuidED flag is
 * set, it also shows and refreshes licence PINs for the active profile. Every change to the
 * profile set ends in refresh, which rebuilds the rows from the profile service and reloads the
 * PIN panel. Each row holds its UserProfile, and the row handlers read it back from the clicked
 * element's Tag.
 */
using MireLio.Model;
using MireLio.Util;
using MireLio.Util.Guided;
using MireLio.Util.Users;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class UserProfilesDialog : Page
    {
        /// <summary>
        /// Display model for one list row; canDelete and editVisibility control the per-row buttons
        /// in the XAML. When the GuidED flag is on, the edit button is hidden.
        /// </summary>
        public class Row
        {
            public UserProfile profile { get; set; }
            public string name { get; set; }
            public string subtitle { get; set; }
            public bool canDelete { get; set; }
            public Visibility editVisibility => KStrings.IS_RALTATRA ? Visibility.Collapsed : Visibility.Visible;
        }
        public UserProfilesDialog()
        {
            InitializeComponent();
            refresh();
        }

        private void refresh()
        {
            // The active id is read once, so every row's subtitle and delete flag are judged
            // against the same profile.
            string activeId = ActiveUserService.getInstance().activeLocalUserId;
            // The base profile and the active profile are never deletable; DeleteProfile_Click
            // repeats this check before deleting.
            ObservableCollection<Row> rows = new ObservableCollection<Row>(
                UserProfileService.getInstance().all().Select(p => new Row
                {
                    profile = p,
                    name = p.name,
                    subtitle = buildSubtitle(p, activeId),
                    canDelete = !p.isBaseUser && !p.localUserId.Equals(activeId)
                }));
            lbProfiles.ItemsSource = rows;
            refreshGuidedPinsPanel();
        }

        private void refreshGuidedPinsPanel()
        {
            // With the flag off, the panel is collapsed and no PINs are loaded.
            guidedPinsPanel.Visibility = KStrings.IS_RALTATRA
                ? Visibility.Visible : Visibility.Collapsed;
            if (!KStrings.IS_RALTATRA)
                return;

            UserProfile user = ActiveUserService.getInstance().getActiveProfile();
            // PINs are looked up by the active profile's email, which becomes null when there is
            // no active profile.
            List<GuidedLicensePin> pins = MireLio.Util.Guided.GuidedService
                .getGuidedLicensePins(user?.email);
            guidedPinList.ItemsSource = pins;
            tbNoPins.Visibility = pins.Count == 0
                ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void RefreshGuidedPins_Click(object sender, RoutedEventArgs e)
        {
            UserProfile user = ActiveUserService.getInstance().getActiveProfile();
            // The button stays disabled during the refresh. The finally block re-enables it on
            // every path, including the early return and any exception.
            btnRefreshPins.IsEnabled = false;
            try
            {
                // showStatus is passed in so the service can report messages on this page. A null
                // result means nothing is saved or redrawn.
                var pins = await GuidedService.refreshPins(
                    user?.guidedUserId, showStatus);
                if (pins == null)
                    return;
                GuidedService.saveGuidedLicensePins(user?.email, pins);
                refreshGuidedPinsPanel();
                showStatus("GuidED PINs refreshed.");
            }
            finally
            {
                btnRefreshPins.IsEnabled = true;
            }
        }

        /// <summary>
        /// Joins the non-empty parts with " · ". For example, a "Student" profile that is both
        /// active and the base profile gives "Student · Active · Base profile", while an untyped,
        /// inactive, non-base profile gives an empty string.
        /// </summary>
        private string buildSubtitle(UserProfile profile, string activeId)
        {
            List<string> parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(profile.type))
                parts.Add(profile.type);
            if (profile.localUserId.Equals(activeId))
                parts.Add("Active");
            if (profile.isBaseUser)
                parts.Add("Base profile");
            return string.Join(" · ", parts);
        }

        private void ProfileRow_Click(object sender, RoutedEventArgs e)
        {
            UserProfile profile = (UserProfile)((FrameworkElement)sender).Tag;
            switchTo(profile);
        }

        private async void switchTo(UserProfile profile)
        {
            if (profile.localUserId.Equals(ActiveUserService.getInstance().activeLocalUserId))
                return;

            ActiveUserService.getInstance().switchProfile(profile.localUserId);
            showStatus("Switched to " + profile.name);
            // Leaves the "Switched to" message on screen before going home. If no navigation
            // service instance exists, no navigation happens.
            await Task.Delay(700);
            AppNavigationService.getInstance()?.goHome();
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void EditProfile_Click(object sender, RoutedEventArgs e)
        {
            UserProfile profile = (UserProfile)((FrameworkElement)sender).Tag;
            UserProfileFormDialog dialog = new UserProfileFormDialog(profile, false);
            dialog.Owner = Application.Current.MainWindow;
            if (dialog.ShowDialog() == true)
            {
                // After the active profile is edited, switchProfile is called again with its id so
                // the active user service is pointed at it once more.
                if (profile.localUserId.Equals(ActiveUserService.getInstance().activeLocalUserId))
                    ActiveUserService.getInstance().switchProfile(profile.localUserId);
                refresh();
            }
        }

        private void DeleteProfile_Click(object sender, RoutedEventArgs e)
        {
            UserProfile profile = (UserProfile)((FrameworkElement)sender).Tag;
            if (profile.isBaseUser || profile.localUserId.Equals(ActiveUserService.getInstance().activeLocalUserId))
            {
                showStatus("Switch to another profile before deleting this one.");
                return;
            }

            bool yes = ConfirmDialog.show("Delete Profile", "Delete profile \"" + profile.name + "\"? This cannot be undone.", "Delete", "Cancel", true);
            if (!yes)
                return;

            ActiveUserService.getInstance().deleteProfile(profile.localUserId);
            refresh();
        }

        private void AddProfile_Click(object sender, RoutedEventArgs e)
        {
            if (KStrings.IS_RALTATRA)
            {
                // In GuidED mode, profiles are added through the login window instead of the form,
                // and the list is refreshed whatever that window returns.
                new MireLio.Views.Dialogs.RaltaTraLoginWindow(true) { Owner = Application.Current.MainWindow }.ShowDialog();
                refresh();
                return;
            }

            // Uses the same form as editing but passes null instead of an existing profile. The
            // list is reloaded only when the form returns true.
            UserProfileFormDialog dialog = new UserProfileFormDialog(null, false);
            dialog.Owner = Application.Current.MainWindow;
            if (dialog.ShowDialog() == true)
                refresh();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            AppNavigationService.getInstance()?.goBack();
        }
    }
}
