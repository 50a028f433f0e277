/*
 * Holds the pass-or-fail outcome and a message for one essay grading run.
 */
namespace MireLio.Util {
    public class EvaluateTheoryQuestionsResult {
        public bool isSuccessful { get; set; }
        public string message { get; set; }
    }
}
