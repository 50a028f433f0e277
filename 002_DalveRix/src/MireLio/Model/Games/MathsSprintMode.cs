/*
 * A maths sprint mode: a countdown, a fixed number of questions, or neither (practice). ALL is
 * indexed by the mode list's Tags 0 to 2.
 */
using System.Collections.Generic;

namespace MireLio.Model.Games
{
    public class MathsSprintMode
    {
        public static readonly List<MathsSprintMode> ALL = new List<MathsSprintMode>
        {
            new MathsSprintMode { durationSeconds = 60 },
            new MathsSprintMode { questionLimit = 20 },
            new MathsSprintMode()
        };

        public int? durationSeconds { get; set; }
        public int? questionLimit { get; set; }
        public bool isTimed { get { return durationSeconds.HasValue; } }
    }
}
