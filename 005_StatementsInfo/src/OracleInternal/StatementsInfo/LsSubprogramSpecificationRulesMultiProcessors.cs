/*
 * Binds PL/SQL grammar rules for function and procedure specifications and their formal parameter
 * lists to handlers that build CodeBlockFunction, CodeBlockProcedure and CodeBlockParameter
 * objects. Each handler reads the current parse node's children by position and processes one
 * child subtree after swapping the context's rule processor table to the "decl_id" or "prm_spec"
 * table, then restores the saved table. Specification handlers that have an fml_part set the parse
 * context's CurrentBlockSubprogram to the new spec while the parameter subtree runs, so each
 * parameter handler takes that spec as Parent. The previous value is put back afterwards.
 */
using System;
using System.Collections.Generic;
using OracleInternal.SqlAndPlsqlParser;

using OracleInternal.SqlAndPlsqlParser.RuleProcessors;

namespace OracleInternal.StatementsInfo
{
  internal static class LsSubprogramSpecificationRulesMultiProcessors
  {
    /// <summary>
    /// The three entries for 'PROCEDURE' decl_id with no fml_part share one handler because that
    /// handler reads only child 1, so the symbol after decl_id makes no difference to the result.
    /// </summary>
    internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems = new OracleMbEarleyRuleMultiProcessorAddItem[]
     {
       new OracleMbEarleyRuleMultiProcessorAddItem
         {
           // Handlers index rhsNodes by the position of each symbol in m_vRHSSymbols. Here
           // 'FUNCTION' is 0, designator is 1, 'RETURN' is 2 and the return type is 3, so
           // reordering symbols means changing the indexes in the matching handler.
           m_vHeadSymbol = "subprg_spec",
           m_vRHSSymbols = new String[] {"'FUNCTION'", "designator", "'RETURN'", "func_return_prm_spec_unconstrained_type"},
           m_vRuleProcessor = ProcessSubprogarmSpecification_FUNCTION,
           m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
         },
       new OracleMbEarleyRuleMultiProcessorAddItem
         {
           m_vHeadSymbol = "subprg_spec",
           m_vRHSSymbols = new String[] {"'FUNCTION'", "designator", "fml_part", "'RETURN'", "func_return_prm_spec_unconstrained_type"},
           m_vRuleProcessor = ProcessSubprogarmSpecification_FUNCTION_FmlPart, 
           m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
         },
       new OracleMbEarleyRuleMultiProcessorAddItem
         {
           m_vHeadSymbol = "subprg_spec",
           m_vRHSSymbols = new String[] {"'PROCEDURE'", "decl_id"},
           m_vRuleProcessor = ProcessSubprogarmSpecification_PROCEDURE,
           m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
         },
       new OracleMbEarleyRuleMultiProcessorAddItem
         {
           m_vHeadSymbol = "subprg_spec",
           m_vRHSSymbols = new String[] {"'PROCEDURE'", "decl_id", "proc_interface_opt"},
           m_vRuleProcessor = ProcessSubprogarmSpecification_PROCEDURE,
           m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
         },
       new OracleMbEarleyRuleMultiProcessorAddItem
         {
           m_vHeadSymbol = "subprg_spec",
           m_vRHSSymbols = new String[] {"'PROCEDURE'", "decl_id", "subprg_properties"},
           m_vRuleProcessor = ProcessSubprogarmSpecification_PROCEDURE,
           m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
         },
       new OracleMbEarleyRuleMultiProcessorAddItem
         {
           m_vHeadSymbol = "subprg_spec",
           m_vRHSSymbols = new String[] {"'PROCEDURE'", "decl_id", "fml_part"},
           m_vRuleProcessor = ProcessSubprogarmSpecification_PROCEDURE_FmlPart,
           m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
         },
       new OracleMbEarleyRuleMultiProcessorAddItem
         {
           m_vHeadSymbol = "fml_part",
           m_vRHSSymbols = new String[] {"'('", "prm_spec", "')'"},
           m_vRuleProcessor = ProcessFmlPart_ParamSpec,
           m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
         },
       new OracleMbEarleyRuleMultiProcessorAddItem
         {
           m_vHeadSymbol = "fml_part",
           m_vRHSSymbols = new String[] {"'('", "prm_spec", "parm_list_opt", "')'"},
           m_vRuleProcessor = ProcessFmlPart_ParamSpec_ParamList,
           m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
         },
        new OracleMbEarleyRuleMultiProcessorAddItem
         {
           m_vHeadSymbol = "parm_list_opt",
           m_vRHSSymbols = new String[] {"','", "prm_spec"},
           m_vRuleProcessor = ProcessParamList_ParamSpec,
           m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
         },
       new OracleMbEarleyRuleMultiProcessorAddItem
         {
           m_vHeadSymbol = "parm_list_opt",
           m_vRHSSymbols = new String[] {"parm_list_opt", "','", "prm_spec"},
           m_vRuleProcessor = ProcessParamList_ParamList_ParamSpec,
           m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
        }
     };



