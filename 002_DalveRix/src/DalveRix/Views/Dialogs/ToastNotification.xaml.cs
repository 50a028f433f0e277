/*
 * Shows a borderless, topmost toast whose icon and border colour follow the ToastType, fades and
 * slides it in once loaded, and closes it after durationMs unless it is closed first. The
 * constructor fills in the message, applies the type and, only for a positive duration, starts a
 * timer. The timer, the close button and forceClose all end in Close. The closing flag keeps
 * dismiss from closing the window a second time.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;

namespace DalveRix.Views.Dialogs {
    /// <summary>
    /// A compact, color-coded notification that slides down into view and auto-dismisses
    /// after a set duration.
    /// </summary>
    public partial class ToastNotification : Window {
        /// <summary>
        /// Null when durationMs is zero or negative, which is why every use goes through ?.
        /// </summary>
        private readonly DispatcherTimer autoCloseTimer;
        private bool closing;

        public ToastNotification(string message, ToastType type, int durationMs)
        {
            InitializeComponent();

            tbMessage.Text = message;
            applyType(type);

            Loaded += (s, e) => animateIn();

            // A non-positive duration creates no timer, so the toast stays open until the close
            // button or forceClose.
            if (durationMs > 0) {
                autoCloseTimer = new DispatcherTimer {
                    Interval = TimeSpan.FromMilliseconds(durationMs)
                };
                autoCloseTimer.Tick += (s, e) => {
                    // Stopping first keeps the timer from firing again, so it acts once.
                    autoCloseTimer.Stop();
                    dismiss();
                };
                autoCloseTimer.Start();
            }
        }

        private void applyType(ToastType type)
        {
            string brushKey;
            PackIconKind iconKind;
            // Info and any other value fall to the default, which uses InfoBrush and the
            // Information icon.
            switch (type) {
                case ToastType.Success:
                    brushKey = "SuccessBrush"; iconKind = PackIconKind.Check; break;
                case ToastType.Warning:
                    brushKey = "WarningBrush"; iconKind = PackIconKind.Alert; break;
                case ToastType.Error:
                    brushKey = "DangerBrush"; iconKind = PackIconKind.CloseCircle; break;
                default:
                    brushKey = "InfoBrush"; iconKind = PackIconKind.Information; break;
            }

            // One brush colours both the icon and the border. It is looked up by key in the
            // application resources, so those four keys must be defined there.
            var brush = (Brush) Application.Current.Resources[brushKey];
            icon.Kind = iconKind;
            icon.Foreground = brush;
            rootBorder.BorderBrush = brush;
        }

        private void animateIn()
        {
            // Sets the start state before animating: invisible and 18 px above the resting place.
            // Both animations last 180 ms, so the fade and the slide finish together.
            Opacity = 0;
            slideTransform.Y = -18;

            var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(180));
            BeginAnimation(OpacityProperty, fadeIn);

            var slideDown = new DoubleAnimation(-18, 0, TimeSpan.FromMilliseconds(180)) {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            slideTransform.BeginAnimation(TranslateTransform.YProperty, slideDown);
        }

        private void dismiss()
        {
            // Both the timer and the close button lead here, so a second call returns without
            // closing again.
            if (closing) {
                return;
            }

            closing = true;
            autoCloseTimer?.Stop();
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            autoCloseTimer?.Stop();
            dismiss();
        }

        /// <summary>
        /// Closes this toast immediately, bypassing the auto-close delay and Close button.
        /// </summary>
        public void forceClose()
        {
            autoCloseTimer?.Stop();
            closing = true;
            Close();
        }
    }
}
