/*
 * Records study activity for the active user under a day key, skipping it when the install is not
 * activated. It also derives the current and longest runs of consecutive active days from the date
 * strings the repository returns.
 */
using DalveRix.Util.DB;
using MireLio.Util.Users;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MireLio.Util.Streak
{
    public static class StreakService
    {
        public static void record(string streakType)
        {
            // Inactive installations create no local activity history.
            if (!ActivationLogic.getInstance().isActivated)
            {
                return;
            }

            string localUserId = ActiveUserService.getInstance().activeLocalUserId;
            // Dates are written as yyyy-MM-dd strings, the same shape getCurrentStreakCount
            // compares against.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            StreakRepository.recordIfNotExists(localUserId, streakType, today);
        }

        public static int getCurrentStreakCount()
        {
            List<string> activityDates = StreakRepository.distinctActivityDatesForActiveUser(ActiveUserService.getInstance().activeLocalUserId);
            if (activityDates.Count == 0)
            {
                return 0;
            }

            // Starting from yesterday when today has no entry keeps a streak alive until a whole
            // day is missed. The walk expects newest-first dates, one per day. Today, yesterday
            // and three days ago give 2; a latest entry three days back gives 0.
            DateTime anchor = DateTime.Now.Date;
            if (activityDates[0] != anchor.ToString("yyyy-MM-dd"))
            {
                anchor = anchor.AddDays(-1);
            }

            int streakCount = 0;
            foreach (string value in activityDates)
            {
                if (value != anchor.ToString("yyyy-MM-dd"))
                {
                    break;
                }

                streakCount++;
                anchor = anchor.AddDays(-1);
            }

            return streakCount;
        }

        public static int getBestStreakCount()
        {
            List<DateTime> dates = StreakRepository.distinctActivityDatesForActiveUser(ActiveUserService.getInstance().activeLocalUserId)
                .Select(value => {
                    DateTime parsed;
                    return DateTime.TryParse(value, out parsed) ? parsed.Date : DateTime.MinValue;
                })
                .Where(date => date != DateTime.MinValue)
                .Distinct()
                .OrderBy(date => date)
                .ToList();

            // Over the parsed, deduplicated, ascending dates, a run grows by one at each next-day
            // step and restarts at 1 on any gap. Days 1, 2, 3, 5 and 6 give runs of 3 and 2, so
            // the best is 3. No dates give 0.
            int best = 0;
            int current = 0;
            DateTime? previous = null;

            foreach (DateTime date in dates)
            {
                current = previous.HasValue && (date - previous.Value).Days == 1 ? current + 1 : 1;
                best = Math.Max(best, current);
                previous = date;
            }

            return best;
        }
    }
}
