/*
 * Turns subprogram-body parse nodes into CodeBlockSubprogram objects whose Range spans the whole
 * body. The item array binds grammar rules to the four processor methods. The body processors hand
 * header parsing to the "subprg_spec" table by temporarily replacing oCtx.RuleProcessorTable and
 * restoring it afterwards. The variant with a declaration list also switches to the "decl_list"
 * table. While that list is walked, the new subprogram is installed as the parse context's
 * CurrentBlockSubprogram, and the previous one is put back afterwards so an enclosing subprogram
 * stays current for the outer body.
 */
using System;
using System.Collections.Generic;
using OracleInternal.SqlAndPlsqlParser;
using OracleInternal.SqlAndPlsqlParser.RuleProcessors;

namespace OracleInternal.StatementsInfo
{
	internal static class LsSubprogramBodyRulesMultiProcessors
	{
		/// <summary>
		/// Items are marked either SpecificRule or AllRulesStartingWith with the leading symbols
		/// listed. The two BEGIN variants differ only in whether decl_list sits between is_or_as
		/// and 'BEGIN'.
		/// </summary>
		internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems =
		{
			new OracleMbEarleyRuleMultiProcessorAddItem() { m_vHeadSymbol = "subprg_body", m_vRHSSymbols = new string[] { "ff_w_external", "';'" },
				m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessSubprogramBody_ExternalDefinition),
				m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule },

			new OracleMbEarleyRuleMultiProcessorAddItem() { m_vHeadSymbol = "subprg_body", m_vRHSSymbols = new string[] { "subprg_spec", "is_or_as", "'BEGIN'" },
				m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessSubprogramBody_SubprogramSpecification_IsOrAs_BEGIN),
				m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith },

			new OracleMbEarleyRuleMultiProcessorAddItem() { m_vHeadSymbol = "subprg_body", m_vRHSSymbols = new string[] { "subprg_spec", "is_or_as", "decl_list", "'BEGIN'" },
				m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessSubprogramBody_SubprogramSpecification_IsOrAs_DeclList_BEGIN),
				m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith },

			new OracleMbEarleyRuleMultiProcessorAddItem() { m_vHeadSymbol = "ff_w_external", m_vRHSSymbols = new string[] { "subprg_spec" },
				m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessExternal__SubprogramSpecification),
				m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith },
		};

		/// <summary>
		/// Handles an external body ending in ';'. Child 0 is processed with the current table,
		/// which holds the ff_w_external entry below. The resulting Range is then widened to cover
		/// the whole node, including the semicolon.
		/// </summary>
		internal static object ProcessSubprogramBody_ExternalDefinition(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			CodeBlockSubprogram subprg = (CodeBlockSubprogram)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode.Children[0], 0,
				-1, oCtx);

			// To is one past the last token, so To - 1 picks the last one. For example, From = 4
			// and To = 9 spans tokens 4 through 8, giving Start = Tokens[4].m_vBegin and End =
			// Tokens[8].m_vEnd.
			subprg.Range.Start = oCtx.Tokens[oCtx.CurrentParseNode.From].m_vBegin;
			subprg.Range.End = oCtx.Tokens[oCtx.CurrentParseNode.To - 1].m_vEnd;
			return subprg;
		}

		internal static object ProcessSubprogramBody_SubprogramSpecification_IsOrAs_BEGIN(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			List<ParseNode> vRHSSymbols = oCtx.CurrentParseNode.Children;

			// Header
			OracleMbEarleyRuleMultiProcessorTable vPrevRuleProcessorTable = oCtx.RuleProcessorTable;
			// Saves and swaps the table so the header is processed by subprogram-specification
			// rules. Restoring it right after keeps the caller's table in force for later
			// processing.
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("subprg_spec");
			CodeBlockSubprogram subprg = (CodeBlockSubprogram)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(vRHSSymbols[0], 0, -1, oCtx);
			oCtx.RuleProcessorTable = vPrevRuleProcessorTable;

			subprg.Range.Start = oCtx.Tokens[oCtx.CurrentParseNode.From].m_vBegin;
			subprg.Range.End = oCtx.Tokens[oCtx.CurrentParseNode.To - 1].m_vEnd;

			return subprg;
		}

		internal static object ProcessSubprogramBody_SubprogramSpecification_IsOrAs_DeclList_BEGIN(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			List<ParseNode> vRHSSymbols = oCtx.CurrentParseNode.Children;

			// Header
			ParseContext vParseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;
			OracleMbEarleyRuleMultiProcessorTable vPrevRuleProcessorTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("subprg_spec");
			CodeBlockSubprogram subprg = (CodeBlockSubprogram)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(vRHSSymbols[0], 0, -1, oCtx);
			// The previous subprogram is saved before being replaced, so the enclosing one can be
			// reinstated at the end.
			CodeBlockSubprogram vPrevSubprogram = vParseInfo.CurrentBlockSubprogram;
			vParseInfo.CurrentBlockSubprogram = subprg;

			// Declare list
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("decl_list");
			// Child 2 is decl_list, since the children are subprg_spec, is_or_as, decl_list and
			// 'BEGIN'. Declaration processors run while subprg is the current subprogram.
			OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(vRHSSymbols[2], 0, -1, oCtx);

			oCtx.RuleProcessorTable = vPrevRuleProcessorTable;

			subprg.Range.Start = oCtx.Tokens[oCtx.CurrentParseNode.From].m_vBegin;
			subprg.Range.End = oCtx.Tokens[oCtx.CurrentParseNode.To - 1].m_vEnd;

			// Restored last so the enclosing subprogram, if there is one, is current again for
			// what follows.
			vParseInfo.CurrentBlockSubprogram = vPrevSubprogram;

			return subprg;
		}

		internal static object ProcessExternal__SubprogramSpecification(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			OracleMbEarleyRuleMultiProcessorTable vPrevRuleProcessorTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("subprg_spec");
			// Passes the current node with CurrentRuleIndex + 1 instead of a child, so processing
			// continues on this same node under the subprg_spec table. The caller's table is
			// restored afterwards.
			CodeBlockSubprogram subprg = (CodeBlockSubprogram)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode, oCtx.CurrentRuleIndex + 1,
				-1, oCtx);
			oCtx.RuleProcessorTable = vPrevRuleProcessorTable;
			return subprg;
		}
	}
}
