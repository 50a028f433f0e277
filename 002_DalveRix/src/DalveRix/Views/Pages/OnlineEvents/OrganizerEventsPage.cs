/*
 * Entry page for online events. On first load it creates an OnlineEventService asynchronously,
 * showing a loading state until the welcome text and action buttons appear. The service field is
 * the state shared by the handlers: the view and create buttons do nothing until it is set, while
 * joining an event does not use it. A failed load resets the field to null and shows an error
 * state whose retry runs the same check again.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using DalveRix.Views.Dialogs;
using DalveRix.UserControls.Shared;
using MireLio.Util;
using MireLio.Util.OnlineEvents;
using MireLio.Util.Users;

namespace DalveRix.Views.Pages.OnlineEvents
{
    public partial class OrganizerEventsPage : System.Windows.Controls.Page
    {
        private OnlineEventService service;

        public OrganizerEventsPage()
        {
            InitializeComponent();

            // Loaded can fire again when the page is shown again; the null check stops a service
            // that was already created from being rebuilt.
            Loaded += async (s, e) =>
            {
                if (service == null)
                {
                    await checkSession();
                }
            };
        }

        private async Task checkSession()
        {
            content.Visibility = Visibility.Collapsed;
            asyncState.Visibility = Visibility.Visible;
            asyncState.show(AsyncStateType.Loading, "Preparing your events");

            try
            {
                service = await OnlineEventService.create();
                var profile = UserProfileService.getInstance().getBaseProfile();
                var name = profile?.name?.Trim();
                // Uses the trimmed name if it is non-empty, otherwise the username, otherwise
                // "there"; a name of "  " trims to empty, so the username is shown.
                tbWelcome.Text = "Welcome, " + (string.IsNullOrEmpty(name) ? profile?.username ?? "there" : name);
                tbSavedNote.Text = "Events created here are saved to your " + PerformanceSharingName + " account, so you can manage them again whenever you return.";

                asyncState.Visibility = Visibility.Collapsed;
                content.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // Cleared so that the retry, or a later Loaded event, creates the service from
                // scratch, and so the view and create buttons stay inert.
                service = null;
                // The retry discards the returned task, because checkSession handles its own
                // errors inside this try block.
                asyncState.show(AsyncStateType.Error,
                    "Unable to load your student profile", ex.Message, "Try again", () => { _ = checkSession(); });
            }
        }

        private static string PerformanceSharingName
        {
            // Falls back to the fixed name when there is no current Application, or when the
            // resource is missing or is not a string.
            get { return System.Windows.Application.Current?.TryFindResource("APP_NAMESPACE") as string ?? "MireLio"; }
        }

        private void JoinEvent_Click(object sender, RoutedEventArgs e)
        {
            Helpers.ShowOwnedDialog(new EnterEventCodeDialog());
        }

        private void ViewEvents_Click(object sender, RoutedEventArgs e)
        {
            if (service != null)
            {
                AppNavigationService.getInstance()?.navigateTo(new EventsListPage(service));
            }
        }

        private void CreateEvent_Click(object sender, RoutedEventArgs e)
        {
            if (service != null)
            {
                AppNavigationService.getInstance()?.navigateTo(new EventSetupPage(service));
            }
        }
    }
}
