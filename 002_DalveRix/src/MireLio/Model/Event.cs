/*
 * Describes a timed exam event and its subjects as received from the API, and works out whether it
 * is pending, active or ended at a given moment. getStatusByTime trusts the server's ended and
 * pending statuses. Otherwise it compares the clock with starts_at and duration. getDurationInSecs
 * gives the countdown length.
 */
using System;
using System.Collections.Generic;

namespace MireLio.Model
{
    public class Event
    {
        public const string STATUS_PENDING = "pending";
        public const string STATUS_ACTIVE = "active";
        public const string STATUS_ENDED = "ended";

        public int id { get; set; }
        public string code { get; set; }
        public string title { get; set; }
        public int duration { get; set; } // Minutes
        public int num_of_subjects { get; set; }
        public bool shuffle { get; set; }
        public List<EventCourse> event_courses { get; set; }

        // Whether to show result at the end. Defaults to true when the field is missing.
        public bool? show_result { get; set; }

        public bool shouldShowResult
        {
            get { return show_result ?? true; }
        }

        // One of STATUS_* above.
        public string status { get; set; }
        // Starting time, or null when no scheduled start was chosen.
        public string starts_at { get; set; }

        public int exam_content_id { get; set; }

        // An ended or pending status from the server wins; otherwise the
        // status is derived from the starting time and the duration.
        public string getStatusByTime(DateTime now)
        {
            if (status == STATUS_ENDED)
                return STATUS_ENDED;

            if (status == STATUS_PENDING)
                return STATUS_PENDING;

            // starts_at is parsed with the current culture. A null or unreadable value counts as
            // starting now, so the event reads as active for any duration of zero or more.
            if (!DateTime.TryParse(starts_at, out DateTime startsAt))
                startsAt = now;

            double elapsedMinutes = (now - startsAt).TotalMinutes;
            if (elapsedMinutes < 0)
                return STATUS_PENDING;

            // Example: an event starts at 10:00 with duration 60. At 09:50 it is pending, at 10:30
            // and at exactly 11:00 it is active, and at 11:01 it is ended.
            return elapsedMinutes <= duration
                ? STATUS_ACTIVE
                : STATUS_ENDED;
        }

        // Seconds: duration (min) × 60
        public int getDurationInSecs()
        {
            // Example: 90 minutes gives 5400.
            return duration * 60;
        }

        public override string ToString()
        {
            Console.WriteLine("id = " + this.id + ", code = " + this.code + ", title = " + this.title + ", duration = " + this.duration + ", num_of_subjects = " + this.num_of_subjects);
            return base.ToString();
        }
    }
}
