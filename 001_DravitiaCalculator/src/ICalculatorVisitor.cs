/*
 * Declares one method per parse tree node kind of CalculatorParser, each returning a Result.
 * CalculatorEvaluator implements it with double, computing each node from its child expressions.
 */
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace Dravitia.Calculator
{
    /// <summary>Visitor for the parse tree that CalculatorParser builds.</summary>
    public interface ICalculatorVisitor<Result> : IParseTreeVisitor<Result>
    {
        /// <summary>
        /// The root rule. The evaluator returns the value of its single expression.
        /// </summary>
        Result VisitCalculator([NotNull] CalculatorParser.CalculatorContext context);
        Result VisitUnary([NotNull] CalculatorParser.UnaryContext context);
        Result VisitUnaryPlus([NotNull] CalculatorParser.UnaryPlusContext context);
        Result VisitFloor([NotNull] CalculatorParser.FloorContext context);
        Result VisitCeil([NotNull] CalculatorParser.CeilContext context);
        Result VisitAbs([NotNull] CalculatorParser.AbsContext context);
        /// <summary>
        /// Two operands: the value to round, then the digit count.
        /// </summary>
        Result VisitRoundk([NotNull] CalculatorParser.RoundkContext context);
        Result VisitRound([NotNull] CalculatorParser.RoundContext context);
        Result VisitTrunc([NotNull] CalculatorParser.TruncContext context);
        Result VisitSin([NotNull] CalculatorParser.SinContext context);
        Result VisitCos([NotNull] CalculatorParser.CosContext context);
        Result VisitTan([NotNull] CalculatorParser.TanContext context);
        Result VisitCot([NotNull] CalculatorParser.CotContext context);
        Result VisitSinh([NotNull] CalculatorParser.SinhContext context);
        Result VisitCosh([NotNull] CalculatorParser.CoshContext context);
        Result VisitTanh([NotNull] CalculatorParser.TanhContext context);
        Result VisitArcsin([NotNull] CalculatorParser.ArcsinContext context);
        Result VisitArccos([NotNull] CalculatorParser.ArccosContext context);
        Result VisitArctan([NotNull] CalculatorParser.ArctanContext context);
        /// <summary>
        /// Two operands, y then x, in that order.
        /// </summary>
        Result VisitArctan2([NotNull] CalculatorParser.Arctan2Context context);
        Result VisitArccot([NotNull] CalculatorParser.ArccotContext context);
        Result VisitExp([NotNull] CalculatorParser.ExpContext context);
        Result VisitLn([NotNull] CalculatorParser.LnContext context);
        Result VisitEex([NotNull] CalculatorParser.EexContext context);
        Result VisitLog([NotNull] CalculatorParser.LogContext context);
        /// <summary>
        /// Rad and Deg set the angle mode for their subtree only.
        /// </summary>
        Result VisitRad([NotNull] CalculatorParser.RadContext context);
        Result VisitDeg([NotNull] CalculatorParser.DegContext context);
        Result VisitSqrt([NotNull] CalculatorParser.SqrtContext context);
        Result VisitSqr([NotNull] CalculatorParser.SqrContext context);
        /// <summary>
        /// Both exponent forms carry a mantissa and a power of ten. The negative form negates the
        /// power.
        /// </summary>
        Result VisitExponent([NotNull] CalculatorParser.ExponentContext context);
        Result VisitNegExponent([NotNull] CalculatorParser.NegExponentContext context);
        Result VisitPow([NotNull] CalculatorParser.PowContext context);
        Result VisitMod([NotNull] CalculatorParser.ModContext context);
        Result VisitWhole([NotNull] CalculatorParser.WholeContext context);
        /// <summary>
        /// The first operand is the root index n and the second is the radicand x.
        /// </summary>
        Result VisitSqRoot([NotNull] CalculatorParser.SqRootContext context);
        /// <summary>
        /// MulDiv carries an op token that decides between multiplying and dividing. Mult has none,
        /// and the evaluator always multiplies.
        /// </summary>
        Result VisitMulDiv([NotNull] CalculatorParser.MulDivContext context);
        Result VisitParenthesis([NotNull] CalculatorParser.ParenthesisContext context);
        Result VisitMult([NotNull] CalculatorParser.MultContext context);
        /// <summary>
        /// AddSub's op token picks addition or subtraction.
        /// </summary>
        Result VisitAddSub([NotNull] CalculatorParser.AddSubContext context);
        /// <summary>
        /// The evaluator reads a number from the node's text.
        /// </summary>
        Result VisitNumber([NotNull] CalculatorParser.NumberContext context);
        Result VisitPi([NotNull] CalculatorParser.PiContext context);
        Result VisitEuler([NotNull] CalculatorParser.EulerContext context);
        Result VisitCompileUnit([NotNull] CalculatorParser.CompileUnitContext context);
    }
}
