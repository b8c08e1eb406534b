using System.Collections.Generic;
using OracleInternal.SqlAndPlsqlParser.ParseTree;
using OracleInternal.StatementsInfo;

namespace OracleInternal.SqlAndPlsqlParser.Earley
{
    /// <summary>
    /// Handlers run before the ParserException is thrown, and the exception is thrown whatever they
    /// do.
    /// </summary>
    public delegate void ParseErrorHandler(ParseErrorType errorType, EarleyParsingHelper helper);

    /// <summary>
    /// The Earley items (rule, dot, origin) of one position of the input, with the items of the set
    /// indexed by the symbol after their dot.
    /// </summary>
    internal class EarleyChartSet
    {
        /// <summary>
        /// m_vItems keeps insertion order, so Close can walk it while appending. m_vKeys drops
        /// duplicate items.
        /// </summary>
        internal readonly List<long> m_vItems = new List<long>();
        internal readonly HashSet<long> m_vKeys = new HashSet<long>();
        /// <summary>
        /// Items are indexed by the symbol after their dot. Terminal keys drive scanning, and
        /// nonterminal keys drive completion.
        /// </summary>
        internal readonly Dictionary<int, List<long>> m_vWaiting = new Dictionary<int, List<long>>();
        /// <summary>
        /// Each nonterminal is expanded at most once per set.
        /// </summary>
        internal readonly HashSet<int> m_vPredicted = new HashSet<int>();

        /// <summary>
        /// Origin takes the high 32 bits, rule bits 8 to 31 and dot the low 8 bits, so dot must
        /// stay under 256 and rule under 2^24. For example, rule 5, dot 2, origin 3 gives
        /// 0x300000502.
        /// </summary>
        internal static long Key(int rule, int dot, int origin) => ((long)origin << 32) | ((long)rule << 8) | (long)dot;
        internal static int Rule(long item) => (int)((item >> 8) & 0xFFFFFF);
        internal static int Dot(long item) => (int)(item & 0xFF);
        internal static int Origin(long item) => (int)(item >> 32);

        internal void Add(long item)
        {
            // Adding an item already in the set does nothing.
            if (m_vKeys.Add(item))
                m_vItems.Add(item);
        }
    }

    /// <summary>
    /// Parses a token list with an Earley parser (predict, scan, complete). On a token that cannot be
    /// scanned, or text that ends before a statement does, it raises ParseError; a handler may change
    /// m_vLexerTokens (the caller's list) and parse again.
    /// </summary>
    public class EarleyParsingHelper
    {
        public string m_vScriptText;
        public List<LexerToken> m_vLexerTokens;
        public EarleyParserGrammarDefinition m_vEarleyParserGrammar;
        /// <summary>At a scan error the last token scanned; at the end of the text the token count.</summary>
        public int m_vInputPosition;
        /// <summary>The token the parse stopped at.</summary>
        public LexerToken m_vActivePositionLexerToken;

        public event ParseErrorHandler ParseError;

        internal List<EarleyChartSet> m_vChart;
        private int m_vActivePosition;
        private int m_vTokenCount;

        public EarleyParsingHelper(string scriptText, List<LexerToken> lexerTokens, EarleyParserGrammarDefinition grammar)
        {
            m_vScriptText = scriptText;
            m_vLexerTokens = lexerTokens;
            m_vEarleyParserGrammar = grammar;
        }

        /// <summary>
        /// Builds the chart over all tokens; raises a Scan error at the first token no item accepts.
        /// </summary>
        public void Parse()
        {
            EarleyParserGrammarDefinition g = m_vEarleyParserGrammar;
            // The count is taken once here. If a handler changes m_vLexerTokens, Parse must run
            // again to build a matching chart.
            m_vTokenCount = m_vLexerTokens.Count;
            m_vChart = new List<EarleyChartSet>(m_vTokenCount + 1);
            EarleyChartSet set = new EarleyChartSet();
            m_vChart.Add(set);
            // The start symbol is marked as predicted so that Close does not expand it a second
            // time.
            set.m_vPredicted.Add(g.m_vStartSymbol);
            foreach (int r in g.m_vSymbolRules[g.m_vStartSymbol])
                set.Add(EarleyChartSet.Key(r, 0, 0));

            // Set i is closed and then token i is scanned into set i+1. The set after the last
            // token is closed but scans nothing.
            for (int i = 0; ; i++)
            {
                Close(i);
                if (i == m_vTokenCount)
                    break;
                EarleyChartSet next = new EarleyChartSet();
                // A token may stand for several terminals, and items waiting on any of them
                // advance.
                foreach (int t in g.GetTokenTerminals(m_vLexerTokens[i]))
                {
                    if (m_vChart[i].m_vWaiting.TryGetValue(t, out List<long> items))
                    {
                        foreach (long it in items)
                            next.Add(EarleyChartSet.Key(EarleyChartSet.Rule(it), EarleyChartSet.Dot(it) + 1, EarleyChartSet.Origin(it)));
                    }
                }
                // No item could advance. RaiseError always throws, so the chart stops short at i+1
                // sets.
                if (next.m_vItems.Count == 0)
                {
                    m_vActivePosition = i;
                    m_vInputPosition = i > 0 ? i - 1 : 0;
                    m_vActivePositionLexerToken = m_vLexerTokens[i];
                    RaiseError(ParseErrorType.Scan);
                }
                m_vChart.Add(next);
            }
        }

