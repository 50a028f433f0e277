/*
 * Opens the partner activation dialog when the partner flag is set and the standard one otherwise,
 * modally, and returns its result.
 */
using System.Windows;
using MireLio.Views.Dialogs;

namespace MireLio.Util.Activation
{
    public static class ActivationRouter
    {
        /// <summary>
        /// Opens the activation window for the current product mode.
        /// </summary>
        public static bool? show(Window owner = null)
        {
            Window dialog = KStrings.IS_RALTATRA
                ? (Window)new GuidedActivationDialog()
                : new ActivationDialog();

            var contextOwner = owner ?? System.Windows.Application.Current?.MainWindow;
            // WPF rejects an owner window that has not been shown, so an owner is attached only
            // when visible; the main window stands in when none is passed.
            if (contextOwner != null && contextOwner.IsVisible && !ReferenceEquals(contextOwner, dialog))
                dialog.Owner = contextOwner;
            return dialog.ShowDialog();
        }
    }
}
