/*
 * Offers the two kinds of tutor: tutorial centres near the user, or the study coach chat.
 */
using MireLio.Util;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class SelectTutorTypeDialog : Page
    {
        public SelectTutorTypeDialog()
        {
            InitializeComponent();
            pageHeader.Title = "Find a Tutor";
        }

        private void btnCenters_Click(object sender, RoutedEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new TutorialCentersDialog(), false);
        }

        private void btnStudyCoach_Click(object sender, RoutedEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new StudyCoachDialog(), false);
        }
    }
}
