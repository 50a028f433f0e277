/*
 * Runs a modal sign-in form. Pressing Return in any field or clicking Sign in both go through
 * SignIn_Click. It validates the input locally, then awaits GuidedService.signIn with the trimmed
 * email, the password from whichever password box is showing, and the adding-profile flag. On
 * success the returned profile is kept and DialogResult becomes true; on failure a message appears
 * in tbError. Any edit to a field hides every error message.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using MireLio.Model;
using MireLio.Util;
using MireLio.Util.Guided;
using MaterialDesignThemes.Wpf;

namespace MireLio.Views.Dialogs {
	public partial class RaltaTraLoginWindow : Window {
		/// <summary>
		/// Null until a sign-in succeeds.
		/// </summary>
		public UserProfile signedInProfile { get; private set; }
		readonly bool isAddingProfile;
		bool isLoading;

		public RaltaTraLoginWindow(bool isAddingProfile = false) {
			this.isAddingProfile = isAddingProfile;
			InitializeComponent();
			tbAddingTitle.Visibility = isAddingProfile ? Visibility.Visible : Visibility.Collapsed;
			imgLogo.Source = (TryFindResource("PARTNER_LOGO_IMAGE") ?? TryFindResource("LOGO")) as System.Windows.Media.ImageSource;
			// Keeps the window 16 units shorter than the screen work area so it fits on short
			// screens; the ScrollViewer scrolls the rest.
			Height = Math.Min(Height, SystemParameters.WorkArea.Height - 16);
			Loaded += (s, e) => txtEmail.Focus();
		}

		/// <summary>
		/// Only the visible box is editable, and ShowPassword_Click copies the text across on each
		/// toggle, so the visible box holds the current password.
		/// </summary>
		string password => pwdPassword.Visibility == Visibility.Visible ? pwdPassword.Password : txtPasswordVisible.Text;

		void ShowPassword_Click(object sender, RoutedEventArgs e) {
			bool visible = pwdPassword.Visibility == Visibility.Visible;
			if (visible) {
				txtPasswordVisible.Text = pwdPassword.Password;
				pwdPassword.Visibility = Visibility.Collapsed;
				txtPasswordVisible.Visibility = Visibility.Visible;
			}
			else {
				pwdPassword.Password = txtPasswordVisible.Text;
				txtPasswordVisible.Visibility = Visibility.Collapsed;
				pwdPassword.Visibility = Visibility.Visible;
			}
			// visible is the state before the toggle, so true means the password is now shown and
			// the button offers to hide it.
			var label = visible ? "Hide password" : "Show password";
			btnShowPassword.ToolTip = label;
			AutomationProperties.SetName(btnShowPassword, label);
			iconShowPassword.Kind = visible ? PackIconKind.EyeOffOutline : PackIconKind.EyeOutline;
		}

		void Field_Changed(object sender, TextChangedEventArgs e) => clearErrors();
		void Password_Changed(object sender, RoutedEventArgs e) => clearErrors();
		void VisiblePassword_Changed(object sender, TextChangedEventArgs e) => clearErrors();
		void Field_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				e.Handled = true;
				SignIn_Click(sender, e);
			}
		}

		void clearErrors() => tbEmailError.Visibility = tbPasswordError.Visibility = tbError.Visibility = Visibility.Collapsed;
		static void show(TextBlock block, string message) {
			block.Text = message;
			block.Visibility = Visibility.Visible;
		}

		bool validate() {
			bool ok = true;
			string email = txtEmail.Text.Trim();
			if (email.Length == 0) {
				show(tbEmailError, "Enter your GuidED email address"); ok = false;
			}
			else if (!Regex.IsMatch(email, @"^[^\s@]+@[^\s@]+\.[^\s@]+$")) {
				show(tbEmailError, "Enter a valid email address"); ok = false;
			}
			// Checked even when the email failed, so both messages can show at once.
			if (String.IsNullOrEmpty(password)) {
				show(tbPasswordError, "Enter your GuidED password"); ok = false;
			}
			return ok;
		}

		async void SignIn_Click(object sender, RoutedEventArgs e) {
			if (isLoading || !validate()) return;
			setLoading(true);
			try {
				signedInProfile = await GuidedService.signIn(txtEmail.Text.Trim(), password, isAddingProfile);
				DialogResult = true;
			} catch (GuidedLoginException ex) {
				show(tbError, ex.Message);
			} catch (Exception ex) {
				Helpers.log("RaltaTra login error: " + ex.Message, false);
				show(tbError, "We could not sign in right now. Check your connection and try again.");
			} finally {
				// Skipped once the window is no longer loaded.
				if (IsLoaded) setLoading(false);
			}
		}

		void setLoading(bool value) {
			isLoading = value;
			btnSignIn.IsEnabled = !value;
			progress.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			tbSignIn.Text = value ? "Signing in…" : "Sign in";
			txtEmail.IsEnabled = pwdPassword.IsEnabled = txtPasswordVisible.IsEnabled = !value;
		}
	}
}
