/*
 * Answer formats for maths sprint questions: plain, fraction or percentage.
 */
namespace MireLio.Model.Games
{
    public enum MathsSprintAnswerType
    {
        Plain,
        Fraction,
        Percentage
    }
}
