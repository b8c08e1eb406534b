using System.Collections.Generic;

namespace OracleInternal.SqlAndPlsqlParser.RuleProcessors
{
    /// <summary>
    /// The parser the rule processors run for: it holds the grammar. (Its namespace is not
    /// OracleInternal.SqlAndPlsqlParser, where the name Earley is the namespace of the chart parser.)
    /// </summary>
    public class Earley
    {
        public EarleyParserGrammarDefinition EarleyGrammar { get; }

        public Earley(EarleyParserGrammarDefinition grammar)
        {
            EarleyGrammar = grammar;
        }
    }

    /// <summary>
    /// Which rules of the head symbol an item's right-hand side selects.
    /// </summary>
    public enum OracleMbEarleyRuleMultiProcessorAddType
    {
        /// <summary>The rule whose right-hand side is exactly the item's.</summary>
        SpecificRule,
        /// <summary>Every rule of the head.</summary>
        AllRules,
        /// <summary>The rules whose right-hand side starts with the item's.</summary>
        AllRulesStartingWith,
        /// <summary>The rules whose right-hand side ends with the item's; the match position is where it starts.</summary>
        AllRulesEndingWith,
        /// <summary>The rules whose right-hand side contains the item's; the match position is where it starts.</summary>
        AllPartialMatchingRules
    }

    public delegate object OracleMbEarleyRuleMultiProcessorDelegate(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition);

    /// <summary>
    /// A rule processor and the rules it runs for. With m_vUseBaseRules the rules are compared in their
    /// base form, where a group symbol <c>head[from,to)</c> stands for its head.
    /// </summary>
    public class OracleMbEarleyRuleMultiProcessorAddItem
    {
        public string m_vHeadSymbol;
        public string[] m_vRHSSymbols;
        public OracleMbEarleyRuleMultiProcessorDelegate m_vRuleProcessor;
        public OracleMbEarleyRuleMultiProcessorAddType m_vAddType;
        public bool m_vUseBaseRules = true;
    }

    /// <summary>
    /// The processors of each grammar rule, in the order of their items.
    /// </summary>
    public class OracleMbEarleyRuleMultiProcessorTable
    {
        private readonly Dictionary<int, List<(OracleMbEarleyRuleMultiProcessorDelegate processor, int matchPosition)>> m_vRuleProcessors =
            new Dictionary<int, List<(OracleMbEarleyRuleMultiProcessorDelegate, int)>>();

        public OracleMbEarleyRuleMultiProcessorTable(EarleyParserGrammarDefinition grammar, OracleMbEarleyRuleMultiProcessorAddItem[] items)
        {
            foreach (OracleMbEarleyRuleMultiProcessorAddItem item in items)
            {
                if (!grammar.m_vSymbolIndexes.TryGetValue(item.m_vHeadSymbol, out int head))
                    throw new ParserException(ParserExceptionType.Grammar, ParserExceptionError.GrammarError,
                        string.Format(OracleScParserErrorStrings.GetErrorString(ParserExceptionError.GrammarError), "no symbol " + item.m_vHeadSymbol));
                int[] rhs = new int[item.m_vRHSSymbols.Length];
                for (int k = 0; k < rhs.Length; k++)
                {
                    if (!grammar.m_vSymbolIndexes.TryGetValue(item.m_vRHSSymbols[k], out rhs[k]))
                        throw new ParserException(ParserExceptionType.Grammar, ParserExceptionError.GrammarError,
                            string.Format(OracleScParserErrorStrings.GetErrorString(ParserExceptionError.GrammarError), "no symbol " + item.m_vRHSSymbols[k]));
                }
                for (int r = 0; r < grammar.m_vRules.Length; r++)
                {
                    ParserRuleTuple rule = grammar.m_vRules[r];
                    int[] ruleRhs = rule.m_vRhs;
                    int ruleHead = rule.m_vHead;
                    if (item.m_vUseBaseRules)
                    {
                        ruleHead = grammar.m_vBaseSymbols[ruleHead];
                        ruleRhs = (int[])ruleRhs.Clone();
                        for (int k = 0; k < ruleRhs.Length; k++)
                            ruleRhs[k] = grammar.m_vBaseSymbols[ruleRhs[k]];
                    }
                    if (ruleHead != head)
                        continue;
                    int position = Match(item.m_vAddType, ruleRhs, rhs);
                    if (position < 0)
                        continue;
                    if (!m_vRuleProcessors.TryGetValue(r, out var list))
                    {
                        list = new List<(OracleMbEarleyRuleMultiProcessorDelegate, int)>();
                        m_vRuleProcessors.Add(r, list);
                    }
                    list.Add((item.m_vRuleProcessor, position));
                }
            }
        }

