/*
 * Shows a page title with an optional subtitle and a back button that asks the app navigation
 * service to go back; setting Title also sets the header's accessible name.
 */
using MireLio.Util;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace DalveRix.UserControls.Shared {
    public partial class PageHeaderControl : UserControl {

        public PageHeaderControl() {
            InitializeComponent();
        }

        public string Title {
            get { return tbTitle.Text; }
            set {
                tbTitle.Text = value;
                // Announce the page heading as this header's accessible name.
                AutomationProperties.SetName(this, value + " page");
            }
        }

        public string Subtitle {
            get { return tbSubtitle.Text; }
            set {
                tbSubtitle.Text = value;
                // A null or empty subtitle collapses its line so it takes no space; any other text
                // shows it.
                tbSubtitle.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e) {
            AppNavigationService.getInstance()?.goBack();
        }
    }
}
