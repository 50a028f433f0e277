/*
 * Opens the mock-exam web page in the system's default handler, adding the activated product key
 * and the partner vendor name as query parameters.
 */
using MireLio.Util;
using System;
using System.Diagnostics;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.UserControls.Home
{
    public partial class UtmeChallenge : UserControl
    {
        public UtmeChallenge()
        {
            InitializeComponent();
        }
        
        private void btnJoinChallenge_Click(object sender, RoutedEventArgs e)
        {
            joinChallenge();
        }

        private void joinChallenge()
        {
            UriBuilder builder = new UriBuilder("https://mock-portal.example/offline-app/goto-mock");

            // The collection from ParseQueryString URL-encodes its values in ToString, so the key
            // and vendor are escaped in the built address.
            var queryParams = HttpUtility.ParseQueryString(builder.Query);
            queryParams["product_key"] = ActivationLogic.getInstance().getProductKey();
            queryParams["vendor"] = KStrings.PARTNER_USERNAME;

            builder.Query = queryParams.ToString();

            Process.Start(new System.Diagnostics.ProcessStartInfo(builder.ToString()) { UseShellExecute = true });
        }
    }
}
