/*
 * Evaluates calculator expressions to a double. Evaluate chains the lexer, a token stream and the
 * parser, replaces the parser's error listeners with one that throws, and visits the tree from the
 * calculator rule. Each Visit method evaluates its child expressions recursively and applies an
 * operator or a Math function to them. The degrees field is the only state: ToRadians and
 * FromRadians read it around the trigonometric and inverse trigonometric functions, and only
 * InMode changes it, restoring it afterwards. The hyperbolic functions never consult it.
 */
using System;
using System.Globalization;
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using static Dravitia.Calculator.CalculatorParser;

namespace Dravitia.Calculator;

/// <summary>
/// Evaluates a <see cref="CalculatorParser"/> parse tree to a double. Angles are radians unless
/// inside <c>deg …</c> (and radians again inside <c>rad …</c>).
/// </summary>
public class CalculatorEvaluator : AbstractParseTreeVisitor<double>, ICalculatorVisitor<double>
{
    /// <summary>
    /// Starts false, so a fresh evaluator works in radians. Evaluate builds a new evaluator for
    /// every call, so a mode never carries over from one expression to the next.
    /// </summary>
    bool degrees;

    /// <summary>Lexes, parses and evaluates <paramref name="expression"/>.</summary>
    /// <exception cref="FormatException">The expression has a syntax error.</exception>
    public static double Evaluate(string expression)
    {
        var parser = new CalculatorParser(new CommonTokenStream(new CalculatorLexer(new AntlrInputStream(expression))));
        // Without the default listener, a syntax error is not printed and recovered from. The
        // listener added next turns the first error into a FormatException, so no partial tree is
        // evaluated.
        parser.RemoveErrorListeners();
        parser.AddErrorListener(new ThrowingErrorListener());
        return new CalculatorEvaluator().Visit(parser.calculator());
    }

    sealed class ThrowingErrorListener : BaseErrorListener
    {
        /// <summary>
        /// ANTLR gives a zero-based character position, so one is added for the message. An error
        /// at the first character reads as column 1.
        /// </summary>
        public override void SyntaxError(IRecognizer recognizer, IToken offendingSymbol, int line,
            int charPositionInLine, string msg, RecognitionException e) =>
            throw new FormatException($"Syntax error at line {line}, column {charPositionInLine + 1}: {msg}", e);
    }

    /// <summary>
    /// In degree mode 90 becomes 90 × π / 180 = π/2, and sin then gives 1. In radian mode the value
    /// passes through unchanged.
    /// </summary>
    double ToRadians(double angle) => degrees ? angle * Math.PI / 180 : angle;
    double FromRadians(double angle) => degrees ? angle * 180 / Math.PI : angle;

    /// <summary>
    /// The old mode is saved and restored in finally, so nesting works and an exception cannot
    /// leave the wrong mode behind. In deg (rad x), only x is read in radians; the deg mode returns
    /// for the rest of the outer expression.
    /// </summary>
    double InMode(bool useDegrees, IParseTree tree)
    {
        bool saved = degrees;
        degrees = useDegrees;
        try { return Visit(tree); }
        finally { degrees = saved; }
    }

