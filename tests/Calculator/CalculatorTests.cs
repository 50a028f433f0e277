/*
 * Checks CalculatorEvaluator.Evaluate on operator precedence, named functions and operators,
 * semicolon-separated arguments, implicit multiplication and syntax errors, comparing each result
 * to nine decimal places.
 */
using System;
using Dravitia.Calculator;
using Xunit;

namespace DalveRix.Tests.Calculator;

public class CalculatorTests
{
    /// <summary>
    /// 1 + 2 * 9 gives 19, and 10 - 4 - 3 gives 3 only if subtraction groups from the left. -2 ^ 2
    /// gives 4, so the sign binds before the power.
    /// </summary>
    [Theory]
    [InlineData("1 + 2 * 3 ^ 2", 19)]
    [InlineData("10 - 4 - 3", 3)]
    [InlineData("-2 ^ 2", 4)]
    public void Precedence(string expression, double expected) =>
        Assert.Equal(expected, CalculatorEvaluator.Evaluate(expression), 9);

    /// <summary>
    /// sqrt 16 + 1 gives 5, so a function takes only the number right after it. 7 mod 4 + 7 div 2 =
    /// 3 + 3 = 6, so div drops the fraction of 3.5. log 1000 + ln e = 3 + 1.
    /// </summary>
    [Theory]
    [InlineData("sqrt 16 + 1", 5)]
    [InlineData("deg sin 90", 1)]
    [InlineData("log 1000 + ln e", 4)]
    [InlineData("3 ~ 27", 3)]
    [InlineData("7 mod 4 + 7 div 2", 6)]
    [InlineData("1.5E-3", 0.0015)]
    [InlineData("cos pi()", -1)]
    public void Functions(string expression, double expected) =>
        Assert.Equal(expected, CalculatorEvaluator.Evaluate(expression), 9);

    /// <summary>
    /// Inside the parentheses a semicolon separates the two arguments.
    /// </summary>
    [Theory]
    [InlineData("roundk(3.14159; 2)", 3.14)]
    [InlineData("deg arctan2(1; 1)", 45)]
    public void SemicolonPairs(string expression, double expected) =>
        Assert.Equal(expected, CalculatorEvaluator.Evaluate(expression), 9);

    [Theory]
    [InlineData("2(3 + 1)", 8)]
    [InlineData("(1 + 1)3", 6)]
    public void ImplicitMultiplication(string expression, double expected) =>
        Assert.Equal(expected, CalculatorEvaluator.Evaluate(expression), 9);

    [Fact]
    public void SyntaxErrorThrows() =>
        Assert.StartsWith("Syntax error", Assert.Throws<FormatException>(() => CalculatorEvaluator.Evaluate("2 + * 3")).Message);
}
