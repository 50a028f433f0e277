/*
 * A share button that opens a drop-down menu with three items: save, copy and print. Each item
 * asks the host's reportProvider for the current report at click time and passes it to the
 * matching PerformanceShareService call. The shared run helper does nothing when the provider is
 * unset or returns null. It turns any exception from the service call into a log entry and an
 * error toast, so a failed share never escapes the click handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MireLio.Util;
using MireLio.Util.PerformanceSharing;
using MireLio.Util.Theme;
using DalveRix.Views.Dialogs;
namespace DalveRix.UserControls.Shared
{
    /// <summary>
    /// The "share your performance" button: a small button that opens a menu of three actions on the
    /// shareable report card. The card can be saved as an image, copied to the clipboard as an image,
    /// or printed. The host supplies the report at click time through reportProvider.
    /// </summary>
    public partial class PerformanceShareButton : UserControl
    {
        /// <summary>Produces the current shareable report; returns null when there is nothing to share.</summary>
        public Func<ShareablePerformanceReport> reportProvider { get; set; }

        /// <summary>The caption beside the button, also used as its accessible name.</summary>
        public string label
        {
            get { return tbLabel.Text; }
            set
            {
                tbLabel.Text = value;
                // Keeps the screen-reader name equal to the visible caption whenever label is
                // assigned.
                System.Windows.Automation.AutomationProperties.SetName(btnShare, value);
            }
        }
        public PerformanceShareButton()
        {
            InitializeComponent();
            // Seeds the accessible name from the caption set in markup ("Share"), because the
            // label setter may never be called.
            System.Windows.Automation.AutomationProperties.SetName(btnShare, tbLabel.Text);
        }

        private void Share_Click(object sender, RoutedEventArgs e)
        {
            // The menu is the button's context menu, so a left click has to open it explicitly,
            // anchored below the button.
            shareMenu.PlacementTarget = btnShare;
            shareMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            shareMenu.IsOpen = true;
        }
        private void run(Action<ShareablePerformanceReport> action)
        {
            // A missing provider and a null report are treated the same way: the click is silently
            // dropped.
            ShareablePerformanceReport report = reportProvider?.Invoke();
            if (report == null) return;
            try
            {
                action(report);
            }
            catch (Exception ex)
            {
                Helpers.log("PerformanceShareButton: " + ex.Message, false);
                ToastService.show("Could not prepare the share file. Please try again.", ToastType.Error);
            }
        }

        private void SaveImage_Click(object sender, RoutedEventArgs e)
        {
            run((report) =>
            {
                String saved = PerformanceShareService.saveImage(report);
                // Only a non-null path counts as saved and earns a success toast.
                if (saved != null) ToastService.show("Image saved to " + saved, ToastType.Success);
            });
        }

        private void CopyImage_Click(object sender, RoutedEventArgs e)
        {
            run((report) =>
            {
                PerformanceShareService.copyImage(report);
                ToastService.show("Image copied. Paste it into a chat or email to share.", ToastType.Success);
            });
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            run((report) => PerformanceShareService.print(report));
        }
    }
}
