/*
 * Turns the basic declarations of a PL/SQL declare section into code block items by attaching
 * handlers to grammar rules. The table in s_vRuleProcessorItems maps a head symbol and its
 * right-hand side to a handler. The list handlers walk their children in source order. The item
 * handler builds one CodeBlockItem per declaration, sets its source range from the tokens and
 * appends it to ParseInfo.CodeBlockItems. Each basic_d handler swaps the context's
 * RuleProcessorTable for a declaration-specific table, descends, then puts the previous table
 * back. The context is shared mutable state, so that swap-and-restore order must be kept.
 */
using System.Collections.Generic;
using OracleInternal.SqlAndPlsqlParser;
using OracleInternal.SqlAndPlsqlParser.RuleProcessors;

namespace OracleInternal.StatementsInfo
{
  static class LsBasicDeclarationsItemListRulesMultiProcessors
  {
    /// <summary>
    /// Each entry's m_vRHSSymbols must match the grammar's right-hand side exactly for SpecificRule
    /// entries. The basic_decl_item entry uses AllRulesStartingWith, so it covers every
    /// basic_decl_item rule whose right-hand side begins with basic_d.
    /// </summary>
    internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems =
    {
      new OracleMbEarleyRuleMultiProcessorAddItem()
      { m_vHeadSymbol           = "basic_decl_item_list",
        m_vRHSSymbols           = new string[] {
                                    "basic_decl_item"
                                  },
        m_vRuleProcessor        = ProcessBasicDeclarationsItem,
        m_vAddType              = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },


      new OracleMbEarleyRuleMultiProcessorAddItem()
      { m_vHeadSymbol           = "basic_decl_item_list",
        m_vRHSSymbols           = new string[] {
                                    "basic_decl_item_list",
                                    "basic_decl_item"
                                  },
        m_vRuleProcessor        = ProcessBasicDeclarationsList_BasicDeclarationsItem,
        m_vAddType              = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },


      new OracleMbEarleyRuleMultiProcessorAddItem()
      { m_vHeadSymbol           = "basic_decl_item",
        m_vRHSSymbols           = new string[] {
                                    "basic_d"
                                  },
        m_vRuleProcessor        = ProcessBasicDeclarationsItem_BasicDeclaration,
        m_vAddType              = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
      },

      new OracleMbEarleyRuleMultiProcessorAddItem()
      { m_vHeadSymbol           = "full_cursor_body",
        m_vRHSSymbols           = new string[] {
                                    "cursor_d",
                                    "'IS'",
                                    "select",
                                    "';'"
                                  },
        m_vRuleProcessor        = ProcessFullCursorBody,
        m_vAddType              = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },


      new OracleMbEarleyRuleMultiProcessorAddItem()
      { m_vHeadSymbol           = "basic_d",
        m_vRHSSymbols           = new string[] {
                                    "cursor_d"
                                  },
        m_vRuleProcessor        = ProcessBasicDeclaration_Cursor,
        m_vAddType              = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },


      new OracleMbEarleyRuleMultiProcessorAddItem()
      { m_vHeadSymbol           = "basic_d",
        m_vRHSSymbols           = new string[] {
                                    "excptn_d"
                                  },
        m_vRuleProcessor        = ProcessBasicDeclaration_Exception,
        m_vAddType              = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },


      new OracleMbEarleyRuleMultiProcessorAddItem()
      { m_vHeadSymbol           = "basic_d",
        m_vRHSSymbols           = new string[] {
                                    "object_d"
                                  },
        m_vRuleProcessor        = ProcessBasicDeclaration_Object,
        m_vAddType              = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },


      new OracleMbEarleyRuleMultiProcessorAddItem()
      { m_vHeadSymbol           = "basic_d",
        m_vRHSSymbols           = new string[] {
                                    "subprg_i"
                                  },
        m_vRuleProcessor        = ProcessBasicDeclaration_Subprogram,
        m_vAddType              = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },


      new OracleMbEarleyRuleMultiProcessorAddItem()
      { m_vHeadSymbol           = "basic_d",
        m_vRHSSymbols           = new string[] {
                                    "subty_d"
                                  },
        m_vRuleProcessor        = ProcessBasicDeclaration_Subtype,
        m_vAddType              = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      },


      new OracleMbEarleyRuleMultiProcessorAddItem()
      { m_vHeadSymbol           = "basic_d",
        m_vRHSSymbols           = new string[] {
                                    "ty_d"
                                  },
        m_vRuleProcessor        = ProcessBasicDeclaration_Type,
        m_vAddType              = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
      }
    };


    /// <summary>
    /// Handles a one-item list by passing CurrentRuleIndex + 1, so processing of the same node
    /// continues from the next rule index rather than re-entering this handler. It returns whatever
    /// that continuation yields.
    /// </summary>
    internal static object ProcessBasicDeclarationsItem(
      OracleMbEarleyParserMultiContext            oCtx,
      int                 ruleMatchPosition)
    {
      return OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(
               oCtx.CurrentParseNode,
               oCtx.CurrentRuleIndex + 1,
               -1,
               oCtx
             );
    }