    /// <summary>
    /// Builds a function spec with no parameters. The identifier comes from child 1 through the
    /// decl_id rules, the return type is the raw source text of child 3, and Parent is the
    /// subprogram that encloses it in the parse context.
    /// </summary>
    internal static Object ProcessSubprogarmSpecification_FUNCTION(OracleMbEarleyParserMultiContext oCtx, Int32 ruleMatchPosition)
    {
      List<ParseNode> rhsNodes = oCtx.CurrentParseNode.Children;
      CodeBlockFunction functionSpec = new CodeBlockFunction();

      // The table is saved so the decl_id swap can be undone. Otherwise every later rule in this
      // parse would be looked up in the decl_id table.
      OracleMbEarleyRuleMultiProcessorTable originalRuleProcessors = oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("decl_id");
      functionSpec.Identifier = (DeclarationIdentifier)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[1], 0, -1, oCtx);
      oCtx.RuleProcessorTable = originalRuleProcessors;

      // This stores the text the node spans, not a resolved type.
      functionSpec.ReturnDataType = rhsNodes[3].Content(oCtx.Tokens, oCtx.Script);

      functionSpec.Parent = ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram;

      return functionSpec;
    }

    /// <summary>
    /// Adding fml_part shifts the return type to index 4 and puts the parameter list at index 2.
    /// </summary>
    internal static Object ProcessSubprogarmSpecification_FUNCTION_FmlPart(OracleMbEarleyParserMultiContext oCtx, Int32 ruleMatchPosition)
    {
      List<ParseNode> rhsNodes = oCtx.CurrentParseNode.Children;
      ParseContext parseContext = ((LsRuleProcessorContext)oCtx).ParseInfo;

      CodeBlockFunction functionSpec = new CodeBlockFunction();
      OracleMbEarleyRuleMultiProcessorTable originalRuleProcessors = oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("decl_id");
      functionSpec.Identifier = (DeclarationIdentifier)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[1], 0, -1, oCtx);
      oCtx.RuleProcessorTable = originalRuleProcessors;

      functionSpec.ReturnDataType = rhsNodes[4].Content(oCtx.Tokens, oCtx.Script);

      // Parent is read before CurrentBlockSubprogram is replaced below, so the function hangs
      // under the subprogram that encloses it and not under itself.
      functionSpec.Parent = ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram;

      CodeBlockSubprogram originalParent = parseContext.CurrentBlockSubprogram;
      // Parameter handlers read CurrentBlockSubprogram, so while fml_part is processed each
      // parameter gets this function as Parent.
      parseContext.CurrentBlockSubprogram = functionSpec;

