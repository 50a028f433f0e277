/*
 * Window that shows the student's name, the subjects, the scores and one row per exam, and prints
 * that layout through the system print dialog.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MireLio.Model.Exam;
using DalveRix.UserControls.Result;


namespace DalveRix.Views
{
    /// <summary>
    /// Interaction logic for ResultPrint.xaml
    /// </summary>
    public partial class ResultPrint : Window
    {
        private string username;
        /// <summary>
        /// Every entry except the last becomes a row and adds its course title to the subject list.
        /// An empty or one-item list adds no rows.
        /// </summary>
        public ResultPrint(List<Exams> examsListWithTotal, double userTotalPercentScoreInt, double totalAvailablePercentScore, string username)
        {
            this.username = username;
            InitializeComponent();
            #region SET DATA

            //Set User, Subject, Score
            string subjects = "";
            int len = examsListWithTotal.Count;
            for (int i = 0; i < len - 1; i++)
            {
                Exams exam = examsListWithTotal[i];
                spBox.Children.Add(new ResultPrintRow(exam));
                subjects += exam.course.course_title + ", ";
            }
            tbUser.Text = username;
            // Strips the trailing separator: "Math, Physics, " becomes "Math, Physics," after the
            // space trim and "Math, Physics" after the comma trim.
            tbSubjects.Text = subjects.Trim(' ').Trim(',');
            tbScore.Text = userTotalPercentScoreInt + "";
            // tbScore shows the user's score alone, while tbTotalScore shows it over the available
            // total, e.g. 140/200.
            tbTotalScore.Text = userTotalPercentScoreInt + "/" + totalAvailablePercentScore;
            #endregion
        }
        /// <summary>
        /// The Print button sits inside container, so it is hidden before printing to keep it off
        /// the page. It is shown again afterwards, including when the dialog is cancelled.
        /// </summary>
        public void print()
        {
            //Print Visual Container: container        
            btnPrint.Visibility = Visibility.Hidden;
            PrintDialog printDialog = new PrintDialog();
            // ShowDialog returns a nullable bool, and printing happens only on an explicit true.
            if (printDialog.ShowDialog() == true)
            {
                //print whole context
                printDialog.PrintVisual(container, username + " Result Print");
            }
            btnPrint.Visibility = Visibility.Visible;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            print();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window and marks the key as handled so it goes no further.
            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }
        }
    }
}
