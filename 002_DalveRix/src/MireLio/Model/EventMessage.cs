/*
 * A message object that carries an event code, an optional payload and an optional text. All three
 * are set only through the constructors and cannot change afterwards.
 */
namespace MireLio.Model
{
    class EventMessage
    {
        /// <summary>
        /// Codes 1 to 13 are all distinct, so a receiver can switch on eventId.
        /// </summary>
        public const int EVENT_COURSE_SELECTED = 1;
        public const int EVENT_COURSE_DESELECTED = 2;
        public const int EVENT_START_EXAM = 3;
        public const int EVENT_NEXT_QUESTION = 4;
        public const int EVENT_PREVIOUS_QUESTION = 5;
        public const int EVENT_QUESTION_ANSWER_SELECTED = 6;
        public const int EVENT_EXAM_MODE_CHANGED = 7;
        public const int EVENT_EXAM_WINDOW_CLOSING = 8;
        public const int EVENT_SUBMIT_EXAM = 9;
        public const int EVENT_APP_ACTIVATION = 10;
        public const int EVENT_QUESTION_ANSWER_KEY_PRESSED = 11;
        public const int EVENT_ACTIVE_USER_CHANGED = 12;
        public const int EVENT_EXAM_RESULT_SAVED = 13;

        public int eventId { get; private set; }
        public object data { get; private set; }
        public string message { get; private set; }

        /// <summary>
        /// Leaves message null. Use the three-argument form to attach text.
        /// </summary>
        public EventMessage(int eventId, object data)
        {
            this.eventId = eventId;
            this.data = data;
        }

        public EventMessage(int eventId, object data, string message)
        {
            this.eventId = eventId;
            this.data = data;
            this.message = message;
        }
    }
}
