/*
 * Models grammar symbols located in statement text, each with a symbol name and start and end
 * positions, as either a terminal token or a non-terminal rule head. The abstract base holds the
 * shared name and position data, and ToString gives only the symbol. Each subclass reports its
 * kind through ElementType. Terminals also keep their text, a reserved-word flag taken from the
 * grammar's symbol flags, and a coarse token category.
 */
using OracleInternal.SqlAndPlsqlParser;

namespace OracleInternal.StatementsInfo
{
    /// <summary>
    /// A grammar symbol found at a text position: a token (terminal) or a rule head (non-terminal).
    /// </summary>
    public abstract class StatementElement
    {
        public string Symbol { get; }
        public int Start { get; }
        public int End { get; }
        public abstract StatementElementType ElementType { get; }

        protected StatementElement(string symbol, int start, int end)
        {
            Symbol = symbol;
            Start = start;
            End = end;
        }

        public override string ToString() => Symbol;
    }

    public class StatementTerminal : StatementElement
    {
        public string Content { get; }
        public TerminalType TerminalType { get; }
        public bool IsReservedWord { get; }
        public override StatementElementType ElementType => StatementElementType.Terminal;

        internal StatementTerminal(string symbol, string content, int start, int end, int symbolFlags, Token tokenType)
            : base(symbol, start, end)
        {
            Content = content;
            // Only the reserved bit of the grammar's flags matters here; any other bits set in
            // symbolFlags are ignored.
            IsReservedWord = (symbolFlags & EarleyParserGrammarDefinition.c_vReservedFlag) != 0;
            // Token kinds not listed below leave TerminalType at its default, Unknown, which is
            // the enum's first value.
            switch (tokenType)
            {
                case Token.IDENTIFIER: TerminalType = TerminalType.Identifier; break;
                case Token.QUOTED_STRING: TerminalType = TerminalType.String; break;
                case Token.DIGITS: TerminalType = TerminalType.Number; break;
                case Token.OPERATION: TerminalType = TerminalType.Operation; break;
            }
        }
    }

    public class StatementNonTerminal : StatementElement
    {
        /// <summary>The grammar rule this symbol heads at the position.</summary>
        public string Rule { get; }
        public override StatementElementType ElementType => StatementElementType.NonTerminal;

        internal StatementNonTerminal(string symbol, string rule, int start, int end, int symbolFlags)
            : base(symbol, start, end)
        {
            Rule = rule;
        }
    }
}
