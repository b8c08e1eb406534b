/*
 * Turns a grammar text into numbered symbols and rules for an Earley parser, and maps lexer tokens
 * onto the grammar's terminals. The constructor sorts lines into %reserved lists and rules.
 * ReadRule splits each rule body into tokens, and ReadAlternatives expands optional parts and
 * groups into plain alternatives. Build then numbers the symbols, checks each right-hand side, and
 * fills the flag, base-symbol and rules-by-head tables. GetTokenTerminals and GetTokensInfo read
 * those tables to decide which terminals a token may be scanned as.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OracleInternal.SqlAndPlsqlParser
{
    /// <summary>
    /// A grammar rule: head symbol and right-hand side symbols (indexes into the grammar's symbols).
    /// </summary>
    public class ParserRuleTuple
    {
        /// <summary>
        /// m_vHead is the index of the head symbol; m_vRhs holds one symbol index per position and
        /// is never empty, because Build rejects empty alternatives.
        /// </summary>
        public int m_vHead;
        public int[] m_vRhs;
        /// <summary>
        /// Kept so that ToString can turn symbol indexes back into names.
        /// </summary>
        private readonly EarleyParserGrammarDefinition m_vGrammar;

        internal ParserRuleTuple(EarleyParserGrammarDefinition grammar, int head, int[] rhs)
        {
            m_vGrammar = grammar;
            m_vHead = head;
            m_vRhs = rhs;
        }

        public int Head => m_vHead;

        public bool IsUnary => m_vRhs.Length == 1;

        public override string ToString()
        {
            // Prints the rule in the form "a: b 'X'", with quoted terminals keeping their quotes.
            StringBuilder sb = new StringBuilder(m_vGrammar.m_vAllSymbols[m_vHead]).Append(':');
            foreach (int s in m_vRhs)
                sb.Append(' ').Append(m_vGrammar.m_vAllSymbols[s]);
            return sb.ToString();
        }
    }

    /// <summary>
    /// A context-free grammar read from a text of rules:
    /// <c>head: alternative | alternative ;</c> where an alternative is a sequence of symbols,
    /// <c>'KEYWORD'</c> or <c>'op'</c> terminals, the token-class terminals identifier, string_literal and digits,
    /// <c>[ ... ]</c> optional parts and <c>( ... | ... )</c> groups. A group becomes a symbol of its own named
    /// <c>head[from,to)</c> after its character range in the rule body; its base symbol is the head.
    /// <c>%reserved</c> lines list the keywords that cannot be identifiers. The first rule's head is the start symbol.
    /// </summary>
    public class EarleyParserGrammarDefinition
    {
        /// <summary>
        /// Bits of m_vSymbolsFlags: a symbol that heads no rule is a terminal, and the reserved bit
        /// is set only together with the terminal bit, for keywords named on %reserved lines.
        /// </summary>
        public const int c_vTerminalFlag = 1;
        public const int c_vReservedFlag = 2;
        /// <summary>
        /// Token-class terminals, which a rule may use without defining them.
        /// </summary>
        internal const string c_vIdentifier = "identifier";
        internal const string c_vStringLiteral = "string_literal";
        internal const string c_vDigits = "digits";
        /// <summary>
        /// Always symbol 0, so GetTokenTerminals can return 0 for a token that the grammar has no
        /// terminal for.
        /// </summary>
        internal const string c_vUnknownToken = "?";

        /// <summary>
        /// Symbol names by index: 0 is "?", 1 to 3 are the token classes, and the rest follow in
        /// the order Build first meets them.
        /// </summary>
        public string[] m_vAllSymbols;
        public Dictionary<string, int> m_vSymbolIndexes;
        public int[] m_vSymbolsFlags;
        public ParserRuleTuple[] m_vRules;
        /// <summary>For a group symbol, the symbol whose rule holds the group; else the symbol itself.</summary>
        internal int[] m_vBaseSymbols;
        /// <summary>Rule indexes by head symbol.</summary>
        internal List<int>[] m_vSymbolRules;
        internal int m_vStartSymbol;

        private int m_vIdentifierSymbol;
        private int m_vStringSymbol;
        private int m_vDigitsSymbol;

        /// <summary>
        /// Filled through Symbol while Build runs, then copied into m_vAllSymbols.
        /// </summary>
        private readonly List<string> m_vSymbols = new List<string>();
        /// <summary>
        /// One entry per expanded alternative, stored as symbol names; group rules are added before
        /// the rule that contains them.
        /// </summary>
        private readonly List<(string head, List<string> rhs)> m_vRuleTexts = new List<(string, List<string>)>();
        /// <summary>
        /// Maps each group symbol's name to the head of the rule in which the group was written.
        /// </summary>
        private readonly Dictionary<string, string> m_vBaseNames = new Dictionary<string, string>();

        protected EarleyParserGrammarDefinition(string grammarText)
        {
            HashSet<string> reserved = new HashSet<string>();
            int pos = 0;
            // Lines are read one at a time only until a rule begins. A rule body may span several
            // lines and ends at its ';', after which scanning resumes, so several rules may share
            // one line.
            while (pos < grammarText.Length)
            {
                int eol = grammarText.IndexOf('\n', pos);
                if (eol < 0) eol = grammarText.Length;
                string line = grammarText.Substring(pos, eol - pos).Trim();
                // A '#' starts a comment only at the beginning of a line that lies outside a rule
                // body.
                if (line.Length == 0 || line[0] == '#')
                {
                    pos = eol + 1;
                    continue;
                }
                if (line.StartsWith("%reserved", StringComparison.Ordinal))
                {
                    // Skips the 9 characters of "%reserved" and splits the rest on whitespace;
                    // each word is stored quoted, the way keyword terminals are named, so
                    // "%reserved SELECT" marks 'SELECT'.
                    foreach (string w in line.Substring(9).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                        reserved.Add("'" + w + "'");
                    pos = eol + 1;
                    continue;
                }
                // The head is everything from the start of the line up to the next ':' in the
                // text.
                int colon = grammarText.IndexOf(':', pos);
                string head = grammarText.Substring(pos, colon - pos).Trim();
                pos = ReadRule(grammarText, head, colon + 1);
            }
            // Build runs only after every rule has been read, because a symbol may be used before
            // the rule that defines it.
            Build(reserved);
        }

        /// <summary>
        /// Reads the body of a rule starting at bodyStart up to its ';' and returns the position after it.
        /// </summary>
        private int ReadRule(string text, string head, int bodyStart)
        {
            List<(string tok, int at)> toks = new List<(string, int)>();
            int i = bodyStart;
            while (true)
            {
                // Reaching the end of the text before a ';' is a grammar error that names the
                // head.
                if (i >= text.Length)
                    throw new ParserException(ParserExceptionType.Grammar, ParserExceptionError.GrammarError,
                        string.Format(OracleScParserErrorStrings.GetErrorString(ParserExceptionError.GrammarError), head + ": missing ';'"));
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == ';') { i++; break; }
                int start = i;
                // A quoted terminal runs through its matching quote as one token, so brackets, '|'
                // or ';' inside the quotes are not treated as syntax.
                if (c == '\'' || c == '"')
                {
                    i = text.IndexOf(c, i + 1) + 1;
                }
                else if ("[]()|".IndexOf(c) >= 0)
                {
                    i++;
                }
                else
                {
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && "[]()|;'\"".IndexOf(text[i]) < 0) i++;
                }
                // The offset is counted from the body start, so group names do not depend on where
                // the rule sits in the file.
                toks.Add((text.Substring(start, i - start), start - bodyStart));
            }
            int p = 0;
            // At the top level there is no closing token, so the whole body is read.
            List<List<string>> alts = ReadAlternatives(head, toks, ref p, null);
            if (p != toks.Count)
                throw new ParserException(ParserExceptionType.Grammar, ParserExceptionError.GrammarError,
                    string.Format(OracleScParserErrorStrings.GetErrorString(ParserExceptionError.GrammarError), head + ": unbalanced brackets"));
            foreach (List<string> alt in alts)
                m_vRuleTexts.Add((head, alt));
            return i;
        }

        /// <summary>
        /// Reads alternatives up to the closing bracket (or the end) and expands them into symbol sequences.
        /// </summary>
        private List<List<string>> ReadAlternatives(string head, List<(string tok, int at)> toks, ref int p, string close)
        {
            List<List<string>> result = new List<List<string>>();
            // seqs holds each symbol sequence of the current alternative built so far, and every
            // part multiplies it: "[ a ] [ b ]" yields four sequences, namely a b, a, b and the
            // empty one.
            List<List<string>> seqs = new List<List<string>> { new List<string>() };
            while (p < toks.Count && toks[p].tok != close)
            {
                (string tok, int at) = toks[p++];
                if (tok == "|")
                {
                    // A '|' ends the current alternative; its sequences move to the result and a
                    // single empty sequence starts the next one.
                    result.AddRange(seqs);
                    seqs = new List<List<string>> { new List<string>() };
                    continue;
                }
                List<List<string>> part;
                if (tok == "(" || tok == "[")
                {
                    string closing = tok == "(" ? ")" : "]";
                    // Reads up to the matching closer and leaves p pointing at it.
                    List<List<string>> inner = ReadAlternatives(head, toks, ref p, closing);
                    // end is one past the closer's offset, so the group name covers the half-open
                    // range of characters from the opener to the closer.
                    int end = toks[p++].at + 1;
                    // A '(' group always becomes a symbol of its own; an optional part does so
                    // only when it has more than one alternative, otherwise its single sequence is
                    // written inline.
                    if (tok == "(" || inner.Count > 1)
                    {
                        // For "a: b ( c | d ) ;" with the body starting after the colon, '(' is at
                        // offset 3 and ')' at 11. The group becomes a[3,12) with the rules a[3,12)
                        // → c and a[3,12) → d, and the rule itself becomes a → b a[3,12).
                        string name = head + "[" + at + "," + end + ")";
                        // A group nested inside another group also gets the rule head as its base,
                        // not the enclosing group.
                        m_vBaseNames[name] = head;
                        foreach (List<string> alt in inner)
                            m_vRuleTexts.Add((name, alt));
                        inner = new List<List<string>> { new List<string> { name } };
                    }
                    part = inner;
                    // An optional part adds the empty sequence, so the expansion yields one
                    // alternative with the part and one without it.
                    if (tok == "[")
                        part.Add(new List<string>());
                }
                else
                {
                    part = new List<List<string>> { new List<string> { tok } };
                }
                List<List<string>> next = new List<List<string>>();
                foreach (List<string> s in seqs)
                {
                    foreach (List<string> x in part)
                    {
                        List<string> n = new List<string>(s);
                        n.AddRange(x);
                        next.Add(n);
                    }
                }
                seqs = next;
            }
            // The last alternative is added when the closer or the end is reached; an empty body
            // leaves one empty sequence, which Build rejects.
            result.AddRange(seqs);
            return result;
        }

        /// <summary>
        /// Returns the index of a name, adding it at the end the first time it is seen; an index
        /// once given never changes.
        /// </summary>
        private int Symbol(string name)
        {
            if (!m_vSymbolIndexes.TryGetValue(name, out int idx))
            {
                idx = m_vSymbols.Count;
                m_vSymbols.Add(name);
                m_vSymbolIndexes.Add(name, idx);
            }
            return idx;
        }

        private void Build(HashSet<string> reserved)
        {
            m_vSymbolIndexes = new Dictionary<string, int>();
            // The order is fixed: '?' gets 0, and identifier, string_literal and digits get 1, 2
            // and 3.
            Symbol(c_vUnknownToken);
            m_vIdentifierSymbol = Symbol(c_vIdentifier);
            m_vStringSymbol = Symbol(c_vStringLiteral);
            m_vDigitsSymbol = Symbol(c_vDigits);
            HashSet<string> heads = new HashSet<string>();
            // All heads are collected first, so a symbol used before its own rule still counts as
            // defined.
            foreach ((string head, List<string> rhs) in m_vRuleTexts)
                heads.Add(head);
            List<ParserRuleTuple> rules = new List<ParserRuleTuple>();
            foreach ((string head, List<string> rhs) in m_vRuleTexts)
            {
                // An alternative with no symbols, as produced by "a: [ b ] ;", is an error, so the
                // grammar never contains empty rules.
                if (rhs.Count == 0)
                    throw new ParserException(ParserExceptionType.Grammar, ParserExceptionError.GrammarError,
                        string.Format(OracleScParserErrorStrings.GetErrorString(ParserExceptionError.GrammarError), head + ": empty alternative"));
                int[] r = new int[rhs.Count];
                for (int k = 0; k < r.Length; k++)
                {
                    string s = rhs[k];
                    // Each right-hand symbol must start with a single quote, be the head of some
                    // rule, or be one of the three token classes.
                    if (s[0] != '\'' && !heads.Contains(s) && s != c_vIdentifier && s != c_vStringLiteral && s != c_vDigits)
                        throw new ParserException(ParserExceptionType.Grammar, ParserExceptionError.GrammarError,
                            string.Format(OracleScParserErrorStrings.GetErrorString(ParserExceptionError.GrammarError), head + ": undefined symbol " + s));
                    r[k] = Symbol(s);
                }
                // The head's index is taken after its right-hand symbols, so numbering follows the
                // order in which symbols first appear in the expanded rules.
                rules.Add(new ParserRuleTuple(this, Symbol(head), r));
            }
            m_vRules = rules.ToArray();
            m_vAllSymbols = m_vSymbols.ToArray();
            // The first rule text may belong to a group, because groups are stored before their
            // rule; its base then gives the start symbol. For "s: ( a | b ) c ;" the first rule is
            // s[1,10) → a, so the start symbol is s.
            m_vStartSymbol = m_vBaseNames.TryGetValue(m_vAllSymbols[m_vRules[0].m_vHead], out string startBase)
                ? m_vSymbolIndexes[startBase] : m_vRules[0].m_vHead;
            m_vSymbolsFlags = new int[m_vAllSymbols.Length];
            m_vBaseSymbols = new int[m_vAllSymbols.Length];
            m_vSymbolRules = new List<int>[m_vAllSymbols.Length];
            for (int s = 0; s < m_vAllSymbols.Length; s++)
            {
                string name = m_vAllSymbols[s];
                m_vSymbolRules[s] = new List<int>();
                // A symbol that is not a group is its own base.
                m_vBaseSymbols[s] = m_vBaseNames.TryGetValue(name, out string b) ? m_vSymbolIndexes[b] : s;
                if (!heads.Contains(name))
                    m_vSymbolsFlags[s] = c_vTerminalFlag | (reserved.Contains(name) ? c_vReservedFlag : 0);
            }
            // Rules are added in index order, so each symbol's list is ascending.
            for (int r = 0; r < m_vRules.Length; r++)
                m_vSymbolRules[m_vRules[r].m_vHead].Add(r);
        }

        public bool IsTerminal(int symbol)
        {
            return (m_vSymbolsFlags[symbol] & c_vTerminalFlag) != 0;
        }

        /// <summary>
        /// The terminals a token can be scanned as: its keyword or operator symbol, and identifier for
        /// a word that is not a reserved keyword.
        /// </summary>
        internal List<int> GetTokenTerminals(LexerToken lt)
        {
            // A token gives at most two terminals: a keyword and identifier.
            List<int> result = new List<int>(2);
            switch (lt.m_vType)
            {
                case Token.IDENTIFIER:
                    // A double-quoted identifier is never taken as a keyword. Any other word is
                    // upper-cased and looked up in quotes, so "select" finds 'SELECT' only if the
                    // grammar writes the keyword in upper case.
                    if (lt.m_vContent.Length > 0 && lt.m_vContent[0] != '"'
                        && m_vSymbolIndexes.TryGetValue("'" + lt.m_vContent.ToUpperInvariant() + "'", out int kw))
                    {
                        result.Add(kw);
                        // A reserved keyword stops here and is never scanned as identifier; an
                        // unreserved keyword gives both terminals, keyword first.
                        if ((m_vSymbolsFlags[kw] & c_vReservedFlag) != 0)
                            return result;
                    }
                    result.Add(m_vIdentifierSymbol);
                    break;
                case Token.QUOTED_STRING:
                    result.Add(m_vStringSymbol);
                    break;
                case Token.DIGITS:
                    result.Add(m_vDigitsSymbol);
                    break;
                case Token.OPERATION:
                    // Operators are looked up exactly as written, with no change of case.
                    if (m_vSymbolIndexes.TryGetValue("'" + lt.m_vContent + "'", out int op))
                        result.Add(op);
                    break;
            }
            // A token with no terminal, such as an operator the grammar lacks, gets 0, the '?'
            // symbol.
            if (result.Count == 0)
                result.Add(0);
            return result;
        }

        /// <summary>
        /// The symbol of a token (its keyword or operator if the grammar has one); known is false
        /// for a token the grammar has no terminal for.
        /// </summary>
        public void GetTokensInfo(LexerToken lt, out int symbolIndex, out bool known)
        {
            // Takes the first terminal: the keyword for a word that is also a keyword, otherwise
            // its token class.
            symbolIndex = GetTokenTerminals(lt)[0];
            known = symbolIndex != 0;
        }
    }

    /// <summary>
    /// The SQL and PL/SQL grammar shipped with the parser as an embedded resource.
    /// </summary>
    public class OracleSqlEarleyParserGrammarDefinition : EarleyParserGrammarDefinition
    {
        internal const string c_vResourceName = "OracleInternal.SqlAndPlsqlParser.OracleSqlPlsql.grammar";

        public OracleSqlEarleyParserGrammarDefinition() : base(ReadGrammarText())
        {
        }

        private static string ReadGrammarText()
        {
            // The resource is read from the assembly that defines this class; a missing resource
            // returns null, which is turned into a grammar error.
            using (Stream s = typeof(OracleSqlEarleyParserGrammarDefinition).Assembly.GetManifestResourceStream(c_vResourceName))
            {
                if (s == null)
                    throw new ParserException(ParserExceptionType.Grammar, ParserExceptionError.GrammarError,
                        string.Format(OracleScParserErrorStrings.GetErrorString(ParserExceptionError.GrammarError), c_vResourceName + " not found"));
                using (StreamReader r = new StreamReader(s))
                    return r.ReadToEnd();
            }
        }
    }
}
