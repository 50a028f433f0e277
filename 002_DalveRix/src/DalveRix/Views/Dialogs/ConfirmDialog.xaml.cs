/*
 * Shows a modal confirmation window with a title, a message and two or three buttons, and tells
 * the caller which one was pressed. show returns a bool and uses only the positive and negative
 * buttons, while showChoice also reveals the neutral button and returns the stored choice. Both
 * attach the dialog to the main window only when it is visible, so it can centre on it.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class ConfirmDialog : Window
    {
        /// <summary>
        /// Set by whichever button handler runs before the window closes; showChoice reads it after
        /// ShowDialog returns. Closing with no button leaves it at Negative, ConfirmChoice's first member.
        /// </summary>
        private ConfirmChoice choice;

        private ConfirmDialog(string title, string message, string positiveLabel, string negativeLabel, bool isDestructive)
        {
            InitializeComponent();
            tbTitle.Text = title;
            tbMessage.Text = message;
            btnPositive.Content = positiveLabel;
            btnNegative.Content = negativeLabel;
            AutomationProperties.SetName(btnPositive, positiveLabel);
            AutomationProperties.SetName(btnNegative, negativeLabel);
            // Screen readers announce the whole prompt as the window name.
            AutomationProperties.SetName(this, title + ". " + message);
            if (isDestructive)
            {
                // Destructive prompts paint the confirm button red and match its border to it.
                btnPositive.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#C62828");
                btnPositive.BorderBrush = btnPositive.Background;
            }
        }

        public static bool show(string title, string message, string positiveLabel = "Continue", string negativeLabel = "Cancel", bool isDestructive = false)
        {
            var dialog = new ConfirmDialog(title, message, positiveLabel, negativeLabel, isDestructive);
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsVisible)
                dialog.Owner = Application.Current.MainWindow;
            // True only after the positive button, the only handler that sets DialogResult to
            // true; any other way of closing gives false.
            return dialog.ShowDialog() == true;
        }

        /// <summary>
        /// Shows a dialog with Positive / Neutral / Negative choices. Returns which one
        /// the user clicked.
        /// </summary>
        public static ConfirmChoice showChoice(string title, string message, string positiveLabel, string neutralLabel, string negativeLabel = "Cancel")
        {
            var dialog = new ConfirmDialog(title, message, positiveLabel, negativeLabel, false);
            dialog.btnNeutral.Content = neutralLabel;
            dialog.btnNeutral.Visibility = Visibility.Visible;
            // Widened from the default 420 to fit the third button.
            dialog.Width = 500;
            AutomationProperties.SetName(dialog.btnNeutral, neutralLabel);
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsVisible)
                dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
            return dialog.choice;
        }

        private void btnPositive_Click(object sender, RoutedEventArgs e) { choice = ConfirmChoice.Positive; DialogResult = true; }
        private void btnNeutral_Click(object sender, RoutedEventArgs e) { choice = ConfirmChoice.Neutral; DialogResult = false; }
        private void btnNegative_Click(object sender, RoutedEventArgs e) { choice = ConfirmChoice.Negative; DialogResult = false; }
    }
}
