/*
 * What happened to one speed challenge question: the option chosen (null when time ran out),
 * whether it was right, the whole seconds spent and the points it earned or cost.
 */
using MireLio.Model.Exam;

namespace MireLio.Model.Games
{
    public class SpeedChallengeQuestionResult
    {
        public Question question { get; set; }
        public string givenOption { get; set; }
        public bool wasCorrect { get; set; }
        public bool wasUnanswered { get; set; }
        public int timeSpentSeconds { get; set; }
        public int pointsEarned { get; set; }
    }
}
