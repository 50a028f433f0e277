/*
 * One line of a challenge event's leaderboard: the entrant's display name and score; rank is
 * numbered by ChallengeEventService.assignLeaderboardRanks from the page position.
 */
namespace MireLio.Model
{
    public class ChallengeLeaderboardEntry
    {
        public int rank { get; set; }
        public string displayName { get; set; }
        public double scorePercent { get; set; }
    }
}
