namespace MireLio.Model
{
    /// <summary>
    /// Event ids posted and handled by the exam window.
    /// </summary>
    static class EventId
    {
        public const int UpdateExamMode = EventMessage.EVENT_EXAM_MODE_CHANGED;
        public const int DownloadImgIfAvailable = 14;
    }
}
