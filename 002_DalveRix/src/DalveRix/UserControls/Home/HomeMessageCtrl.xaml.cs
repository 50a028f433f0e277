/*
 * Lists the messages returned by the ExamBody singleton in boxMessageList once the control's XAML
 * is loaded.
 */
using DalveRix.ExamBody;
using System.Windows.Controls;

namespace DalveRix.UserControls.Home
{
    /// <summary>
    /// Interaction logic for HomeMessageCtrl.xaml
    /// </summary>
    public partial class HomeMessageCtrl : UserControl
    {
        public HomeMessageCtrl()
        {
            InitializeComponent();

            boxMessageList.ItemsSource = ExamBody.ExamBody.getInstance().getMessages();
        }
    }
}
