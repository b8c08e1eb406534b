/*
 * Attaches one processor to default_expr_opt rules that end in pls_expr. The processor returns the
 * default expression's source text as a string rather than a parsed object.
 */
using OracleInternal.SqlAndPlsqlParser.RuleProcessors;
using OracleInternal.SqlAndPlsqlParser;
using System.Collections.Generic;

namespace OracleInternal.StatementsInfo
{
  internal static class LsDefaultExpressionRulesMultiProcessors
  {
    internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems =
        new OracleMbEarleyRuleMultiProcessorAddItem[]
        {
          new OracleMbEarleyRuleMultiProcessorAddItem
          {
            m_vHeadSymbol = "default_expr_opt",
            m_vRHSSymbols = new string[] {"pls_expr"},
            m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDefaultExpr_PlsExpr),
            m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesEndingWith
          },

        };
    /// <summary>
    /// The matched rules end in pls_expr, so the last child is the expression node, whatever
    /// precedes it. Its Content is returned; for a single-symbol rule, Count - 1 is 0.
    /// </summary>
    internal static object ProcessDefaultExpr_PlsExpr(
        OracleMbEarleyParserMultiContext oCtx,
        int ruleMatchPosition)
    {
      List<ParseNode> vRHSNodes = oCtx.CurrentParseNode.Children;
      return vRHSNodes[vRHSNodes.Count - 1].Content(oCtx.Tokens, oCtx.Script);
    }
  }
}
