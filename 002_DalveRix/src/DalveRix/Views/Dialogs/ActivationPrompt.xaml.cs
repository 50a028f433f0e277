/*
 * Prompts the user to buy or activate a licence, showing the purchase link and the customer-care
 * number through bindings on the window itself. Activate closes the prompt and opens the
 * activation flow. The purchase link opens in the system browser with the product key and vendor
 * added to its query.
 */
using MireLio.Util;
using MireLio.Util.Activation;
using System;
using System.Diagnostics;
using System.Web;
using System.Windows;

namespace DalveRix.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ActivationPrompt.xaml
    /// </summary>
    public partial class ActivationPrompt : Window
    {
        public string website { get; set; }
        public string customerCareNumber { get; set; }
        public ActivationPrompt()
        {
            InitializeComponent();
            this.website = KStrings.URL_BUY_LICENSE;
            this.customerCareNumber = KStrings.CUSTOMER_CARE_NUMBER;
            // The window is its own binding source for the website and customerCareNumber bindings
            // in the markup.
            this.DataContext = this;
        }

        #region EVENT HANDLERS
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void activate_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // The activation flow is given the main window, not this prompt, as its owner.
            ActivationRouter.show(Application.Current.MainWindow);
        }

        void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {

            // Code for opening purchase page
            var uriBuilder = new UriBuilder(e.Uri.AbsoluteUri);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            // Query keys with these names already in the link are overwritten, not repeated.
            query["product_key"] = ActivationLogic.getInstance().getProductKey();
            query["vendor"] = KStrings.PARTNER_USERNAME;

            // The NameValueCollection from ParseQueryString URL-encodes the values when turned
            // back into a string.
            uriBuilder.Query = query.ToString();

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uriBuilder.ToString()) { UseShellExecute = true });
            // Marks the navigation as done here, so the hyperlink itself does not navigate as
            // well.
            e.Handled = true;
        }
        #endregion
    }
}
