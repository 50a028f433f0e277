/*
 * A clickable tile for one question in the exam's question grid. It shows the question's
 * arrangement number, in bold with a 2-wide border when that number equals currentNo, and light
 * green once the question is attempted. A click hands the question back through the callback. The
 * owner refreshes an existing tile by calling updateUI again instead of rebuilding it.
 */
using MireLio.Model.Exam;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MireLio.UserControls.Exam
{
    /// <summary>
    /// Interaction logic for QuestionNumberTilesCtrl.xaml
    /// </summary>
    public partial class QuestionNumberTilesCtrl : UserControl
    {
        /// <summary>
        /// Replaced on each updateUI, so a click reports the question shown most recently.
        /// </summary>
        private Question question;
        private readonly Action<Question> onClick;

        public QuestionNumberTilesCtrl(Question question, int currentNo, Action<Question> onClick)
        {
            InitializeComponent();
            this.onClick = onClick;
            updateUI(question, currentNo);
        }

        public void updateUI(Question question, int currentNo)
        {
            this.question = question;
            tileButton.Content = question.arrangement_no;
            tileButton.FontWeight = question.arrangement_no == currentNo ? FontWeights.Bold : FontWeights.Normal;
            tileButton.BorderThickness = new Thickness(question.arrangement_no == currentNo ? 2 : 1);
            if (question.isAttempted)
            {
                tileButton.Background = Brushes.LightGreen;
            }
            else
            {
                // Clearing the local value, rather than assigning some brush, lets the style's
                // default background return when the question is no longer attempted.
                tileButton.ClearValue(BackgroundProperty);
            }
        }

        private void TileButton_Click(object sender, RoutedEventArgs e)
        {
            onClick(question);
        }
    }
}
