/*
 * Links one exam event to one course session and holds the topic ids and question count chosen for
 * it. Json.NET fills it from API data, and the nested TopicIdsConverter turns a mixed topics array
 * into integers. A UI can bind the selected flag, which raises a change notification through
 * ObservableObject. getNumOfQuestions picks the count to use for this subject and falls back to
 * the session's own total.
 */
using MireLio.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MireLio.Model
{
    public class EventCourse : ObservableObject
    {
        private bool _selected;

        public int id { get; set; }
        public string event_id { get; set; }
        public string course_session_id { get; set; }

        [JsonConverter(typeof(TopicIdsConverter))]
        public List<int> topics { get; set; }

        public int? num_of_questions { get; set; }

        [JsonProperty("event")]
        public Event eventObj { get; set; }
        public CourseYear course_session { get; set; }

        // Defaults to the session's questions_count when num_of_questions is not set.
        public int getNumOfQuestions()
        {
            // Example: num_of_questions null or 0 with a session of 40 questions gives 40, 25
            // gives 25, and no session with no count gives 0.
            return (num_of_questions ?? 0) > 0 ? num_of_questions.Value : (course_session?.questions_count ?? 0);
        }

        public override string ToString()
        {
            Console.WriteLine("id = " + this.id + ", event = " + this.event_id + ", course_session_id = " + this.course_session_id + ", num_of_questions = " + this.num_of_questions);
            return base.ToString();
        }

        public bool selected
        {
            get { return this._selected; }
            set
            {
                this._selected = value;
                NotifyPropertyChanged("selected");
            }
        }
        private sealed class TopicIdsConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(List<int>);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A JSON null leaves topics null rather than empty.
                if (reader.TokenType == JsonToken.Null)
                    return null;

                var token = JToken.Load(reader);
                // Any token that is not an array, such as a single number or an object, yields an
                // empty list instead of an error.
                if (!(token is JArray array))
                    return new List<int>();

                var ids = new List<int>();
                foreach (var item in array)
                {
                    if (item.Type == JTokenType.Integer)
                    {
                        ids.Add(item.Value<int>());
                    }
                    else if (item.Type == JTokenType.Float)
                    {
                        // The cast truncates floats toward zero, so 4.9 becomes 4. Booleans,
                        // nulls, objects and non-numeric strings are skipped, so [3, 4.9, "7",
                        // "x"] reads as [3, 4, 7].
                        ids.Add((int)item.Value<double>());
                    }
                    else if (item.Type == JTokenType.String && int.TryParse(item.Value<string>(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
                    {
                        ids.Add(parsed);
                    }
                }

                return ids;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // Writes the list back as a plain integer array.
                serializer.Serialize(writer, value);
            }
        }
    }
}
