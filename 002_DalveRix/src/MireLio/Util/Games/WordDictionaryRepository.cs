/*
 * Loads the bundled answer list and accepted-guess list once, at construction, and turns a file
 * that reads as null into an empty list. Every answer is also added to the case-sensitive guess
 * set, so any answer is always accepted as a guess.
 */
using System.Collections.Generic;

namespace MireLio.Util.Games
{
    public class WordDictionaryRepository
    {
        public List<string> answers { get; }
        public HashSet<string> acceptedGuesses { get; }

        public WordDictionaryRepository()
        {
            answers = BundledJsonReader.read<List<string>>(Settings.WORD_CHALLENGE_FOLDER, "answer_words.json") ?? new List<string>();
            List<string> guesses = BundledJsonReader.read<List<string>>(Settings.WORD_CHALLENGE_FOLDER, "accepted_guesses.json") ?? new List<string>();
            acceptedGuesses = new HashSet<string>(guesses);
            acceptedGuesses.UnionWith(answers);
        }
    }
}
