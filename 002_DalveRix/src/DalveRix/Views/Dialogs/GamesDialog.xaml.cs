/*
 * Lists the games and opens the chosen one in the navigation frame. The speed challenge runs on
 * the installed subject picked in the combo box and opens only when one is picked.
 */
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Views.Games;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class GamesDialog : Page
    {
        private readonly FileReader fileReader = new FileReader(ExamSession.getModeFromActiveProduct());

        public GamesDialog()
        {
            InitializeComponent();
            pageHeader.Title = "Games";
            cbCourse.ItemsSource = fileReader.getCourses();
            cbCourse.SelectedIndex = 0;
        }

        private void btnMathsSprint_Click(object sender, RoutedEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new MathsSprintWindow(), false);
        }

        private void btnSpeedChallenge_Click(object sender, RoutedEventArgs e)
        {
            if (cbCourse.SelectedItem is Course course)
                AppNavigationService.getInstance()?.navigateTo(new SpeedChallengeWindow(fileReader, course), false);
        }

        private void btnWordChallenge_Click(object sender, RoutedEventArgs e)
        {
            AppNavigationService.getInstance()?.navigateTo(new WordChallengeWindow(), false);
        }
    }
}
