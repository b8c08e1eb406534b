using System.Collections.Generic;

namespace OracleInternal.SqlAndPlsqlParser
{
    /// <summary>
    /// A node of the parse tree over the tokens [From, To). A chain of unary rules over the same tokens
    /// is one node: RulesUsed lists the rules from the outermost down, Children are the right-hand side
    /// nodes of the last rule, and PayloadIn is that rule's head (or the terminal of a token leaf).
    /// </summary>
    public class ParseNode
    {
        public int From { get; internal set; }
        public int To { get; internal set; }
        public int PayloadIn { get; internal set; }
        /// <summary>Null for a token scanned by no rule of its own.</summary>
        public List<int> RulesUsed { get; internal set; }
        public List<ParseNode> Children { get; internal set; } = new List<ParseNode>();
        public ParseNode Parent { get; internal set; }

        public ParseNode FirstChildNode => Children.Count == 0 ? null : Children[0];

        public ParseNode NextNode
        {
            get
            {
                if (Parent == null)
                    return null;
                int i = Parent.Children.IndexOf(this) + 1;
                return i < Parent.Children.Count ? Parent.Children[i] : null;
            }
        }

        /// <summary>
        /// The first node of this subtree (depth first, this node included) that is the symbol.
        /// </summary>
        public ParseNode FindNode(int symbol, EarleyParserGrammarDefinition grammar)
        {
            if (PayloadIn == symbol)
                return this;
            if (RulesUsed != null)
            {
                foreach (int r in RulesUsed)
                {
                    if (grammar.m_vRules[r].m_vHead == symbol)
                        return this;
                }
            }
            foreach (ParseNode child in Children)
            {
                ParseNode n = child.FindNode(symbol, grammar);
                if (n != null)
                    return n;
            }
            return null;
        }

        /// <summary>
        /// The script text of the node; a token the error recovery inserted gives its own content.
        /// </summary>
        public string Content(List<LexerToken> tokens, string script)
        {
            if (From >= To)
                return string.Empty;
            int begin = tokens[From].m_vBegin;
            int end = tokens[To - 1].m_vEnd;
            if (begin == end && To - From == 1)
                return tokens[From].m_vContent;
            return script.Substring(begin, end - begin);
        }
    }
}
