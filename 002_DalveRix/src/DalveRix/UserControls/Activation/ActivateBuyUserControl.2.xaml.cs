/*
 * Shows bank payment details and a buy-license link for the current product key, and can start an
 * online license purchase. The constructor fills the bindable properties from KStrings and
 * ActivationLogic, then binds the control to itself. It hides the second account box when no
 * second account number is set. Clicking the buy link posts the product key to a payment endpoint
 * while a loading flag and progress bar are on. It then opens the returned redirect URL or shows
 * an error message.
 */
using DalveRix.Model.http;
using MireLio.Util;
using MireLio.Views.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace DalveRix.UserControls.Activation
{
    /// <summary>
    /// Interaction logic for ActivateBuyUserControl.xaml
    /// </summary>
    public partial class ActivateBuyUserControl : UserControl
    {      
        private ActivationLogic activationLogic;
        /// <summary>
        /// True while a payment request is in progress; Buy_License_RequestNavigate checks it so
        /// that repeated clicks are dropped instead of sending duplicate requests.
        /// </summary>
        private bool isBuyLicenseLoading;
        public string bankName { get; set; }
        public string accountNumber { get; set; }
        public string accountName { get; set; }
        public string bankName2 { get; set; }
        public string accountNumber2 { get; set; }
        public string accountName2 { get; set; }
        public string customerCareNumber { get; set; }
        public string productKey { get; set; }
        public string buyLicenseUrl { get; set; }

        public ActivateBuyUserControl()
        {
            this.bankName = KStrings.BANK_NAME;     
            this.accountName = KStrings.ACCOUNT_NAME;            
            this.accountNumber = KStrings.ACCOUNT_NUMBER;

            this.bankName2 = KStrings.BANK_NAME_2;
            this.accountName2 = KStrings.ACCOUNT_NAME_2;            
            this.accountNumber2 = KStrings.ACCOUNT_NUMBER_2;

            this.customerCareNumber = KStrings.CUSTOMER_CARE_NUMBER;
            this.activationLogic = ActivationLogic.getInstance();
            this.productKey = activationLogic.getProductKey();
            // Example: with product key K1 in a white-label build, the query becomes
            // ?product_key=K1&partner= followed by PARTNER_USERNAME; in other builds only the
            // product_key parameter is added.
            this.buyLicenseUrl = KStrings.URL_BUY_LICENSE + "?product_key=" + productKey 
                + (KStrings.IS_WHITE_LABEL? "&partner="+KStrings.PARTNER_USERNAME : "");
            // All properties are filled before DataContext is assigned on the next line, so the
            // first binding pass already sees their values.
            InitializeComponent();
            this.DataContext = this; // this sets the binding and also update the view on the fly            
            
            // The literal text "null" counts as blank here, so the second account box is collapsed
            // in either case; account2Box exists only after InitializeComponent.
            if(String.IsNullOrWhiteSpace(this.accountNumber2) || "null".Equals(this.accountNumber2))
            {
                this.account2Box.Visibility = Visibility.Collapsed;
            }
        }       

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private void Buy_License_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Marked handled before the loading check, so the hyperlink's own navigation never
            // runs, even for clicks that are ignored.
            e.Handled = true;
            if (isBuyLicenseLoading)
            {
                return;
            }

            handleLicensePurchase();
        }

        private void setBuyLicenseLoading(bool isLoading)
        {
            this.isBuyLicenseLoading = isLoading;
            this.progressBar.Visibility = isLoading ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The method is async void because an event handler starts it. generatePaymentReference
        /// turns request exceptions into an unsuccessful BaseResponse, so the loading flag is also
        /// cleared after network errors.
        /// </summary>
        private async void handleLicensePurchase()
        {
            setBuyLicenseLoading(true);
            BaseResponse baseResponse = await this.generatePaymentReference(productKey);
            setBuyLicenseLoading(false);

            // A null response means the body deserialized to nothing, for example an empty body.
            // In that case a generic message with the customer care number is shown instead of a
            // server message.
            if(baseResponse == null || !baseResponse.isSuccessful)
            {
                MessageBox.Show(baseResponse != null ? baseResponse.message : "Operation failed, please contact admin on this number (" + KStrings.CUSTOMER_CARE_NUMBER + ")");
                return;
            }
            Process.Start(baseResponse.redirect_url);
        }

        /// <summary>
        /// Posts the form-encoded fields product_key and use_platform_checkout=true, plus partner
        /// in white-label builds. The body is parsed as BaseResponse whatever the HTTP status code
        /// is.
        /// </summary>
        private async Task<BaseResponse> generatePaymentReference(string productKey)
        {
            using (HttpClient client = new HttpClient())
            {
                List<KeyValuePair<string, string>> postData = new List<KeyValuePair<string, string>>();

                //Create API params
                postData.Add(new KeyValuePair<string, string>("product_key", productKey));
                postData.Add(new KeyValuePair<string, string>("use_platform_checkout", "true"));                
                if (KStrings.IS_WHITE_LABEL)
                {                    
                    postData.Add(new KeyValuePair<string, string>("partner", KStrings.PARTNER_USERNAME));
                }

                string responseString = "";
                try
                {                    
                    //Submit post
                    FormUrlEncodedContent content = new FormUrlEncodedContent(postData);
                    var response = await client.PostAsync("https://revision-portal.example/api/offline-app/init-license-payment", content);                    

                    responseString = await response.Content.ReadAsStringAsync();
                }
                catch (Exception e)
                {
                    // Only sending the request and reading the body are guarded. The exception
                    // text, prefixed with "Error: ", is what handleLicensePurchase later shows.
                    return new BaseResponse(false, "Error: " + e.Message);
                }


                return JsonConvert.DeserializeObject<BaseResponse>(responseString);
            }
        }
    }
}
