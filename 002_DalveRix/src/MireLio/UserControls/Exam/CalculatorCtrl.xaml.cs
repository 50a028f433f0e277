/*
 * An expression calculator that can be shown or hidden inside the exam. It evaluates the typed
 * text with CalculatorEvaluator when the user clicks equals or presses Enter.
 */
using Dravitia.Calculator;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MireLio.UserControls.Exam
{
    /// <summary>
    /// Interaction logic for CalculatorCtrl.xaml
    /// </summary>
    public partial class CalculatorCtrl : UserControl
    {
        public CalculatorCtrl()
        {
            InitializeComponent();
        }

        public void toggleCalc()
        {
            // Flips between Visible and Collapsed; it never sets Hidden.
            Visibility = Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            if (Visibility == Visibility.Visible)
            {
                // Focus is given only when the calculator is being shown, so the user can type
                // straight away.
                tbExpression.Focus();
            }
        }

        private void calculate()
        {
            try
            {
                // The result is formatted for the current culture, so 1.5 may display as "1,5".
                tbResult.Text = CalculatorEvaluator.Evaluate(tbExpression.Text).ToString(CultureInfo.CurrentCulture);
            }
            catch (FormatException ex)
            {
                tbResult.Text = ex.Message;
            }
        }

        private void BtnEquals_Click(object sender, RoutedEventArgs e)
        {
            calculate();
        }

        private void TbExpression_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                calculate();
                // Marking Enter handled stops the key from reaching parent controls after the
                // calculation has run.
                e.Handled = true;
            }
        }
    }
}
