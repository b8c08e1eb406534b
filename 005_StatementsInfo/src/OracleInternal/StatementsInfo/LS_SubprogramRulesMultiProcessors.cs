/*
 * Produces a CodeBlockSubprogram for subprogram declarations and for the ff_wo_external and
 * int_pipe_tab_fun forms. Each method hands the subprogram specification to the "subprg_spec"
 * table and then restores the caller's table. Unlike the body processors, neither method sets a
 * Range or touches CurrentBlockSubprogram.
 */
using System.Collections.Generic;
using OracleInternal.SqlAndPlsqlParser;
using OracleInternal.SqlAndPlsqlParser.RuleProcessors;

namespace OracleInternal.StatementsInfo
{
    internal static class LsSubprogramRulesMultiProcessors
    {
        /// <summary>
        /// Registered under the "subprg_i" key. The two AllRulesStartingWith heads share
        /// ProcessD_SubprogramSpec.
        /// </summary>
        internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems =
		{
			new OracleMbEarleyRuleMultiProcessorAddItem() { m_vHeadSymbol = "subprg_d", m_vRHSSymbols = new string[] { "subprg_spec" },
				m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessSubprogarmDefinition_SubprogramSpec),
				m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule },

			new OracleMbEarleyRuleMultiProcessorAddItem() { m_vHeadSymbol = "ff_wo_external", m_vRHSSymbols = new string[] { "subprg_spec" },
				m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessD_SubprogramSpec),
				m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith },

			new OracleMbEarleyRuleMultiProcessorAddItem() { m_vHeadSymbol = "int_pipe_tab_fun", m_vRHSSymbols = new string[] { "subprg_spec" },
				m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessD_SubprogramSpec),
				m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith },
		};

        internal static object ProcessSubprogarmDefinition_SubprogramSpec(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
			OracleMbEarleyRuleMultiProcessorTable vPrevRuleProcessorTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("subprg_spec");
			// Continues on the current node from CurrentRuleIndex + 1 rather than descending into
			// a child, the same approach as ProcessExternal__SubprogramSpecification.
			CodeBlockSubprogram subprg = (CodeBlockSubprogram)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode, oCtx.CurrentRuleIndex + 1, -1,
				oCtx);
			oCtx.RuleProcessorTable = vPrevRuleProcessorTable;
			return subprg;
		}

		internal static object ProcessD_SubprogramSpec(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			List<ParseNode> vRHSSymbols = oCtx.CurrentParseNode.Children;

			// Header
			OracleMbEarleyRuleMultiProcessorTable vPrevRuleProcessorTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("subprg_spec");
			// Child 0 is the subprg_spec symbol, processed as a subtree of its own from index 0.
			CodeBlockSubprogram subprg = (CodeBlockSubprogram)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(vRHSSymbols[0], 0, -1, oCtx);
			oCtx.RuleProcessorTable = vPrevRuleProcessorTable;

			return subprg;
		}
	}
}
