/*
 * Maps the PL/SQL declaration-section grammar rules (decl_list, later_decl_item_list,
 * later_decl_item) to processor methods that walk the matching parse-tree children. Each
 * subprogram body or subprogram declaration it finds is recorded in the shared
 * ParseContext.CodeBlockItems list. Each processor saves the context's current rule-processor
 * table and switches to the table named after the child symbol it is about to descend into. It
 * then calls ProcessSubtreeRules and puts the saved table back, so the caller's rule lookup
 * continues unchanged. Children are visited left to right, so recorded subprograms follow source
 * order.
 */
namespace OracleInternal.StatementsInfo
{
	internal static class LsBlockStatementDeclarationsRulesMultiProcessors
	{
		/// <summary>
		/// Registration entries built once by the static constructor: nine rule-to-processor pairs,
		/// each bound to one exact production (SpecificRule).
		/// </summary>
		internal static OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems;
		/// <summary>
		/// Each entry pairs a head symbol and its exact right-hand-side symbol sequence with the
		/// delegate to run when that production is matched; the array length must equal the number
		/// of entries filled in.
		/// </summary>
		static LsBlockStatementDeclarationsRulesMultiProcessors()
		{
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem[] items = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem[9];
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "decl_list";
			item.m_vRHSSymbols = new string[] {"basic_decl_item_list"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessBasicDeclarationsList);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[0] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "decl_list";
			item.m_vRHSSymbols = new string[] {"basic_decl_item_list", "subprg_body"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessBasicDeclarationsList_SubprogramBody);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[1] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "decl_list";
			// Child order on this production is fixed: children[0] is the basic list, children[1]
			// the subprogram body, children[2] the later list, which is how the matching processor
			// indexes them.
			item.m_vRHSSymbols = new string[] {"basic_decl_item_list", "subprg_body", "later_decl_item_list"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessBasicDeclarationsList_SubprogramBody_DeclarationsList);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[2] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "decl_list";
			item.m_vRHSSymbols = new string[] {"subprg_body"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessDeclarationList_SubprogramBody);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[3] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "decl_list";
			item.m_vRHSSymbols = new string[] {"subprg_body", "later_decl_item_list"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessSubprogramBody_DeclarationsList);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[4] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "later_decl_item_list";
			item.m_vRHSSymbols = new string[] {"later_decl_item"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessLaterDeclarationList_LaterDeclarationItem);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[5] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "later_decl_item_list";
			// Left-recursive list rule: a list of N items parses as a list of N-1 items followed
			// by one item, so its processor recurses on children[0] before handling children[1].
			item.m_vRHSSymbols = new string[] {"later_decl_item_list", "later_decl_item"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessLaterDeclarationList_LaterDeclarationList_LaterDeclarationItem);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[6] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "later_decl_item";
			item.m_vRHSSymbols = new string[] {"subprg_body"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessLaterDeclarationItem_SubprogramBody);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[7] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "later_decl_item";
			// The quoted ';' is a terminal; its processor reads only children[0] and leaves the
			// semicolon node alone.
			item.m_vRHSSymbols = new string[] {"subprg_i", "';'"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessDeclarationItem_Subprogram);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[8] = item;
			s_vRuleProcessorItems = items;
		}
		/// <summary>
		/// Handles a decl_list made only of basic declarations by re-entering rule processing on
		/// the same node rather than on a child, with the basic_decl_item_list table active.
		/// </summary>
		internal static object ProcessBasicDeclarationsList(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorTable savedTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("basic_decl_item_list");
			// Starting at CurrentRuleIndex+1 skips the rule that dispatched here and continues
			// with the next rule matched on this node, so the same processor is not re-invoked in
			// a loop.
			object result = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode, oCtx.CurrentRuleIndex+1, -1, oCtx);
			// Restoring the saved table matters because the caller's later lookups would otherwise
			// resolve against the basic_decl_item_list table.
			oCtx.RuleProcessorTable = savedTable;
			return result;
		}
		
