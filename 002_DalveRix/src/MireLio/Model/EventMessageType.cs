namespace MireLio.Model
{
    /// <summary>
    /// Names for the EventMessage ids that the question page posts.
    /// </summary>
    static class EventMessageType
    {
        public const int ANSWER_SELECT = EventMessage.EVENT_QUESTION_ANSWER_SELECTED;
    }
}
