/*
 * Carries the marking result for one theory question: its id, a comment and a numeric score.
 */
using System;

namespace DalveRix.Model.http
{
    /// <summary>
    /// Backend payload for the marking result of a single theory question.
    /// </summary>
    public class TheoryScoreResponse
    {
        public int question_id { get; set; }
        public String comment { get; set; }
        public double score { get; set; }
    }
}
