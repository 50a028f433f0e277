/*
 * Scores a five-letter guess against the answer letter by letter. It also merges all guesses so
 * far into one best-known state per letter for the on-screen keyboard.
 */
using System.Collections.Generic;
using MireLio.Model.Games;

namespace MireLio.Util.Games
{
    public static class WordEvaluator
    {
        /// <summary>
        /// Both strings are read at positions 0 to 4 with case-sensitive char comparison, so
        /// shorter input throws. Exact matches are marked first, and only the unmatched answer
        /// letters are counted; the second pass then spends those counts left to right. For answer
        /// APPLE and guess PAPAL this yields Present, Present, Correct, Absent, Present. The second
        /// A is Absent because the first A already used the answer's only spare A.
        /// </summary>
        public static List<WordLetterEvaluation> evaluate(string answer, string guess)
        {
            WordLetterEvaluation[] result = new WordLetterEvaluation[5];
            Dictionary<char, int> availableCounts = new Dictionary<char, int>();

            for (int i = 0; i < 5; i++)
            {
                if (guess[i] == answer[i])
                {
                    result[i] = WordLetterEvaluation.Correct;
                }
                else
                {
                    int count;
                    availableCounts[answer[i]] = availableCounts.TryGetValue(answer[i], out count) ? count + 1 : 1;
                }
            }

            for (int i = 0; i < 5; i++)
            {
                if (result[i] == WordLetterEvaluation.Correct)
                {
                    continue;
                }

                int count;
                if (availableCounts.TryGetValue(guess[i], out count) && count > 0)
                {
                    result[i] = WordLetterEvaluation.Present;
                    availableCounts[guess[i]] = count - 1;
                }
                else
                {
                    result[i] = WordLetterEvaluation.Absent;
                }
            }

            return new List<WordLetterEvaluation>(result);
        }

        public static Dictionary<char, WordLetterEvaluation> keyboardEvaluations(List<WordGuess> guesses)
        {
            // A higher priority replaces a lower one. A letter marked Absent in one guess and
            // Present in a later one shows as Present, and a Correct letter is never downgraded.
            Dictionary<WordLetterEvaluation, int> priority = new Dictionary<WordLetterEvaluation, int>
            {
                { WordLetterEvaluation.Hidden, 0 },
                { WordLetterEvaluation.Absent, 1 },
                { WordLetterEvaluation.Present, 2 },
                { WordLetterEvaluation.Correct, 3 }
            };

            Dictionary<char, WordLetterEvaluation> result = new Dictionary<char, WordLetterEvaluation>();
            foreach (WordGuess attempt in guesses)
            {
                // Stopping at the shorter of the word and its evaluations keeps a mismatched guess
                // from indexing past either list.
                for (int i = 0; i < attempt.word.Length && i < attempt.evaluations.Count; i++)
                {
                    char letter = attempt.word[i];
                    WordLetterEvaluation evaluation = attempt.evaluations[i];
                    if (!result.ContainsKey(letter) || priority[evaluation] > priority[result[letter]])
                    {
                        result[letter] = evaluation;
                    }
                }
            }

            return result;
        }
    }
}
