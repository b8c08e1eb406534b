using OracleInternal.SqlAndPlsqlParser;
using OracleInternal.SqlAndPlsqlParser.ParseTree;
using OracleInternal.SqlAndPlsqlParser.RuleProcessors;
#if (NETCORE)
using OracleInternal.SqlAndPlsqlParser.DataDictionary;
#endif
namespace OracleInternal.StatementsInfo
{
  internal static class LsAliasedDmlTableExpressionRulesMultiProcessors
  {
    internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems = new OracleMbEarleyRuleMultiProcessorAddItem[]
    {
      new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "aliased_dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"dml_table_expression_clause"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessAliasedDmlTableExpression_DmlTableExpression),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "aliased_dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"'ONLY'", "'('", "dml_table_expression_clause", "')'"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessAliasedDmlTableExpression_ONLY_DmlTableExpression),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"'('", "subquery", "')'"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDmlTableExpression_Subquery),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"'('", "subquery", "subquery_restriction_clause", "')'"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDmlTableExpression_Subquery_SubqueryRestrictionClause),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"dml_table_expression_clause"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDmlTableExpression_DmlTableExpression),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"identifier","'.'","dml_table_expression_clause"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDmlTableExpression_Identifier_DOT_DmlTableExpression),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"table_collection_expression"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDmlTableExpression_TableCollectionExpression),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"'@'","dblink"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDmlTableExpression_DbLink),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"partition_extension_clause"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDmlTableExpression_PartitionExtension),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"identifier"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDmlTableExpression_Identifier),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"identifier","dml_table_expression_clause"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDmlTableExpression_Identifier_DmlTableExpression),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "dml_table_expression_clause",
        m_vRHSSymbols = new string[]{"identifier","'@'","dblink"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDmlTableExpression_Identifier_DbLink),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "table_collection_expression",
        m_vRHSSymbols = new string[]{"table_collection_expression","'('","collection_expression","')'"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessTableCollectionExpression_TableCollectionExpression_CollectionExpression),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "table_collection_expression",
        m_vRHSSymbols = new string[]{"'('", "'+'", "')'"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessTableCollectionExpression_PLUS),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "table_collection_expression",
        m_vRHSSymbols = new string[]{"'TABLE'"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessTableCollectionExpression_TABLE),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "table_collection_expression",
        m_vRHSSymbols = new string[]{"identifier"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessTableCollectionExpression_Identifier),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
        new OracleMbEarleyRuleMultiProcessorAddItem()
      {
        m_vHeadSymbol = "table_collection_expression",
        m_vRHSSymbols = new string[]{"identifier","'.'","identifier"},
        m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessTableCollectionExpression_Identifier_Identifier),
        m_vAddType       = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },
    };

    internal static object ProcessAliasedDmlTableExpression_DmlTableExpression(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var pi = pCtx.ParseInfo;
      var oParsedTableItem = new AliasedItem() { ParsedObject = new ParsedTable() };
      var oSavedDmlTableExpression = pi.CurrentDmlTableExpression;
      pi.CurrentDmlTableExpression = oParsedTableItem;
      OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(pCtx.CurrentParseNode, pCtx.CurrentRuleIndex + 1, -1, pCtx);
      pi.CurrentDmlTableExpression = oSavedDmlTableExpression;
      return oParsedTableItem;
    }

    internal static object ProcessAliasedDmlTableExpression_ONLY_DmlTableExpression(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var pi = pCtx.ParseInfo;
      var children = oCtx.CurrentParseNode.Children;
      var oParsedTableItem = new AliasedItem() { ParsedObject = new ParsedTable() };
      var oSavedDmlTableExpression = pi.CurrentDmlTableExpression;
      pi.CurrentDmlTableExpression = oParsedTableItem;
      OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[2], 0, -1, pCtx);
      pi.CurrentDmlTableExpression = oSavedDmlTableExpression;
      return oParsedTableItem;
    }

    internal static object ProcessDmlTableExpression_Subquery(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var oParsedTableItem = pCtx.ParseInfo.CurrentDmlTableExpression;
      ((ParsedTable)oParsedTableItem.ParsedObject).TableReferenceExpression = oCtx.CurrentParseNode.Content(pCtx.Tokens, pCtx.Script);
      return oParsedTableItem;
    }

    internal static object ProcessDmlTableExpression_Subquery_SubqueryRestrictionClause(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var oParsedTableItem = pCtx.ParseInfo.CurrentDmlTableExpression;
      ((ParsedTable)oParsedTableItem.ParsedObject).TableReferenceExpression = oCtx.CurrentParseNode.Content(pCtx.Tokens, pCtx.Script);
      return oParsedTableItem;
    }

    internal static object ProcessDmlTableExpression_DmlTableExpression(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      return OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode, oCtx.CurrentRuleIndex + 1, -1, oCtx);
    }


    internal static object ProcessDmlTableExpression_Identifier_DOT_DmlTableExpression(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var pi = pCtx.ParseInfo;
      var children = oCtx.CurrentParseNode.Children;
      var oParsedTableItem = pi.CurrentDmlTableExpression;
      ((ParsedTable)oParsedTableItem.ParsedObject).Schema = children[0].Content(pCtx.Tokens, pCtx.Script);
      OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[2], 0, -1, pCtx);
      return oParsedTableItem;
    }

    internal static object ProcessDmlTableExpression_TableCollectionExpression(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      return OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(oCtx.CurrentParseNode, oCtx.CurrentRuleIndex + 1, -1, oCtx);
    }

    internal static object ProcessDmlTableExpression_DbLink(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var pi = pCtx.ParseInfo;
      var children = oCtx.CurrentParseNode.Children;
      var oParsedTableItem = pi.CurrentDmlTableExpression;
      ((ParsedTable)oParsedTableItem.ParsedObject).DbLink = children[1].Content(pCtx.Tokens, pCtx.Script);
      return oParsedTableItem;
    }

    internal static object ProcessDmlTableExpression_PartitionExtension(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var oParsedTableItem = pCtx.ParseInfo.CurrentDmlTableExpression;
      return oParsedTableItem;
    }

    internal static object ProcessDmlTableExpression_Identifier(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var oParsedTableItem = pCtx.ParseInfo.CurrentDmlTableExpression;
      ((ParsedTable)oParsedTableItem.ParsedObject).Name = oCtx.CurrentParseNode.Content(pCtx.Tokens, pCtx.Script);
      return oParsedTableItem;
    }

    internal static object ProcessDmlTableExpression_Identifier_DmlTableExpression(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var pi = pCtx.ParseInfo;
      var children = oCtx.CurrentParseNode.Children;
      var oParsedTableItem = pi.CurrentDmlTableExpression;
      ((ParsedTable)oParsedTableItem.ParsedObject).Name = children[0].Content(pCtx.Tokens, pCtx.Script);
      OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[1], 0, -1, pCtx);
      return oParsedTableItem;
    }

    internal static object ProcessDmlTableExpression_Identifier_DbLink(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var pi = pCtx.ParseInfo;
      var children = oCtx.CurrentParseNode.Children;
      var oParsedTableItem = pi.CurrentDmlTableExpression;
      var pTable = (ParsedTable)oParsedTableItem.ParsedObject;
      pTable.Name = children[0].Content(pCtx.Tokens, pCtx.Script);
      pTable.DbLink = children[2].Content(pCtx.Tokens, pCtx.Script);
      return oParsedTableItem;
    }

    internal static object ProcessTableCollectionExpression_TableCollectionExpression_CollectionExpression(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var pi = pCtx.ParseInfo;
      var children = oCtx.CurrentParseNode.Children;
      var oParsedTableItem = pi.CurrentDmlTableExpression;
      var pTable = (ParsedTable)oParsedTableItem.ParsedObject;
      OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(children[0], 0, -1, pCtx);
      var nContentStart = pCtx.Tokens[children[1].From].m_vBegin;
      var nContentEnd = pCtx.Tokens[children[children.Count - 1].To - 1].m_vEnd;
      pTable.TableReferenceExpression = pCtx.Script.Substring(nContentStart, nContentEnd - nContentStart);
      return oParsedTableItem;
    }

    internal static object ProcessTableCollectionExpression_PLUS(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      return null;
    }
    
    internal static object ProcessTableCollectionExpression_TABLE(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var oParsedTableItem = pCtx.ParseInfo.CurrentDmlTableExpression;
      ((ParsedTable)oParsedTableItem.ParsedObject).Name = oCtx.CurrentParseNode.Content(pCtx.Tokens, pCtx.Script);
      return oParsedTableItem;
    }

    internal static object ProcessTableCollectionExpression_Identifier(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var oParsedTableItem = pCtx.ParseInfo.CurrentDmlTableExpression;
      ((ParsedTable)oParsedTableItem.ParsedObject).Name = oCtx.CurrentParseNode.Content(pCtx.Tokens, pCtx.Script);
      return oParsedTableItem;
    }

    internal static object ProcessTableCollectionExpression_Identifier_Identifier(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
    {
      var pCtx = (LsRuleProcessorContext)oCtx;
      var pi = pCtx.ParseInfo;
      var children = oCtx.CurrentParseNode.Children;
      var oParsedTableItem = pi.CurrentDmlTableExpression;
      var pTable = (ParsedTable)oParsedTableItem.ParsedObject;
      pTable.Schema = children[0].Content(pCtx.Tokens, pCtx.Script);
      pTable.Name = children[2].Content(pCtx.Tokens, pCtx.Script);
      return oParsedTableItem;
    }
  }
}
