using System.Collections.Generic;
using OracleInternal.StatementsInfo;

namespace OracleInternal.SqlAndPlsqlParser
{
    /// <summary>
    /// Parses SQL and PL/SQL statements and collects what the language service reads about them.
    /// </summary>
    public class OracleLpParser
    {
        private static readonly object s_vLock = new object();
        private static OracleSqlEarleyParserGrammarDefinition s_vGrammar;
        private static LsRuleProcessorTableDictionary s_vRuleProcessorTables;

        private readonly int m_vMaxTokens;
        private readonly RuleProcessors.Earley m_vParser;

        /// <param name="maxTokens">Texts with more tokens are not parsed; 0: no limit.</param>
        public OracleLpParser(int maxTokens)
        {
            m_vMaxTokens = maxTokens;
            lock (s_vLock)
            {
                if (s_vGrammar == null)
                {
                    OracleSqlEarleyParserGrammarDefinition grammar = new OracleSqlEarleyParserGrammarDefinition();
                    s_vRuleProcessorTables = new LsRuleProcessorTableDictionary(grammar);
                    s_vGrammar = grammar;
                }
            }
            m_vParser = new RuleProcessors.Earley(s_vGrammar);
        }

        /// <summary>
        /// Parses the text; a text that does not parse gives a context with Success false and its ErrorInfo.
        /// </summary>
        public ParseContext CheckStatements(string text)
        {
            List<LexerToken> tokens = LexerToken.Tokenize(text);
            LsRuleProcessorContext ctx = new LsRuleProcessorContext(m_vParser, s_vRuleProcessorTables);
            if (m_vMaxTokens > 0 && tokens.Count > m_vMaxTokens)
            {
                ctx.ParseInfo.Success = false;
                return ctx.ParseInfo;
            }
            ctx.ParseInfo.ParseStatement(new StatementParseContext() { ScriptText = text, LexerTokens = tokens, Grammar = s_vGrammar });
            return ctx.ParseInfo;
        }
    }
}
