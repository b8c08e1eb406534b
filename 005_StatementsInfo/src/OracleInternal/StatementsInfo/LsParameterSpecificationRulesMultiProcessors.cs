/*
 * Fills in a CodeBlockParameter while the parser works through one parameter specification. The
 * decl_id processor runs first for a prm_spec. It creates the parameter, stores it as
 * ParseInfo.CurrentBlockParameter, records its identifier and source range, and adds it to
 * ParseInfo.CodeBlockItems. The other processors registered for prm_spec and for mode read that
 * same CurrentBlockParameter back and set its data type, mode, NOCOPY flag or default, so they
 * depend on the decl_id step having run for the current specification. Each returns the parameter
 * it touched. The ones that process a subtree swap in a named rule processor table and restore the
 * previous one afterwards.
 */
namespace OracleInternal.StatementsInfo
{
    using OracleInternal.SqlAndPlsqlParser;
    using OracleInternal.SqlAndPlsqlParser.RuleProcessors;
    using System;
    using System.Collections.Generic;
    internal static class LsParameterSpecificationRulesMultiProcessors
    {
        /// <summary>
        /// Eight items are keyed on prm_spec with the StartingWith, EndingWith and PartialMatching
        /// add types, and three are keyed on mode with SpecificRule. The prm_spec processors index
        /// children by ruleMatchPosition rather than by fixed numbers.
        /// </summary>
        internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems;
        static LsParameterSpecificationRulesMultiProcessors()
        {
            // The three mode items at the end cover IN, OUT and IN OUT;
            // Process_PrmSpec_Mode_PartialRule can reach them by processing the mode child.
            OracleMbEarleyRuleMultiProcessorAddItem[] vRuleItems = 
                                      new OracleMbEarleyRuleMultiProcessorAddItem[11] 
            { 
                new OracleMbEarleyRuleMultiProcessorAddItem()
                {
                   m_vHeadSymbol = "prm_spec",
                    m_vRHSSymbols = 
                                       new string[] 
                                       {   "decl_id"   }, 
                                    m_vRuleProcessor = Process_PrmSpec_DeclId_StartWithRule,
                                    m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith
                },
                new OracleMbEarleyRuleMultiProcessorAddItem()
                {
                    m_vHeadSymbol = "prm_spec",
                    m_vRHSSymbols = 
                                       new string[] 
                                       {   "prm_spec_unconstrained_type"   }, 
                                    m_vRuleProcessor = Process_PrmSpec_PrmSpecUnconstrainedType_PartialRule,
                                    m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllPartialMatchingRules
                },
                new OracleMbEarleyRuleMultiProcessorAddItem()
                {
                    m_vHeadSymbol = "prm_spec",
                    m_vRHSSymbols = 
                                       new string[] 
                                       {   "'ELLIPSIS'"   }, 
                                    m_vRuleProcessor = Process_PrmSpec_ELLIPSIS_EndWithRule,
                                    m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesEndingWith
                },
                new OracleMbEarleyRuleMultiProcessorAddItem()
                {
                    m_vHeadSymbol = "prm_spec",
                    m_vRHSSymbols = 
                                       new string[] 
                                       {   "'OUT'", "'NOCOPY'"   }, 
                                    m_vRuleProcessor = Process_PrmSpec_OUT_NOCOPY_PartialRule,
                                    m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllPartialMatchingRules
                },
                new OracleMbEarleyRuleMultiProcessorAddItem()
                {
                    m_vHeadSymbol = "prm_spec",
                    m_vRHSSymbols = 
                                       new string[] 
                                       {   "mode"   }, 
                                    m_vRuleProcessor = Process_PrmSpec_Mode_PartialRule,
                                    m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllPartialMatchingRules
                },
                new OracleMbEarleyRuleMultiProcessorAddItem()
                {
                    m_vHeadSymbol = "prm_spec",
                    m_vRHSSymbols = 
                                       new string[] 
                                       {   "default_expr_opt"   }, 
                                    m_vRuleProcessor = Process_PrmSpec_DefaultExprOpt_EndWithRule,
                                    m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesEndingWith
                },
                new OracleMbEarleyRuleMultiProcessorAddItem()
                {
                    m_vHeadSymbol = "prm_spec",
                    m_vRHSSymbols = 
                                       new string[] 
                                       {   "'IN'"   }, 
                                    m_vRuleProcessor = Process_PrmSpec_IN_PartialRule,
                                    m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllPartialMatchingRules
                },
                new OracleMbEarleyRuleMultiProcessorAddItem()
                {
                    m_vHeadSymbol = "prm_spec",
                    m_vRHSSymbols = 
                                       new string[] 
                                       {   "charset_spec_opt"   }, 
                                    m_vRuleProcessor = Process_PrmSpec_CharSetSpecOpt_PartialRule,
                                    m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllPartialMatchingRules
                },
                new OracleMbEarleyRuleMultiProcessorAddItem()
                {
                    m_vHeadSymbol = "mode",
                    m_vRHSSymbols = 
                                       new string[] 
                                       {   "'IN'"   }, 
                                    m_vRuleProcessor = Process_Mode_IN_Rule,
                                    m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
                },
                new OracleMbEarleyRuleMultiProcessorAddItem()
                {
                    m_vHeadSymbol = "mode",
                    m_vRHSSymbols = 
                                       new string[] 
                                       {   "'OUT'"   }, 
                                    m_vRuleProcessor = Process_Mode_OUT_Rule,
                                    m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
                },
                new OracleMbEarleyRuleMultiProcessorAddItem()
                {
                    m_vHeadSymbol = "mode",
                    m_vRHSSymbols = 
                                       new string[] 
                                       {   "'IN'", "'OUT'"   }, 
                                    m_vRuleProcessor = Process_Mode_IN_OUT_Rule,
                                    m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule
                }
            };
            s_vRuleProcessorItems = vRuleItems;
        }
        /// <summary>
        /// Creates the parameter for the current prm_spec and makes it the one that every other
        /// processor in this class updates.
        /// </summary>
        public static object Process_PrmSpec_DeclId_StartWithRule(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {

            CodeBlockParameter codeBlockParameter = new CodeBlockParameter();
            ParseContext       parseInfo          = 
                             ((LsRuleProcessorContext)oCtx).ParseInfo;

            List<ParseNode> children = oCtx.CurrentParseNode.Children;

            // Set before the identifier subtree is processed, so any decl_id processor that reads
            // CurrentBlockParameter already sees this new parameter.
            parseInfo.CurrentBlockParameter = codeBlockParameter;

            // Same save, switch and restore pattern as the default clause below; here
            // ProcessNodeRules runs on the first child with the decl_id table.
            OracleMbEarleyRuleMultiProcessorTable ruleProcessorTableLast = 
                                                       oCtx.RuleProcessorTable;
            oCtx.RuleProcessorTable = oCtx.GetRuleProcessorTable("decl_id");

            codeBlockParameter.Identifier = (DeclarationIdentifier)
                    OracleMbEarleyRuleMultiProcessor.ProcessNodeRules(
                                                          children[0],   0,
                                                          -1, oCtx);

            oCtx.RuleProcessorTable = ruleProcessorTableLast;

            // To is exclusive, so the last covered token is To-1. Example: From 4 and To 7 cover
            // tokens 4, 5 and 6, giving a range from the begin of token 4 to the end of token 6.
            codeBlockParameter.Range.Start =
                                  oCtx.Tokens[oCtx.CurrentParseNode.From].m_vBegin;
            codeBlockParameter.Range.End =
                    oCtx.Tokens[oCtx.CurrentParseNode.To-1].m_vEnd;
            // Each prm_spec handled here adds one entry to CodeBlockItems, in the order the
            // processors run.
            parseInfo.CodeBlockItems.Add(codeBlockParameter);
            
            return codeBlockParameter;
        }
        /// <summary>
        /// ruleMatchPosition is the index of the prm_spec_unconstrained_type child within the
        /// matched rule, for example 2 when it follows decl_id and a mode; that child's source text
        /// becomes DataType.
        /// </summary>
        public static object Process_PrmSpec_PrmSpecUnconstrainedType_PartialRule(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            ParseContext parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;

            List<ParseNode> children = oCtx.CurrentParseNode.Children;

            CodeBlockParameter codeBlockParameter =
                                       parseInfo.CurrentBlockParameter;

            codeBlockParameter.DataType = 
                children[ruleMatchPosition].Content(oCtx.Tokens, oCtx.Script);

            return codeBlockParameter;
        }
        /// <summary>
        /// 'ELLIPSIS' alternatives record nothing; the current parameter is just returned.
        /// </summary>
        public static object Process_PrmSpec_ELLIPSIS_EndWithRule(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            ParseContext parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;

            return parseInfo.CurrentBlockParameter;
        }
        /// <summary>
        /// OUT NOCOPY sets both fields at once and overwrites any mode set earlier, including In
        /// from an IN processor.
        /// </summary>
        public static object Process_PrmSpec_OUT_NOCOPY_PartialRule(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            CodeBlockParameter codeBlockParameter = 
                               ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockParameter;

            codeBlockParameter.NoCopy = true;
            codeBlockParameter.Mode   = ParmeterMode.Out;

            return codeBlockParameter;
        }
        /// <summary>
        /// Processes the mode child with the table active at this point rather than a named one;
        /// the result is whatever the matching mode processor returns, such as the parameter from
        /// Process_Mode_IN_Rule.
        /// </summary>
        public static object Process_PrmSpec_Mode_PartialRule(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            return OracleMbEarleyRuleMultiProcessor.ProcessNodeRules(
                              oCtx.CurrentParseNode.Children[ruleMatchPosition],
                              0, -1, oCtx);
        }
        /// <summary>
        /// The default clause is the child at ruleMatchPosition, the last symbol of the matched
        /// rule; its processors must return a string or null for the cast to succeed.
        /// </summary>
        public static object Process_PrmSpec_DefaultExprOpt_EndWithRule(
                                        OracleMbEarleyParserMultiContext oCtx,
                                               int ruleMatchPosition)
        {
            ParseContext parseInfo = ((LsRuleProcessorContext)oCtx).ParseInfo;

            List<ParseNode> children = oCtx.CurrentParseNode.Children;

            CodeBlockParameter codeBlockParameter =
                                       parseInfo.CurrentBlockParameter;

            // Restored right after the subtree, so processors that run later for this prm_spec use
            // the caller's table again.
            OracleMbEarleyRuleMultiProcessorTable ruleProcessorTableLast = 
                                                       oCtx.RuleProcessorTable;
            oCtx.RuleProcessorTable = 
                       oCtx.GetRuleProcessorTable("default_expr_opt");

            codeBlockParameter.Default = (string)
                    OracleMbEarleyRuleMultiProcessor.ProcessNodeRules(
                                                     children[ruleMatchPosition],
                                                     0, -1, oCtx);

            oCtx.RuleProcessorTable = ruleProcessorTableLast;

            return codeBlockParameter;
        }
        /// <summary>
        /// IN combines with an OUT already recorded. Mode Out becomes In_Out, and any other current
        /// mode, including In_Out, becomes In. Example: after
        /// Process_PrmSpec_OUT_NOCOPY_PartialRule has set Out, this yields In_Out; on a parameter
        /// whose mode is not Out it yields In.
        /// </summary>
        public static object Process_PrmSpec_IN_PartialRule(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            CodeBlockParameter codeBlockParameter =
                                       ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockParameter;

            if (codeBlockParameter.Mode == ParmeterMode.Out)
            {
                codeBlockParameter.Mode = ParmeterMode.In_Out;
            }
            else
            {
                codeBlockParameter.Mode = ParmeterMode.In;
            }

            return codeBlockParameter;
        }
        /// <summary>
        /// Character set clauses are matched, but nothing is recorded from them; the current
        /// parameter is returned unchanged.
        /// </summary>
        public static object Process_PrmSpec_CharSetSpecOpt_PartialRule(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            CodeBlockParameter codeBlockParameter =
                                       ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockParameter;
            return codeBlockParameter;
        }
        /// <summary>
        /// Each of the three mode processors sets Mode outright on the current parameter, whatever
        /// it held before.
        /// </summary>
        public static object Process_Mode_IN_Rule(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            CodeBlockParameter codeBlockParameter =
                                       ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockParameter;
            codeBlockParameter.Mode = ParmeterMode.In;
            return codeBlockParameter;
        }
        public static object Process_Mode_OUT_Rule(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            CodeBlockParameter codeBlockParameter =
                                       ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockParameter;
            codeBlockParameter.Mode = ParmeterMode.Out;
            return codeBlockParameter;
        }
        /// <summary>
        /// IN OUT as a single mode rule maps straight to In_Out, without the Out check that
        /// Process_PrmSpec_IN_PartialRule makes.
        /// </summary>
        public static object Process_Mode_IN_OUT_Rule(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            CodeBlockParameter codeBlockParameter =
                                       ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockParameter;
            codeBlockParameter.Mode = ParmeterMode.In_Out;
            return codeBlockParameter;
        }
    }
}
