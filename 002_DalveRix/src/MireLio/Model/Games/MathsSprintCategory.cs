/*
 * The seven topic areas that a maths sprint question can cover.
 */
namespace MireLio.Model.Games
{
    public enum MathsSprintCategory
    {
        Arithmetic,
        Fractions,
        Percentages,
        Algebra,
        Indices,
        Patterns,
        WordProblems
    }
}
