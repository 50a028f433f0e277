/*
 * Shows short, non-blocking notices as ToastNotification windows. Only one toast is tracked at a
 * time, through the shared `current` field. `show` drops blank messages and routes the work to the
 * UI dispatcher, running it directly when already on the UI thread and queuing it otherwise.
 * `showInternal` closes the previous toast, records the new one, gives it an owner window, places
 * it near the top-right of the work area and shows it. The typed helpers all pass through `show`
 * with the default duration.
 */
using System;
using System.Linq;
using System.Windows;
using DalveRix.Views.Dialogs;

namespace MireLio.Util
{
    // Global toast notification service. Call ToastService.show() (or one of the typed
    // helpers) from anywhere instead of MessageBox for non-blocking feedback.
    // One toast at a time — a new one replaces any that is still on screen.
    public static class ToastService
    {
        /// <summary>
        /// Lifetime passed to ToastNotification when no duration is given; the four typed helpers
        /// always use it.
        /// </summary>
        private const int defaultDurationMs = 3500;

        /// <summary>
        /// The toast now on screen, or null. It is only touched inside showInternal and the Closed
        /// handlers, both of which run on the UI thread.
        /// </summary>
        private static ToastNotification current;

        public static void show(string message,
                                ToastType type = ToastType.Info,
                                int durationMs = defaultDurationMs)
        {
            if (string.IsNullOrWhiteSpace(message))
                return;

            // When no Application object exists, there is no dispatcher to show a window on, so
            // the call does nothing.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;

            // Windows must be created on the UI thread. BeginInvoke queues the work without
            // waiting, so callers on other threads return immediately.
            if (dispatcher.CheckAccess())
            {
                showInternal(message, type, durationMs);
            }
            else
            {
                dispatcher.BeginInvoke(new Action(() => showInternal(message, type, durationMs)));
            }
        }

        public static void showInfo(string message)    => show(message, ToastType.Info);
        public static void showSuccess(string message) => show(message, ToastType.Success);
        public static void showWarning(string message) => show(message, ToastType.Warning);
        public static void showError(string message)   => show(message, ToastType.Error);

        private static void showInternal(string message, ToastType type, int durationMs)
        {
            // Replace whatever is currently showing.
            current?.forceClose();
            current = null;

            var toast = new ToastNotification(message, type, durationMs);
            current = toast;
            // A replaced toast may fire Closed after the new one is stored, so the reference check
            // keeps it from clearing the newer toast.
            toast.Closed += (s, e) =>
            {
                if (ReferenceEquals(current, toast))
                    current = null;
            };

            // Parent the toast to the topmost visible window so it renders above that
            // window's own dialogs (e.g. confirm prompts) instead of behind them.
            var owner = resolveOwnerWindow();
            if (owner != null)
                toast.Owner = owner;

            // Pin to the top-right of the primary screen's work area (excludes the
            // taskbar, so it never lands behind it).
            var workArea = SystemParameters.WorkArea;
            // For example, a work area with Right 1920 and a toast 300 wide gives Left 1596, a
            // 24-unit margin from the edge.
            toast.Left = workArea.Right - toast.Width - 24;
            toast.Top = workArea.Top + 24;

            toast.Show();
        }

        // Picks the window that should own the toast: the visible application window
        // that currently has focus, falling back to the main window, then whatever is left.
        private static Window resolveOwnerWindow()
        {
            var candidates = Application.Current?
                .Windows.OfType<Window>()
                .Where(w => w.IsVisible)
                .ToList();

            if (candidates == null || candidates.Count == 0)
                return null;

            // Priority order: the focused window, then MainWindow, then the first visible window
            // in the Windows collection.
            return candidates.FirstOrDefault(w => w.IsActive)
                ?? candidates.FirstOrDefault(w => w == Application.Current.MainWindow)
                ?? candidates.First();
        }
    }
}
