/*
 * Shows a fixed completion message for a finished exam and closes with DialogResult true when Okay
 * is clicked. The ExamResult passed in is kept in a field.
 */
using DalveRix.Model.Exam;
using System.Windows;

namespace DalveRix.Views.Dialogs {
    /// <summary>
    /// Interaction logic for ExamCompletionMessage.xaml
    /// </summary>
    public partial class ExamCompletionMessage : Window {
        ExamResult examResult;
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
