/*
 * One generated maths sprint question with its canonical answer and the spellings accepted for it.
 */
using System.Collections.Generic;

namespace MireLio.Model.Games
{
    public class MathsSprintQuestion
    {
        public MathsSprintCategory category { get; set; }
        public MathsSprintDifficulty difficulty { get; set; }
        public string text { get; set; }
        public string correctAnswer { get; set; }
        public string explanation { get; set; }
        public MathsSprintAnswerType answerType { get; set; }
        public List<string> acceptedAnswers { get; set; } = new List<string>();
    }
}
