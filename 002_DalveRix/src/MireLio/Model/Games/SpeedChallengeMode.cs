/*
 * A speed challenge mode: how many questions and how many seconds for all of them. ALL is indexed
 * by the mode cards' Tags 0 to 2.
 */
using System.Collections.Generic;

namespace MireLio.Model.Games
{
    public class SpeedChallengeMode
    {
        public static readonly List<SpeedChallengeMode> ALL = new List<SpeedChallengeMode>
        {
            new SpeedChallengeMode { questionCount = 10, durationSeconds = 300 },
            new SpeedChallengeMode { questionCount = 20, durationSeconds = 600 },
            new SpeedChallengeMode { questionCount = 40, durationSeconds = 1200 }
        };

        public int questionCount { get; set; }
        public int durationSeconds { get; set; }
        public double averageSecondsPerQuestion { get { return (double)durationSeconds / questionCount; } }
    }
}
