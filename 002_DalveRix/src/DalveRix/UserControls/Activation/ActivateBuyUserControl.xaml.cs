/*
 * Shows the purchase options for this installation's product key, all bound to the control's own
 * properties: a license-page link, a Pay now button, up to two bank-transfer accounts and a
 * customer-care number. Pay now asks the licensing backend to start a payment and opens the
 * returned checkout address in the browser. It then shows a modal verification dialog for the
 * returned reference. Failures appear in the owning activation dialog's status area, and a loading
 * flag ignores clicks while a request is in flight.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using DalveRix.Model.http;
using DalveRix.Views.Dialogs;
using MireLio.Util;
using MireLio.Views.Dialogs;

namespace DalveRix.UserControls.Activation
{
    /// <summary>
    /// Interaction logic for ActivateBuyUserControl.xaml
    /// </summary>
    public partial class ActivateBuyUserControl : UserControl
    {
        private ActivationLogic activationLogic;
        private readonly ActivationDialog activationDialog;
        public string bankName {
            get; set;
        }
        public string accountNumber {
            get; set;
        }
        public string accountName {
            get; set;
        }

        public string bankName2 {
            get; set;
        }
        public string accountNumber2 {
            get; set;
        }
        public string accountName2 {
            get; set;
        }

        public string customerCareNumber {
            get; set;
        }

        public string productKey { 
            get; set; 
        }

        public string buyLicenseUrl { get; set; }

        public ActivateBuyUserControl(ActivationDialog activationDialog)
        {
            // Properties are filled before InitializeComponent and DataContext, so the first
            // binding pass sees them; they raise no change notifications, so later assignments are
            // not shown.
            this.activationDialog = activationDialog;
            bankName = KStrings.BANK_NAME;
            accountName = KStrings.ACCOUNT_NAME;
            accountNumber = KStrings.ACCOUNT_NUMBER;
            bankName2 = KStrings.BANK_NAME_2;
            accountName2 = KStrings.ACCOUNT_NAME_2;
            accountNumber2 = KStrings.ACCOUNT_NUMBER_2;
            customerCareNumber = KStrings.CUSTOMER_CARE_NUMBER;
            activationLogic = ActivationLogic.getInstance();
            productKey = activationLogic.getProductKey();            
            // The link carries the product key and, in white-label builds, the partner name; for
            // example, key ABC appends "?product_key=ABC" to the base address.
            buyLicenseUrl = KStrings.URL_BUY_LICENSE + "?product_key=" + productKey + (KStrings.IS_WHITE_LABEL ? "&partner=" + KStrings.PARTNER_USERNAME: "");

            InitializeComponent();
            this.DataContext = this;

            // A blank second account number, or the literal text "null", hides the second account
            // box.
            if (string.IsNullOrWhiteSpace(accountNumber2) || "null".Equals(accountNumber2))
            {
              account2Box.Visibility = Visibility.Collapsed;
            }
        }


        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link to the shell to open in the default browser; marking the event
            // handled keeps WPF from navigating by itself.
            Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void PayNow_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while a payment request is in flight.
            if (isBuyLicenseLoading) return;

            handleLicensePurchase();
        }

        private bool isBuyLicenseLoading = false;
        private void setBuyLicenseLoading(bool isLoading)
        {
            isBuyLicenseLoading = isLoading;
            progressBar.Visibility = isLoading ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Runs from the click handler without being awaited; the loading flag is cleared as soon
        /// as the backend answers, before the browser or the dialog opens.
        /// </summary>
        private async void handleLicensePurchase()
        {
            setBuyLicenseLoading(true);
            // Ask the backend for a hosted payment page.
            BaseResponse response = await generatePaymentReference(productKey);
            setBuyLicenseLoading(false);

            if (response == null || !response.isSuccessful)
            {
              // A null response shows a fallback message with the customer-care number; otherwise
              // the backend's own message is shown.
              activationDialog.showStatus(response != null ? response.message : "Operation failed, please contact admin on this number (" + KStrings.CUSTOMER_CARE_NUMBER + ")");

                return;
            }

            // Open the hosted payment page in the default browser, but only for a web address.
            Uri checkoutUri;
            // Only absolute http or https addresses are opened; anything else, including a missing
            // URL, gets the fallback message.
            if (!Uri.TryCreate(response.redirect_url, UriKind.Absolute, out checkoutUri)
                || (checkoutUri.Scheme != Uri.UriSchemeHttps && checkoutUri.Scheme != Uri.UriSchemeHttp))
            {
                activationDialog.showStatus("Operation failed, please contact admin on this number (" + KStrings.CUSTOMER_CARE_NUMBER + ")");
                return;
            }
            Process.Start(new System.Diagnostics.ProcessStartInfo(checkoutUri.AbsoluteUri) { UseShellExecute = true });

            // Without a reference there is nothing to verify, so the flow ends once the browser
            // opens; otherwise ShowDialog blocks here until verification closes.
            if (!string.IsNullOrWhiteSpace(response.reference))
            {
                // Owned by the activation dialog so the verification window stays in front of it.
                new PaymentVerificationDialog(response.reference, activationDialog) { Owner = activationDialog }.ShowDialog();
            }
        }

        /// <summary>
        /// Asks the backend to start a license payment for the product key; the response carries the
        /// hosted checkout URL and the payment reference.
        /// </summary>
        private async Task<BaseResponse> generatePaymentReference(string productKey)
        {
            String genReferenceUrl = MireLio.Util.KStrings.onServer("https://licensing.example/api/offline-app/init-license-payment");

            // The form names the product key and asks for the platform checkout; white-label
            // builds add the partner name, matching the link built in the constructor.
            List<KeyValuePair<string, string>> formParams = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("product_key", productKey),
                new KeyValuePair<string, string>("use_platform_checkout", "true")
            };

            if (KStrings.IS_WHITE_LABEL)
            {
                formParams.Add(new KeyValuePair<string, string>("partner", KStrings.PARTNER_USERNAME));
            }

            // The parsed reply is returned unchanged; handleLicensePurchase treats a null or
            // unsuccessful reply as a failure.
            BaseResponse response = await NetworkClient.post<BaseResponse>(genReferenceUrl, formParams);
            return response;
        }
    }
}
