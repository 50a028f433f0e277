/*
 * Builds random quiz questions for the topics named in the switch at three difficulty levels. Each
 * question carries its text, expected answer, a worked explanation and a list of accepted answer
 * spellings. generate dispatches on the category, and each topic method draws operands from
 * difficulty-dependent ranges before handing off to build, which adds alternative accepted forms.
 * Operands are often chosen so the answer comes out whole, for example by picking the result first
 * and deriving the question from it.
 */
using MireLio.Model.Games;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MireLio.Util.Games
{
    public class MathsSprintQuestionGenerator
    {
        /// <summary>
        /// Passing a seeded Random makes the question sequence repeatable; otherwise a new instance
        /// is created.
        /// </summary>
        private readonly Random random;

        public MathsSprintQuestionGenerator(Random random = null)
        {
            this.random = random ?? new Random();
        }

        private int next(int min, int max)
        {
            // Both ends are inclusive, unlike Random.Next: next(2, 5) is 2 plus Next(4), giving 2
            // to 5, so max should be at least min.
            return min + random.Next(max - min + 1);
        }

        public MathsSprintQuestion generate(MathsSprintCategory category, MathsSprintDifficulty difficulty)
        {
            switch (category)
            {
                case MathsSprintCategory.Arithmetic: return generateArithmetic(difficulty);
                case MathsSprintCategory.Fractions: return generateFraction(difficulty);
                case MathsSprintCategory.Percentages: return generatePercentage(difficulty);
                case MathsSprintCategory.Algebra: return generateAlgebra(difficulty);
                case MathsSprintCategory.Indices: return generateIndices(difficulty);
                case MathsSprintCategory.Patterns: return generatePattern(difficulty);
                // WordProblems and any category not listed above land here.
                default: return generateWordProblem(difficulty);
            }
        }

        private MathsSprintQuestion build(MathsSprintCategory category, MathsSprintDifficulty difficulty, string text,
            string answer, string explanation, MathsSprintAnswerType answerType = MathsSprintAnswerType.Plain)
        {
            var question = new MathsSprintQuestion
            {
                category = category,
                difficulty = difficulty,
                text = text,
                correctAnswer = answer,
                explanation = explanation,
                answerType = answerType
            };

            // The canonical answer is always accepted; a percentage answer stored without a sign
            // also accepts the signed form, so "25" adds "25%".
            question.acceptedAnswers.Add(answer);
            if (answerType == MathsSprintAnswerType.Percentage && !answer.EndsWith("%"))
                question.acceptedAnswers.Add(answer + "%");
            // A fraction answer also accepts its decimal value through cleanNumber: "3/4" adds
            // "0.75" and "7/4" adds "1.75".
            if (answerType == MathsSprintAnswerType.Fraction && answer.Contains("/"))
            {
                var parts = answer.Split('/');
                if (parts.Length == 2 &&
                    double.TryParse(parts[0], out var numerator) &&
                    double.TryParse(parts[1], out var denominator) &&
                    denominator != 0)
                {
                    question.acceptedAnswers.Add(cleanNumber(numerator / denominator));
                }
            }

            return question;
        }

        private MathsSprintQuestion generateArithmetic(MathsSprintDifficulty difficulty)
        {
            var easy = difficulty == MathsSprintDifficulty.Easy;
            // Addition and subtraction use operands up to 100 on Easy, 500 on Medium and 1200 on
            // Hard.
            var maxValue = easy ? 100 : (difficulty == MathsSprintDifficulty.Medium ? 500 : 1200);
            switch (random.Next(4))
            {
                case 0:
                {
                    var a = next(10, maxValue); var b = next(5, maxValue / 2); return build(MathsSprintCategory.Arithmetic, difficulty, $"{a} + {b}", (a + b).ToString(), $"{a} + {b} = {a + b}.");
                }
                case 1:
                {
                    // b is drawn from 5 to a - 1 and a is at least 30, so the difference is always
                    // at least 1.
                    var a = next(30, maxValue); var b = next(5, a - 1); return build(MathsSprintCategory.Arithmetic, difficulty, $"{a} - {b}", (a - b).ToString(), $"{a} - {b} = {a - b}.");
                }
                case 2:
                {
                    var limit = easy ? 12 : (difficulty == MathsSprintDifficulty.Medium ? 25 : 35); var a = next(2, limit); var b = next(2, limit); return build(MathsSprintCategory.Arithmetic, difficulty, $"{a} x {b}", (a * b).ToString(), $"{a} x {b} = {a * b}.");
                }
                default:
                {
                    // The dividend is built as a product, so the division is exact and the answer
                    // is the second factor: a = 6 and b = 7 ask 42 / 6 with answer 7.
                    var a = next(2, easy ? 12 : 25); var b = next(2, easy ? 12 : 30); var total = a * b; return build(MathsSprintCategory.Arithmetic, difficulty, $"{total} / {a}", b.ToString(), $"{total} / {a} = {b}.");
                }
            }
        }

        /// <summary>
        /// Euclid's algorithm; the absolute value keeps the divisor positive if an argument is
        /// negative.
        /// </summary>
        private static int gcd(int a, int b) { return b == 0 ? Math.Abs(a) : gcd(b, a % b); }
        /// <summary>
        /// Reduces by the greatest common divisor and drops a denominator of 1: 6/8 gives "3/4" and
        /// 8/4 gives "2"; a zero numerator returns "0" directly.
        /// </summary>
        private string simplify(int numerator, int denominator)
        {
            if (numerator == 0) return "0";
            var gcdValue = gcd(numerator, denominator);
            var simpleNumerator = numerator / gcdValue;
            var simpleDenominator = denominator / gcdValue;
            return simpleDenominator == 1 ? simpleNumerator.ToString() : $"{simpleNumerator}/{simpleDenominator}";
        }

        private MathsSprintQuestion generateFraction(MathsSprintDifficulty difficulty)
        {
            var easy = difficulty == MathsSprintDifficulty.Easy;
            switch (random.Next(3))
            {
                case 0:
                {
                    // Each numerator is below the denominator, but their sum may exceed it and
                    // give an improper answer: 3/4 + 3/4 simplifies to "3/2".
                    var denominator = easy ? next(3, 8) : next(4, 12); var a = next(1, denominator - 1); var b = next(1, denominator - 1); var answer = simplify(a + b, denominator); return build(MathsSprintCategory.Fractions, difficulty, $"{a}/{denominator} + {b}/{denominator}", answer, $"Same denominator: {a} + {b} = {a + b}, so the answer is {answer}.", MathsSprintAnswerType.Fraction);
                }
                case 1:
                {
                    // a starts at 2 so that b can be drawn from 1 to a - 1, keeping the difference
                    // positive.
                    var denominator = easy ? next(4, 9) : next(6, 14); var a = next(2, denominator - 1); var b = next(1, a - 1); var answer = simplify(a - b, denominator); return build(MathsSprintCategory.Fractions, difficulty, $"{a}/{denominator} - {b}/{denominator}", answer, $"Same denominator: {a} - {b} = {a - b}, so the answer is {answer}.", MathsSprintAnswerType.Fraction);
                }
                default:
                {
                    // The whole amount is a multiple of the denominator, so the integer division
                    // is exact: 3/8 of 40 is 40 x 3 / 8 = 15, checked as a plain number.
                    var denominators = new[] { 2, 4, 5, 8, 10 }; var denominator = denominators[random.Next(denominators.Length)]; var numerator = next(1, denominator - 1); var whole = denominator * next(4, easy ? 16 : 40); var answer = (whole * numerator) / denominator; return build(MathsSprintCategory.Fractions, difficulty, $"What is {numerator}/{denominator} of {whole}?", answer.ToString(), $"{numerator}/{denominator} of {whole} = {whole} x {numerator} / {denominator} = {answer}.");
                }
            }
        }

        private string cleanNumber(double value)
        {
            // Whole values print with no decimal part and others keep at most three decimals, so
            // 19.5 stays "19.5" and one third becomes "0.333".
            if (value == Math.Floor(value))
                return ((long)value).ToString();
            return value.ToString("0.###");
        }

        private MathsSprintQuestion generatePercentage(MathsSprintDifficulty difficulty)
        {
            var easy = difficulty == MathsSprintDifficulty.Easy;
            var hard = difficulty == MathsSprintDifficulty.Hard;
            // One question in five asks to convert a common fraction to a percentage; the table
            // stores the number without a sign and build adds the signed form.
            if (random.Next(5) == 0)
            {
                var keys = new List<string>(FRACTION_TO_PERCENT.Keys); var key = keys[random.Next(keys.Count)]; return build(MathsSprintCategory.Percentages, difficulty, $"What is {key} as a percentage?", FRACTION_TO_PERCENT[key], $"{key} is equal to {FRACTION_TO_PERCENT[key]}%.", MathsSprintAnswerType.Percentage);
            }
            var percentages = easy ? EASY_PERCENTS : MEDIUM_PERCENTS;
            var percent = percentages[random.Next(percentages.Length)];
            // Values are multiples of ten: 40 to 400 on Easy and 40 to 1200 otherwise.
            var value = next(4, easy ? 40 : 120) * 10;
            // Half of Hard questions become an increase or decrease checked as a plain number:
            // increasing 200 by 15% adds 30, giving 230.
            if (hard && random.Next(2) == 0)
            {
                var increase = random.Next(2) == 0;
                var amount = value * percent / 100;
                var answer = increase ? value + amount : value - amount;
                return build(MathsSprintCategory.Percentages, difficulty, $"{(increase ? "Increase" : "Decrease")} {value} by {percent}%", answer.ToString(), $"{percent}% of {value} is {amount}; new value is {answer}.");
            }
            // Dividing by 100.0 keeps fractional results, so 15% of 130 is 19.5.
            var result = value * percent / 100.0;
            var cleanResult = cleanNumber(result);
            return build(MathsSprintCategory.Percentages, difficulty, $"{percent}% of {value}", cleanResult, $"{percent}% means {percent}/100. {percent}/100 x {value} = {cleanResult}.", MathsSprintAnswerType.Percentage);
        }
        private MathsSprintQuestion generateAlgebra(MathsSprintDifficulty difficulty)
        {
            // The solution is picked first and each equation is built around it, so x is always
            // whole: on Hard, x = 7 with multiplier 3 and 5 added gives 3x + 5 = 26.
            var easy = difficulty == MathsSprintDifficulty.Easy; var answer = next(2, easy ? 12 : 25);
            switch (difficulty)
            {
                case MathsSprintDifficulty.Easy:
                { var added = next(2, 12); return build(MathsSprintCategory.Algebra, difficulty, $"x + {added} = {answer + added}. Find x", answer.ToString(), $"Subtract {added} from both sides: x = {answer}."); }
                case MathsSprintDifficulty.Medium:
                { var multiplier = next(2, 9); return build(MathsSprintCategory.Algebra, difficulty, $"{multiplier}x = {multiplier * answer}. Find x", answer.ToString(), $"Divide both sides by {multiplier}: x = {answer}."); }
                default:
                { var multiplier = next(2, 8); var added = next(3, 20); return build(MathsSprintCategory.Algebra, difficulty, $"{multiplier}x + {added} = {multiplier * answer + added}. Find x", answer.ToString(), $"Subtract {added}, then divide by {multiplier}: x = {answer}."); }
            }
        }

        private MathsSprintQuestion generateIndices(MathsSprintDifficulty difficulty)
        {
            var easy = difficulty == MathsSprintDifficulty.Easy;
            // Easy asks for a single power with base 2 to 5 and exponent 2 or 3; other levels
            // multiply two powers of one base, answered with the summed exponent, at most 10^7.
            var @base = next(2, easy ? 5 : 10);
            var first = next(2, easy ? 3 : 4);
            if (easy)
            {
                var answer = (long)Math.Pow(@base, first);
                return build(MathsSprintCategory.Indices, difficulty, $"{@base}^{first}", answer.ToString(), $"{@base}^{first} means multiplying {@base} by itself {first} times.");
            }
            var second = next(1, 3);
            var combined = (long)Math.Pow(@base, first + second);
            return build(MathsSprintCategory.Indices, difficulty, $"{@base}^{first} x {@base}^{second}", combined.ToString(), $"Same base: add powers. {@base}^{first + second} = {combined}.");
        }

        private MathsSprintQuestion generatePattern(MathsSprintDifficulty difficulty)
        {
            if (difficulty == MathsSprintDifficulty.Easy)
            {
                var first = next(2, 20); var step = next(2, 9); var values = new int[4];
                // Easy patterns add a fixed step: the four shown terms are first + step x i and
                // the answer is the fifth term, so 3, 7, 11, 15 expects 19.
                for (var i = 0; i < 4; i++)
                    values[i] = first + step * i;
                var answer = first + (step * 4);
                return build(MathsSprintCategory.Patterns, difficulty, string.Join(", ", values) + ", ?", answer.ToString(), $"The pattern adds {step} each time, so the next number is {answer}.");
            }

            var start = next(2, 8);
            var multiplier = difficulty == MathsSprintDifficulty.Medium ? next(2, 4) : next(2, 5);
            var numbers = new long[4]; long current = start;
            // After the loop, current has been multiplied once past the last shown term, so it is
            // already the fifth term: start 3 and multiplier 2 show 3, 6, 12, 24 and expect 48.
            for (var i = 0; i < 4; i++)
            {
                numbers[i] = current;
                current *= multiplier;
            }
            var nextValue = current;
            return build(MathsSprintCategory.Patterns, difficulty, string.Join(", ", numbers) + ", ?", nextValue.ToString(), $"The pattern multiplies by {multiplier} each time, so the next number is {nextValue}.");
        }

        private MathsSprintQuestion generateWordProblem(MathsSprintDifficulty difficulty)
        {
            var easy = difficulty == MathsSprintDifficulty.Easy;
            switch (random.Next(4))
            {
                case 0:
                {
                    var price = next(5, easy ? 50 : 250) * 10; var quantity = next(2, easy ? 8 : 15); var answer = price * quantity; return build(MathsSprintCategory.WordProblems, difficulty, $"A pen costs N{price}. How much will {quantity} pens cost?", answer.ToString(), $"Multiply price by quantity: {price} x {quantity} = {answer}.");
                }
                case 1:
                {
                    // The total is computed from the chosen unit cost, so dividing back is exact.
                    var count = next(4, 12); var cost = next(100, easy ? 400 : 900); var total = count * cost; return build(MathsSprintCategory.WordProblems, difficulty, $"If {count} books cost N{total}, what is the cost of one book?", cost.ToString(), $"Divide total cost by books: {total} / {count} = {cost}.");
                }
                case 2:
                {
                    // With 20 marks the percentage is five times the score, so integer division
                    // loses nothing: 13 out of 20 gives 65.
                    var scored = next(5, 18); var outOf = 20; var percent = scored * 100 / outOf; return build(MathsSprintCategory.WordProblems, difficulty, $"A student scores {scored} marks out of {outOf}. What percentage is that?", percent.ToString(), $"{scored}/{outOf} x 100 = {percent}%.", MathsSprintAnswerType.Percentage);
                }
                default:
                {
                    var speed = next(30, easy ? 90 : 120); var time = next(2, easy ? 4 : 6); var distance = speed * time; return build(MathsSprintCategory.WordProblems, difficulty, $"A car travels at {speed}km/h for {time} hours. How far does it travel?", distance.ToString(), $"Distance = speed x time. {speed} x {time} = {distance}km.");
                }
            }
        }

        /// <summary>
        /// Percent choices for each level and the fraction-to-percent table used by
        /// generatePercentage; Medium and Hard share one list.
        /// </summary>
        private static readonly int[] EASY_PERCENTS = { 10, 20, 25, 50, 75, 100 }; private static readonly int[] MEDIUM_PERCENTS = { 5, 10, 15, 20, 30, 40, 60 }; private static readonly Dictionary<string, string> FRACTION_TO_PERCENT = new Dictionary<string, string> { { "1/2", "50" }, { "1/4", "25" }, { "3/4", "75" }, { "1/5", "20" } };
    }

}
