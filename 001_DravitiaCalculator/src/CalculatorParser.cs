namespace Dravitia.Calculator {
using System;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using DFA = Antlr4.Runtime.Dfa.DFA;

[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
[System.CLSCompliant(false)]
public class CalculatorParser : Parser {
	public const int
		T__0=1, T__1=2, T__2=3, T__3=4, T__4=5, T__5=6, T__6=7, T__7=8, T__8=9, 
		T__9=10, NUMBER=11, FLOAT=12, DIGIT=13, MOD=14, WHOLE=15, MUL=16, DIV=17, 
		ADD=18, SUB=19, PI=20, EXPONENT=21, NEGEXPONENT=22, EULER=23, SQRT=24, 
		SQR=25, FLOOR=26, CEIL=27, ABS=28, ROUNDK=29, ROUND=30, TRUNC=31, SIN=32, 
		COS=33, TAN=34, COT=35, SINH=36, COSH=37, TANH=38, ARCSIN=39, ARCCOS=40, 
		ARCTAN=41, ARCTAN2=42, ARCCOT=43, EXP=44, LN=45, EEX=46, LOG=47, RAD=48, 
		DEG=49, WS=50, COM=51, INVALID=52;
	public const int
		RULE_calculator = 0, RULE_expression = 1, RULE_compileUnit = 2;
	protected const int EOF = Eof;
	public static readonly string[] ruleNames = {
		"calculator", "expression", "compileUnit"
	};

	private static readonly string[] _LiteralNames = {
		null, "'='", "'('", "';'", "')'", "'^'", "'**'", "'%'", "'~'", "'//'", 
		"'()'", null, null, null, null, null, "'*'", "'/'", "'+'", "'-'"
	};
	private static readonly string[] _SymbolicNames = {
		null, null, null, null, null, null, null, null, null, null, null, "NUMBER", 
		"FLOAT", "DIGIT", "MOD", "WHOLE", "MUL", "DIV", "ADD", "SUB", "PI", "EXPONENT", 
		"NEGEXPONENT", "EULER", "SQRT", "SQR", "FLOOR", "CEIL", "ABS", "ROUNDK", 
		"ROUND", "TRUNC", "SIN", "COS", "TAN", "COT", "SINH", "COSH", "TANH", 
		"ARCSIN", "ARCCOS", "ARCTAN", "ARCTAN2", "ARCCOT", "EXP", "LN", "EEX", 
		"LOG", "RAD", "DEG", "WS", "COM", "INVALID"
	};
	public static readonly IVocabulary DefaultVocabulary = new Vocabulary(_LiteralNames, _SymbolicNames);

	[NotNull]
	public override IVocabulary Vocabulary
	{
		get
		{
			return DefaultVocabulary;
		}
	}

	public override string GrammarFileName { get { return "Calculator.g4"; } }

	public override string[] RuleNames { get { return ruleNames; } }

	public override string SerializedAtn { get { return _serializedATN; } }

	private static string[] GenerateTokenNames(IVocabulary vocabulary, int length) {
		string[] names = new string[length];
		for (int i = 0; i < names.Length; i++) {
			names[i] = vocabulary.GetLiteralName(i);
			if (names[i] == null) {
				names[i] = vocabulary.GetSymbolicName(i);
			}
			if (names[i] == null) {
				names[i] = "<INVALID>";
			}
		}
		return names;
	}

	[System.Obsolete("Use IRecognizer.Vocabulary instead.")]
	public override string[] TokenNames
	{
		get
		{
			return tokenNames;
		}
	}

	[System.Obsolete("Use Vocabulary instead.")]
	public static readonly string[] tokenNames = GenerateTokenNames(DefaultVocabulary, _SymbolicNames.Length);

	public CalculatorParser(ITokenStream input)
		: base(input)
	{
		_interp = new ParserATNSimulator(this, _ATN);
	}
	public class CalculatorContext : ParserRuleContext {
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public CompileUnitContext compileUnit() {
			return GetRuleContext<CompileUnitContext>(0);
		}
		public CalculatorContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_calculator; } }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterCalculator(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitCalculator(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitCalculator(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public CalculatorContext calculator() {
		CalculatorContext _localctx = new CalculatorContext(_ctx, State);
		EnterRule(_localctx, 0, RULE_calculator);
		int _la;
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 6; expression(0);
			State = 8;
			_errHandler.Sync(this);
			_la = _input.La(1);
			if (_la==T__0) {
				{
				State = 7; Match(T__0);
				}
			}

			State = 10; compileUnit();
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public class ExpressionContext : ParserRuleContext {
		public ExpressionContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_expression; } }
		public ExpressionContext() { }
		public virtual void CopyFrom(ExpressionContext context) {
			base.CopyFrom(context);
		}
	}
	public class UnaryContext : ExpressionContext {
		public ITerminalNode SUB() { return GetToken(CalculatorParser.SUB, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public UnaryContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterUnary(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitUnary(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitUnary(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class UnaryPlusContext : ExpressionContext {
		public ITerminalNode ADD() { return GetToken(CalculatorParser.ADD, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public UnaryPlusContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterUnaryPlus(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitUnaryPlus(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitUnaryPlus(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class FloorContext : ExpressionContext {
		public ITerminalNode FLOOR() { return GetToken(CalculatorParser.FLOOR, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public FloorContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterFloor(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitFloor(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitFloor(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class CeilContext : ExpressionContext {
		public ITerminalNode CEIL() { return GetToken(CalculatorParser.CEIL, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public CeilContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterCeil(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitCeil(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitCeil(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class AbsContext : ExpressionContext {
		public ITerminalNode ABS() { return GetToken(CalculatorParser.ABS, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public AbsContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterAbs(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitAbs(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAbs(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class RoundkContext : ExpressionContext {
		public ITerminalNode ROUNDK() { return GetToken(CalculatorParser.ROUNDK, 0); }
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public RoundkContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterRoundk(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitRoundk(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitRoundk(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class RoundContext : ExpressionContext {
		public ITerminalNode ROUND() { return GetToken(CalculatorParser.ROUND, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public RoundContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterRound(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitRound(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitRound(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class TruncContext : ExpressionContext {
		public ITerminalNode TRUNC() { return GetToken(CalculatorParser.TRUNC, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public TruncContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterTrunc(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitTrunc(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitTrunc(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class SinContext : ExpressionContext {
		public ITerminalNode SIN() { return GetToken(CalculatorParser.SIN, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public SinContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterSin(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitSin(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitSin(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class CosContext : ExpressionContext {
		public ITerminalNode COS() { return GetToken(CalculatorParser.COS, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public CosContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterCos(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitCos(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitCos(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class TanContext : ExpressionContext {
		public ITerminalNode TAN() { return GetToken(CalculatorParser.TAN, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public TanContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterTan(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitTan(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitTan(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class CotContext : ExpressionContext {
		public ITerminalNode COT() { return GetToken(CalculatorParser.COT, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public CotContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterCot(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitCot(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitCot(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class SinhContext : ExpressionContext {
		public ITerminalNode SINH() { return GetToken(CalculatorParser.SINH, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public SinhContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterSinh(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitSinh(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitSinh(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class CoshContext : ExpressionContext {
		public ITerminalNode COSH() { return GetToken(CalculatorParser.COSH, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public CoshContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterCosh(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitCosh(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitCosh(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class TanhContext : ExpressionContext {
		public ITerminalNode TANH() { return GetToken(CalculatorParser.TANH, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public TanhContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterTanh(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitTanh(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitTanh(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ArcsinContext : ExpressionContext {
		public ITerminalNode ARCSIN() { return GetToken(CalculatorParser.ARCSIN, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public ArcsinContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterArcsin(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitArcsin(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitArcsin(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ArccosContext : ExpressionContext {
		public ITerminalNode ARCCOS() { return GetToken(CalculatorParser.ARCCOS, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public ArccosContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterArccos(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitArccos(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitArccos(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ArctanContext : ExpressionContext {
		public ITerminalNode ARCTAN() { return GetToken(CalculatorParser.ARCTAN, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public ArctanContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterArctan(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitArctan(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitArctan(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class Arctan2Context : ExpressionContext {
		public ITerminalNode ARCTAN2() { return GetToken(CalculatorParser.ARCTAN2, 0); }
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public Arctan2Context(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterArctan2(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitArctan2(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitArctan2(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ArccotContext : ExpressionContext {
		public ITerminalNode ARCCOT() { return GetToken(CalculatorParser.ARCCOT, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public ArccotContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterArccot(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitArccot(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitArccot(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ExpContext : ExpressionContext {
		public ITerminalNode EXP() { return GetToken(CalculatorParser.EXP, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public ExpContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterExp(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitExp(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitExp(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class LnContext : ExpressionContext {
		public ITerminalNode LN() { return GetToken(CalculatorParser.LN, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public LnContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterLn(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitLn(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitLn(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class EexContext : ExpressionContext {
		public ITerminalNode EEX() { return GetToken(CalculatorParser.EEX, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public EexContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterEex(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitEex(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitEex(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class LogContext : ExpressionContext {
		public ITerminalNode LOG() { return GetToken(CalculatorParser.LOG, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public LogContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterLog(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitLog(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitLog(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class RadContext : ExpressionContext {
		public ITerminalNode RAD() { return GetToken(CalculatorParser.RAD, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public RadContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterRad(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitRad(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitRad(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class DegContext : ExpressionContext {
		public ITerminalNode DEG() { return GetToken(CalculatorParser.DEG, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public DegContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterDeg(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitDeg(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitDeg(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class SqrtContext : ExpressionContext {
		public ITerminalNode SQRT() { return GetToken(CalculatorParser.SQRT, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public SqrtContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterSqrt(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitSqrt(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitSqrt(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class SqrContext : ExpressionContext {
		public ITerminalNode SQR() { return GetToken(CalculatorParser.SQR, 0); }
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public SqrContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterSqr(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitSqr(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitSqr(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ExponentContext : ExpressionContext {
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public ITerminalNode EXPONENT() { return GetToken(CalculatorParser.EXPONENT, 0); }
		public ExponentContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterExponent(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitExponent(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitExponent(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class NegExponentContext : ExpressionContext {
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public ITerminalNode NEGEXPONENT() { return GetToken(CalculatorParser.NEGEXPONENT, 0); }
		public NegExponentContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterNegExponent(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitNegExponent(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitNegExponent(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class PowContext : ExpressionContext {
		public IToken op;
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public PowContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterPow(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitPow(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitPow(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ModContext : ExpressionContext {
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public ITerminalNode MOD() { return GetToken(CalculatorParser.MOD, 0); }
		public ModContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterMod(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitMod(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitMod(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class WholeContext : ExpressionContext {
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public ITerminalNode WHOLE() { return GetToken(CalculatorParser.WHOLE, 0); }
		public WholeContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterWhole(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitWhole(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitWhole(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class SqRootContext : ExpressionContext {
		public IToken op;
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public SqRootContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterSqRoot(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitSqRoot(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitSqRoot(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class MulDivContext : ExpressionContext {
		public IToken op;
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public MulDivContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterMulDiv(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitMulDiv(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitMulDiv(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ParenthesisContext : ExpressionContext {
		public ExpressionContext expression() {
			return GetRuleContext<ExpressionContext>(0);
		}
		public ParenthesisContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterParenthesis(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitParenthesis(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitParenthesis(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class MultContext : ExpressionContext {
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public MultContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterMult(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitMult(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitMult(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class AddSubContext : ExpressionContext {
		public IToken op;
		public ExpressionContext[] expression() {
			return GetRuleContexts<ExpressionContext>();
		}
		public ExpressionContext expression(int i) {
			return GetRuleContext<ExpressionContext>(i);
		}
		public ITerminalNode ADD() { return GetToken(CalculatorParser.ADD, 0); }
		public ITerminalNode SUB() { return GetToken(CalculatorParser.SUB, 0); }
		public AddSubContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterAddSub(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitAddSub(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAddSub(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class NumberContext : ExpressionContext {
		public ITerminalNode NUMBER() { return GetToken(CalculatorParser.NUMBER, 0); }
		public NumberContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterNumber(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitNumber(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitNumber(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class PiContext : ExpressionContext {
		public ITerminalNode PI() { return GetToken(CalculatorParser.PI, 0); }
		public PiContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterPi(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitPi(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitPi(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class EulerContext : ExpressionContext {
		public ITerminalNode EULER() { return GetToken(CalculatorParser.EULER, 0); }
		public EulerContext(ExpressionContext context) { CopyFrom(context); }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterEuler(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitEuler(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitEuler(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public ExpressionContext expression() {
		return expression(0);
	}

	private ExpressionContext expression(int _p) {
		ParserRuleContext _parentctx = _ctx;
		int _parentState = State;
		ExpressionContext _localctx = new ExpressionContext(_ctx, _parentState);
		ExpressionContext _prevctx = _localctx;
		int _startState = 2;
		EnterRecursionRule(_localctx, 2, RULE_expression, _p);
		int _la;
		try {
			int _alt;
			EnterOuterAlt(_localctx, 1);
			{
			State = 94;
			_errHandler.Sync(this);
			switch ( Interpreter.AdaptivePredict(_input,2,_ctx) ) {
			case 1:
				{
				_localctx = new UnaryContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;

				State = 13; Match(SUB);
				State = 14; expression(42);
				}
				break;
			case 2:
				{
				_localctx = new UnaryPlusContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 15; Match(ADD);
				State = 16; expression(41);
				}
				break;
			case 3:
				{
				_localctx = new FloorContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 17; Match(FLOOR);
				State = 18; expression(40);
				}
				break;
			case 4:
				{
				_localctx = new CeilContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 19; Match(CEIL);
				State = 20; expression(39);
				}
				break;
			case 5:
				{
				_localctx = new AbsContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 21; Match(ABS);
				State = 22; expression(38);
				}
				break;
			case 6:
				{
				_localctx = new RoundkContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 23; Match(ROUNDK);
				State = 24; Match(T__1);
				State = 25; expression(0);
				State = 26; Match(T__2);
				State = 27; expression(0);
				State = 28; Match(T__3);
				}
				break;
			case 7:
				{
				_localctx = new RoundContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 30; Match(ROUND);
				State = 31; expression(36);
				}
				break;
			case 8:
				{
				_localctx = new TruncContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 32; Match(TRUNC);
				State = 33; expression(35);
				}
				break;
			case 9:
				{
				_localctx = new SinContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 34; Match(SIN);
				State = 35; expression(34);
				}
				break;
			case 10:
				{
				_localctx = new CosContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 36; Match(COS);
				State = 37; expression(33);
				}
				break;
			case 11:
				{
				_localctx = new TanContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 38; Match(TAN);
				State = 39; expression(32);
				}
				break;
			case 12:
				{
				_localctx = new CotContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 40; Match(COT);
				State = 41; expression(31);
				}
				break;
			case 13:
				{
				_localctx = new SinhContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 42; Match(SINH);
				State = 43; expression(30);
				}
				break;
			case 14:
				{
				_localctx = new CoshContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 44; Match(COSH);
				State = 45; expression(29);
				}
				break;
			case 15:
				{
				_localctx = new TanhContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 46; Match(TANH);
				State = 47; expression(28);
				}
				break;
			case 16:
				{
				_localctx = new ArcsinContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 48; Match(ARCSIN);
				State = 49; expression(27);
				}
				break;
			case 17:
				{
				_localctx = new ArccosContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 50; Match(ARCCOS);
				State = 51; expression(26);
				}
				break;
			case 18:
				{
				_localctx = new ArctanContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 52; Match(ARCTAN);
				State = 53; expression(25);
				}
				break;
			case 19:
				{
				_localctx = new Arctan2Context(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 54; Match(ARCTAN2);
				State = 55; Match(T__1);
				State = 56; expression(0);
				State = 57; Match(T__2);
				State = 58; expression(0);
				State = 59; Match(T__3);
				}
				break;
			case 20:
				{
				_localctx = new ArccotContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 61; Match(ARCCOT);
				State = 62; expression(23);
				}
				break;
			case 21:
				{
				_localctx = new ExpContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 63; Match(EXP);
				State = 64; expression(22);
				}
				break;
			case 22:
				{
				_localctx = new LnContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 65; Match(LN);
				State = 66; expression(21);
				}
				break;
			case 23:
				{
				_localctx = new EexContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 67; Match(EEX);
				State = 68; expression(20);
				}
				break;
			case 24:
				{
				_localctx = new LogContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 69; Match(LOG);
				State = 70; expression(19);
				}
				break;
			case 25:
				{
				_localctx = new RadContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 71; Match(RAD);
				State = 72; expression(18);
				}
				break;
			case 26:
				{
				_localctx = new DegContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 73; Match(DEG);
				State = 74; expression(17);
				}
				break;
			case 27:
				{
				_localctx = new SqrtContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 75; Match(SQRT);
				State = 76; expression(16);
				}
				break;
			case 28:
				{
				_localctx = new SqrContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 77; Match(SQR);
				State = 78; expression(15);
				}
				break;
			case 29:
				{
				_localctx = new ParenthesisContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 79; Match(T__1);
				State = 80; expression(0);
				State = 81; Match(T__3);
				}
				break;
			case 30:
				{
				_localctx = new MultContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 83; Match(T__1);
				State = 84; expression(0);
				State = 85; Match(T__3);
				State = 86; expression(5);
				}
				break;
			case 31:
				{
				_localctx = new NumberContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 88; Match(NUMBER);
				}
				break;
			case 32:
				{
				_localctx = new PiContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 89; Match(PI);
				State = 91;
				_errHandler.Sync(this);
				switch ( Interpreter.AdaptivePredict(_input,1,_ctx) ) {
				case 1:
					{
					State = 90; Match(T__9);
					}
					break;
				}
				}
				break;
			case 33:
				{
				_localctx = new EulerContext(_localctx);
				_ctx = _localctx;
				_prevctx = _localctx;
				State = 93; Match(EULER);
				}
				break;
			}
			_ctx.stop = _input.Lt(-1);
			State = 127;
			_errHandler.Sync(this);
			_alt = Interpreter.AdaptivePredict(_input,4,_ctx);
			while ( _alt!=2 && _alt!=global::Antlr4.Runtime.Atn.ATN.InvalidAltNumber ) {
				if ( _alt==1 ) {
					if ( _parseListeners!=null )
						TriggerExitRuleEvent();
					_prevctx = _localctx;
					{
					State = 125;
					_errHandler.Sync(this);
					switch ( Interpreter.AdaptivePredict(_input,3,_ctx) ) {
					case 1:
						{
						_localctx = new ExponentContext(new ExpressionContext(_parentctx, _parentState));
						PushNewRecursionContext(_localctx, _startState, RULE_expression);
						State = 96;
						if (!(Precpred(_ctx, 14))) throw new FailedPredicateException(this, "Precpred(_ctx, 14)");
						State = 97; Match(EXPONENT);
						State = 98; expression(15);
						}
						break;
					case 2:
						{
						_localctx = new NegExponentContext(new ExpressionContext(_parentctx, _parentState));
						PushNewRecursionContext(_localctx, _startState, RULE_expression);
						State = 99;
						if (!(Precpred(_ctx, 13))) throw new FailedPredicateException(this, "Precpred(_ctx, 13)");
						State = 100; Match(NEGEXPONENT);
						State = 101; expression(14);
						}
						break;
					case 3:
						{
						_localctx = new PowContext(new ExpressionContext(_parentctx, _parentState));
						PushNewRecursionContext(_localctx, _startState, RULE_expression);
						State = 102;
						if (!(Precpred(_ctx, 12))) throw new FailedPredicateException(this, "Precpred(_ctx, 12)");
						State = 103;
						((PowContext)_localctx).op = _input.Lt(1);
						_la = _input.La(1);
						if ( !(_la==T__4 || _la==T__5) ) {
							((PowContext)_localctx).op = (IToken)_errHandler.RecoverInline(this);
						} else {
							if ( _input.La(1)==TokenConstants.Eof ) matchedEOF = true;
							_errHandler.ReportMatch(this);
							Consume();
						}
						State = 104; expression(13);
						}
						break;
					case 4:
						{
						_localctx = new ModContext(new ExpressionContext(_parentctx, _parentState));
						PushNewRecursionContext(_localctx, _startState, RULE_expression);
						State = 105;
						if (!(Precpred(_ctx, 11))) throw new FailedPredicateException(this, "Precpred(_ctx, 11)");
						State = 106;
						_la = _input.La(1);
						if ( !(_la==T__6 || _la==MOD) ) {
						_errHandler.RecoverInline(this);
						} else {
							if ( _input.La(1)==TokenConstants.Eof ) matchedEOF = true;
							_errHandler.ReportMatch(this);
							Consume();
						}
						State = 107; expression(12);
						}
						break;
					case 5:
						{
						_localctx = new WholeContext(new ExpressionContext(_parentctx, _parentState));
						PushNewRecursionContext(_localctx, _startState, RULE_expression);
						State = 108;
						if (!(Precpred(_ctx, 10))) throw new FailedPredicateException(this, "Precpred(_ctx, 10)");
						State = 109; Match(WHOLE);
						State = 110; expression(11);
						}
						break;
					case 6:
						{
						_localctx = new SqRootContext(new ExpressionContext(_parentctx, _parentState));
						PushNewRecursionContext(_localctx, _startState, RULE_expression);
						State = 111;
						if (!(Precpred(_ctx, 9))) throw new FailedPredicateException(this, "Precpred(_ctx, 9)");
						State = 112;
						((SqRootContext)_localctx).op = _input.Lt(1);
						_la = _input.La(1);
						if ( !(_la==T__7 || _la==T__8) ) {
							((SqRootContext)_localctx).op = (IToken)_errHandler.RecoverInline(this);
						} else {
							if ( _input.La(1)==TokenConstants.Eof ) matchedEOF = true;
							_errHandler.ReportMatch(this);
							Consume();
						}
						State = 113; expression(10);
						}
						break;
					case 7:
						{
						_localctx = new MulDivContext(new ExpressionContext(_parentctx, _parentState));
						PushNewRecursionContext(_localctx, _startState, RULE_expression);
						State = 114;
						if (!(Precpred(_ctx, 8))) throw new FailedPredicateException(this, "Precpred(_ctx, 8)");
						State = 115;
						((MulDivContext)_localctx).op = _input.Lt(1);
						_la = _input.La(1);
						if ( !(_la==MUL || _la==DIV) ) {
							((MulDivContext)_localctx).op = (IToken)_errHandler.RecoverInline(this);
						} else {
							if ( _input.La(1)==TokenConstants.Eof ) matchedEOF = true;
							_errHandler.ReportMatch(this);
							Consume();
						}
						State = 116; expression(9);
						}
						break;
					case 8:
						{
						_localctx = new AddSubContext(new ExpressionContext(_parentctx, _parentState));
						PushNewRecursionContext(_localctx, _startState, RULE_expression);
						State = 117;
						if (!(Precpred(_ctx, 4))) throw new FailedPredicateException(this, "Precpred(_ctx, 4)");
						State = 118;
						((AddSubContext)_localctx).op = _input.Lt(1);
						_la = _input.La(1);
						if ( !(_la==ADD || _la==SUB) ) {
							((AddSubContext)_localctx).op = (IToken)_errHandler.RecoverInline(this);
						} else {
							if ( _input.La(1)==TokenConstants.Eof ) matchedEOF = true;
							_errHandler.ReportMatch(this);
							Consume();
						}
						State = 119; expression(5);
						}
						break;
					case 9:
						{
						_localctx = new MultContext(new ExpressionContext(_parentctx, _parentState));
						PushNewRecursionContext(_localctx, _startState, RULE_expression);
						State = 120;
						if (!(Precpred(_ctx, 6))) throw new FailedPredicateException(this, "Precpred(_ctx, 6)");
						State = 121; Match(T__1);
						State = 122; expression(0);
						State = 123; Match(T__3);
						}
						break;
					}
					} 
				}
				State = 129;
				_errHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input,4,_ctx);
			}
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			UnrollRecursionContexts(_parentctx);
		}
		return _localctx;
	}

	public class CompileUnitContext : ParserRuleContext {
		public ITerminalNode Eof() { return GetToken(CalculatorParser.Eof, 0); }
		public CompileUnitContext(ParserRuleContext parent, int invokingState)
			: base(parent, invokingState)
		{
		}
		public override int RuleIndex { get { return RULE_compileUnit; } }
		public override void EnterRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.EnterCompileUnit(this);
		}
		public override void ExitRule(IParseTreeListener listener) {
			ICalculatorListener typedListener = listener as ICalculatorListener;
			if (typedListener != null) typedListener.ExitCompileUnit(this);
		}
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			ICalculatorVisitor<TResult> typedVisitor = visitor as ICalculatorVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitCompileUnit(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public CompileUnitContext compileUnit() {
		CompileUnitContext _localctx = new CompileUnitContext(_ctx, State);
		EnterRule(_localctx, 4, RULE_compileUnit);
		try {
			EnterOuterAlt(_localctx, 1);
			{
			State = 130; Match(Eof);
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public override bool Sempred(RuleContext _localctx, int ruleIndex, int predIndex) {
		switch (ruleIndex) {
		case 1: return expression_sempred((ExpressionContext)_localctx, predIndex);
		}
		return true;
	}
	private bool expression_sempred(ExpressionContext _localctx, int predIndex) {
		switch (predIndex) {
		case 0: return Precpred(_ctx, 14);

		case 1: return Precpred(_ctx, 13);

		case 2: return Precpred(_ctx, 12);

		case 3: return Precpred(_ctx, 11);

		case 4: return Precpred(_ctx, 10);

		case 5: return Precpred(_ctx, 9);

		case 6: return Precpred(_ctx, 8);

		case 7: return Precpred(_ctx, 4);

		case 8: return Precpred(_ctx, 6);
		}
		return true;
	}

	public static readonly string _serializedATN =
		"\x3\xAF6F\x8320\x479D\xB75C\x4880\x1605\x191C\xAB37\x3\x36\x87\x4\x2\t"+
		"\x2\x4\x3\t\x3\x4\x4\t\x4\x3\x2\x3\x2\x5\x2\v\n\x2\x3\x2\x3\x2\x3\x3\x3"+
		"\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
		"\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
		"\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
		"\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
		"\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
		"\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
		"\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x5\x3^\n\x3\x3\x3"+
		"\x5\x3\x61\n\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
		"\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3"+
		"\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\x3\a\x3\x80\n\x3\f\x3"+
		"\xE\x3\x83\v\x3\x3\x4\x3\x4\x3\x4\x2\x2\x3\x4\x5\x2\x2\x4\x2\x6\x2\x2"+
		"\a\x3\x2\a\b\x4\x2\t\t\x10\x10\x3\x2\n\v\x3\x2\x12\x13\x3\x2\x14\x15\xAE"+
		"\x2\b\x3\x2\x2\x2\x4`\x3\x2\x2\x2\x6\x84\x3\x2\x2\x2\b\n\x5\x4\x3\x2\t"+
		"\v\a\x3\x2\x2\n\t\x3\x2\x2\x2\n\v\x3\x2\x2\x2\v\f\x3\x2\x2\x2\f\r\x5\x6"+
		"\x4\x2\r\x3\x3\x2\x2\x2\xE\xF\b\x3\x1\x2\xF\x10\a\x15\x2\x2\x10\x61\x5"+
		"\x4\x3,\x11\x12\a\x14\x2\x2\x12\x61\x5\x4\x3+\x13\x14\a\x1C\x2\x2\x14"+
		"\x61\x5\x4\x3*\x15\x16\a\x1D\x2\x2\x16\x61\x5\x4\x3)\x17\x18\a\x1E\x2"+
		"\x2\x18\x61\x5\x4\x3(\x19\x1A\a\x1F\x2\x2\x1A\x1B\a\x4\x2\x2\x1B\x1C\x5"+
		"\x4\x3\x2\x1C\x1D\a\x5\x2\x2\x1D\x1E\x5\x4\x3\x2\x1E\x1F\a\x6\x2\x2\x1F"+
		"\x61\x3\x2\x2\x2 !\a \x2\x2!\x61\x5\x4\x3&\"#\a!\x2\x2#\x61\x5\x4\x3%"+
		"$%\a\"\x2\x2%\x61\x5\x4\x3$&\'\a#\x2\x2\'\x61\x5\x4\x3#()\a$\x2\x2)\x61"+
		"\x5\x4\x3\"*+\a%\x2\x2+\x61\x5\x4\x3!,-\a&\x2\x2-\x61\x5\x4\x3 ./\a\'"+
		"\x2\x2/\x61\x5\x4\x3\x1F\x30\x31\a(\x2\x2\x31\x61\x5\x4\x3\x1E\x32\x33"+
		"\a)\x2\x2\x33\x61\x5\x4\x3\x1D\x34\x35\a*\x2\x2\x35\x61\x5\x4\x3\x1C\x36"+
		"\x37\a+\x2\x2\x37\x61\x5\x4\x3\x1B\x38\x39\a,\x2\x2\x39:\a\x4\x2\x2:;"+
		"\x5\x4\x3\x2;<\a\x5\x2\x2<=\x5\x4\x3\x2=>\a\x6\x2\x2>\x61\x3\x2\x2\x2"+
		"?@\a-\x2\x2@\x61\x5\x4\x3\x19\x41\x42\a.\x2\x2\x42\x61\x5\x4\x3\x18\x43"+
		"\x44\a/\x2\x2\x44\x61\x5\x4\x3\x17\x45\x46\a\x30\x2\x2\x46\x61\x5\x4\x3"+
		"\x16GH\a\x31\x2\x2H\x61\x5\x4\x3\x15IJ\a\x32\x2\x2J\x61\x5\x4\x3\x14K"+
		"L\a\x33\x2\x2L\x61\x5\x4\x3\x13MN\a\x1A\x2\x2N\x61\x5\x4\x3\x12OP\a\x1B"+
		"\x2\x2P\x61\x5\x4\x3\x11QR\a\x4\x2\x2RS\x5\x4\x3\x2ST\a\x6\x2\x2T\x61"+
		"\x3\x2\x2\x2UV\a\x4\x2\x2VW\x5\x4\x3\x2WX\a\x6\x2\x2XY\x5\x4\x3\aY\x61"+
		"\x3\x2\x2\x2Z\x61\a\r\x2\x2[]\a\x16\x2\x2\\^\a\f\x2\x2]\\\x3\x2\x2\x2"+
		"]^\x3\x2\x2\x2^\x61\x3\x2\x2\x2_\x61\a\x19\x2\x2`\xE\x3\x2\x2\x2`\x11"+
		"\x3\x2\x2\x2`\x13\x3\x2\x2\x2`\x15\x3\x2\x2\x2`\x17\x3\x2\x2\x2`\x19\x3"+
		"\x2\x2\x2` \x3\x2\x2\x2`\"\x3\x2\x2\x2`$\x3\x2\x2\x2`&\x3\x2\x2\x2`(\x3"+
		"\x2\x2\x2`*\x3\x2\x2\x2`,\x3\x2\x2\x2`.\x3\x2\x2\x2`\x30\x3\x2\x2\x2`"+
		"\x32\x3\x2\x2\x2`\x34\x3\x2\x2\x2`\x36\x3\x2\x2\x2`\x38\x3\x2\x2\x2`?"+
		"\x3\x2\x2\x2`\x41\x3\x2\x2\x2`\x43\x3\x2\x2\x2`\x45\x3\x2\x2\x2`G\x3\x2"+
		"\x2\x2`I\x3\x2\x2\x2`K\x3\x2\x2\x2`M\x3\x2\x2\x2`O\x3\x2\x2\x2`Q\x3\x2"+
		"\x2\x2`U\x3\x2\x2\x2`Z\x3\x2\x2\x2`[\x3\x2\x2\x2`_\x3\x2\x2\x2\x61\x81"+
		"\x3\x2\x2\x2\x62\x63\f\x10\x2\x2\x63\x64\a\x17\x2\x2\x64\x80\x5\x4\x3"+
		"\x11\x65\x66\f\xF\x2\x2\x66g\a\x18\x2\x2g\x80\x5\x4\x3\x10hi\f\xE\x2\x2"+
		"ij\t\x2\x2\x2j\x80\x5\x4\x3\xFkl\f\r\x2\x2lm\t\x3\x2\x2m\x80\x5\x4\x3"+
		"\xEno\f\f\x2\x2op\a\x11\x2\x2p\x80\x5\x4\x3\rqr\f\v\x2\x2rs\t\x4\x2\x2"+
		"s\x80\x5\x4\x3\ftu\f\n\x2\x2uv\t\x5\x2\x2v\x80\x5\x4\x3\vwx\f\x6\x2\x2"+
		"xy\t\x6\x2\x2y\x80\x5\x4\x3\az{\f\b\x2\x2{|\a\x4\x2\x2|}\x5\x4\x3\x2}"+
		"~\a\x6\x2\x2~\x80\x3\x2\x2\x2\x7F\x62\x3\x2\x2\x2\x7F\x65\x3\x2\x2\x2"+
		"\x7Fh\x3\x2\x2\x2\x7Fk\x3\x2\x2\x2\x7Fn\x3\x2\x2\x2\x7Fq\x3\x2\x2\x2\x7F"+
		"t\x3\x2\x2\x2\x7Fw\x3\x2\x2\x2\x7Fz\x3\x2\x2\x2\x80\x83\x3\x2\x2\x2\x81"+
		"\x7F\x3\x2\x2\x2\x81\x82\x3\x2\x2\x2\x82\x5\x3\x2\x2\x2\x83\x81\x3\x2"+
		"\x2\x2\x84\x85\a\x2\x2\x3\x85\a\x3\x2\x2\x2\a\n]`\x7F\x81";
	public static readonly ATN _ATN =
		new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());
}
} // namespace Dravitia.Calculator