      // The result is discarded, so parameters are tied to the function only through their Parent
      // field.
      OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[2], 0, -1, oCtx);

      // Restoring it makes declarations that follow this spec attach to the enclosing subprogram
      // again.
      parseContext.CurrentBlockSubprogram = originalParent;

      return functionSpec;
    }

    /// <summary>
    /// Serves the plain, proc_interface_opt and subprg_properties procedure rules. Only decl_id at
    /// index 1 is processed, so any child at index 2 is ignored.
    /// </summary>
    internal static Object ProcessSubprogarmSpecification_PROCEDURE(OracleMbEarleyParserMultiContext oCtx, Int32 ruleMatchPosition)
    {
      List<ParseNode> rhsNodes = oCtx.CurrentParseNode.Children;

      CodeBlockProcedure procSpec = new CodeBlockProcedure();
      OracleMbEarleyRuleMultiProcessorTable originalRuleProcessors = oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("decl_id");
      procSpec.Identifier = (DeclarationIdentifier)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[1], 0, -1, oCtx);
      oCtx.RuleProcessorTable = originalRuleProcessors;
      procSpec.Parent= ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram;

      return procSpec;
    }

    /// <summary>
    /// This is the procedure counterpart of the function-with-fml_part handler. It has no return
    /// type, and fml_part is at index 2.
    /// </summary>
    internal static Object ProcessSubprogarmSpecification_PROCEDURE_FmlPart(OracleMbEarleyParserMultiContext oCtx, Int32 ruleMatchPosition)
    {
      List<ParseNode> rhsNodes = oCtx.CurrentParseNode.Children;
      ParseContext parseContext = ((LsRuleProcessorContext)oCtx).ParseInfo;

      CodeBlockProcedure procSpec = new CodeBlockProcedure();
      OracleMbEarleyRuleMultiProcessorTable originalRuleProcessors = oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("decl_id");
      procSpec.Identifier = (DeclarationIdentifier)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[1], 0, -1, oCtx);
      oCtx.RuleProcessorTable = originalRuleProcessors;

      CodeBlockSubprogram originalParent = parseContext.CurrentBlockSubprogram;
      procSpec.Parent= originalParent;

      parseContext.CurrentBlockSubprogram = procSpec;
      OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[2], 0, -1, oCtx);
      parseContext.CurrentBlockSubprogram = originalParent;

      return procSpec;
    }

    /// <summary>
    /// Handles a list with a single parameter: '(' is 0, prm_spec is 1 and ')' is 2. The prm_spec
    /// subtree must yield a CodeBlockParameter, or the cast fails.
    /// </summary>
    internal static Object ProcessFmlPart_ParamSpec(OracleMbEarleyParserMultiContext oCtx, Int32 ruleMatchPosition)
    {
      List<ParseNode> rhsNodes = oCtx.CurrentParseNode.Children;
      ParseContext parseContext = ((LsRuleProcessorContext)oCtx).ParseInfo;

      OracleMbEarleyRuleMultiProcessorTable originalRuleProcessors = oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("prm_spec");
      CodeBlockParameter param = (CodeBlockParameter)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[1], 0, -1, oCtx);
      oCtx.RuleProcessorTable = originalRuleProcessors;

      param.Parent = parseContext.CurrentBlockSubprogram;

      return param;
    }


    /// <summary>
    /// Builds the first parameter from index 1, then processes parm_list_opt at index 2 for the
    /// rest. Only the first parameter is returned, so the later ones are reachable only through
    /// their Parent.
    /// </summary>
    internal static Object ProcessFmlPart_ParamSpec_ParamList(OracleMbEarleyParserMultiContext oCtx, Int32 ruleMatchPosition)
    {
      List<ParseNode> rhsNodes = oCtx.CurrentParseNode.Children;
      ParseContext parseContext = ((LsRuleProcessorContext)oCtx).ParseInfo;

      OracleMbEarleyRuleMultiProcessorTable originalRuleProcessors = oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("prm_spec");
      CodeBlockParameter param = (CodeBlockParameter)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[1], 0, -1, oCtx);
      oCtx.RuleProcessorTable = originalRuleProcessors;

      param.Parent = parseContext.CurrentBlockSubprogram;

      // This runs after the original table is restored, because the parm_list_opt rules are looked
      // up there and not in the prm_spec table.
      OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[2], 0, -1, oCtx);

      return param;
    }

    /// <summary>
    /// Base case of the list: ',' is index 0 and the parameter is index 1, so it covers the second
    /// parameter of the list.
    /// </summary>
    internal static Object ProcessParamList_ParamSpec(OracleMbEarleyParserMultiContext oCtx, Int32 ruleMatchPosition)
    {
      List<ParseNode> rhsNodes = oCtx.CurrentParseNode.Children;
      ParseContext parseContext = ((LsRuleProcessorContext)oCtx).ParseInfo;

      OracleMbEarleyRuleMultiProcessorTable originalRuleProcessors = oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("prm_spec");
      CodeBlockParameter param = (CodeBlockParameter)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[1], 0, -1, oCtx);
      oCtx.RuleProcessorTable = originalRuleProcessors;

      param.Parent = parseContext.CurrentBlockSubprogram;

      return param;
    }
    /// <summary>
    /// Left-recursive case. The nested parm_list_opt at index 0 is processed before the parameter
    /// at index 2, so parameters are handled in source order. For (a, b, c), fml_part takes a, the
    /// inner parm_list_opt takes b, and this rule takes c.
    /// </summary>
    internal static Object ProcessParamList_ParamList_ParamSpec(OracleMbEarleyParserMultiContext oCtx, Int32 ruleMatchPosition)
    {
      List<ParseNode> rhsNodes = oCtx.CurrentParseNode.Children;
      ParseContext parseContext = ((LsRuleProcessorContext)oCtx).ParseInfo;

      // This runs with the current table, before the prm_spec swap, so the nested list's own rules
      // apply.
      OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[0], 0, -1, oCtx);

      OracleMbEarleyRuleMultiProcessorTable originalRuleProcessors = oCtx.RuleProcessorTable;

      oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("prm_spec");
      CodeBlockParameter param = (CodeBlockParameter)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(rhsNodes[2], 0, -1, oCtx);
      oCtx.RuleProcessorTable = originalRuleProcessors;

      param.Parent = parseContext.CurrentBlockSubprogram;

      return param;
    }

  } //class

} //namespace
