/*
 * Runs a once-a-minute check that shows a tray balloon when a weekly report or a practice reminder
 * is due. A single lazily created instance owns one NotifyIcon and one DispatcherTimer. Each check
 * loads the active user's settings and tries the Monday report first, then that weekday's reminder
 * times. It records fired dates and times back into the settings so nothing fires twice on one
 * date. The balloon click handler reads pendingDestination, which showBalloon sets, to choose
 * which dialog to open.
 */
using MireLio.Model;
using MireLio.Util.ProgressReport;
using DalveRix.Views.Dialogs;
using System;
using System.Windows.Threading;

namespace MireLio.Util.Notifications
{
    /// <summary>
    /// Fires a desktop balloon notification at the times defined in the active user's
    /// PracticeReminderSettings, once per scheduled time per day, and from 9:00 AM local time every
    /// Monday announces the weekly progress report instead. Clicking the balloon navigates to the
    /// study plan or the progress report.
    /// </summary>
    public class PracticeReminderScheduler
    {
        private static PracticeReminderScheduler instance;

        private static readonly TimeSpan TICK_INTERVAL = TimeSpan.FromSeconds(60);

        private readonly System.Windows.Forms.NotifyIcon notifyIcon;
        private DispatcherTimer timer;

        public static PracticeReminderScheduler getInstance()
        {
            if (instance == null)
            {
                instance = new PracticeReminderScheduler();
            }
            return instance;
        }

        private PracticeReminderScheduler()
        {
            notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetExecutingAssembly().Location),
                Visible = false
            };
            notifyIcon.BalloonTipClicked += (s, e) =>
            {
                AppNavigationService nav = AppNavigationService.getInstance();
                // The destination is read when the click happens, so it is whatever the most
                // recently shown balloon set.
                if (pendingDestination == ReminderDestination.ProgressReport)
                {
                    nav?.navigateTo(new ProgressReportDialog(), false);
                }
                else
                {
                    nav?.navigateTo(new StudyPlanDialog(), false);
                }
                MainWindow.current?.Activate();
            };
        }

        public void start()
        {
            // A second start while running does nothing; after stop, start creates a fresh timer
            // and checks again at once.
            if (timer != null) return;

            timer = new DispatcherTimer { Interval = TICK_INTERVAL };
            timer.Tick += (s, e) => checkAndFireReminder();
            timer.Start();
            // Checking straight away means a due reminder shows at startup instead of after the
            // first 60-second tick.
            checkAndFireReminder();
        }

        public void stop()
        {
            timer?.Stop();
            timer = null;
            notifyIcon.Visible = false;
        }

        // The Monday 09:00 weekly report is checked first - its timing is fixed in code.
        private void checkAndFireReminder()
        {
            PracticeReminderSettings settings = PracticeReminderSettingsService.getForActiveUser();
            DateTime now = DateTime.Now;
            string today = now.ToString("yyyy-MM-dd");

            // Any check on a Monday from 09:00 local time can fire, once per date, and this runs
            // even when reminders are disabled; if the last 7 days hold no attempts, nothing is
            // recorded, so the report is rebuilt on every tick that day.
            if (now.DayOfWeek == DayOfWeek.Monday
                && now.TimeOfDay >= new TimeSpan(9, 0, 0)
                && settings.lastWeeklyReportShownDate != today)
            {
                MireLio.Model.ProgressReport report = ProgressReportGenerator.build(7);
                if (report.current.totalAttempted > 0)
                {
                    showBalloon("Your weekly progress report is ready.", ReminderDestination.ProgressReport);
                    settings.lastWeeklyReportShownDate = today;
                    PracticeReminderSettingsService.saveForActiveUser(settings);
                    // Returning here defers any due daily reminder to a later tick, at least a
                    // minute later.
                    return;
                }
            }

            if (!settings.enabled)
            {
                notifyIcon.Visible = false;
                return;
            }

            // A new date starts an empty fired list; the reset is only saved when a reminder
            // fires.
            if (settings.lastFiredDate != today)
            {
                settings.firedTimesToday = new System.Collections.Generic.List<string>();
                settings.lastFiredDate = today;
            }

            // Reminder times are keyed by the DayOfWeek number, Sunday 0 to Saturday 6; a day with
            // no entry shows nothing.
            if (!settings.weekdayReminders.TryGetValue((int)now.DayOfWeek, out System.Collections.Generic.List<TimeSpan> timesForDay)) return;

            foreach (TimeSpan time in timesForDay)
            {
                // Every time already passed today counts as due, so missed times still fire; e.g.
                // with 08:00 and 18:00 set and the app opened at 19:00, 08:00 fires now and 18:00
                // on the next tick.
                if (now.TimeOfDay < time) continue;

                // The key keeps hours and minutes only, e.g. 18:30 gives "18:30", so two times
                // within the same minute share one key and only one of them fires.
                string timeKey = time.ToString("hh\\:mm");
                if (settings.firedTimesToday.Contains(timeKey)) continue;

                showBalloon("Time for your daily practice! Open your study plan to keep your streak going.", ReminderDestination.StudyPlan);
                settings.firedTimesToday.Add(timeKey);
                PracticeReminderSettingsService.saveForActiveUser(settings);
                return;
            }
        }

        private ReminderDestination pendingDestination = ReminderDestination.StudyPlan;

        private void showBalloon(string message, ReminderDestination destination)
        {
            pendingDestination = destination;
            notifyIcon.Visible = true;
            // The balloon is shown with a 10000 ms timeout and the app name as its title.
            notifyIcon.ShowBalloonTip(10000, KStrings.APP_NAME, message, System.Windows.Forms.ToolTipIcon.Info);
        }

        private enum ReminderDestination
        {
            StudyPlan,
            ProgressReport
        }
    }
}
