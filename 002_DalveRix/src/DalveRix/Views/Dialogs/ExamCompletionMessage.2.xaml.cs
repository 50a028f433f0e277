/*
 * Shows a modal completion notice for a finished exam, keeping the given exam result in a field;
 * the okay button closes the window with a true result.
 */
using DalveRix.Model.Exam;
using MireLio.Util;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ExamCompletionMessage.xaml
    /// </summary>
    public partial class ExamCompletionMessage : Window
    {
        private ExamResult examResult;
        public ExamCompletionMessage(ExamResult examResult)
        {
            InitializeComponent();
            this.examResult = examResult;
        }

        private void submitResult()
        {
        }

        private void btOkay_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
