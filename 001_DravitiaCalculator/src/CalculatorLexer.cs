/*
 * Turns characters into CalculatorParser tokens without generated tables. NextToken skips blanks
 * and # comments, records where the token starts, then tries a number, then the length-sorted
 * Spellings table, and otherwise emits a one-character INVALID token. Advance is the only place
 * input is consumed, and it keeps the line and column counters that token positions and syntax
 * error messages report.
 */
using System;
using System.Linq;
using Antlr4.Runtime;
using static Dravitia.Calculator.CalculatorParser;

namespace Dravitia.Calculator;

/// <summary>
/// Hand-written lexer emitting <see cref="CalculatorParser"/>'s token types. Numbers are
/// <c>12</c>, <c>1.5</c> or <c>.5</c>; blanks and <c>#</c> comments up to the line end are skipped;
/// the longest matching spelling wins; any other character becomes an INVALID token.
/// </summary>
public class CalculatorLexer : Lexer
{
    /// <summary>
    /// Sorted longest first so the first match is the longest one: sinh wins over sin, arctan2 over
    /// arctan, E- over E, ** over *, and // over /. Matching is case-sensitive, so E and e are
    /// different tokens.
    /// </summary>
    static readonly (string Text, int Type)[] Spellings = new (string Text, int Type)[]
    {
        ("=", T__0), ("(", T__1), (";", T__2), (")", T__3), ("^", T__4), ("**", T__5), ("%", T__6),
        ("~", T__7), ("//", T__8), ("()", T__9), ("mod", MOD), ("div", WHOLE), ("*", MUL), ("/", DIV),
        ("+", ADD), ("-", SUB), ("pi", PI), ("E", EXPONENT), ("E-", NEGEXPONENT), ("e", EULER),
        ("sqrt", SQRT), ("sqr", SQR), ("floor", FLOOR), ("ceil", CEIL), ("abs", ABS), ("roundk", ROUNDK),
        ("round", ROUND), ("trunc", TRUNC), ("sin", SIN), ("cos", COS), ("tan", TAN), ("cot", COT),
        ("sinh", SINH), ("cosh", COSH), ("tanh", TANH), ("arcsin", ARCSIN), ("arccos", ARCCOS),
        ("arctan", ARCTAN), ("arctan2", ARCTAN2), ("arccot", ARCCOT), ("exp", EXP), ("ln", LN),
        ("eex", EEX), ("log", LOG), ("rad", RAD), ("deg", DEG),
    }.OrderByDescending(s => s.Text.Length).ToArray();

    /// <summary>
    /// Lines count from 1 and columns from 0. Only Advance moves them.
    /// </summary>
    int line = 1, column;

    public CalculatorLexer(ICharStream input) : base(input) { }

    public override string GrammarFileName => "Calculator.g4";
    public override string[] RuleNames => Array.Empty<string>();
    public override IVocabulary Vocabulary => DefaultVocabulary;
    public override int Line { get => line; set => line = value; }
    public override int Column { get => column; set => column = value; }

    public override IToken NextToken()
    {
        // A comment's length stops before its newline. That newline is then skipped as a blank on
        // the next pass of the loop.
        while (IsBlank(La(1)) || La(1) == '#')
            Advance(La(1) == '#' ? CommentLength() : 1);
        // Recorded after skipping, so a token's position points at its first real character.
        _tokenStartCharIndex = _input.Index;
        _tokenStartLine = line;
        _tokenStartCharPositionInLine = column;
        _channel = TokenConstants.DefaultChannel;
        _text = null;
        if (La(1) == IntStreamConstants.Eof)
        {
            // The EOF token's stop index is one less than its start, so it covers no characters.
            var eof = _factory.Create(Tuple.Create<ITokenSource, ICharStream>(this, _input), TokenConstants.Eof,
                null, TokenConstants.DefaultChannel, _input.Index, _input.Index - 1, line, column);
            Emit(eof);
            return eof;
        }
        // Numbers are tried first. A number like "5." lexes as 5, because the dot is not followed
        // by a digit, and the dot is then lexed on its own.
        int length = NumberLength();
        if (length > 0)
            _type = NUMBER;
        else
        {
            var spelling = Spellings.FirstOrDefault(s => Matches(s.Text));
            (_type, length) = spelling.Text == null ? (INVALID, 1) : (spelling.Type, spelling.Text.Length);
        }
        Advance(length);
        return Emit();
    }

    int La(int i) => _input.La(i);

    static bool IsBlank(int c) => c == ' ' || c == '\t' || c == '\r' || c == '\n';

    static bool IsDigit(int c) => c >= '0' && c <= '9';

    int CommentLength()
    {
        // Starts at 1 to count the '#' itself.
        int n = 1;
        while (La(n + 1) != IntStreamConstants.Eof && La(n + 1) != '\n') n++;
        return n;
    }

    int NumberLength()
    {
        int n = 0;
        while (IsDigit(La(n + 1))) n++;
        // For "12.50" the two integer digits are counted, then the dot and the digits after it,
        // for a length of 5. For ".5" the length is 2.
        if (La(n + 1) == '.' && IsDigit(La(n + 2)))
            for (n++; IsDigit(La(n + 1)); n++) { }
        return n;
    }

    bool Matches(string text)
    {
        for (int i = 0; i < text.Length; i++)
            if (La(i + 1) != text[i]) return false;
        return true;
    }

    void Advance(int count)
    {
        for (; count > 0; count--)
        {
            // A newline moves to the next line and resets the column to 0; any other character
            // advances the column by one.
            if (La(1) == '\n') { line++; column = 0; }
            else column++;
            _input.Consume();
        }
    }
}