    /// <summary>
    /// The list rule is left-recursive: Children[0] is the shorter list and Children[1] the newest
    /// item. Recursing into the list first keeps items in source order. For "a; b; c;" the tree is
    /// list(list(list(a), b), c), and a, b, c are processed in that order.
    /// </summary>
    internal static object ProcessBasicDeclarationsList_BasicDeclarationsItem(
      OracleMbEarleyParserMultiContext            oCtx,
      int                 ruleMatchPosition)             
    {
      // The result for the shorter list is discarded; its items have already been added to
      // CodeBlockItems by the item handler.
      OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(
        oCtx.CurrentParseNode.Children[0],
        0,
        -1,
        oCtx
      );

      // Returns only the result for the last item in the list.
      return OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(
               oCtx.CurrentParseNode.Children[1],
               0,
               -1,
               oCtx
             );
    }


    /// <summary>
    /// Builds the item for one declaration by descending into its basic_d child (Children[0]), then
    /// records its extent and stores it. The basic_d subtree must produce a CodeBlockItem, because
    /// the result is cast to that type.
    /// </summary>
    internal static object ProcessBasicDeclarationsItem_BasicDeclaration(
      OracleMbEarleyParserMultiContext oCtx,
      int                 ruleMatchPosition)                        
    {
      ParseContext oParseInfo =   ((LsRuleProcessorContext)oCtx).ParseInfo;
      ParseNode    oNode      =   oCtx.CurrentParseNode;

      CodeBlockItem oBasicDeclarationItem =
        (CodeBlockItem)
        OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(
          oNode.Children[0],
          0,
          -1,
          oCtx);

      // Node To is exclusive, so the last token is To - 1. A node with From = 3 and To = 7 spans
      // tokens 3 through 6, running from token 3's m_vBegin to token 6's m_vEnd. This overwrites
      // any range set further down the tree.
      oBasicDeclarationItem.Range.Start = oCtx.Tokens[oNode.From].m_vBegin;
      oBasicDeclarationItem.Range.End   = 
        oCtx.Tokens[oNode.To - 1].m_vEnd;

      // Appending here, after the children are processed, means a declaration is added only once
      // its subtree has been fully processed.
      oParseInfo.CodeBlockItems.Add(oBasicDeclarationItem);

      return oBasicDeclarationItem;
    }


    /// <summary>
    /// Handles a cursor declaration with a body. The children are, in order: cursor_d, 'IS', select
    /// and ';'. The cursor header is built with the cursor table. The select text and the whole
    /// node's range are then added, and the result is stored in CodeBlockItems.
    /// </summary>
    internal static object ProcessFullCursorBody(
      OracleMbEarleyParserMultiContext            oCtx,
      int                 ruleMatchPosition)             
    {
      ParseContext oParseInfo  = ((LsRuleProcessorContext)oCtx).ParseInfo;

      CodeBlockCursor vThisModel;

      List<ParseNode> vChildNodes = oCtx.CurrentParseNode.Children;

      OracleMbEarleyRuleMultiProcessorTable oOriginalRuleProcessorTable =
        oCtx.RuleProcessorTable;

      // The cursor_d subtree needs the cursor-specific processors, so the table is replaced before
      // descending into vChildNodes[0].
      oCtx.RuleProcessorTable = 
        oCtx.GetRuleProcessorTable("cursor_d");

      vThisModel                = (CodeBlockCursor)
                                  OracleMbEarleyRuleMultiProcessor
                                  .ProcessSubtreeRules(
                                     vChildNodes[0],
                                     0,
                                     -1,
                                     oCtx
                                  );

      // The table is put back before the rest of the work, so later processing under the caller's
      // rules sees the original table.
      oCtx.RuleProcessorTable   = oOriginalRuleProcessorTable;

      // Index 2 is the select child. Its raw source text is kept as a string rather than being
      // processed through rules.
      vThisModel.SelectStatement    = 
        vChildNodes[2].Content(oCtx.Tokens, oCtx.Script);
      vThisModel.Range.Start        = 
        oCtx.Tokens[oCtx.CurrentParseNode.From].m_vBegin;
      // The range runs from cursor_d's first token through the closing ';'. For a cursor whose
      // node has From = 10 and To = 25, it ends at token 24's m_vEnd.
      vThisModel.Range.End          = 
        oCtx.Tokens[oCtx.CurrentParseNode.To - 1].m_vEnd;

      oParseInfo.CodeBlockItems.Add(vThisModel);

      return vThisModel;
    }