        /// <summary>Where the item's symbols match in the rule's right-hand side, or -1.</summary>
        private static int Match(OracleMbEarleyRuleMultiProcessorAddType addType, int[] ruleRhs, int[] rhs)
        {
            switch (addType)
            {
                case OracleMbEarleyRuleMultiProcessorAddType.AllRules:
                    return 0;
                case OracleMbEarleyRuleMultiProcessorAddType.SpecificRule:
                    return ruleRhs.Length == rhs.Length && MatchesAt(ruleRhs, rhs, 0) ? 0 : -1;
                case OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith:
                    return MatchesAt(ruleRhs, rhs, 0) ? 0 : -1;
                case OracleMbEarleyRuleMultiProcessorAddType.AllRulesEndingWith:
                    return MatchesAt(ruleRhs, rhs, ruleRhs.Length - rhs.Length) ? ruleRhs.Length - rhs.Length : -1;
                default:
                    for (int p = 0; p + rhs.Length <= ruleRhs.Length; p++)
                    {
                        if (MatchesAt(ruleRhs, rhs, p))
                            return p;
                    }
                    return -1;
            }
        }

        private static bool MatchesAt(int[] ruleRhs, int[] rhs, int position)
        {
            if (position < 0 || position + rhs.Length > ruleRhs.Length)
                return false;
            for (int k = 0; k < rhs.Length; k++)
            {
                if (ruleRhs[position + k] != rhs[k])
                    return false;
            }
            return true;
        }

        internal bool TryGetProcessors(int rule, out List<(OracleMbEarleyRuleMultiProcessorDelegate processor, int matchPosition)> processors)
        {
            return m_vRuleProcessors.TryGetValue(rule, out processors);
        }
    }

    /// <summary>
    /// Named rule processor tables.
    /// </summary>
    public abstract class OracleMbRuleProcessorTableDictionary<T>
    {
        protected Dictionary<string, T> m_vRuleProcessorTableDictionary = new Dictionary<string, T>();

        public T GetRuleProcessorTable(string name)
        {
            return m_vRuleProcessorTableDictionary[name];
        }
    }

    /// <summary>
    /// The rule processor tables of the SQL and PL/SQL grammar; a derived class registers them.
    /// </summary>
    public abstract class OracleMbEarleySqlPlsqlRuleProcessorTableDictionary : OracleMbRuleProcessorTableDictionary<OracleMbEarleyRuleMultiProcessorTable>
    {
        protected OracleMbEarleySqlPlsqlRuleProcessorTableDictionary(OracleSqlEarleyParserGrammarDefinition grammar)
        {
            Initialize(grammar);
        }

        protected abstract void Initialize(OracleSqlEarleyParserGrammarDefinition grammar);
    }

    /// <summary>
    /// The state of a run of rule processors over a parse tree.
    /// </summary>
    public class OracleMbEarleyParserMultiContext
    {
        private readonly OracleMbRuleProcessorTableDictionary<OracleMbEarleyRuleMultiProcessorTable> m_vRuleProcessorTableDictionary;
        protected internal OracleMbEarleyRuleMultiProcessorTable m_vRuleProcessorTable;

