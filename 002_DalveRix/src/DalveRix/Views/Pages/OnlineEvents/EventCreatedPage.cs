/*
 * Shows the join code from the create response, and copies either the code or an invite message
 * built by OnlineEventService.inviteText to the clipboard, with a toast each time. A null response
 * becomes an empty object, so a missing code shows "—". Done goes back through the navigation
 * service.
 */
using System.Windows;
using System.Windows.Controls;
using MireLio.Util;
using MireLio.Util.OnlineEvents;
using Newtonsoft.Json.Linq;

namespace DalveRix.Views.Pages.OnlineEvents
{
    // Terminal screen after creating an event: shows the join code for students and
    // a pre-written invite message the organiser can copy to paste into a group chat
    // or email.
    public partial class EventCreatedPage : Page
    {
        private readonly JObject ev;

        public EventCreatedPage(JObject ev)
        {
            this.ev = ev ?? new JObject();
            InitializeComponent();
            txtCode.Text = this.ev["code"]?.ToString() ?? "—";
        }

        /// <summary>
        /// Reads the APP_NAMESPACE application resource, or uses the fixed fallback name when it is
        /// absent or not a string.
        /// </summary>
        internal static string appName => Application.Current?.TryFindResource("APP_NAMESPACE") as string ?? "MireLio";

        private void CopyCode_Click(object sender, RoutedEventArgs e)
        {
            // Copies whatever the box shows, including "—" when the response had no code.
            Clipboard.SetText(txtCode.Text);
            ToastService.show("Event code copied");
        }

        private void CopyInvite_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(OnlineEventService.inviteText(ev, appName));
            ToastService.show("Invite message copied. Paste it into a chat or email.");
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            AppNavigationService.getInstance()?.goBack();
        }
    }
}
