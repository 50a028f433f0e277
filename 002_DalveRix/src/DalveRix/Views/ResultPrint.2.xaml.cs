/*
 * A printable results window with one row per exam, the user's name, a comma-separated subject
 * list and the score, plus a button that sends the container element to the print dialog.
 */
using DalveRix.UserControls.Result;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MireLio.Model.Exam;

namespace DalveRix.Views
{
    /// <summary>
    /// Interaction logic for ResultPrint.xaml
    /// </summary>
    public partial class ResultPrint : Window
    {
        private string username;
        public ResultPrint(List<Exams> examsListWithTotal, double userTotalPercentScoreInt, double totalAvailablePercentScore, string username)
        {
            this.username = username;
            InitializeComponent();
            string subjectList = "";
            var length = examsListWithTotal.Count;
            // The loop stops before the last list entry, so that entry gets no row and its title
            // is left out of the subject list.
            for(int i = 0; i < length - 1; i++)
            {
                Exams exam = examsListWithTotal[i];
                spBox.Children.Add(new ResultPrintRow(exam));
                subjectList += exam.course.course_title + ", ";
            }
            tbUser.Text = username;
            // Trimming spaces and then commas drops the trailing separator, so "Maths, English, "
            // becomes "Maths, English".
            tbSubjects.Text = subjectList.Trim(' ').Trim(',');
            tbScore.Text = userTotalPercentScoreInt + "";
            tbTotalScore.Text = userTotalPercentScoreInt + "/" + totalAvailablePercentScore;

        }

        public void print()
        {
            // The button is hidden while the dialog and printing run and is shown again
            // afterwards, whether or not the user confirms.
            btnPrint.Visibility = Visibility.Hidden;
            PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintVisual(container, username + " Result Print");
            }
            btnPrint.Visibility = Visibility.Visible;
        }
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            print();
        }
    }
}
