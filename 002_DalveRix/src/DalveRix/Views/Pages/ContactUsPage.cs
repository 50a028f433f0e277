/*
 * Shows the support website, email, phone and WhatsApp details, and lets the user copy or open
 * each one. Every Copy button shares one handler, and every Open, Send, Call or Chat button shares
 * another; each button's Tag string tells the handler which detail it belongs to. The two tab
 * buttons switch which of the contact and FAQ panels is visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MireLio.Util;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Page = System.Windows.Controls.Page;

namespace DalveRix.Views.Pages
{
    public partial class ContactUsPage : Page
    {
        public ContactUsPage()
        {
            InitializeComponent();
            pageHeader.Title = "Contact Us";
            pageHeader.Subtitle = "Get help, reach our team, or find a quick answer";
            tbWebsite.Text = KStrings.WEBSITE;
            tbEmail.Text = KStrings.SITE_EMAIL;
            tbPhone.Text = KStrings.CUSTOMER_CARE_NUMBER;
            tbWhatsApp.Text = KStrings.CUSTOMER_CARE_NUMBER;
            faqWhat.Text = KStrings.APP_NAMESPACE + " is CBT practice software designed to help students prepare with past questions, improve subject knowledge, and build speed and accuracy.";
        }

        /// <summary>
        /// The two tab handlers set opposite visibilities, so exactly one panel shows after either
        /// click.
        /// </summary>
        private void ContactTab_Click(object sender, RoutedEventArgs e)
        {
            contactPanel.Visibility = Visibility.Visible;
            faqPanel.Visibility = Visibility.Collapsed;
        }

        private void FaqTab_Click(object sender, RoutedEventArgs e)
        {
            contactPanel.Visibility = Visibility.Collapsed;
            faqPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Any key other than "website" or "email", including "phone" and "whatsapp", falls through
        /// to the customer-care number, because both of those rows display that same number.
        /// </summary>
        private static string valueFor(string key)
        {
            if (key == "website") return KStrings.WEBSITE;
            if (key == "email") return KStrings.SITE_EMAIL;

            return KStrings.CUSTOMER_CARE_NUMBER;
        }


        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must be a string or the cast throws; the ?? "" stops a null constant from
            // reaching Clipboard.SetText, which throws on null.
            Clipboard.SetText(valueFor((string)((FrameworkElement)sender).Tag) ?? "");
            showStatus("Contact detail copied.");
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // The Tag picks the URI scheme: "email" becomes "mailto:" plus the address, "website"
            // is passed as is, "whatsapp" uses the helper's URL, and "phone" or any unknown tag
            // becomes "tel:" plus the number.
            var key = (string)((FrameworkElement)sender).Tag;
            var uri = key == "website" ? KStrings.WEBSITE
                : key == "email" ? "mailto:" + KStrings.SITE_EMAIL
                : key == "whatsapp" ? HomeNavigationActions.whatsAppUrl()
                : "tel:" + KStrings.CUSTOMER_CARE_NUMBER;
            HomeNavigationActions.openExternal(uri, key);
        }
    }
}
