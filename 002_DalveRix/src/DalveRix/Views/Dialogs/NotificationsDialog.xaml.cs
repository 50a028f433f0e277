/*
 * Loads all stored notifications newest first, flags content-update ones to show a "Manage
 * content" hint, and shows either the list or an empty-state message. Everything is marked read as
 * soon as the page loads. Selecting a content-update notification opens the content manager.
 */
using System.Windows;
using System.Windows.Controls;
using MireLio.Util;
using DalveRix.Util.DB;

namespace DalveRix.Views.Dialogs
{
	public partial class NotificationsDialog : Page
	{
		public NotificationsDialog()
		{
			InitializeComponent();
			pageHeader.Title = "Notifications";
			load();
		}

		private void load()
		{
			System.Collections.Generic.List<MireLio.Model.AppNotification> items = AppNotificationRepository.allOrderedByNewest();
			foreach (MireLio.Model.AppNotification item in items)
			{
				item.actionVisibility = item.source == "content_update" ? Visibility.Visible : Visibility.Collapsed;
			}
			lbNotifications.ItemsSource = items;
			lbNotifications.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
			asyncState.Visibility = items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
			if (items.Count == 0)
			{
				asyncState.show(UserControls.Shared.AsyncStateType.Empty, null, "You have no notifications yet.");
			}
			// Mark everything read on open
			AppNotificationRepository.markAllRead();
		}

		private void lbNotifications_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			MireLio.Model.AppNotification selected = lbNotifications.SelectedItem as MireLio.Model.AppNotification;
			// Clearing the selection lets the same item be picked again. The SelectionChanged this
			// raises finds no selected item, so it does nothing.
			lbNotifications.SelectedIndex = -1;
			if (selected?.source == "content_update")
			{
				AppNavigationService.getInstance()?.navigateTo(new Dialogs.ContentManagerDialog(), false);
			}
		}
	}
}