        /// <summary>
        /// Predicts and completes the items of set i until no item is added.
        /// </summary>
        private void Close(int i)
        {
            EarleyParserGrammarDefinition g = m_vEarleyParserGrammar;
            EarleyChartSet set = m_vChart[i];
            // The count is re-read on every pass, so items added during the pass are also
            // processed.
            for (int j = 0; j < set.m_vItems.Count; j++)
            {
                long it = set.m_vItems[j];
                ParserRuleTuple rule = g.m_vRules[EarleyChartSet.Rule(it)];
                int dot = EarleyChartSet.Dot(it);
                // The dot is at the end, so the rule is complete and the items waiting on its head
                // advance.
                if (dot == rule.m_vRhs.Length)
                {
                    // no empty rules, so the origin set is complete already
                    if (m_vChart[EarleyChartSet.Origin(it)].m_vWaiting.TryGetValue(rule.m_vHead, out List<long> parents))
                    {
                        foreach (long p in parents)
                            set.Add(EarleyChartSet.Key(EarleyChartSet.Rule(p), EarleyChartSet.Dot(p) + 1, EarleyChartSet.Origin(p)));
                    }
                    continue;
                }
                int sym = rule.m_vRhs[dot];
                if (!set.m_vWaiting.TryGetValue(sym, out List<long> waiting))
                {
                    waiting = new List<long>();
                    set.m_vWaiting.Add(sym, waiting);
                }
                // The item is recorded even when its symbol was already predicted, so later
                // completions of that symbol still reach it.
                waiting.Add(it);
                // New predictions take origin i.
                if (!g.IsTerminal(sym) && set.m_vPredicted.Add(sym))
                {
                    foreach (int r in g.m_vSymbolRules[sym])
                        set.Add(EarleyChartSet.Key(r, 0, i));
                }
            }
        }

        /// <summary>
        /// Raises an EndOfText error when no statement list covers all the tokens.
        /// </summary>
        public void CheckStatementComplete()
        {
            // The statement is complete when the final set holds a finished start rule.
            if (FindCompleteStart() >= 0)
                return;
            m_vActivePosition = m_vTokenCount;
            m_vInputPosition = m_vTokenCount;
            // With no tokens at all, there is no token to point to and this is null.
            m_vActivePositionLexerToken = m_vTokenCount > 0 ? m_vLexerTokens[m_vTokenCount - 1] : null;
            RaiseError(ParseErrorType.EndOfText);
        }

        private void RaiseError(ParseErrorType errorType)
        {
            // A handler may adjust the tokens before the exception is thrown, for the caller to
            // parse again.
            ParseError?.Invoke(errorType, this);
            if (errorType == ParseErrorType.Scan)
                throw new ParserException(ParserExceptionType.Parser, ParserExceptionError.NoParseFollowUp,
                    string.Format(OracleScParserErrorStrings.GetErrorString(ParserExceptionError.NoParseFollowUp), m_vActivePositionLexerToken.m_vContent, ""));
            throw new ParserException(ParserExceptionType.Parser, ParserExceptionError.StatementsAreIncomplete,
                string.Format(OracleScParserErrorStrings.GetErrorString(ParserExceptionError.StatementsAreIncomplete), ""));
        }