    /// <summary>
    /// Builds a cursor declaration without a body by continuing on the same node under the cursor
    /// table. It does not add to CodeBlockItems itself; that is done by the basic_decl_item handler
    /// that called into this subtree.
    /// </summary>
    internal static object ProcessBasicDeclaration_Cursor(
      OracleMbEarleyParserMultiContext            oCtx,
      int                 ruleMatchPosition)             
    {
      ParseContext oParseInfo  = ((LsRuleProcessorContext)oCtx).ParseInfo;

      OracleMbEarleyRuleMultiProcessorTable oOriginalRuleProcessorTable =
        oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = 
        oCtx.GetRuleProcessorTable("cursor_d");

      CodeBlockCursor vThisModel = 
        (CodeBlockCursor) 
        OracleMbEarleyRuleMultiProcessor
        .ProcessSubtreeRules(
          oCtx.CurrentParseNode,
          oCtx.CurrentRuleIndex + 1,
          -1,
          oCtx
        );

      // The original table is restored so that sibling declarations of other kinds are processed
      // with their own tables.
      oCtx.RuleProcessorTable = oOriginalRuleProcessorTable;

      return vThisModel;
    }


    /// <summary>
    /// Same swap, continue and restore pattern as the cursor handler, but with the excptn_d table.
    /// The result is returned uncast, so its type rests entirely on the excptn_d processors.
    /// </summary>
    internal static object ProcessBasicDeclaration_Exception(
      OracleMbEarleyParserMultiContext            oCtx,
      int                 ruleMatchPosition)             
    {
      OracleMbEarleyRuleMultiProcessorTable oOriginalRuleProcessorTable =
        oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = 
        oCtx.GetRuleProcessorTable("excptn_d");

      object oRetVal = 
        OracleMbEarleyRuleMultiProcessor
        .ProcessSubtreeRules(
          oCtx.CurrentParseNode,
          oCtx.CurrentRuleIndex + 1,
          -1,
          oCtx
        );

      oCtx.RuleProcessorTable = oOriginalRuleProcessorTable;

      return oRetVal;
    }



    /// <summary>
    /// Object declarations go through the object_d table. The returned value is passed up unchanged
    /// to the basic_decl_item handler, which sets its range and stores it.
    /// </summary>
    internal static object ProcessBasicDeclaration_Object(
      OracleMbEarleyParserMultiContext            oCtx,
      int                 ruleMatchPosition)             
    {
      OracleMbEarleyRuleMultiProcessorTable oOriginalRuleProcessorTable =
        oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = 
        oCtx.GetRuleProcessorTable("object_d");

      object oRetVal = 
        OracleMbEarleyRuleMultiProcessor
        .ProcessSubtreeRules(
          oCtx.CurrentParseNode,
          oCtx.CurrentRuleIndex + 1,
          -1,
          oCtx
        );

      oCtx.RuleProcessorTable = oOriginalRuleProcessorTable;

      return oRetVal;
    }


    /// <summary>
    /// Subprogram declarations and definitions use the subprg_i table. Here the result is cast to
    /// CodeBlockSubprogram, so the subprg_i processors must produce that type.
    /// </summary>
    internal static object ProcessBasicDeclaration_Subprogram(
      OracleMbEarleyParserMultiContext            oCtx,
      int                 ruleMatchPosition)             
    {
      OracleMbEarleyRuleMultiProcessorTable oOriginalRuleProcessorTable =
        oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = 
        oCtx.GetRuleProcessorTable("subprg_i");

      CodeBlockSubprogram vThisModel = 
        (CodeBlockSubprogram) 
        OracleMbEarleyRuleMultiProcessor
        .ProcessSubtreeRules(
          oCtx.CurrentParseNode,
          oCtx.CurrentRuleIndex + 1,
          -1,
          oCtx
        );

      oCtx.RuleProcessorTable = oOriginalRuleProcessorTable;

      return vThisModel;
    }


    /// <summary>
    /// Subtype declarations use the subty_d table. The result is returned without a cast, and the
    /// caller casts it to CodeBlockItem.
    /// </summary>
    internal static object ProcessBasicDeclaration_Subtype(
      OracleMbEarleyParserMultiContext            oCtx,
      int                 ruleMatchPosition)             
    {
      OracleMbEarleyRuleMultiProcessorTable oOriginalRuleProcessorTable =
        oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = 
        oCtx.GetRuleProcessorTable("subty_d");

      object oRetVal = 
        OracleMbEarleyRuleMultiProcessor
        .ProcessSubtreeRules(
          oCtx.CurrentParseNode,
          oCtx.CurrentRuleIndex + 1,
          -1,
          oCtx
        );

      oCtx.RuleProcessorTable = oOriginalRuleProcessorTable;

      return oRetVal;
    }


    /// <summary>
    /// Type declarations use the ty_d table. As in the other basic_d handlers, CurrentRuleIndex + 1
    /// continues on the same node instead of descending into a child.
    /// </summary>
    internal static object ProcessBasicDeclaration_Type(
      OracleMbEarleyParserMultiContext            oCtx,
      int                 ruleMatchPosition)             
    {
      OracleMbEarleyRuleMultiProcessorTable oOriginalRuleProcessorTable =
        oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = 
        oCtx.GetRuleProcessorTable("ty_d");

      object oRetVal = 
        OracleMbEarleyRuleMultiProcessor
        .ProcessSubtreeRules(
          oCtx.CurrentParseNode,
          oCtx.CurrentRuleIndex + 1,
          -1,
          oCtx
        );

      oCtx.RuleProcessorTable = oOriginalRuleProcessorTable;

      return oRetVal;
    }


  }
}
