/*
 * Holds state shared by statement parsing and error reporting. StatementParseContext keeps the
 * script, its lexer tokens and the grammar, and lazily maps grammar symbol indexes to
 * StatementContext values. ParseErrorInfo describes a parse failure and reports recovery through
 * its ParseContext. LineInfo records a span in the full text.
 */
namespace OracleInternal.StatementsInfo
{
    using OracleInternal.SqlAndPlsqlParser;
    using System;
    using System.Collections.Generic;

    internal class StatementParseContext
    {
        private Dictionary<int, StatementContext> _contextsSymbols;
        internal string ScriptText { get; set; }
        internal List<LexerToken> LexerTokens { get; set; }
        internal EarleyParserGrammarDefinition Grammar { get; set; }

        /// <summary>
        /// Built on first read, then cached. Every StatementContext name that is also a grammar
        /// symbol is added, keyed by that symbol's index; names with no such symbol are skipped.
        /// Grammar must be set before the first read, and later changes to Grammar do not rebuild
        /// the map.
        /// </summary>
        internal Dictionary<int, StatementContext> ContextsSymbols
        {
            get
            {
                if (_contextsSymbols == null)
                {
                    _contextsSymbols = new Dictionary<int, StatementContext>();
                    int lcontextSymbol;
                    StatementContext ls;
                    foreach (string lsymbol in Enum.GetNames(typeof(StatementContext)))
                    {
                        if (Grammar.m_vSymbolIndexes.TryGetValue(lsymbol, out lcontextSymbol)
                        && (Enum.TryParse(lsymbol, out ls)))
                        {
                            _contextsSymbols.Add(lcontextSymbol, ls);
                        }
                    }
                }
                return _contextsSymbols;
            }
        }
    }

    public class ParseErrorInfo
    {
        internal ParseContext _parseContext;
        public ParseErrorType ErrorType { get; internal set; }
        public string ErrorText { get; internal set; }
        public List<string> FollowupTokens { get; internal set; }
        public StatementElement CurrentStatementElement { get; internal set; }
        public StatementElement PreviousStatementElement { get; internal set; }
        public Stack<StatementContext> StatementContexts { get; internal set; }
        /// <summary>
        /// True once the ParseContext given to the constructor holds a parse tree; reading it needs
        /// that context to be non-null.
        /// </summary>
        public bool ParseRecovered { get { return _parseContext.ParseTree != null; } }

        public StatementContext StatementContext { get; internal set; } = StatementContext.unknown;
        /// <summary>
        /// Both error indexes start at -1, meaning no position has been recorded yet.
        /// </summary>
        internal int FirstErrorIndex { get; set; } = -1;
        internal int CurrentErrorIndex { get; set; } = -1;

        internal ParseErrorInfo(ParseContext pc)
        {
            _parseContext = pc;
        }
    }

    internal class LineInfo
    {
        /// <summary>
        /// Index in the full string
        /// </summary>
        internal int Start { get; set; }
        /// <summary>
        /// Length of the span that begins at Start.
        /// </summary>
        internal int Length { get; set; }

        /// <summary>
        /// For a four-character span at index 10 this gives "Start: 10, Length: 4".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Start: {0}, Length: {1}", Start, Length);
        }
    }
}
