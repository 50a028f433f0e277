/*
 * Startup window that sets up the database, seeded packages and saved theme, then after 1.5
 * seconds makes sure a profile exists and replaces itself with the main window. Cancelling the
 * first-profile dialog shuts the application down.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DalveRix.Util.DB;
using DalveRix.Views.Dialogs;
using MireLio.Util;
using MireLio.Views.Dialogs;
using MireLio.Util.Content;
using MireLio.Util.Theme;
using MireLio.Util.Users;

namespace MireLio.Views;

/// <summary>
/// Interaction logic for SplashScreen.xaml
/// </summary>
public partial class SplashScreen : Window
{
    public SplashScreen()
    {
        InitializeComponent();
        // Runs synchronously in the constructor, before the timer starts.
        DBCreator.getInstance().init();
        PackageService.getInstance().ensureSeeded();
        ThemeService.getInstance().applySavedTheme();

        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
        timer.Start();
        timer.Tick += (sender, args) =>
        {
            // Stopping on the first tick makes the timer fire only once.
            timer.Stop();
            gotoNextPage();
        };
    }

    private void gotoNextPage()
    {
        if (!UserProfileService.getInstance().hasProfiles)
        {
            // The hidden splash owns the dialog; a result other than true shuts down the
            // application.
            Hide();
            if (Util.KStrings.IS_RALTATRA
                ? !new RaltaTraLoginWindow(false)
                {
                    Owner = this
                }.ShowDialog().GetValueOrDefault()
                : !new UserProfileFormDialog(null, true)
                {
                    Owner = this
                }.ShowDialog().GetValueOrDefault())
            {
                Application.Current.Shutdown();
                return;
            }
        }
        ActiveUserService.getInstance().initialize();
        if (ActiveUserService.getInstance().getActiveProfile().isBaseUser)
        {
            // Registration is not awaited, so startup continues; failures are only logged.
            _ = Task.Run(async () =>
            {
                try { await AppUserRegistrationService.registerIfNeeded(); }
                catch (Exception ex) { Helpers.log($"Base profile registration deferred: {ex.Message}"); }
            });
        }
        var window = new MainWindow();
        // Assigned before Close so that closing the splash doesn't count as the main window
        // closing.
        Application.Current.MainWindow = window;
        window.Show();
        Close();
        window.Dispatcher.BeginInvoke(new Action(window.completeStartupNavigation));
    }
}
