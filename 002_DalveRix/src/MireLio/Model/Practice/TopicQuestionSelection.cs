using System.Collections.Generic;
using System.Collections.ObjectModel;
using MireLio.Model.Exam;

namespace MireLio.Model.Practice
{
    /// <summary>
    /// A topic's objective questions and the ranges offered to pick from them.
    /// </summary>
    public class TopicQuestionSelection
    {
        public Topic topic { get; set; }
        public List<Question> questions { get; set; }
        public ObservableCollection<QuestionRangeOption> ranges { get; set; }
    }

    /// <summary>
    /// A topic's theory questions and the ranges offered to pick from them.
    /// </summary>
    public class TheoryTopicQuestionSelection
    {
        public Topic topic { get; set; }
        public List<TheoryQuestion> questions { get; set; }
        public ObservableCollection<QuestionRangeOption> ranges { get; set; }
    }
}
