/*
 * Polls the server with a payment reference until the server reports success with an activation
 * code. It then closes with DialogResult true and passes the code to the ActivationDialog's
 * finishActivation. The first check runs on Loaded and each later one on a timer. The timer is
 * stopped during a request and restarted only after a failed one, so checks never overlap and each
 * 5 s gap counts from the last response. Polling stops after MAX_ATTEMPTS checks until Check Now
 * resets the count; cancelling or closing the window stops the timer.
 */
using DalveRix.Model.http;
using MireLio.Util;
using MireLio.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using static MireLio.Util.Helpers;

namespace DalveRix.Views.Dialogs {
    /// <summary>
    /// After sending the user off to pay, this dialog polls the server until it sees the
    /// payment confirmed, then hands the activation code over to the ActivationDialog that
    /// opened it and closes.
    /// </summary>
    public partial class PaymentVerificationDialog : Window {
        private const int POLL_INTERVAL_SECONDS = 5;
        /// <summary>
        /// With 5 s gaps plus request time, 60 checks give at least five minutes of automatic
        /// polling.
        /// </summary>
        private const int MAX_ATTEMPTS = 60;

        private readonly string reference;
        private readonly ActivationDialog activationDialog;
        private readonly DispatcherTimer pollTimer;
        /// <summary>
        /// True while a request is outstanding, so a timer tick or a Check Now click during one
        /// returns at once.
        /// </summary>
        private bool isChecking;
        private int attempts;
        private bool isClosed;

        public PaymentVerificationDialog(string reference, ActivationDialog activationDialog)
        {
            this.reference = reference;
            this.activationDialog = activationDialog;

            InitializeComponent();

            pollTimer = new DispatcherTimer {
                Interval = TimeSpan.FromSeconds(POLL_INTERVAL_SECONDS),
            };
            pollTimer.Tick += async (s, e) => await checkPaymentStatus();

            Loaded += async (s, e) => await checkPaymentStatus();
        }

        private async Task checkPaymentStatus()
        {
            if (isChecking) {
                return;
            }
            isChecking = true;
            pollTimer.Stop();

            attempts++;

            var response = await verifyPayment();

            isChecking = false;

            // The window may have closed while the request was awaited; once it has, nothing on it
            // is touched.
            if (isClosed) {
                return;
            }

            // A null response, a failed response or a blank activation code all count as not yet
            // paid and fall through to the retry logic.
            if (response != null && response.isSuccessful && !string.IsNullOrWhiteSpace(response.activation_code)) {
                var activationCode = response.activation_code;
                DialogResult = true;
                activationDialog.finishActivation(activationCode);
                return;
            }

            // For example, the 60th failed check lands here and leaves the timer stopped.
            if (attempts >= MAX_ATTEMPTS) {
                tbStatus.Text = "Still waiting for payment confirmation. You can leave this open, or close it and click \"Check Now\" again later once you've completed payment.";
                return;
            }

            tbStatus.Text = "Waiting for your payment to be confirmed. Finish paying on the Paystack page in your browser - this window will update by itself once the payment goes through.";
            pollTimer.Start();
        }

        private async Task<BaseResponse> verifyPayment()
        {
            var postData = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("reference", reference),
            };

            var endpoint = MireLio.Util.KStrings.onServer("https://learning-portal.example/api/offline-app/verify-payment-reference");
            var response = await NetworkClient.post<BaseResponse>(endpoint, postData, null);

            return response;
        }

        private void btnCheckNow_Click(object sender, RoutedEventArgs e)
        {
            // Resetting the count gives another full run of 60 checks. If a request is already in
            // flight, the check returns at once, but the count is still reset.
            attempts = 0;
            _ = checkPaymentStatus();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            pollTimer.Stop();
            DialogResult = false;
        }

        /// <summary>
        /// This also runs when the window is closed from the title bar, so polling stops however
        /// the dialog ends.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            isClosed = true;
            pollTimer.Stop();
            base.OnClosed(e);
        }
    }
}
