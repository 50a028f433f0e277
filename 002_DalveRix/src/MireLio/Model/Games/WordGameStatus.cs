/*
 * The state of a word game: still in progress, won or lost.
 */
namespace MireLio.Model.Games
{
    public enum WordGameStatus
    {
        InProgress,
        Won,
        Lost
    }
}
