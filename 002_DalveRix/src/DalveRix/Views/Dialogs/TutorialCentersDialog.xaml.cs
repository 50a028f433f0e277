/*
 * Looks up tutorial centres for a typed state and local government area and lists them, with a
 * loading state during the request and an error or empty state in place of the list.
 */
using DalveRix.UserControls.Shared;
using MireLio.Util;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class TutorialCentersDialog : Page
    {
        public TutorialCentersDialog()
        {
            InitializeComponent();
            pageHeader.Title = "Tutorial Centres";
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            btnSearch.IsEnabled = false;
            lbCenters.ItemsSource = null;
            asyncState.Visibility = Visibility.Visible;
            asyncState.show(AsyncStateType.Loading, "Searching tutorial centres");
            var result = await TutorialCenterService.list(tbState.Text.Trim(), tbLga.Text.Trim());
            btnSearch.IsEnabled = true;
            if (!result.isSuccessful)
            {
                asyncState.show(AsyncStateType.Error, "Could not load tutorial centres", "Check your connection and try again.");
                return;
            }
            if (result.centers.Count == 0)
            {
                asyncState.show(AsyncStateType.Empty, "No tutorial centres found", "Try another state or local government area.");
                return;
            }
            asyncState.Visibility = Visibility.Collapsed;
            lbCenters.ItemsSource = result.centers;
        }
    }
}
