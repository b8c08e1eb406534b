/*
 * Parser context that carries a ParseContext for the rule processors and caches the grammar's
 * symbol indexes for column, c_alias, identifier and query_table_expression; it starts on the rule
 * processor table named global.
 */
namespace OracleInternal.StatementsInfo
{
    using OracleInternal.SqlAndPlsqlParser;
    using OracleInternal.SqlAndPlsqlParser.RuleProcessors;
    class LsRuleProcessorContext : OracleMbEarleyParserMultiContext
    {
        /// <summary>
        /// Filled once in the constructor, so later code can compare symbol indexes without looking
        /// the names up again.
        /// </summary>
        internal int _columnIdx;
        internal int _c_aliasIdx;
        internal int _idIdx;
        internal int _qteIdx;
        internal ParseContext ParseInfo { get; }
        public LsRuleProcessorContext(Earley                                 parser,
                                      OracleMbRuleProcessorTableDictionary<
                          OracleMbEarleyRuleMultiProcessorTable
                                                          > ruleProcessorTableDictionary)
            : base(parser, ruleProcessorTableDictionary)
        {
            // ParseInfo is get-only, so this ParseContext, built around this context, stays the
            // same instance for the context's lifetime.
            ParseInfo = new ParseContext(this);

            EarleyParserGrammarDefinition parserGrammar = Parser.EarleyGrammar;
            _columnIdx = parserGrammar.m_vSymbolIndexes["column"];
            _c_aliasIdx = parserGrammar.m_vSymbolIndexes["c_alias"];
            _idIdx = parserGrammar.m_vSymbolIndexes["identifier"];
            _qteIdx = parserGrammar.m_vSymbolIndexes["query_table_expression"];

            m_vRuleProcessorTable = GetRuleProcessorTable("global");
        }
    }
}
