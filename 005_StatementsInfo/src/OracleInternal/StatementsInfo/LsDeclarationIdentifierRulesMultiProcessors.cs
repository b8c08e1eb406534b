/*
 * Turns the names used in PL/SQL declarations into DeclarationIdentifier objects while the Earley
 * parser processes its rules. The table s_vRuleProcessorItems pairs a head symbol and its
 * right-hand symbols with a delegate, and each delegate reads the matched node from
 * oCtx.CurrentParseNode. A designator made of decl_id builds nothing itself and returns what the
 * subtree processing yields. A designator made of a string literal builds a DeclarationIdentifier
 * directly. So do the keywords CURRENT, DELETE, EXISTS and PRIOR and plain or dotted identifiers
 * under decl_id.
 */
using OracleInternal.SqlAndPlsqlParser.RuleProcessors;
using OracleInternal.SqlAndPlsqlParser;

namespace OracleInternal.StatementsInfo
{
  internal static class LsDeclarationIdentifierRulesMultiProcessors
  {
    /// <summary>
    /// Each entry names a grammar head, the symbols on its right side, the processor to run and how
    /// it is added. The EXISTS entry is the only one added with AllRulesStartingWith; every other
    /// entry uses SpecificRule.
    /// </summary>
    internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems =
        new OracleMbEarleyRuleMultiProcessorAddItem[]
        {
          new OracleMbEarleyRuleMultiProcessorAddItem
          {
            m_vHeadSymbol = "designator",
            m_vRHSSymbols = new string[] {"decl_id"},
            m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDesignator_DeclId),
            m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
          },

          new OracleMbEarleyRuleMultiProcessorAddItem
          {
            m_vHeadSymbol = "designator",
            m_vRHSSymbols = new string[] {"string_literal"},
            m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDesignator_StringLiteral),
            m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
          },

          new OracleMbEarleyRuleMultiProcessorAddItem
          {
            m_vHeadSymbol = "decl_id",
            m_vRHSSymbols = new string[] {"'CURRENT'"},
            m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDeclId_CURRENT),
            m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
          },

          new OracleMbEarleyRuleMultiProcessorAddItem
          {
            m_vHeadSymbol = "decl_id",
            m_vRHSSymbols = new string[] {"'DELETE'"},
            m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDeclId_DELETE),
            m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
          },

          new OracleMbEarleyRuleMultiProcessorAddItem
          {
            m_vHeadSymbol = "decl_id",
            m_vRHSSymbols = new string[] {"'EXISTS'"},
            m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDeclId_EXISTS),
            m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
          },

          new OracleMbEarleyRuleMultiProcessorAddItem
          {
            m_vHeadSymbol = "decl_id",
            m_vRHSSymbols = new string[] {"'PRIOR'"},
            m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDeclId_PRIOR),
            m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
          },

          new OracleMbEarleyRuleMultiProcessorAddItem
          {
            m_vHeadSymbol = "decl_id",
            m_vRHSSymbols = new string[] {"identifier"},
            m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDeclId_Identifier),
            m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
          },

          new OracleMbEarleyRuleMultiProcessorAddItem
          {
            m_vHeadSymbol = "decl_id",
            m_vRHSSymbols = new string[] {"identifier", "'.'", "identifier"},
            m_vRuleProcessor = new OracleMbEarleyRuleMultiProcessorDelegate(ProcessDeclId_Identifier_DOT_Identifier),
            m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
          },

        };
    /// <summary>
    /// Builds no object of its own. It hands the current node back to ProcessSubtreeRules, starting
    /// one past CurrentRuleIndex with -1 as the third argument, and returns that result unchanged.
    /// </summary>
    internal static object ProcessDesignator_DeclId(
        OracleMbEarleyParserMultiContext oCtx,
        int ruleMatchPosition)
    {
      object ret = OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(
          oCtx.CurrentParseNode,
          oCtx.CurrentRuleIndex + 1,
          -1,
          oCtx);
      return ret;
    }

    /// <summary>
    /// The literal's text, as Content reads it from the tokens and script, becomes the Name. It is
    /// typed Identifier, like a plain name, and has no Owner.
    /// </summary>
    internal static object ProcessDesignator_StringLiteral(
        OracleMbEarleyParserMultiContext oCtx,
        int ruleMatchPosition)
    {
      var ident = new DeclarationIdentifier()
      {
        Type = DeclarationIdentifierType.Identifier,
        Name = oCtx.CurrentParseNode.Content(oCtx.Tokens, oCtx.Script),
      };
      return ident;
    }

    /// <summary>
    /// The keyword forms record only a Type, and Name and Owner stay at their defaults. The
    /// keyword's text is never read, so only the rule that matched tells these cases apart.
    /// </summary>
    internal static object ProcessDeclId_CURRENT(
        OracleMbEarleyParserMultiContext oCtx,
        int ruleMatchPosition)
    {
      var ret = new DeclarationIdentifier()
      {
        Type = DeclarationIdentifierType.Current,
      };
      return ret;
    }

    internal static object ProcessDeclId_DELETE(
        OracleMbEarleyParserMultiContext oCtx,
        int ruleMatchPosition)
    {
      var ret = new DeclarationIdentifier()
      {
        Type = DeclarationIdentifierType.Delete,
      };
      return ret;
    }

    /// <summary>
    /// Because this processor is added with AllRulesStartingWith, it may run for decl_id rules that
    /// have more symbols after 'EXISTS'. It still returns only the Exists type and reads none of
    /// the other children.
    /// </summary>
    internal static object ProcessDeclId_EXISTS(
        OracleMbEarleyParserMultiContext oCtx,
        int ruleMatchPosition)
    {
      var ret = new DeclarationIdentifier()
      {
        Type = DeclarationIdentifierType.Exists,
      };
      return ret;
    }

    internal static object ProcessDeclId_PRIOR(
        OracleMbEarleyParserMultiContext oCtx,
        int ruleMatchPosition)
    {
      var ret = new DeclarationIdentifier()
      {
        Type = DeclarationIdentifierType.Prior,
      };
      return ret;
    }

    /// <summary>
    /// Name is the whole content of the node, and Owner is left unset.
    /// </summary>
    internal static object ProcessDeclId_Identifier(
        OracleMbEarleyParserMultiContext oCtx,
        int ruleMatchPosition)
    {
      var ret = new DeclarationIdentifier()
      {
        Type = DeclarationIdentifierType.Identifier,
        Name = oCtx.CurrentParseNode.Content(oCtx.Tokens, oCtx.Script),
      };
      return ret;
    }

    /// <summary>
    /// Children[0] and Children[2] are the two identifiers, and Children[1] is the '.' token. For
    /// a.b this gives Owner "a" and Name "b".
    /// </summary>
    internal static object ProcessDeclId_Identifier_DOT_Identifier(
        OracleMbEarleyParserMultiContext oCtx,
        int ruleMatchPosition)
    {
      var ret = new DeclarationIdentifier()
      {
        Type = DeclarationIdentifierType.Identifier,
        Name = oCtx.CurrentParseNode.Children[2].Content(oCtx.Tokens, oCtx.Script),
        Owner = oCtx.CurrentParseNode.Children[0].Content(oCtx.Tokens, oCtx.Script),
      };
      return ret;
    }
  }
}
