namespace MireLio.Model
{
    /// <summary>
    /// Names for the EventMessage ids that the question page posts.
    /// </summary>
    static class EventMessageType
    {
        public const int ANSWER_SELECT = EventMessage.EVENT_QUESTION_ANSWER_SELECTED;
    }

    enum Events
    {
        MODE_CHANGE = EventMessage.EVENT_EXAM_MODE_CHANGED
    }

    static class EventCode
    {
        public const int PRODUCT_ACTIVATED = EventMessage.EVENT_APP_ACTIVATION;
    }

    static class Constants
    {
        public enum events
        {
            is_app_activated = EventMessage.EVENT_APP_ACTIVATION
        }
    }
}
