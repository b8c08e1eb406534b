using System.Collections.Generic;
using OracleInternal.SqlAndPlsqlParser.Earley;

namespace OracleInternal.SqlAndPlsqlParser.ParseTree
{
    /// <summary>
    /// Builds the parse tree from the completed Earley chart: for a symbol over [from, to) it takes the
    /// first completed rule of the symbol, and splits its right-hand side from the last symbol backwards
    /// where the chart holds the rule's shorter prefix.
    /// </summary>
    internal class ParseTreeBuilder
    {
        private readonly EarleyParsingHelper m_vHelper;
        private readonly EarleyParserGrammarDefinition m_vGrammar;

        internal ParseTreeBuilder(EarleyParsingHelper helper)
        {
            m_vHelper = helper;
            m_vGrammar = helper.m_vEarleyParserGrammar;
        }

        private bool Has(int set, int rule, int dot, int origin)
        {
            return m_vHelper.m_vChart[set].m_vKeys.Contains(EarleyChartSet.Key(rule, dot, origin));
        }

        /// <summary>The first rule of the symbol that derives tokens [from, to), or -1.</summary>
        private int CompletedRule(int symbol, int from, int to)
        {
            foreach (int r in m_vGrammar.m_vSymbolRules[symbol])
            {
                if (Has(to, r, m_vGrammar.m_vRules[r].m_vRhs.Length, from))
                    return r;
            }
            return -1;
        }

        private bool Derives(int symbol, int from, int to)
        {
            if (m_vGrammar.IsTerminal(symbol))
                return to == from + 1 && m_vGrammar.GetTokenTerminals(m_vHelper.m_vLexerTokens[from]).Contains(symbol);
            return CompletedRule(symbol, from, to) >= 0;
        }

        internal ParseNode Build(int symbol, int from, int to)
        {
            if (m_vGrammar.IsTerminal(symbol))
                return new ParseNode() { From = from, To = to, PayloadIn = symbol };
            int r = CompletedRule(symbol, from, to);
            int[] rhs = m_vGrammar.m_vRules[r].m_vRhs;
            if (rhs.Length == 1)
            {
                ParseNode child = Build(rhs[0], from, to);
                List<int> rules = new List<int> { r };
                if (child.RulesUsed != null)
                    rules.AddRange(child.RulesUsed);
                child.RulesUsed = rules;
                return child;
            }
            ParseNode node = new ParseNode() { From = from, To = to, PayloadIn = symbol, RulesUsed = new List<int> { r } };
            ParseNode[] children = new ParseNode[rhs.Length];
            int end = to;
            for (int d = rhs.Length; d > 0; d--)
            {
                int k = end - 1;
                for (; k >= from + d - 1; k--)
                {
                    if ((d > 1 || k == from) && Has(k, r, d - 1, from) && Derives(rhs[d - 1], k, end))
                        break;
                }
                children[d - 1] = Build(rhs[d - 1], k, end);
                children[d - 1].Parent = node;
                end = k;
            }
            node.Children.AddRange(children);
            return node;
        }
    }
}
