/*
 * Shows the activation status and activates the device from a typed activation code or license
 * PIN, or from a PIN picked in the list. Both paths end in activate. It blocks re-entry with the
 * loading flag, tries the value as a code first, and otherwise confirms it and exchanges it as a
 * PIN through GuidedService. When a listed PIN succeeds, it is marked used in the saved and shown
 * list. Any success posts PRODUCT_ACTIVATED, shows a toast and sets DialogResult to true. The PIN
 * list is loaded by the active profile's email, and the refreshing flag guards its refresh.
 */
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Util;
using MireLio.Util.Content;
using MireLio.Util.Guided;
using MireLio.Util.Users;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MireLio.Views.Dialogs {
	public partial class GuidedActivationDialog : Window {
		bool loading;
		bool refreshing;
		/// <summary>
		/// Replaced, never edited in place, by showPins.
		/// </summary>
		List<GuidedLicensePin> pins = new List<GuidedLicensePin>();

		public GuidedActivationDialog() {
			InitializeComponent();
			// The main window becomes the owner only when it is visible and is not this dialog;
			// otherwise the dialog has no owner.
			if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsVisible && Application.Current.MainWindow != this) Owner = Application.Current.MainWindow;
			Height = Math.Min(Height, SystemParameters.WorkArea.Height - 16);
			renderStatus();
			loadPins();
		}

		/// <summary>
		/// Read fresh on each use and may be null, hence the ?. at each call.
		/// </summary>
		static UserProfile user => ActiveUserService.getInstance().getActiveProfile();

		void renderStatus() {
			bool activated = ActivationLogic.getInstance().isActivated;
			string package = ContentSyncService.getInstance().getActivePackage()?.display_name ?? "your package";
			statusIcon.Kind = activated ? PackIconKind.CheckCircle : PackIconKind.KeyOutline;
			tbStatusTitle.Text = activated ? "App activated" : "Activate " + package;
			tbStatusSubtitle.Text = activated ? "Your current access is ready to use." : "Enter your activation code or use a matching license PIN below.";
			tbStatusChip.Text = activated ? "Activated" : "Activation required";
			statusChip.Background = (Brush)FindResource(activated ? "SuccessBrush" : "WarningBrush");
		}

		void loadPins() => showPins(GuidedService.getGuidedLicensePins(user?.email));

		void showPins(List<GuidedLicensePin> list) {
			pins = list ?? new List<GuidedLicensePin>();
			// Clearing ItemsSource first makes the ItemsControl rebuild even when the same list
			// instance is set again.
			pinList.ItemsSource = null;
			pinList.ItemsSource = pins;
			noPins.Visibility = pins.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		async void RefreshPins_Click(object sender, RoutedEventArgs e) {
			if (refreshing) return;
			refreshing = true;
			btnRefreshPins.IsEnabled = false;
			refreshIcon.Visibility = Visibility.Collapsed;
			refreshProgress.Visibility = Visibility.Visible;
			try {
				var list = await GuidedService.refreshPins(user?.guidedUserId, message => ToastService.show(message, ToastType.Error, 3500));
				// A null list changes nothing; finally still resets the button.
				if (list == null) return;
				// With no email the list is not saved but is still shown.
				if (!String.IsNullOrWhiteSpace(user?.email)) GuidedService.saveGuidedLicensePins(user.email, list);
				showPins(list);
				ToastService.show("GuidED PINs refreshed.", ToastType.Success, 3500);
			} finally {
				refreshing = false;
				btnRefreshPins.IsEnabled = true;
				refreshIcon.Visibility = Visibility.Visible;
				refreshProgress.Visibility = Visibility.Collapsed;
			}
		}

		void Code_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				e.Handled = true;
				Activate_Click(sender, e);
			}
		}

		async void Activate_Click(object sender, RoutedEventArgs e) => await activate(txtCode.Text);
		async void PinActivate_Click(object sender, RoutedEventArgs e) {
			// Each row's Use PIN button carries its own GuidedLicensePin in Tag.
			if ((sender as FrameworkElement)?.Tag is GuidedLicensePin licensePin) await activate(licensePin.pin, licensePin);
		}

		void setLoading(bool value) {
			loading = value;
			btnActivate.IsEnabled = !value;
			tbActivate.Text = value ? "Activating…" : "Activate this device";
			// Disables every Use PIN button so a second activation cannot start.
			pinList.IsEnabled = !value;
		}

		async Task activate(string value, GuidedLicensePin licensePin = null) {
			if (loading) return;
			setLoading(true);
			bool ok = false;
			try {
				ok = await activateCodeOrPin(value);
				if (ok && licensePin != null) {
					// Builds a new list in which only the matching pin_id becomes a copy marked
					// "used" and stamped with the current time; all other entries are kept as they
					// are.
					var updated = pins.Select(p => p.pin_id == licensePin.pin_id ? new GuidedLicensePin {
						pin = p.pin,
						pin_id = p.pin_id,
						status = "used",
						exam_name = p.exam_name,
						assigned_at = p.assigned_at,
						activated_at = DateTime.Now
					} : p).ToList();
					if (!String.IsNullOrWhiteSpace(user?.email)) GuidedService.saveGuidedLicensePins(user.email, updated);
					showPins(updated);
				}
			} finally {
				setLoading(false);
			}
			// Runs after finally has re-enabled the controls, so a failed attempt leaves the
			// dialog open and usable.
			if (!ok) return;
			MyEventBus.post(new EventMessage(EventCode.PRODUCT_ACTIVATED, null));
			ToastService.show("App activated successfully", ToastType.Success, 3500);
			DialogResult = true;
		}

		static async Task<bool> activateCodeOrPin(string codeOrPin) {
			ActivationLogic logic = ActivationLogic.getInstance();
			// The raw value is tried as a code first; only if that fails is it used as a PIN with
			// spaces removed, so " AB 12 " becomes "AB12".
			if (tryActivateWithCode(codeOrPin)) return true;
			string pin = (codeOrPin ?? "").Trim().Replace(" ", "");
			if (pin.Length == 0) return false;
			string packageName = ContentSyncService.getInstance().getActivePackage()?.display_name?.ToUpperInvariant() ?? "this app";
			// Declining returns false before the service is contacted.
			if (!ConfirmDialog.show("Activate with PIN", "You've supplied a License PIN to activate " + packageName + ". Make sure your device is connected to the internet for instant activation.", "Activate now", "Cancel", false)) return false;
			string code = await GuidedService.activateWithPin(pin, user?.guidedUserId, message => ToastService.show(message, ToastType.Error, 3500));
			if (code == null) return false;
			if (tryActivateWithCode(code)) return true;
			ToastService.show("Please enter a valid activation code", ToastType.Error, 3500);
			return false;
		}

		static bool tryActivateWithCode(string code) {
			ActivationLogic logic = ActivationLogic.getInstance();
			if (!logic.isActivationCodeCorrect(code)) return false;
			logic.activateApp(code);
			// Success is judged by checking the code stored after activateApp, not just the input.
			return logic.isActivationCodeCorrect(logic.getActivationCode());
		}
	}
}
