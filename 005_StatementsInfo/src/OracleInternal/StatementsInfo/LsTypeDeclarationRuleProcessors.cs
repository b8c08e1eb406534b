/*
 * Maps PL/SQL type-declaration grammar rules to processor methods, and turns each matched parse
 * node into a CodeBlockType or a type-definition string. The parser picks an entry from
 * s_vRuleProcessorItems by head symbol and right-hand side, then calls its processor with the
 * multi-context, whose CurrentParseNode holds the matched children. Each CodeBlockType processor
 * reads owner, name and definition by child position, using Content over the context's tokens and
 * script. It attaches the result to the current block subprogram of the LsRuleProcessorContext.
 * The two nty_def processors return plain strings instead of CodeBlockType objects.
 */
namespace OracleInternal.StatementsInfo
{
    using OracleInternal.SqlAndPlsqlParser;
    using OracleInternal.SqlAndPlsqlParser.RuleProcessors;
    using System.Collections.Generic;

    internal static class LsTypeDeclarationRulesMultiProcessors
    {
        /// <summary>
        /// Each entry binds a head symbol and its right-hand-side symbols to one processor. Entries
        /// marked AllRulesStartingWith treat the listed symbols as a prefix, so a matched node may
        /// have more children than are listed. The processors rely on that when they read the last
        /// child or an index past the prefix. SpecificRule entries cover only the exact right-hand
        /// side given.
        /// </summary>
        internal static OracleMbEarleyRuleMultiProcessorAddItem[] s_vRuleProcessorItems = new OracleMbEarleyRuleMultiProcessorAddItem[] {
            new OracleMbEarleyRuleMultiProcessorAddItem
            {
                m_vHeadSymbol = "full_ty_d",
                m_vRHSSymbols = new string[] { "'TYPE'", "identifier", "'.'", "identifier" },
                m_vRuleProcessor = ProcessTYPE_Identifier_DOT_Identifier,
                m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith,
            },
            new OracleMbEarleyRuleMultiProcessorAddItem
            {
                m_vHeadSymbol = "full_ty_d",
                m_vRHSSymbols = new string[] { "'TYPE'", "identifier" },
                m_vRuleProcessor = ProcessTYPE_Identifier,
                m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith,
            },
            new OracleMbEarleyRuleMultiProcessorAddItem
            {
                m_vHeadSymbol = "nty_def",
                m_vRHSSymbols = new string[] { "'NEW'", "ty_def" },
                m_vRuleProcessor = ProcessNTypeDefinition_NEW_TypeDefinition,
                m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule,
            },
            new OracleMbEarleyRuleMultiProcessorAddItem
            {
                m_vHeadSymbol = "nty_def",
                m_vRHSSymbols = new string[] { "ty_def" },
                m_vRuleProcessor = ProcessNTypeDefinition_TypeDefinition,
                m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule,
            },
            new OracleMbEarleyRuleMultiProcessorAddItem
            {
                m_vHeadSymbol = "incomplete_ty_d",
                m_vRHSSymbols = new string[] { "'TYPE'", "identifier" },
                m_vRuleProcessor = ProcessIncompleteTypeD_Identifier,
                m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.SpecificRule,
            },
            new OracleMbEarleyRuleMultiProcessorAddItem
            {
                m_vHeadSymbol = "adt_body",
                m_vRHSSymbols = new string[] { "'TYPE'", "'BODY'", "identifier", "'.'", "identifier" },
                m_vRuleProcessor = ProcessAdtBody_TYPE_BODY_Identifier_DOT_Identifier,
                m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith,
            },
            new OracleMbEarleyRuleMultiProcessorAddItem
            {
                m_vHeadSymbol = "adt_body",
                m_vRHSSymbols = new string[] { "'TYPE'", "'BODY'", "identifier" },
                m_vRuleProcessor = ProcessAdtBody_TYPE_BODY_Identifier,
                m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith,
            },
            new OracleMbEarleyRuleMultiProcessorAddItem
            {
                m_vHeadSymbol = "adt_type_header",
                m_vRHSSymbols = new string[] { "'TYPE'", "identifier", "'.'", "identifier" },
                m_vRuleProcessor = ProcessAdtTypeHeader_TYPE_BODY_Identifier_DOT_Identifier,
                m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith,
            },
             new OracleMbEarleyRuleMultiProcessorAddItem
            {
                m_vHeadSymbol = "adt_type_header",
                m_vRHSSymbols = new string[] { "'TYPE'", "identifier" },
                m_vRuleProcessor = ProcessAdtTypeHeader_TYPE_BODY_Identifier,
                m_vAddType = OracleMbEarleyRuleMultiProcessorAddType.AllRulesStartingWith,
            },
        };

        /// <summary>
        /// Handles TYPE owner.name: child 0 is the keyword, child 1 the owner, child 2 the dot and
        /// child 3 the name. Casting oCtx to LsRuleProcessorContext for Parent throws if the parser
        /// passed any other context type.
        /// </summary>
        internal static object ProcessTYPE_Identifier_DOT_Identifier(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            List<ParseNode> lUnknownRuleParseRoot = oCtx.CurrentParseNode.Children;
            // The definition is the last child run through its own rule processors; whatever they
            // return must be a string, or this cast throws.
            string lTypeSuffix = (string)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(lUnknownRuleParseRoot[lUnknownRuleParseRoot.Count - 1], 0, -1, oCtx);

            return new CodeBlockType
            {
                Identifier = new DeclarationIdentifier() { Owner = lUnknownRuleParseRoot[1].Content(oCtx.Tokens, oCtx.Script), Name = lUnknownRuleParseRoot[3].Content(oCtx.Tokens, oCtx.Script) },
                TypeDefintion = lTypeSuffix,
                Parent = ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram,
            };
        }

