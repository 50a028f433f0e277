using System;
using System.Reflection;
using System.Windows;
using MireLio.Util;

namespace DalveRix.Views.Pages
{
    public partial class AboutPage : System.Windows.Controls.Page
    {
        public AboutPage()
        {
            InitializeComponent();
            pageHeader.Title = "About";
            pageHeader.Subtitle = "App information and support links";
            tbAppName.Text = KStrings.APP_NAMESPACE;
            tbVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
            tbPhone.Text = "Phone   " + KStrings.CUSTOMER_CARE_NUMBER;
            tbEmail.Text = "Email     " + KStrings.SITE_EMAIL;
            tbWebsite.Text = "Website  " + KStrings.WEBSITE;
            // The year comes from the device clock when the page is created.
            tbCopyright.Text = "© " + DateTime.Now.Year + " " + KStrings.APP_NAMESPACE + ". All rights reserved.";
        }

        private void Contact_Click(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.showContactUs();
        }

        private void Privacy_Click(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.openPrivacyPolicy();
        }

        private void Terms_Click(object sender, RoutedEventArgs e)
        {
            // If no navigation service instance exists, the click does nothing.
            AppNavigationService.getInstance()?.navigateTo(new TermsAndConditionsPage());
        }

        private void Share_Click(object sender, RoutedEventArgs e)
        {
            HomeNavigationActions.shareApp();
        }
    }
}