    public double VisitCalculator(CalculatorContext context) => Visit(context.expression());
    public double VisitCompileUnit(CompileUnitContext context) => 0;
    public double VisitUnary(UnaryContext context) => -Visit(context.expression());
    public double VisitUnaryPlus(UnaryPlusContext context) => Visit(context.expression());
    public double VisitFloor(FloorContext context) => Math.Floor(Visit(context.expression()));
    public double VisitCeil(CeilContext context) => Math.Ceiling(Visit(context.expression()));
    public double VisitAbs(AbsContext context) => Math.Abs(Visit(context.expression()));
    /// <summary>
    /// The cast truncates the digit count toward zero, so 1.9 becomes 1. Math.Round throws
    /// ArgumentOutOfRangeException for counts outside 0 to 15.
    /// </summary>
    public double VisitRoundk(RoundkContext context) =>
        Math.Round(Visit(context.expression(0)), (int)Visit(context.expression(1)), MidpointRounding.AwayFromZero);
    /// <summary>
    /// Halves round away from zero: 2.5 gives 3 and −2.5 gives −3, not the banker's rounding result
    /// of 2.
    /// </summary>
    public double VisitRound(RoundContext context) => Math.Round(Visit(context.expression()), MidpointRounding.AwayFromZero);
    public double VisitTrunc(TruncContext context) => Math.Truncate(Visit(context.expression()));
    public double VisitSin(SinContext context) => Math.Sin(ToRadians(Visit(context.expression())));
    public double VisitCos(CosContext context) => Math.Cos(ToRadians(Visit(context.expression())));
    public double VisitTan(TanContext context) => Math.Tan(ToRadians(Visit(context.expression())));
    /// <summary>
    /// Computed as the reciprocal of tan, so cot 0 divides by zero and yields positive infinity
    /// rather than throwing.
    /// </summary>
    public double VisitCot(CotContext context) => 1 / Math.Tan(ToRadians(Visit(context.expression())));
    public double VisitSinh(SinhContext context) => Math.Sinh(Visit(context.expression()));
    public double VisitCosh(CoshContext context) => Math.Cosh(Visit(context.expression()));
    public double VisitTanh(TanhContext context) => Math.Tanh(Visit(context.expression()));
    /// <summary>
    /// An input outside −1..1 gives NaN. In degree mode, arcsin 1 is π/2, which FromRadians turns
    /// into 90.
    /// </summary>
    public double VisitArcsin(ArcsinContext context) => FromRadians(Math.Asin(Visit(context.expression())));
    public double VisitArccos(ArccosContext context) => FromRadians(Math.Acos(Visit(context.expression())));
    public double VisitArctan(ArctanContext context) => FromRadians(Math.Atan(Visit(context.expression())));
    /// <summary>
    /// Math.Atan2 takes y first, so the first operand is y and the second is x.
    /// </summary>
    public double VisitArctan2(Arctan2Context context) =>
        FromRadians(Math.Atan2(Visit(context.expression(0)), Visit(context.expression(1))));
    /// <summary>
    /// π/2 − atan(x) gives results in (0, π): arccot 1 = π/4 (45 in degree mode) and arccot −1 =
    /// 3π/4.
    /// </summary>
    public double VisitArccot(ArccotContext context) => FromRadians(Math.PI / 2 - Math.Atan(Visit(context.expression())));
    public double VisitExp(ExpContext context) => Math.Exp(Visit(context.expression()));
    public double VisitLn(LnContext context) => Math.Log(Visit(context.expression()));
    public double VisitEex(EexContext context) => Math.Pow(10, Visit(context.expression()));
    public double VisitLog(LogContext context) => Math.Log10(Visit(context.expression()));
    public double VisitRad(RadContext context) => InMode(false, context.expression());
    public double VisitDeg(DegContext context) => InMode(true, context.expression());
    public double VisitSqrt(SqrtContext context) => Math.Sqrt(Visit(context.expression()));
    public double VisitSqr(SqrContext context) { double x = Visit(context.expression()); return x * x; }
    /// <summary>
    /// The mantissa times ten to the power: 1.5 E 3 gives 1500. The negative form negates the
    /// power, so 1.5 E- 3 gives 0.0015.
    /// </summary>
    public double VisitExponent(ExponentContext context) =>
        Visit(context.expression(0)) * Math.Pow(10, Visit(context.expression(1)));
    public double VisitNegExponent(NegExponentContext context) =>
        Visit(context.expression(0)) * Math.Pow(10, -Visit(context.expression(1)));
    public double VisitPow(PowContext context) => Math.Pow(Visit(context.expression(0)), Visit(context.expression(1)));
    /// <summary>
    /// The C# remainder takes the sign of the dividend: −7 mod 3 gives −1. A zero divisor gives
    /// NaN.
    /// </summary>
    public double VisitMod(ModContext context) => Visit(context.expression(0)) % Visit(context.expression(1));
    /// <summary>
    /// The quotient is truncated toward zero, so −7 div 2 is −3.5, which becomes −3. A zero divisor
    /// leaves infinity or NaN.
    /// </summary>
    public double VisitWhole(WholeContext context) => Math.Truncate(Visit(context.expression(0)) / Visit(context.expression(1)));

    /// <summary><c>n ~ x</c> and <c>n // x</c>: the n-th root of x (real for odd n and negative x).</summary>
    public double VisitSqRoot(SqRootContext context)
    {
        double n = Visit(context.expression(0)), x = Visit(context.expression(1));
        // Math.Pow returns NaN for a negative base with a fractional exponent, so odd roots of
        // negative numbers take the root of −x and negate it. For 3 ~ −8: |3 % 2| = 1, so the
        // result is −Pow(8, 1/3) = −2. For 2 ~ −4, and for non-integer n such as 3.5, the result
        // stays NaN.
        return x < 0 && Math.Abs(n % 2) == 1 ? -Math.Pow(-x, 1 / n) : Math.Pow(x, 1 / n);
    }

    /// <summary>
    /// Any operator token other than MUL is treated as division.
    /// </summary>
    public double VisitMulDiv(MulDivContext context) => context.op.Type == MUL
        ? Visit(context.expression(0)) * Visit(context.expression(1))
        : Visit(context.expression(0)) / Visit(context.expression(1));
    public double VisitParenthesis(ParenthesisContext context) => Visit(context.expression());
    public double VisitMult(MultContext context) => Visit(context.expression(0)) * Visit(context.expression(1));
    public double VisitAddSub(AddSubContext context) => context.op.Type == ADD
        ? Visit(context.expression(0)) + Visit(context.expression(1))
        : Visit(context.expression(0)) - Visit(context.expression(1));
    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator in every locale. The lexer's numbers
    /// are digits with at most one '.' followed by a digit, such as 12, 1.5 or .5, so they parse.
    /// </summary>
    public double VisitNumber(NumberContext context) => double.Parse(context.GetText(), CultureInfo.InvariantCulture);
    public double VisitPi(PiContext context) => Math.PI;
    public double VisitEuler(EulerContext context) => Math.E;
}
