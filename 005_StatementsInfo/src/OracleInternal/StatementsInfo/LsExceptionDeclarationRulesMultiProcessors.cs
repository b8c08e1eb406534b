/*
 * Turns an exception declaration, a decl_id followed by EXCEPTION, into a CodeBlockException. The
 * result records the declared name and the subprogram the parse context marks as current.
 */
using OracleInternal.SqlAndPlsqlParser.RuleProcessors;
using OracleInternal.SqlAndPlsqlParser;
using System.Collections.Generic;

namespace OracleInternal.StatementsInfo
{
  internal static class LsExceptionDeclarationRulesMultiProcessors
  {
    internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems =
        new OracleMbEarleyRuleMultiProcessorAddItem[]
        {
          new OracleMbEarleyRuleMultiProcessorAddItem
          {
            m_vHeadSymbol = "excptn_d",
            m_vRHSSymbols = new string[] {"decl_id", "'EXCEPTION'"},
            m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessException),
            m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
          },

        };
    /// <summary>
    /// Runs the decl_id processors on the first child to get the name, then restores the caller's
    /// processor table before returning.
    /// </summary>
    internal static object ProcessException(
        OracleMbEarleyParserMultiContext oCtx,
        int ruleMatchPosition)
    {
      List<ParseNode> vRHSNodes = oCtx.CurrentParseNode.Children;
      var ret = new CodeBlockException();
      // The context's table is swapped for the decl_id table so that vRHSNodes[0] is processed by
      // decl_id rules. The old table is saved so the caller's rule processing can resume with it.
      var oldRuleProcessorTable = oCtx.RuleProcessorTable;
      oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("decl_id");
      // The cast expects the decl_id subtree to yield a DeclarationIdentifier; any other non-null
      // result throws InvalidCastException.
      ret.Identifier = (DeclarationIdentifier)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(vRHSNodes[0], 0, -1, oCtx);
      // The context must be an LsRuleProcessorContext, or this cast throws. Parent is taken from
      // whatever subprogram the parse info holds as current when the declaration is processed.
      ret.Parent = ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram;
      oCtx.RuleProcessorTable = oldRuleProcessorTable;
      return ret;
    }
  }
}
