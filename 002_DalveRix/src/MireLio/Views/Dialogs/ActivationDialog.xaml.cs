/*
 * Shows whether the app is activated and its product key, and turns a typed PIN or activation code
 * into an activated app. btnActivate_Click normalises the input and activates directly when
 * ActivationLogic accepts it as a code. Otherwise it asks for confirmation, resolves the input as
 * a PIN through ActivationFlow and rechecks the returned code. finishActivation applies the code,
 * posts an app-activated event, refreshes the status card and closes with DialogResult true. The
 * Buy section's control is built on first expand and receives this dialog.
 */
using DalveRix.UserControls.Activation;
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Util;
using MireLio.Util.Activation;
using MireLio.Util.Content;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MireLio.Views.Dialogs {
    public partial class ActivationDialog : Window {
        /// <summary>
        /// Plain properties with no change notification; the XAML binds productKeyFormatted through
        /// DataContext = this.
        /// </summary>
        public string productKey { get; set; }
        public string productKeyFormatted { get; set; }

        private ActivationLogic activationLogic;
        private bool isBuySectionLoaded = false;

        public ActivationDialog() {
            InitializeComponent();
            activationLogic = ActivationLogic.getInstance();

            productKey = activationLogic.getProductKey();
            // The display form comes from Helpers.addSpaces with 4; copying uses the unformatted
            // productKey.
            productKeyFormatted = Helpers.addSpaces(productKey, 4);
            DataContext = this;
            refreshStatusCard();
        }

        // --- Status card -------------------------------------------------------

        // Activated/not-activated header, kept in sync when a code is entered below.
        private void refreshStatusCard() {
            // Reads the live flag each call, so finishActivation calls this again to switch the
            // card to the activated state.
            bool isActivated = activationLogic.isActivated;
            statusIcon.Kind = isActivated ? MaterialDesignThemes.Wpf.PackIconKind.CheckCircle : MaterialDesignThemes.Wpf.PackIconKind.Alert;
            statusIcon.Foreground = (System.Windows.Media.Brush)FindResource(isActivated ? "SuccessBrush" : "WarningBrush");
            tbStatusTitle.Text = isActivated ? "You're activated" : "Not activated yet";
            tbStatusSubtitle.Text = isActivated ? "This device has full access to this app." : "Enter a license PIN or activation code below to unlock full access.";
        }

        // --- Unified entry (PIN or activation code) ---------------------------

        private void tboxCodeOrPin_TextChanged(object sender, TextChangedEventArgs e) {
            // Any edit hides a previous validation message right away.
            clearFieldError();
        }

        private void tboxCodeOrPin_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                // Enter in the box reuses the click handler; the handler ignores sender and args.
                btnActivate_Click(sender, e);
            }
        }

        private async void btnActivate_Click(object sender, RoutedEventArgs e) {
            // The normalised form is used for validation, direct activation and the PIN request
            // alike.
            string input = ActivationFlow.normalize(tboxCodeOrPin.Text);

            if (!ActivationFlow.isValidCodeOrPin(input)) {
                showFieldError("Enter a valid license PIN or activation code.");
                return;
            }
            clearFieldError();

            // Already an activation code? Activate straight away, no PIN service
            // call needed.
            if (activationLogic.isActivationCodeCorrect(input)) {
                finishActivation(input);
                return;
            }

            // Otherwise it's treated as a PIN.
            string appName = ContentSyncService.getInstance().getActivePackage()?.display_name?.ToUpperInvariant() ?? "this app";
            if (!ConfirmDialog.show("Activate with PIN",
                "You've supplied a License PIN to activate " + appName + ". Make sure your device is connected to the internet for instant activation.",
                "Activate now", "Cancel")) {
                return;
            }

            setActivateLoading(true);
            // Controls are disabled during the await, so the input cannot change or be
            // resubmitted; messages from the PIN flow go to the status banner via showStatus.
            string resolvedCode = await ActivationFlow.activateWithPin(input, null, showStatus);
            setActivateLoading(false);

            // A null result ends silently here, with the controls already re-enabled.
            if (resolvedCode == null) {
                return;
            }
            // The code returned for a PIN is verified locally before it is applied.
            if (activationLogic.isActivationCodeCorrect(resolvedCode)) {
                finishActivation(resolvedCode);
            } else {
                showStatus("Please enter a valid activation code");
            }
        }

        public void activateApp(string activationCode) {
            tboxCodeOrPin.Text = activationCode;
            btnActivate_Click(this, null);
        }

        private void setActivateLoading(bool isLoading) {
            btnActivate.IsEnabled = !isLoading;
            tboxCodeOrPin.IsEnabled = !isLoading;
            btnActivate.Content = isLoading ? "Activating..." : "Activate this device";
        }

        // --- Activation finalization ------------------------------------------

        public async void finishActivation(string activationCode) {
            activationLogic.activateApp(activationCode);
            // Posts the activation event after activateApp, so listeners see the app as activated.
            MyEventBus.post(new EventMessage((int) Constants.events.is_app_activated, null));
            refreshStatusCard();
            showStatus("Congratulations! Your app has been activated successfully. Enjoy!");

            // The 900 ms pause keeps the success message visible; setting DialogResult then closes
            // a window opened with ShowDialog.
            await Task.Delay(900);
            DialogResult = true;
        }

        // --- Buy section -------------------------------------------------------

        // Lazy-loaded on first expand.
        private void buySection_Expanded(object sender, RoutedEventArgs e) {
            if (isBuySectionLoaded) {
                return;
            }
            // The flag is set before the control is built, so later expands reuse the same
            // content.
            isBuySectionLoaded = true;
            buyContent.Content = new ActivateBuyUserControl(this);
        }

        // --- Shared status banner ----------------------------------------------

        // Used by both this dialog's own buttons and by the Buy section.
        public void showStatus(string message) {
            // The banner stays visible once shown; each call replaces its text.
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void showFieldError(string message) {
            tbFieldError.Text = message;
            tbFieldError.Visibility = Visibility.Visible;
        }

        private void clearFieldError() {
            // Only hides the error; its text is replaced on the next showFieldError.
            tbFieldError.Visibility = Visibility.Collapsed;
        }

        private void event_copyProductKey(object sender, RoutedEventArgs e) {
            // Copies the raw key, not the spaced display form.
            Clipboard.SetText(productKey);
            showStatus("Product key " + productKey + " copied to clipboard");
        }
    }
}
