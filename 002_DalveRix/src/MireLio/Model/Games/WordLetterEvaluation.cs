/*
 * Per-letter results, from Hidden through Absent and Present to Correct.
 */
namespace MireLio.Model.Games
{
    public enum WordLetterEvaluation
    {
        Hidden,
        Absent,
        Present,
        Correct
    }
}
