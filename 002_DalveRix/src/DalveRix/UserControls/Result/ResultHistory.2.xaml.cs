/*
 * Window that shows a list of exam results, binding its XAML to itself so that the examResults
 * property is the binding source.
 */
using DalveRix.Model.Exam;
using System.Collections.Generic;
using System.Windows;

namespace DalveRix.UserControls.Result
{
    /// <summary>
    /// Interaction logic for ResultHistory.xaml
    /// </summary>
    public partial class ResultHistory : Window
    {
        public List<ExamResult> examResults { get; set; }

        public ResultHistory(List<ExamResult> examResults)
        {
            InitializeComponent();

            this.examResults = examResults;
            this.DataContext = this;
        }
    }
}
