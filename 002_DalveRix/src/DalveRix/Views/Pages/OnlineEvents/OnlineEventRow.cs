/*
 * Wraps one event JSON object for list display. Each property reads its field on demand and falls
 * back to a default instead of failing when the key is missing.
 */
using Newtonsoft.Json.Linq;
using MireLio.Util.OnlineEvents;

namespace DalveRix.Views.Pages.OnlineEvents
{
    public class OnlineEventRow
    {
        public JObject json { get; }

        public OnlineEventRow(JObject json)
        {
            this.json = json;
        }

        public int id
        {
            // A missing id reads as 0.
            get { return json["id"]?.Value<int>() ?? 0; }
        }

        public string title
        {
            get { return json["title"]?.ToString() ?? "Untitled event"; }
        }

        public string examBody
        {
            // Reads exam_name only when exam_content is a JSON object; any other shape or a
            // missing key gives an empty string.
            get { return (json["exam_content"] as JObject)?["exam_name"]?.ToString() ?? ""; }
        }

        public string codeLabel
        {
            get { return "Code " + (json["code"]?.ToString() ?? "—"); }
        }

        public string examsLabel
        {
            // A missing count shows as "0 student exams".
            get { return (json["exams_count"]?.ToString() ?? "0") + " student exams"; }
        }

        public string dateLabel
        {
            // Formatting is delegated to the service and receives null when starts_at is absent.
            get { return OnlineEventService.formatDate(json["starts_at"]?.ToString()); }
        }
    }
}
