/*
 * Opens the mock challenge page in the default browser when the join button is clicked, and passes
 * the product key and partner username as query parameters.
 */
using DalveRix.Util;
using MireLio;
using MireLio.UserControls.Home;
using MireLio.Util;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.UserControls.Home
{
    /// <summary>
    /// Interaction logic for UtmeChallenge.xaml
    /// </summary>
    public partial class UtmeChallenge : UserControl
    {
        public UtmeChallenge()
        {
            InitializeComponent();
        }

        private void btnJoinChallenge_Click(object sender, RoutedEventArgs e)
        {
            UriBuilder uriBuilder = new UriBuilder("https://revision-portal.example/offline-app/goto-mock");
            // The collection from ParseQueryString URL-encodes its values in ToString, so a
            // product key or username with special characters is escaped in the final URL.
            NameValueCollection query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query["product_key"] = ActivationLogic.getInstance().getProductKey();
            query["vendor"] = KStrings.PARTNER_USERNAME;
            uriBuilder.Query = query.ToString();
            string url = uriBuilder.ToString();
            // UseShellExecute makes the system open the URL with its registered browser instead of
            // trying to run it as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
