/*
 * Maps PL/SQL object declaration grammar rules to processors that turn the matching parse nodes
 * into code-block entries. The static constructor registers six items in s_vRuleProcessorItems:
 * one for object_d and five for the alternatives of object_d_rhs. ProcessObject_Id_RHS drives the
 * work. It first processes the right-hand side child, which yields a CodeBlockConstant or
 * CodeBlockVariable carrying the data type and optional default, and then attaches the parent
 * subprogram and the identifier. Where a nested symbol needs its own processors, the methods swap
 * oCtx.RuleProcessorTable for a named table and restore the saved one afterwards, so the caller's
 * table is back in place for whatever follows.
 */
namespace OracleInternal.StatementsInfo
{
    using OracleInternal.SqlAndPlsqlParser;
    using OracleInternal.SqlAndPlsqlParser.RuleProcessors;
    using System.Collections.Generic;

    internal static class LsObjectDeclarationRulesMultiProcessors
    {
        /// <summary>
        /// Filled once by the static constructor; each item pairs a head symbol and its
        /// right-hand-side symbols with the processor to run and an add type.
        /// </summary>
        internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems;

        static LsObjectDeclarationRulesMultiProcessors()
        {
            // Each processor method below reads children by the positions of the symbols listed in
            // its entry, so changing a symbol list means changing the child indexes in that
            // method. The entry with a default after 'CONSTANT' is the only one here registered
            // with AllRulesStartingWith; the rest use SpecificRule.
            OracleMbEarleyRuleMultiProcessorAddItem[] vRuleItems =
                new OracleMbEarleyRuleMultiProcessorAddItem[6]
                {
                    new OracleMbEarleyRuleMultiProcessorAddItem()
                    {
                        // decl_id is child 0 and object_d_rhs is child 1 of the object_d node;
                        // ProcessObject_Id_RHS indexes the children in that order.
                        m_vHeadSymbol = "object_d",
                        m_vRHSSymbols = new string[]
                                           {   "decl_id", "object_d_rhs"   },
                                        m_vRuleProcessor = ProcessObject_Id_RHS,
                                        m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
                    },
                    new OracleMbEarleyRuleMultiProcessorAddItem()
                    {
                        m_vHeadSymbol = "object_d_rhs",
                        m_vRHSSymbols = new string[]
                                           {   "'CONSTANT'", "constrained_type"   },
                                        m_vRuleProcessor = ProcessObjectRHS_Constant_Type,
                                        m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
                    },
                    new OracleMbEarleyRuleMultiProcessorAddItem()
                    {
                        m_vHeadSymbol = "object_d_rhs",
                        m_vRHSSymbols = new string[]
                                           {   "'CONSTANT'", "constrained_type", "default_expr_opt"   },
                                        m_vRuleProcessor = ProcessObjectRHS_Constant_Type_Default,
                                        m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
                    },
                    new OracleMbEarleyRuleMultiProcessorAddItem()
                    {
                        m_vHeadSymbol = "object_d_rhs",
                        m_vRHSSymbols = new string[]
                                           {   "constrained_type"   },
                                        m_vRuleProcessor = ProcessObjectRHS_Type,
                                        m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
                    },
                    new OracleMbEarleyRuleMultiProcessorAddItem()
                    {
                        m_vHeadSymbol = "object_d_rhs",
                        m_vRHSSymbols = new string[]
                                           {   "constrained_type", "default_expr_opt"   },
                                        m_vRuleProcessor = ProcessObjectRHS_Type_Default,
                                        m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
                    },
                    new OracleMbEarleyRuleMultiProcessorAddItem()
                    {
                        m_vHeadSymbol = "object_d_rhs",
                        m_vRHSSymbols = new string[]
                                           {   "tbl_ty_def"   },
                                        m_vRuleProcessor = ProcessObjectRHS_TableType,
                                        m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
                    }
                };

            s_vRuleProcessorItems = vRuleItems;
        }

        /// <summary>
        /// Builds the declared object for an object_d node; the object_d_rhs processors create the
        /// object, and this method only adds the parent and the identifier to it.
        /// </summary>
        internal static object ProcessObject_Id_RHS(
                                        OracleMbEarleyParserMultiContext oCtx,
                                               int ruleMatchPosition)
        {
            ParseContext           parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;
            List<ParseNode> children          = oCtx.CurrentParseNode.Children;

            // The right-hand side is processed first, with the current table, because it creates
            // the object that the identifier is then stored on; its result must be a
            // CodeBlockObject for the cast to succeed.
            CodeBlockObject codeBlockObject = (CodeBlockObject)
                    OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(
                                                          children[1], 0,
                                                          -1, oCtx);
            // The parent is whichever subprogram ParseInfo holds as current at the moment this
            // declaration is processed.
            codeBlockObject.Parent = parseInfo.CurrentBlockSubprogram;

            // Save the active table so it can be restored after the decl_id subtree is processed
            // with its own table; without the restore, later processing would keep using the
            // decl_id processors.
            OracleMbEarleyRuleMultiProcessorTable ruleProcessorTableLast = 
                                                       oCtx.RuleProcessorTable;
            oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("decl_id");
            // A null result passes the cast and leaves Identifier null, while a non-null result of
            // any type other than DeclarationIdentifier throws InvalidCastException.
            codeBlockObject.Identifier = (DeclarationIdentifier)
                    OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(
                                                            children[0],
                                                            0, -1, oCtx);
            oCtx.RuleProcessorTable = ruleProcessorTableLast;

            return codeBlockObject;
        }

