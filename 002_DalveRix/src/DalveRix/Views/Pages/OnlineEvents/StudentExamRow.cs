/*
 * Wraps one student exam JSON record and exposes read-only values for binding.
 */
using Newtonsoft.Json.Linq;

namespace DalveRix.Views.Pages.OnlineEvents
{
    public class StudentExamRow
    {
        public JObject json { get; }
        public StudentExamRow(JObject json) { this.json = json; }
        public int id => json["id"]?.Value<int>() ?? 0;
        /// <summary>
        /// Falls back to student_meta.name, then to "Student".
        /// </summary>
        public string name => json["name"]?.ToString() ?? (json["student_meta"] as JObject)?["name"]?.ToString() ?? "Student";
        public string summary => $"Score {json["score"]?.ToString() ?? "—"} • {json["status"]?.ToString() ?? "Submitted"}";
    }
}