        /// <summary>
        /// Same as the dotted form but with no owner, so the name is child 1 and Owner is never
        /// set.
        /// </summary>
        internal static object ProcessTYPE_Identifier(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            List<ParseNode> lUnknownRuleParseRoot = oCtx.CurrentParseNode.Children;
            string lTypeSuffix = (string)OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(lUnknownRuleParseRoot[lUnknownRuleParseRoot.Count - 1], 0, -1, oCtx);

            return new CodeBlockType
            {
                Identifier = new DeclarationIdentifier() { Name = lUnknownRuleParseRoot[1].Content(oCtx.Tokens, oCtx.Script) },
                TypeDefintion = lTypeSuffix,
                Parent = ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram,
            };
        }

        /// <summary>
        /// Drops the NEW keyword at child 0 and returns only the source text of the ty_def at child
        /// 1.
        /// </summary>
        internal static object ProcessNTypeDefinition_NEW_TypeDefinition(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            return oCtx.CurrentParseNode.Children[1].Content(oCtx.Tokens, oCtx.Script);
        }

        /// <summary>
        /// With no NEW keyword, the whole node is the ty_def, so its full text is returned.
        /// </summary>
        internal static object ProcessNTypeDefinition_TypeDefinition(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            return oCtx.CurrentParseNode.Content(oCtx.Tokens, oCtx.Script);
        }

        /// <summary>
        /// Only a name is read, from child 1; the rule ends at the identifier, so TypeDefintion is
        /// left unset.
        /// </summary>
        internal static object ProcessIncompleteTypeD_Identifier(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            List<ParseNode> lUnknownRuleParseRoot = oCtx.CurrentParseNode.Children;

            return new CodeBlockType
            {
                Identifier = new DeclarationIdentifier() { Name = lUnknownRuleParseRoot[1].Content(oCtx.Tokens, oCtx.Script) },
                Parent = ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram,
            };
        }

        /// <summary>
        /// For TYPE BODY owner.name, children 0 and 1 are the keywords, 2 is the owner, 3 the dot
        /// and 4 the name. The definition is read at fixed index 6, skipping child 5 just after the
        /// prefix. The matched rule must therefore have at least seven children, or the indexer
        /// throws.
        /// </summary>
        internal static object ProcessAdtBody_TYPE_BODY_Identifier_DOT_Identifier(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            List<ParseNode> lUnknownRuleParseRoot = oCtx.CurrentParseNode.Children;
            int lTypeBodyIndex = 6;

            return new CodeBlockType
            {
                Identifier = new DeclarationIdentifier() { Owner = lUnknownRuleParseRoot[2].Content(oCtx.Tokens, oCtx.Script), Name = lUnknownRuleParseRoot[4].Content(oCtx.Tokens, oCtx.Script) },
                TypeDefintion = lUnknownRuleParseRoot[lTypeBodyIndex].Content(oCtx.Tokens, oCtx.Script),
                Parent = ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram,
            };
        }

        /// <summary>
        /// Without the owner and dot, the prefix ends at child 2 instead of child 4. The definition
        /// index drops by two, from 6 to 4, which keeps the same one-child gap: child 3 is skipped
        /// and child 4 is read.
        /// </summary>
        internal static object ProcessAdtBody_TYPE_BODY_Identifier(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            List<ParseNode> lUnknownRuleParseRoot = oCtx.CurrentParseNode.Children;

            int lTypeBodyIndex = 4;
            return new CodeBlockType
            {
                Identifier = new DeclarationIdentifier() { Name = lUnknownRuleParseRoot[2].Content(oCtx.Tokens, oCtx.Script) },
                TypeDefintion = lUnknownRuleParseRoot[lTypeBodyIndex].Content(oCtx.Tokens, oCtx.Script),
                Parent = ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram,
            };
        }

        /// <summary>
        /// Header with owner: the owner is at child 1 and the name at child 3. Unlike the TYPE
        /// owner.name processor above, the definition is the raw text of whatever child comes last,
        /// and ProcessSubtreeRules is not run on it.
        /// </summary>
        internal static object ProcessAdtTypeHeader_TYPE_BODY_Identifier_DOT_Identifier(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            List<ParseNode> lUnknownRuleParseRoot = oCtx.CurrentParseNode.Children;
            return new CodeBlockType
            {
                Identifier = new DeclarationIdentifier() { Owner = lUnknownRuleParseRoot[1].Content(oCtx.Tokens, oCtx.Script), Name = lUnknownRuleParseRoot[3].Content(oCtx.Tokens, oCtx.Script) },
                TypeDefintion = lUnknownRuleParseRoot[lUnknownRuleParseRoot.Count - 1].Content(oCtx.Tokens, oCtx.Script),
                Parent = ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram,
            };
        }

        /// <summary>
        /// Undotted header: the name is at child 1 and the definition is the text of the last
        /// child. If the node had exactly the two listed children, the last child would be the name
        /// itself.
        /// </summary>
        internal static object ProcessAdtTypeHeader_TYPE_BODY_Identifier(OracleMbEarleyParserMultiContext oCtx, int ruleMatchPosition)
        {
            List<ParseNode> lUnknownRuleParseRoot = oCtx.CurrentParseNode.Children;
            return new CodeBlockType
            {
                Identifier = new DeclarationIdentifier() { Name = lUnknownRuleParseRoot[1].Content(oCtx.Tokens, oCtx.Script) },
                TypeDefintion = lUnknownRuleParseRoot[lUnknownRuleParseRoot.Count - 1].Content(oCtx.Tokens, oCtx.Script),
                Parent = ((LsRuleProcessorContext)oCtx).ParseInfo.CurrentBlockSubprogram,
            };
        }
    }
}
