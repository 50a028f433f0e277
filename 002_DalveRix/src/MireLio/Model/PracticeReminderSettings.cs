/*
 * Stores practice reminder choices together with scheduler bookkeeping that records what has
 * already fired and when the weekly report was last shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MireLio.Model
{
    // Weekday-keyed reminder times with Mon–Fri 18:00 defaults.
    public class PracticeReminderSettings
    {
        /// <summary>
        /// Reminders start off. The default dictionary maps keys 1 to 5 each to its own separate
        /// list holding 18:00.
        /// </summary>
        public bool enabled { get; set; }

        // weekday (System.DayOfWeek cast to int, 0=Sunday..6=Saturday) → times on that day.
        public Dictionary<int, List<TimeSpan>> weekdayReminders { get; set; } =
            Enumerable.Range(1, 5).ToDictionary(d => d, _ => new List<TimeSpan> { new TimeSpan(18, 0, 0) });

        // scheduler state: last date a reminder fired, and which scheduled
        // times on that date have already fired.
        public string lastFiredDate { get; set; }
        public List<string> firedTimesToday { get; set; } = new List<string>();

        // Date the weekly-report popup was last shown.
        public string lastWeeklyReportShownDate { get; set; }
    }
}