        /// <summary>The rule of the start symbol that spans all tokens, or -1.</summary>
        private int FindCompleteStart()
        {
            EarleyParserGrammarDefinition g = m_vEarleyParserGrammar;
            foreach (int r in g.m_vSymbolRules[g.m_vStartSymbol])
            {
                // The rule must be finished, start at origin 0 and lie in the set after the last
                // token.
                if (m_vChart[m_vTokenCount].m_vKeys.Contains(EarleyChartSet.Key(r, g.m_vRules[r].m_vRhs.Length, 0)))
                    return r;
            }
            return -1;
        }

        /// <summary>
        /// The parse tree of a complete parse, or null.
        /// </summary>
        public ParseNode BuildParseTree()
        {
            // A scan error leaves the chart short, so no tree is built then.
            if (m_vChart == null || m_vChart.Count != m_vTokenCount + 1 || FindCompleteStart() < 0)
                return null;
            return new ParseTreeBuilder(this).Build(m_vEarleyParserGrammar.m_vStartSymbol, 0, m_vTokenCount);
        }

        /// <summary>
        /// The terminals that could have followed at the scan error.
        /// </summary>
        public int[] GetExpectedTokens() => GetExpectedTerminals(m_vActivePosition);

        /// <summary>
        /// The terminals that could follow the end of the text.
        /// </summary>
        public int[] GetEndOfTextExpectedTokens() => GetExpectedTerminals(m_vTokenCount);

        private int[] GetExpectedTerminals(int position)
        {
            List<int> result = new List<int>();
            // The expected terminals are the terminal keys of the waiting index at that position,
            // sorted for a stable order.
            foreach (int sym in m_vChart[position].m_vWaiting.Keys)
            {
                if (m_vEarleyParserGrammar.IsTerminal(sym))
                    result.Add(sym);
            }
            result.Sort();
            return result.ToArray();
        }

        /// <summary>
        /// The context symbols in progress where the parse stopped, the innermost on top: the heads of
        /// the items that scanned the last token and of the items they complete, up to the start.
        /// </summary>
        public Stack<StatementContext> GetStatementContexts(Dictionary<int, StatementContext> contextSymbols, bool scanError)
        {
            EarleyParserGrammarDefinition g = m_vEarleyParserGrammar;
            int position = scanError ? m_vActivePosition : m_vTokenCount;
            List<(int origin, int depth, StatementContext context)> found = new List<(int, int, StatementContext)>();
            HashSet<(int, long)> visited = new HashSet<(int, long)>();
            HashSet<(int, int)> seen = new HashSet<(int, int)>();
            Queue<(int set, long item, int depth)> queue = new Queue<(int, long, int)>();
            foreach (long it in m_vChart[position].m_vItems)
            {
                // Only items with dot above 0 have advanced into this set, so they are the
                // starting points.
                if (EarleyChartSet.Dot(it) > 0)
                    queue.Enqueue((position, it, 0));
            }
            while (queue.Count > 0)
            {
                (int set, long it, int depth) = queue.Dequeue();
                // Each set and item pair is visited once, which stops cycles through recursive
                // rules.
                if (!visited.Add((set, it)))
                    continue;
                int origin = EarleyChartSet.Origin(it);
                int head = g.m_vRules[EarleyChartSet.Rule(it)].m_vHead;
                // The context comes from the head's base symbol. A context is kept once per
                // origin, at the first depth it is reached.
                if (contextSymbols.TryGetValue(g.m_vBaseSymbols[head], out StatementContext sc) && seen.Add((origin, (int)sc)))
                    found.Add((origin, depth, sc));
                // The walk moves to the items in the origin set that wait on this head, one level
                // further out.
                if (m_vChart[origin].m_vWaiting.TryGetValue(head, out List<long> parents))
                {
                    foreach (long p in parents)
                        queue.Enqueue((origin, p, depth + 1));
                }
            }
            // Entries are sorted by origin ascending, then by depth descending. Pushing in that
            // order leaves the latest and shallowest context, the innermost, on top.
            found.Sort((a, b) => a.origin != b.origin ? a.origin.CompareTo(b.origin) : b.depth.CompareTo(a.depth));
            Stack<StatementContext> s = new Stack<StatementContext>();
            foreach (var f in found)
                s.Push(f.context);
            return s;
        }

        public StatementContext GetStatementContext(Dictionary<int, StatementContext> contextSymbols, bool scanError)
        {
            Stack<StatementContext> s = GetStatementContexts(contextSymbols, scanError);
            // unknown is returned when no context symbol was found.
            return s.Count == 0 ? StatementContext.unknown : s.Peek();
        }
    }
}
