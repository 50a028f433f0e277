/*
 * Shows the active user's current and best runs of consecutive study days.
 */
using MireLio.Util.Streak;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class StreaksDialog : Page
    {
        public StreaksDialog()
        {
            InitializeComponent();
            pageHeader.Title = "Streaks";
            tbCurrent.Text = StreakService.getCurrentStreakCount().ToString();
            tbBest.Text = StreakService.getBestStreakCount().ToString();
        }
    }
}
