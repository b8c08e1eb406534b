/*
 * Registers the one rule for SUBTYPE declarations and turns its parse node into a
 * CodeBlockSubtype. The name is child 1 and the data type is the raw source text of child 3. The
 * parent is the subprogram the parse context currently sits in.
 */
using System;
using System.Collections.Generic;
using OracleInternal.SqlAndPlsqlParser;
using OracleInternal.SqlAndPlsqlParser.RuleProcessors;

namespace OracleInternal.StatementsInfo
{
  internal static class LsSubtypeDeclarationRulesMultiProcessors
  {
    internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems = new OracleMbEarleyRuleMultiProcessorAddItem[]
     {
       new OracleMbEarleyRuleMultiProcessorAddItem
         {
           m_vHeadSymbol = "subty_d",
           m_vRHSSymbols = new String[] {"'SUBTYPE'", "identifier", "'IS'", "constrained_type"},
           m_vRuleProcessor = ProcessSubtype,
           m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
         }
     };

    /// <summary>
    /// Unlike the subprogram names, the identifier is taken as plain text without running the
    /// decl_id rules, so the DeclarationIdentifier carries only Name.
    /// </summary>
    internal static Object ProcessSubtype(OracleMbEarleyParserMultiContext oCtx, Int32 ruleMatchPosition)
    {
      List<ParseNode> rhsNodes = oCtx.CurrentParseNode.Children;
      return new CodeBlockSubtype
      {
        Identifier = new DeclarationIdentifier
        {
          Name = rhsNodes[1].Content(oCtx.Tokens, oCtx.Script)
        },
        DataType = rhsNodes[3].Content(oCtx.Tokens, oCtx.Script),
        Parent = ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram
      };
    }


  } //class

} //namespace
