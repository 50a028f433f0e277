/*
 * What happened to one maths sprint question: the answer given, whether it was right or skipped,
 * the whole seconds spent and the points it earned or cost.
 */
namespace MireLio.Model.Games
{
    public class MathsSprintQuestionResult
    {
        public MathsSprintQuestion question { get; set; }
        public string givenAnswer { get; set; }
        public bool wasCorrect { get; set; }
        public bool wasSkipped { get; set; }
        public int timeSpentSeconds { get; set; }
        public int pointsEarned { get; set; }
    }
}
