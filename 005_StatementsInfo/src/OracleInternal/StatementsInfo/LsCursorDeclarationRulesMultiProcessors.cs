/*
 * Builds CodeBlockCursor objects from PL/SQL cursor declaration rules (cursor_d) and extracts the
 * RETURN type text (return_type_opt). The cursor name is the text of children[1], read from the
 * token list and script. When a parameter list (fml_part) is present, the cursor temporarily
 * replaces ParseContext.CurrentBlockSubprogram while that subtree is processed under the fml_part
 * table. Both values are then restored. Cursors are returned to the caller rather than added to
 * CodeBlockItems.
 */
namespace OracleInternal.StatementsInfo
{
	internal static class LsCursorDeclarationRulesMultiProcessors
	{
		/// <summary>
		/// Five registration entries: four cursor_d shapes (with or without parameters and return
		/// type) and the return_type_opt rule.
		/// </summary>
		internal static OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems;
		static LsCursorDeclarationRulesMultiProcessors()
		{
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem[] items = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem[5];
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "cursor_d";
			item.m_vRHSSymbols = new string[] {"'CURSOR'", "identifier"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessCURSOR_Identifier);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[0] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "cursor_d";
			item.m_vRHSSymbols = new string[] {"'CURSOR'", "identifier", "fml_part"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessCURSOR_Identifier_Parameters);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[1] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "cursor_d";
			item.m_vRHSSymbols = new string[] {"'CURSOR'", "identifier", "fml_part", "return_type_opt"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessCURSOR_Identifier_Parameters_Return);
			// Unlike the other entries, this one uses AllRulesStartingWith, so it covers every
			// cursor_d production whose right-hand side begins with these four symbols, not only
			// this exact one.
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith;
			items[2] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "cursor_d";
			item.m_vRHSSymbols = new string[] {"'CURSOR'", "identifier", "return_type_opt"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessCURSOR_Identifier_Return);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[3] = item;
			item = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddItem();
			item.m_vHeadSymbol = "return_type_opt";
			item.m_vRHSSymbols = new string[] {"'RETURN'", "unconstrained_type"};
			item.m_vRuleProcessor = new OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorDelegate(ProcessReturnType);
			item.m_vAddType = OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorAddType.SpecificRule;
			items[4] = item;
			s_vRuleProcessorItems = items;
		}
		/// <summary>
		/// Bare CURSOR name: no subtree needs processing, so the cursor is parented to whatever
		/// subprogram is current and returned.
		/// </summary>
		internal static object ProcessCURSOR_Identifier(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			System.Collections.Generic.List<OracleInternal.SqlAndPlsqlParser.ParseNode> children = oCtx.CurrentParseNode.Children;
			return new CodeBlockCursor() {Identifier=new DeclarationIdentifier() {Type=DeclarationIdentifierType.Identifier, Name=children[1].Content(oCtx.Tokens, oCtx.Script)}, Parent=((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram};
		}
		/// <summary>
		/// Cursor with parameters: children[2] is the fml_part subtree.
		/// </summary>
		internal static object ProcessCURSOR_Identifier_Parameters(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			ParseContext parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;
			System.Collections.Generic.List<OracleInternal.SqlAndPlsqlParser.ParseNode> children = oCtx.CurrentParseNode.Children;
			CodeBlockCursor cursor = new CodeBlockCursor() {Identifier=new DeclarationIdentifier() {Type=DeclarationIdentifierType.Identifier, Name=children[1].Content(oCtx.Tokens, oCtx.Script)}};
			CodeBlockSubprogram oldCurSubprog = parseInfo.CurrentBlockSubprogram;
			cursor.Parent = oldCurSubprog;
			// While the parameter list is processed, any processor that reads
			// CurrentBlockSubprogram sees this cursor rather than the enclosing subprogram.
			parseInfo.CurrentBlockSubprogram = cursor;
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorTable savedTable = oCtx.RuleProcessorTable;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("fml_part");
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode.Children[2], 0, -1, oCtx);
			oCtx.RuleProcessorTable = savedTable;
			// Restoring the previous current subprogram after the walk keeps later siblings
			// attached to the enclosing block.
			parseInfo.CurrentBlockSubprogram = oldCurSubprog;
			return cursor;
		}
		/// <summary>
		/// Cursor with parameters and return type: children[2] is fml_part and children[3] is
		/// return_type_opt.
		/// </summary>
		internal static object ProcessCURSOR_Identifier_Parameters_Return(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			ParseContext parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;
			System.Collections.Generic.List<OracleInternal.SqlAndPlsqlParser.ParseNode> children = oCtx.CurrentParseNode.Children;
			// The return type is evaluated here, before the table switch, so return_type_opt is
			// resolved through the caller's table (where ProcessReturnType is expected to be
			// registered); the result must be a string or the cast throws.
			CodeBlockCursor cursor = new CodeBlockCursor() {Identifier=new DeclarationIdentifier() {Type=DeclarationIdentifierType.Identifier, Name=children[1].Content(oCtx.Tokens, oCtx.Script)}, ReturnDataType=(string)OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode.Children[3], 0, -1, oCtx)};
			CodeBlockSubprogram oldCurSubprog = parseInfo.CurrentBlockSubprogram;
			cursor.Parent = oldCurSubprog;
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessorTable savedTable = oCtx.RuleProcessorTable;
			parseInfo.CurrentBlockSubprogram = cursor;
			oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("fml_part");
			OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode.Children[2], 0, -1, oCtx);
			oCtx.RuleProcessorTable = savedTable;
			parseInfo.CurrentBlockSubprogram = oldCurSubprog;
			return cursor;
		}
		/// <summary>
		/// Cursor with a return type but no parameters: the return type sits at children[2], and
		/// the cursor is never made the current subprogram.
		/// </summary>
		internal static object ProcessCURSOR_Identifier_Return(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			System.Collections.Generic.List<OracleInternal.SqlAndPlsqlParser.ParseNode> children = oCtx.CurrentParseNode.Children;
			return new CodeBlockCursor() {Identifier=new DeclarationIdentifier() {Type=DeclarationIdentifierType.Identifier, Name=children[1].Content(oCtx.Tokens, oCtx.Script)}, Parent=((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram, ReturnDataType=(string)OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode.Children[2], 0, -1, oCtx)};
		}
		/// <summary>
		/// Returns only the text of the unconstrained_type child (children[1]), leaving out the
		/// RETURN keyword in children[0]; for RETURN NUMBER the result is the type node's text.
		/// </summary>
		internal static object ProcessReturnType(OracleInternal.SqlAndPlsqlParser.RuleProcessors.OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
		{
			return oCtx.CurrentParseNode.Children[1].Content(oCtx.Tokens, oCtx.Script);
		}
	}
}
