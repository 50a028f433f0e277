/*
 * Shows one subject's course title and its score percent as a whole number.
 */
using MireLio.Model.Exam;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.UserControls.Result
{
    public partial class ResultPrintRow : UserControl
    {
        public ResultPrintRow(Exams exam)
        {
            InitializeComponent();
            
            tbSubjectName.Text = exam.course.course_title;
            // The int cast drops the fraction toward zero, so 87.9 is shown as 87.
            tbSubjectScore.Text = ((int)exam.scorePercent + "" );
        }
    }
}
