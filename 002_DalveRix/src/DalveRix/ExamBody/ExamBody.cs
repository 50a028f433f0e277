namespace DalveRix.ExamBody
{
    /// <summary>
    /// The examination body this build prepares for. NceeExamBody is the one body in the program,
    /// so getInstance hands out a single NceeExamBody.
    /// </summary>
    public abstract class ExamBody
    {
        private static ExamBody instance;

        public bool isNcee { get; protected set; }
        public bool isUtme { get; protected set; }
        public bool isWaec { get; protected set; }
        public bool isBece { get; protected set; }
        public string examBodyId { get; protected set; }

        public static ExamBody getInstance()
        {
            if (instance == null)
            {
                instance = new NceeExamBody();
            }
            return instance;
        }

        public abstract string[] getMessages();
    }
}
