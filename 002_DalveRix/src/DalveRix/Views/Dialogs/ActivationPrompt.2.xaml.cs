/*
 * Shows a prompt offering to activate the product or buy a license, binding its website and
 * customer care properties through a DataContext set to the window itself. Activate sets a true
 * result and then opens the activation dialog modally. A link clicked in the window opens in the
 * default browser with the product key and partner name added to its query string.
 */
using MireLio.Util;
using MireLio.Views.Dialogs;
using System;
using System.Diagnostics;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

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
            DataContext = this;
            website = KStrings.URL_BUY_LICENSE;
            customerCareNumber = KStrings.CUSTOMER_CARE_NUMBER;
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void activate_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            ActivationDialog activationDialog = new ActivationDialog();
            activationDialog.ShowDialog();
        }

        //Open Webaddress
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            UriBuilder uriBuilder = new UriBuilder(e.Uri.AbsoluteUri);
            var q = HttpUtility.ParseQueryString(uriBuilder.Query);
            // Query parameters already in the link are kept, and product_key and vendor replace
            // any parameters of the same name.
            q["product_key"] = ActivationLogic.getInstance().getProductKey();
            q["vendor"] = KStrings.PARTNER_USERNAME;
            uriBuilder.Query = q.ToString();
            Process.Start(uriBuilder.ToString());
            // Marking the event handled stops the hyperlink's own navigation once the browser has
            // been started.
            e.Handled = true;
        }
    }
}