        public Earley Parser { get; }
        public string Script { get; set; }
        public List<LexerToken> Tokens { get; set; }
        public ParseNode RootParseNode { get; set; }
        public ParseNode CurrentParseNode { get; set; }
        /// <summary>The index in CurrentParseNode.RulesUsed of the rule being processed.</summary>
        public int CurrentRuleIndex { get; set; }
        /// <summary>Whether, once processors ran for a node, the rest of its rules and its children are processed too.</summary>
        public bool ContinueChildrenProcessing { get; set; } = true;

        public OracleMbEarleyRuleMultiProcessorTable RuleProcessorTable
        {
            get => m_vRuleProcessorTable;
            set => m_vRuleProcessorTable = value;
        }

        public OracleMbEarleyParserMultiContext(Earley parser, OracleMbRuleProcessorTableDictionary<OracleMbEarleyRuleMultiProcessorTable> ruleProcessorTableDictionary)
        {
            Parser = parser;
            m_vRuleProcessorTableDictionary = ruleProcessorTableDictionary;
        }

        public OracleMbEarleyRuleMultiProcessorTable GetRuleProcessorTable(string name)
        {
            return m_vRuleProcessorTableDictionary.GetRuleProcessorTable(name);
        }
    }

    /// <summary>
    /// Runs the processors of the current table over parse nodes.
    /// </summary>
    public static class OracleMbEarleyRuleMultiProcessor
    {
        /// <summary>
        /// Runs the processors of the node's rules from ruleIndex to lastRuleIndex (-1: the last); when
        /// none runs, or ContinueChildrenProcessing is set, the children are processed too. Returns the
        /// last processor's result, else the last result of the children.
        /// </summary>
        public static object ProcessSubtreeRules(ParseNode node, int ruleIndex, int lastRuleIndex, OracleMbEarleyParserMultiContext ctx)
        {
            object result = ProcessRules(node, ruleIndex, lastRuleIndex, ctx, out bool processed);
            if (processed && !ctx.ContinueChildrenProcessing)
                return result;
            foreach (ParseNode child in node.Children)
            {
                object r = ProcessSubtreeRules(child, 0, -1, ctx);
                if (!processed && r != null)
                    result = r;
            }
            return result;
        }

        /// <summary>
        /// Runs the processors of the node's rules only.
        /// </summary>
        public static object ProcessNodeRules(ParseNode node, int ruleIndex, int lastRuleIndex, OracleMbEarleyParserMultiContext ctx)
        {
            return ProcessRules(node, ruleIndex, lastRuleIndex, ctx, out _);
        }

        private static object ProcessRules(ParseNode node, int ruleIndex, int lastRuleIndex, OracleMbEarleyParserMultiContext ctx, out bool processed)
        {
            processed = false;
            object result = null;
            if (node.RulesUsed == null)
                return null;
            int last = lastRuleIndex < 0 || lastRuleIndex >= node.RulesUsed.Count ? node.RulesUsed.Count - 1 : lastRuleIndex;
            ParseNode savedNode = ctx.CurrentParseNode;
            int savedRuleIndex = ctx.CurrentRuleIndex;
            for (int i = ruleIndex; i <= last; i++)
            {
                if (!ctx.RuleProcessorTable.TryGetProcessors(node.RulesUsed[i], out var processors))
                    continue;
                foreach ((OracleMbEarleyRuleMultiProcessorDelegate processor, int matchPosition) in processors)
                {
                    ctx.CurrentParseNode = node;
                    ctx.CurrentRuleIndex = i;
                    result = processor(ctx, matchPosition);
                }
                processed = true;
                if (!ctx.ContinueChildrenProcessing)
                    break;
            }
            ctx.CurrentParseNode = savedNode;
            ctx.CurrentRuleIndex = savedRuleIndex;
            return result;
        }
    }
}
