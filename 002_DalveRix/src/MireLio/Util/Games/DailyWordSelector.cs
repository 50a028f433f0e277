/*
 * Derives the daily word puzzle's date key, id, running number and answer index from a local date,
 * storing nothing. The same calendar day and answer count always yield the same index.
 */
using System;

namespace MireLio.Util.Games
{
    public static class DailyWordSelector
    {
        private static readonly DateTime PUZZLE_EPOCH = new DateTime(2025, 1, 1);
        private const string SELECTION_SALT = "mirelio-word-challenge-v1";

        public static string dateKey(DateTime localDate)
        {
            return String.Format("{0:D4}-{1:D2}-{2:D2}", localDate.Year, localDate.Month, localDate.Day);
        }

        public static string getPuzzleId(DateTime localDate)
        {
            return "daily-" + dateKey(localDate);
        }

        /// <summary>
        /// The epoch day itself is puzzle 1 and the next day is 2. Days before the epoch give zero
        /// or negative numbers, and the time of day is ignored.
        /// </summary>
        public static int getPuzzleNumber(DateTime localDate)
        {
            return (localDate.Date - PUZZLE_EPOCH).Days + 1;
        }

        public static int selectAnswerIndex(DateTime localDate, int answerCount)
        {
            if (answerCount <= 0)
            {
                throw new ArgumentException("The answer list cannot be empty.");
            }

            long hash = stableHash(dateKey(localDate) + ":" + SELECTION_SALT);
            return (int)(hash % answerCount);
        }

        /// <summary>
        /// Each character is XORed in and the product is masked to 31 bits. This keeps the hash
        /// non-negative and small enough that the next multiplication fits in a long, so the modulo
        /// in selectAnswerIndex yields 0 to answerCount - 1.
        /// </summary>
        private static long stableHash(string value)
        {
            const long offset = 2166136261;
            const long prime = 16777619;
            long hash = offset;
            foreach (char c in value)
            {
                hash ^= c;
                // Keep arithmetic deterministic across runtimes without resorting to unchecked blocks.
                hash = (hash * prime) & 0x7fffffff;
            }

            return hash;
        }
    }
}
