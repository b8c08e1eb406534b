/*
 * Builds the lookup of rule multiprocessor tables that statement-info parsing consults by key.
 * Initialize wraps each static item array in an OracleMbEarleyRuleMultiProcessorTable bound to the
 * same grammar. Processors elsewhere switch tables by key through GetRuleProcessorTable, for
 * example to "subprg_spec" and "decl_list" while walking a subprogram body. Each key used that way
 * must therefore be registered here.
 */
using OracleInternal.SqlAndPlsqlParser;
using OracleInternal.SqlAndPlsqlParser.RuleProcessors;

namespace OracleInternal.StatementsInfo
{
    internal class LsRuleProcessorTableDictionary : OracleMbEarleySqlPlsqlRuleProcessorTableDictionary
    {
        internal LsRuleProcessorTableDictionary(OracleSqlEarleyParserGrammarDefinition grammar) : base(grammar)
        {
        }

        /// <summary>
        /// The same grammar instance goes to every table, so all item arrays are bound against one
        /// grammar definition.
        /// </summary>
        protected override void Initialize(OracleSqlEarleyParserGrammarDefinition grammar)
        {
            m_vRuleProcessorTableDictionary.Add("global", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsGlobalRulesMultiProcessors.s_vRuleProcessorItems));

            // The keys from here down to "prm_spec" cover declaration sections and subprograms.
            // "decl_list" is the table the subprogram-body processor selects before it walks a
            // declaration list.
            m_vRuleProcessorTableDictionary.Add("decl_list", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsBlockStatementDeclarationsRulesMultiProcessors.s_vRuleProcessorItems));
            m_vRuleProcessorTableDictionary.Add("basic_decl_item_list", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsBasicDeclarationsItemListRulesMultiProcessors.s_vRuleProcessorItems));
            m_vRuleProcessorTableDictionary.Add("object_d", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsObjectDeclarationRulesMultiProcessors.s_vRuleProcessorItems));
            m_vRuleProcessorTableDictionary.Add("subty_d", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsSubtypeDeclarationRulesMultiProcessors.s_vRuleProcessorItems));
            m_vRuleProcessorTableDictionary.Add("ty_d", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsTypeDeclarationRulesMultiProcessors.s_vRuleProcessorItems));
            m_vRuleProcessorTableDictionary.Add("cursor_d", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsCursorDeclarationRulesMultiProcessors.s_vRuleProcessorItems));
            m_vRuleProcessorTableDictionary.Add("excptn_d", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsExceptionDeclarationRulesMultiProcessors.s_vRuleProcessorItems));
            m_vRuleProcessorTableDictionary.Add("decl_id", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsDeclarationIdentifierRulesMultiProcessors.s_vRuleProcessorItems));
            m_vRuleProcessorTableDictionary.Add("default_expr_opt", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsDefaultExpressionRulesMultiProcessors.s_vRuleProcessorItems));
            m_vRuleProcessorTableDictionary.Add("subprg_body", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsSubprogramBodyRulesMultiProcessors.s_vRuleProcessorItems));
            // The "subprg_i" key holds the processors for the subprg_d, ff_wo_external and
            // int_pipe_tab_fun heads, not for a head spelled subprg_i.
            m_vRuleProcessorTableDictionary.Add("subprg_i", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsSubprogramRulesMultiProcessors.s_vRuleProcessorItems));
            m_vRuleProcessorTableDictionary.Add("subprg_spec", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsSubprogramSpecificationRulesMultiProcessors.s_vRuleProcessorItems));
            // "fml_part" reuses the subprogram-specification items, so a formal part processed
            // under this key gets the same processors as "subprg_spec".
            m_vRuleProcessorTableDictionary.Add("fml_part", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsSubprogramSpecificationRulesMultiProcessors.s_vRuleProcessorItems));
            m_vRuleProcessorTableDictionary.Add("prm_spec", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsParameterSpecificationRulesMultiProcessors.s_vRuleProcessorItems));

            // This key sits apart from the declaration and subprogram group but follows the same
            // key-to-item-array pattern. Adding another table means adding one more Add line with
            // a new key.
            m_vRuleProcessorTableDictionary.Add("aliased_dml_table_expression_clause", new OracleMbEarleyRuleMultiProcessorTable(grammar, LsAliasedDmlTableExpressionRulesMultiProcessors.s_vRuleProcessorItems));
        }
    }
}