        /// <summary>
        /// Handles 'CONSTANT' constrained_type: child 0 is the keyword and child 1 is the type,
        /// whose source text, taken from the tokens and script, becomes DataType; no default is
        /// set.
        /// </summary>
        internal static object ProcessObjectRHS_Constant_Type(
                                        OracleMbEarleyParserMultiContext oCtx,
                                                int ruleMatchPosition)
        {
            ParseNode	 parseNode = oCtx.CurrentParseNode;
            CodeBlockConstant codeBlockConstant = new CodeBlockConstant()
            {
                DataType =
                     parseNode.Children[1].Content(oCtx.Tokens, oCtx.Script)
            };
            return codeBlockConstant;
        }

        /// <summary>
        /// Handles 'CONSTANT' constrained_type default_expr_opt, so the type is child 1 and the
        /// default clause is child 2.
        /// </summary>
        internal static object ProcessObjectRHS_Constant_Type_Default(
                                        OracleMbEarleyParserMultiContext oCtx,
                                               int ruleMatchPosition)
        {
            ParseNode	   parseNode			= oCtx.CurrentParseNode;
            List<ParseNode>  children		    = parseNode.Children;

            object @default;
            // The default_expr_opt table is swapped in only for the default subtree and is
            // restored before the result is built.
            OracleMbEarleyRuleMultiProcessorTable ruleProcessorTableLast = 
                                                       oCtx.RuleProcessorTable;
            oCtx.RuleProcessorTable = 
                       oCtx.GetRuleProcessorTable("default_expr_opt");
            @default = OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(
                                        parseNode.Children[2], 0, -1, oCtx);
            oCtx.RuleProcessorTable = ruleProcessorTableLast;

            // The default result is cast to string: null stays null, while any other non-string
            // value throws InvalidCastException.
            CodeBlockConstant codeBlockConstant = new CodeBlockConstant()
                                       {
                                           DataType =
                                                children[1].Content(
                                                            oCtx.Tokens,
                                                            oCtx.Script),
                                           Default = (string)@default
                                       };
            return codeBlockConstant;
        }

        /// <summary>
        /// Handles a bare constrained_type: DataType is the text of the whole current node, which
        /// for this one-symbol rule spans the same tokens as its only child.
        /// </summary>
        internal static object ProcessObjectRHS_Type(
                                        OracleMbEarleyParserMultiContext oCtx,
                                               int ruleMatchPosition)
        {
            ParseNode	 parseNode = oCtx.CurrentParseNode;
            CodeBlockVariable codeBlockVariable = new CodeBlockVariable()
            {
                DataType = parseNode.Content(oCtx.Tokens, oCtx.Script)
            };
            return codeBlockVariable;
        }

        /// <summary>
        /// Same as the constant-with-default case minus the keyword, so every index shifts down by
        /// one: the type is child 0, the default clause is child 1, and the result is a
        /// CodeBlockVariable.
        /// </summary>
        internal static object ProcessObjectRHS_Type_Default(
                                        OracleMbEarleyParserMultiContext oCtx,
                                               int ruleMatchPosition)
        {
            ParseNode	   parseNode			= oCtx.CurrentParseNode;
            List<ParseNode>  children		    = parseNode.Children;

            object @default;
            OracleMbEarleyRuleMultiProcessorTable ruleProcessorTableLast = 
                                                       oCtx.RuleProcessorTable;
            oCtx.RuleProcessorTable = 
                       oCtx.GetRuleProcessorTable("default_expr_opt");
            @default = OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(
                                        parseNode.Children[1], 0, -1, oCtx);
            oCtx.RuleProcessorTable = ruleProcessorTableLast;

            CodeBlockVariable codeBlockVariable = new CodeBlockVariable()
                                       {
                                           DataType =
                                                children[0].Content(
                                                            oCtx.Tokens,
                                                            oCtx.Script),
                                           Default = (string)@default
                                       };
            return codeBlockVariable;
        }

        /// <summary>
        /// Handles a table type definition: the text of child 0 (tbl_ty_def) becomes DataType of a
        /// CodeBlockVariable; no default is set.
        /// </summary>
        internal static object ProcessObjectRHS_TableType(
                                        OracleMbEarleyParserMultiContext oCtx,
                                               int ruleMatchPosition)
        {
            ParseNode parseNode = oCtx.CurrentParseNode;
            CodeBlockVariable codeBlockVariable = new CodeBlockVariable()
            {
                DataType =
                          parseNode.Children[0].Content(oCtx.Tokens, 
                                                        oCtx.Script)
            };
            return codeBlockVariable;
        }
    }
}
