/*
 * Decides whether a typed answer matches a question, first by a case-insensitive text match
 * against the accepted answers and then by comparing numeric values.
 */
using System;
using System.Globalization;
using System.Linq;
using MireLio.Model.Games;

namespace MireLio.Util.Games
{
    public static class MathsSprintAnswerChecker
    {
        private const double TOLERANCE = 0.001; /// accepts tiny floating-point differences

        public static bool isCorrect(MathsSprintQuestion question, string givenAnswer)
        {
            if (string.IsNullOrWhiteSpace(givenAnswer)) return false;
            // Both sides are trimmed and lower-cased, so " 0.75 " matches an accepted "0.75".
            var normalized = givenAnswer.Trim().ToLowerInvariant();
            if (question.acceptedAnswers.Any(a => a.Trim().ToLowerInvariant() == normalized)) return true;

            /// fall back to a tolerant numeric comparison (handles spacing/format differences)
            var givenNumber = parseNumeric(normalized);
            // The fallback compares only against the canonical answer, so "0.750" is accepted for
            // "3/4" because both evaluate to 0.75.
            var expectedNumber = parseNumeric(question.correctAnswer.Trim().ToLowerInvariant());
            if (!givenNumber.HasValue || !expectedNumber.HasValue) return false;
            return Math.Abs(givenNumber.Value - expectedNumber.Value) <= TOLERANCE;
        }

        private static double? parseNumeric(string value)
        {
            if (value.EndsWith("%")) value = value.Substring(0, value.Length - 1);
            if (value.Contains("/"))
            {
                var parts = value.Split('/');
                if (parts.Length == 2 &&
                    double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var numerator) &&
                    double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var denominator) &&
                    denominator != 0)
                {
                    return numerator / denominator;
                }
                return null;
            }
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : (double?)null;
        }
    }
}
