/*
 * One submitted word and the evaluation of each of its letters.
 */
using System.Collections.Generic;

namespace MireLio.Model.Games
{
    public class WordGuess
    {
        public string word { get; set; }
        public List<WordLetterEvaluation> evaluations { get; set; } = new List<WordLetterEvaluation>();
    }
}
