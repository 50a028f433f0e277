/*
 * Shows a finished exam result as charts and a score table. The constructor builds the column and
 * pie chart series, then builds the table rows with a totals row appended and sets the gauge, and
 * only then makes itself the binding source so the first binding pass sees every property filled.
 * Printing hands the totals table and combined score to a modal print window.
 */
using DalveRix.Model.Exam;
using DalveRix.Views;
using MireLio.Model;
using MireLio.Model.Exam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using LiveCharts.Wpf.Charts.Base;


namespace MireLio.Views {
    /// <summary>
    /// Interaction logic for ResultWindow.xaml
    /// </summary>
    public partial class ResultWindow : Window {
        private readonly ExamResult examResult;

        public List<Exams>  examsList { get; set; } 
        public List<Exams> examsListWithTotal { get; set; }

        /// <summary>
        /// Maximum combined score, 100 per exam.
        /// </summary>
        double totalPercentScore;
        /// <summary>
        /// Sum of the per-exam percentages, rounded up.
        /// </summary>
        double percentScoreInt;
        public ResultWindow(ExamResult examResult)  {
            InitializeComponent();
            this.examResult = examResult;
            examsList = examResult.examsList;

            createCollection(examsList);
            dataGridComponents();
            DataContext = this;
        }

        private void dataGridComponents() {
            float scorePercent = 0;
            // Example: three exams scoring 45.5, 60 and 72.2 give 300 as the maximum and 177.7,
            // which rounds up to 178 and shows as 178/300.
            totalPercentScore = examsList.Count() * 100;
            foreach (Exams exam in examsList) {
                scorePercent += exam.scorePercent;
            }
            percentScoreInt = System.Math.Ceiling(scorePercent);

            examsListWithTotal = new List<Exams>();
            // A synthetic row that holds the result's own totals, labelled Total through its
            // course code and appended after the real exams.
            Exams myTotal = new Exams() {
                scoreCount = examResult.totalScore,
                selectedNumOfQuestion = examResult.totalNumOfQuestions,
                totalVisited = examResult.totalVisited,
                totalAttempted = examResult.totalAttempted,
                scorePercent = examResult.totalScorePercent,
                utmeScoreText = $"{percentScoreInt}/{totalPercentScore}",
                course = new Course() {
                    course_code = "Total",
                }
            };

            examsListWithTotal.AddRange(examsList);
            examsListWithTotal.Add(myTotal);
           
            guageChart.To = totalPercentScore;
            guageChart.Value = percentScoreInt;
            tbScore.Text = $"{percentScoreInt}/{totalPercentScore}";

        }

        /// <summary>
        /// Chart
        /// </summary>
        public SeriesCollection SeriesCollection { get; set; }
        public SeriesCollection PieSeriesCollection { get; set; }
        public string[] Labels { get; set; }
        public Func<double, string> Formatter { get; set; }
        private void createCollection(List<Exams> examsList) {

            // On null the chart properties stay unset.
            if (examsList == null) return;

            PieSeriesCollection = new SeriesCollection();
            ChartValues<float> maxScoreValue = new ChartValues<float>();
            ChartValues<float> scorePercentValue = new ChartValues<float>();

            Labels = new string[examsList.Count()];

            int labelsIndex = 0;
            // Labels and both column series are filled in the same order, so index i in each
            // refers to the same exam. Each exam's Max Score bar is fixed at 100, and each exam
            // also gets its own single-slice pie series.
            foreach (Exams exams in examsList) {
                maxScoreValue.Add(100);
                scorePercentValue.Add(exams.scorePercent);

                Labels[labelsIndex] = exams.course.course_code;
                PieSeriesCollection.Add(new PieSeries {
                    Title = exams.course.course_code,
                    Values = new ChartValues<ObservableValue> { new ObservableValue(exams.scorePercent) },
                    DataLabels = true
                });
                labelsIndex++;
            }

            SeriesCollection = new SeriesCollection {
                new ColumnSeries
                {
                    Title = "Max Score",
                    Values = maxScoreValue
                },
                new ColumnSeries
                {
                    Title = "Your Score",
                    Values = scorePercentValue
                }
            };


            // Axis values use the standard N numeric format, with group separators and the
            // culture's default number of decimals.
            Formatter = value => value.ToString("N");
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e) {
            ResultPrint resultPrint = new ResultPrint(examsListWithTotal, 
                percentScoreInt, 
                totalPercentScore, 
                examResult.username);
            // Modal, so this window waits until printing is closed.
            resultPrint.ShowDialog();
        }

      
    }
}