		/// <summary>
		/// Processes the basic declarations, then the trailing subprogram body, each under its own
		/// table, and records the body in CodeBlockItems.
		/// </summary>
		internal static object ProcessBasicDeclarationsList_SubprogramBody(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			ParseContext parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;
			System.Collections.Generic.List<OracleInternal.SqlAndPlsqlParser.ParseNode> children = oCtx.CurrentParseNode.Children;
			object result;
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorTable savedTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("basic_decl_item_list");
			result = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[0], 0, -1, oCtx);
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("subprg_body");
			// The subprg_body processors must yield a CodeBlockSubprogram; any other non-null
			// result makes this cast throw.
			CodeBlockSubprogram subprogram = (CodeBlockSubprogram)OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[1], 0, -1, oCtx);
			parseInfo.CodeBlockItems.Add(subprogram);
			oCtx.RuleProcessorTable = savedTable;
			// The value returned is the basic-list result, not the subprogram, which is only
			// reachable through CodeBlockItems.
			return result;
		}
		/// <summary>
		/// Three-part declaration section: the basic list's result is discarded, the subprogram is
		/// recorded, and the later-declarations result becomes the return value.
		/// </summary>
		internal static object ProcessBasicDeclarationsList_SubprogramBody_DeclarationsList(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			ParseContext parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;
			System.Collections.Generic.List<OracleInternal.SqlAndPlsqlParser.ParseNode> children = oCtx.CurrentParseNode.Children;
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorTable savedTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("basic_decl_item_list");
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[0], 0, -1, oCtx);
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("subprg_body");
			CodeBlockSubprogram subprogram = (CodeBlockSubprogram)OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[1], 0, -1, oCtx);
			parseInfo.CodeBlockItems.Add(subprogram);
			// The table is restored before children[2] is processed, so the later declarations are
			// resolved through the caller's table rather than one fetched by name.
			oCtx.RuleProcessorTable = savedTable;
			return OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[2], 0, -1, oCtx);
		}
		/// <summary>
		/// A decl_list that is a single subprogram body: processing continues on the current node
		/// past the dispatching rule with the subprg_body table, and the resulting subprogram is
		/// both recorded and returned.
		/// </summary>
		internal static object ProcessDeclarationList_SubprogramBody(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			ParseContext parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;
			CodeBlockSubprogram subprogram;
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorTable savedTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("subprg_body");
			subprogram = (CodeBlockSubprogram)OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode, oCtx.CurrentRuleIndex+1, -1, oCtx);
			oCtx.RuleProcessorTable = savedTable;
			parseInfo.CodeBlockItems.Add(subprogram);
			return subprogram;
		}
		/// <summary>
		/// Subprogram body followed by later declarations: the body is recorded before children[1]
		/// is walked, so it precedes any subprograms found in the later list.
		/// </summary>
		internal static object ProcessSubprogramBody_DeclarationsList(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			ParseContext parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;
			System.Collections.Generic.List<OracleInternal.SqlAndPlsqlParser.ParseNode> children = oCtx.CurrentParseNode.Children;
			CodeBlockSubprogram subprogram;
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorTable savedTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("subprg_body");
			subprogram = (CodeBlockSubprogram)OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[0], 0, -1, oCtx);
			oCtx.RuleProcessorTable = savedTable;
			parseInfo.CodeBlockItems.Add(subprogram);
			// This walk runs under the caller's restored table and its result is dropped; later
			// items record themselves through the processors registered here.
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[1], 0, -1, oCtx);
			return subprogram;
		}
		/// <summary>
		/// Single-item later list: nothing to split, so rule processing simply continues on this
		/// node from the next rule, keeping the current table.
		/// </summary>
		internal static object ProcessLaterDeclarationList_LaterDeclarationItem(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			return OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode, oCtx.CurrentRuleIndex+1, -1, oCtx);
		}
		/// <summary>
		/// Recursing into children[0] first keeps source order: for items A B C the tree is ((A) B)
		/// C, so A and B reach CodeBlockItems before C. Only the last item's result is returned.
		/// </summary>
		internal static object ProcessLaterDeclarationList_LaterDeclarationList_LaterDeclarationItem(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			System.Collections.Generic.List<OracleInternal.SqlAndPlsqlParser.ParseNode> children = oCtx.CurrentParseNode.Children;
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[0], 0, -1, oCtx);
			return OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[1], 0, -1, oCtx);
		}
		/// <summary>
		/// A later item that is a subprogram body, handled like the single-body decl_list: continue
		/// on this node with the subprg_body table, then record and return the subprogram.
		/// </summary>
		internal static object ProcessLaterDeclarationItem_SubprogramBody(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			ParseContext parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;
			CodeBlockSubprogram subprogram;
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorTable savedTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("subprg_body");
			subprogram = (CodeBlockSubprogram)OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode, oCtx.CurrentRuleIndex+1, -1, oCtx);
			oCtx.RuleProcessorTable = savedTable;
			parseInfo.CodeBlockItems.Add(subprogram);
			return subprogram;
		}
		/// <summary>
		/// A later item that declares a subprogram (subprg_i followed by ';'): children[0] is
		/// processed under the subprg_i table and the resulting subprogram is recorded and
		/// returned.
		/// </summary>
		internal static object ProcessDeclarationItem_Subprogram(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			ParseContext parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;
			System.Collections.Generic.List<OracleInternal.SqlAndPlsqlParser.ParseNode> children = oCtx.CurrentParseNode.Children;
			CodeBlockSubprogram subprogram;
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorTable savedTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("subprg_i");
			subprogram = (CodeBlockSubprogram)OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[0], 0, -1, oCtx);
			oCtx.RuleProcessorTable = savedTable;
			parseInfo.CodeBlockItems.Add(subprogram);
			return subprogram;
		}
	}
}
