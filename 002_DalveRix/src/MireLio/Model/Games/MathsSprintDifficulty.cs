/*
 * Easy, Medium and Hard map to 1 to 3; the default value 0 names no member.
 */
namespace MireLio.Model.Games
{
    public enum MathsSprintDifficulty
    {
        Easy = 1,
        Medium = 2,
        Hard = 3
    }
}
