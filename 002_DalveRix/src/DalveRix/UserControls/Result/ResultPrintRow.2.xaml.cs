/*
 * Row that prints one exam's course title and its score percent, cut to an integer by the cast, so
 * 87.9 shows as 87.
 */
using MireLio.Model.Exam;
using System.Windows.Controls;

namespace DalveRix.UserControls.Result
{
    /// <summary>
    /// Interaction logic for ResultPrintRow.xaml
    /// </summary>
    public partial class ResultPrintRow : UserControl
    {
        public ResultPrintRow(Exams exam)
        {
            InitializeComponent();

            this.tbSubjectName.Text = exam.course.course_title;
            this.tbSubjectScore.Text = ((int) exam.scorePercent) + "";
        }
    }
}
