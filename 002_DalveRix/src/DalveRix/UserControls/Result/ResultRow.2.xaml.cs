/*
 * Card for one exam result, bound through the myExamResult dependency property. Each time that
 * property changes, OnPropertyChanged calls updateUI, which fills in the name, the initial, the
 * raw score and the summed percentage score. For tutor exams it hides the scores behind asterisks.
 * Clicking the grid opens ResultWindow modally for results that are not tutor exams. The upload
 * button runs UploadExamResult asynchronously and switches an icon while it loads.
 */
using DalveRix.Action;
using DalveRix.Model.Exam;
using MireLio.Model.Exam;
using MireLio.Views;
using MireLio.Views.Dialogs;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalveRix.UserControls.Result
{
    /// <summary>
    /// Interaction logic for ResultRow.xaml
    /// </summary>
    public partial class ResultRow : UserControl
    {
        public ResultRow()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty myExamResultProperty = DependencyProperty.Register("myExamResult", typeof(ExamResult), typeof(ResultRow));
        public ExamResult myExamResult
        {
            get { return (ExamResult)GetValue(myExamResultProperty); }
            set { SetValue(myExamResultProperty, value); }
        }

        /// <summary>
        /// Returns early while no result is set. The percent score adds up every exam's
        /// scorePercent, rounds up, and sets it against 100 per exam: two exams at 45.5 and 60.2
        /// give 106/200.
        /// </summary>
        private void updateUI()
        {
            if(myExamResult == null)
            {
                return;
            }
            float totalUTME_scorePercent = 0;
            var maxUTME_score = myExamResult.examsList.Count * 100;

            foreach (Exams exam in myExamResult.examsList)
            {
                totalUTME_scorePercent += exam.scorePercent;
            }

            double utmeScore = Math.Ceiling(totalUTME_scorePercent);

            // Giving a default name also keeps the first-letter lookup below from indexing an
            // empty string.
            if (string.IsNullOrEmpty(myExamResult.username))
            {
                myExamResult.username = "User";
            }

            tbScore.Text = myExamResult.username + ": " + (myExamResult.IsTutorExam ? "**/**" : myExamResult.totalScore + "/" + myExamResult.totalNumOfQuestions);
            tbUTMEscore.Text = "WAEC Score: " + (myExamResult.IsTutorExam ? "**/**" : utmeScore+"/"+ maxUTME_score);


            tbFirstLetter.Text = myExamResult.username[0].ToString().ToUpper();

            tbTotalScore.Text = myExamResult.IsTutorExam?"**" : myExamResult.totalScore + "";
            tbTotalNumOfQuestions.Text = myExamResult.IsTutorExam ? "**" :  myExamResult.totalNumOfQuestions + "";
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // DependencyProperty.ToString returns the registered name, so this matches only
            // changes to myExamResult.
            if (e.Property.ToString().Equals("myExamResult"))
            {
                updateUI();
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (myExamResult.IsTutorExam)
            {
                MessageBox.Show("Your result is to be submitted to the organizer", "Exam Result");
                return;
            }

            new ResultWindow(myExamResult).ShowDialog();
        }
        /// <summary>
        /// Only success is reported; a failed response shows no message. The callback sets the icon
        /// from the loading flag that the action passes in.
        /// </summary>
        private async void uploadResult()
        {
          var uploadAction =   new UploadExamResult(myExamResult);

            var response = await uploadAction.run((isLoading) =>
            {
                iconUploadResult.Kind = isLoading ? PackIconKind.Loading : PackIconKind.CloudCheck;
            });

            if (response.isSuccessful)
            {
                MessageBox.Show("Exam Result uploaded successfully", "Result upload");
            }
        }

        private void btnUploadResult_Click(object sender, RoutedEventArgs e)
        {
            uploadResult();
        }
    }
}
