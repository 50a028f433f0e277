/*
 * Top menu bar with links to web pages, result history, key copying, activation and exit. Its
 * activation menu follows ActivationLogic's state. That state is applied once in the constructor
 * and again whenever the event bus delivers event id 10. The constructor subscribes to MyEventBus,
 * and the Loaded handler hooks the host window's Closing event so the subscription is removed when
 * that window closes.
 */
using MireLio.Model;
using MireLio.Util;
using MireLio.Views.Dialogs;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.UserControls
{
    /// <summary>
    /// Interaction logic for TopMenu.xaml
    /// </summary>
    public partial class TopMenu : UserControl
    {
        public TopMenu()
        {
            this.InitializeComponent();

            Loaded += UserControl_Loaded;
            MyEventBus.subscribe(handleEvent);

            toggleActivationMenu();
        }

        /// <summary>
        /// When the app is activated, the activation code copy item is shown, the activate button
        /// is hidden and the header reads Options. Otherwise it is the reverse, with the header
        /// Activate. The underscore marks the access key.
        /// </summary>
        private void toggleActivationMenu()
        {
            if (ActivationLogic.getInstance().isActivated)
            {
                copyActivationCode.Visibility = Visibility.Visible;
                btnActivateApp.Visibility = Visibility.Collapsed;

                menuActivateHeader.Header = "_Options";
            }
            else
            {
                copyActivationCode.Visibility = Visibility.Collapsed;
                btnActivateApp.Visibility = Visibility.Visible;

                menuActivateHeader.Header = "_Activate";
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        { //this event is fired when uesrcontrol is rendered, UI elements are accessible
            // The host window is looked up here and not in the constructor, because it can only be
            // reached once the control sits in a visual tree.
            var window = Window.GetWindow(this);
            window.Closing += window_Closing;
        }

        private void window_Closing(object sender, CancelEventArgs e)
        {
            MyEventBus.unSubscribe(handleEvent);
        }

        private void SalesPointClick(object sender, RoutedEventArgs e)
        {
            // UseShellExecute hands the address to the shell to open, as in the other link
            // handlers below.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(MireLio.Util.KStrings.SALESPOINT_WEB_PAGE) { UseShellExecute = true });
        }

        private void ResultHistoryClick(object sender, RoutedEventArgs e)
        {
            var results = DalveRix.Model.Exam.ExamResult.all();

            // A null or empty list stops here with a message; otherwise the history window opens
            // without blocking the menu.
            if (results == null || results.Count < 1)
            {
                MessageBox.Show("No results founds");
                return;
            }

            new DalveRix.UserControls.Result.ResultHistory(results).Show();
        }

        private void CopyProductKeyClick(object sender, RoutedEventArgs e)
        {
            string productKey = ActivationLogic.getInstance().getProductKey();
            Clipboard.SetText(productKey);

            var s = "Product key " + productKey + " copied to clipoard";
            MessageBox.Show(s);
        }
        private void CopyActivationCodeClick(object sender, RoutedEventArgs e)
        {
            // Copies the activation key held by Settings, not the product key from ActivationLogic
            // used in the handler above.
            string productKey = Settings.getInstance().getActivationKey();
            Clipboard.SetText(productKey);

            string s = "Activation Code " + productKey + " copied to clipoard";
            MessageBox.Show(s);
        }

        private void ActivateAppClick(object sender, RoutedEventArgs e)
        {
            // The dialog opens only when the app is not yet activated, and it blocks until it
            // closes.
            if (ActivationLogic.getInstance().isActivated)
            {
                MessageBox.Show("App is already activated");
                return;
            }

            new ActivationDialog().ShowDialog();
        }

        private void ExitClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void ContactUsClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(KStrings.WEBSITE) { UseShellExecute = true });
        }
        private void FacebookClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(KStrings.FACEBOOK_PAGE) { UseShellExecute = true });
        }
        private void YoutubeChannelClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(KStrings.YOUTUBE_PAGE) { UseShellExecute = true });
        }


        private void handleEvent(EventMessage eventMessage)
        {
            // Only event id 10 is handled; any other id is ignored.
            switch (eventMessage.eventId)
            {
                case 10:
                    toggleActivationMenu();
                    break;
            }
            
        }
    }
}
