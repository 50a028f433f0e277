/*
 * Menu page with two buttons, each opening a guidance page through the app navigation service;
 * when no navigation service instance exists, a click does nothing.
 */
using MireLio.Util;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class CareerGuidanceDialog : Page
    {
        public CareerGuidanceDialog()
        {
            InitializeComponent();
            pageHeader.Title = "Career Guidance";
        }

        private void SchoolFinder_Click(object sender, RoutedEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new SchoolFinderDialog());
        }

        private void DepartmentGuidance_Click(object sender, RoutedEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new DepartmentGuidanceDialog());
        }
    }
}
