/*
 * Parses one SQL or PL/SQL statement with an Earley parser and, when parsing fails, retries it up
 * to five times, each time first inserting placeholder tokens into the parser's token list that
 * suit the grammar context of the error. A successful parse keeps the parse tree and runs the rule
 * processors over it from the root. Later, public queries turn a text position or a line and
 * column into scope, alias, grammar-element, statement-context or code-block answers. These
 * queries need ParseStatement to have run first, because they read ParseStatementContext and the
 * parse results. The scope hierarchies, the per-scope alias lists and the line table are built
 * lazily, once, on first use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using OracleInternal.SqlAndPlsqlParser;
using OracleInternal.SqlAndPlsqlParser.Earley;
using OracleInternal.SqlAndPlsqlParser.RuleProcessors;

namespace OracleInternal.StatementsInfo
{
    /// <summary>
    /// Holds the parse results and the recovery state for one statement. Its alias, scope and
    /// code-block lists start empty. Apart from the two global scopes added in ParseStatement, this
    /// class only reads them.
    /// </summary>
    public class ParseContext
    {
        /// <summary>
        /// Recovery handler for one statement context. It may insert tokens into the helper's token
        /// list, and returns true when it treats the error as handled, so that HandleError can
        /// abort the parse and ask for a retry.
        /// </summary>
        private delegate bool ErrorContextFollowup(ParseErrorType errorType, EarleyParsingHelper h, ParseContext pc);
        internal delegate void ParseNodeRuleHandler(int ruleIdx, ParseNode pn, EarleyParsingHelper h);

        /// <summary>
        /// Column and table aliases are grouped together per query scope by
        /// BuildScopesAliasedItemsLists, keyed on where each alias range starts.
        /// </summary>
        public List<AliasedItem> ColumnAliases { get; }
        public List<AliasedItem> TableAliases { get; }

        /// <summary>
        /// Kept apart from TableAliases because these are grouped by DML scopes rather than query
        /// scopes, in BuildScopesDmlItemsLists.
        /// </summary>
        public List<AliasedItem> DmlTableAliases { get; }

        /// <summary>
        /// Top-level code block items. GetCodeBlockItems searches them in list order and uses the
        /// first one whose range holds the position.
        /// </summary>
        public List<CodeBlockItem> CodeBlockItems { get; }

        /// <summary>
        /// Flat list of query scopes. Index 0 starts as the global scope over the whole text, and
        /// building the hierarchy sorts this list in place.
        /// </summary>
        public List<StatementScope> QueryScopes { get; }

        /// <summary>
        /// Built on first read and cached. Scopes added to QueryScopes after that read are not part
        /// of the cached tree.
        /// </summary>
        public StatementScope QueryScopesHierarchy
        {
            get
            {
                if (_queryScopesHierarchy == null)
                {
                    BuildScopesHierarchy(QueryScopes, out _queryScopesHierarchy);
                }
                return _queryScopesHierarchy;
            }
        }

        /// <summary>
        /// Flat list of DML scopes, seeded with a global scope in the same way as QueryScopes.
        /// </summary>
        public List<StatementScope> DmlScopes { get; }

        /// <summary>
        /// Same lazy, build-once caching as QueryScopesHierarchy, but over DmlScopes.
        /// </summary>
        public StatementScope DmlScopesHierarchy
        {
            get
            {
                if (_dmlScopesHierarchy == null)
                {
                    BuildScopesHierarchy(DmlScopes, out _dmlScopesHierarchy);
                }
                return _dmlScopesHierarchy;
            }
        }

        /// <summary>
        /// Created once in the constructor and refilled by ExtractErrorInfo on each parse error.
        /// Only the first error fills the snippet, contexts and expected tokens.
        /// </summary>
        public ParseErrorInfo ErrorInfo { get; }

        /// <summary>
        /// Set to false by the first parse error and never set back, so a statement that recovered
        /// after retries still reports false.
        /// </summary>
        public bool Success { get; internal set; } = true;

        /// <summary>
        /// Null until an attempt builds a tree. Position queries such as
        /// GetStatementsElementContext return null or unknown results while it is null.
        /// </summary>
        internal ParseNode ParseTree
        {
            get { return _parseTree; }
            set
            {
                _parseTree = value;
            }
        }

        internal CodeBlockSubprogram CurrentBlockSubprogram { get; set; }
        internal CodeBlockParameter CurrentBlockParameter { get; set; }

        internal AliasedItem CurrentDmlTableExpression { get; set; }

        /// <summary>
        /// Set by ParseStatement. Error handling, line mapping and the scope queries all read the
        /// script text, tokens and grammar from it.
        /// </summary>
        internal StatementParseContext ParseStatementContext { get; set; }

        /// <summary>
        /// Maps the statement context in which a parse error happened to the handler that tries to
        /// repair the token list for that context.
        /// </summary>
        private static Dictionary<StatementContext, ErrorContextFollowup> _sErrorContextFollowupTable;
        /// <summary>
        /// Upper bound on the number of parse errors handled, and so on the number of parse
        /// attempts, because HandleError increments _recoveryParseCount once per error.
        /// </summary>
        private const int c_RecoveryRetries = 5;

        private LsRuleProcessorContext _ruleProcessorContext;
        /// <summary>
        /// Counts handled parse errors across attempts. The value 0 marks the first error, for
        /// which full error information is gathered.
        /// </summary>
        private int _recoveryParseCount = 0;

        /// <summary>
        /// Line table for the script text, built on the first line and column conversion and reused
        /// afterwards.
        /// </summary>
        private List<LineInfo> _textLines;
        /// <summary>
        /// Guards the one-time sorting of aliases into scopes, so repeated queries do not add the
        /// same alias twice.
        /// </summary>
        private bool _scopesItemListsBuilt;
        private bool _scopesDmlItemListsBuilt;

        /// <summary>
        /// Content of placeholder identifier tokens that recovery inserts where the grammar expects
        /// a name or operand.
        /// </summary>
        internal const string s_errorInsertIdentifier = "_aux_";
        public const string s_unknownIdentifier = "???";

        /// <summary>
        /// Caches for the lazily built scope trees. A null value means the tree has not been built
        /// yet.
        /// </summary>
        private StatementScope _queryScopesHierarchy;
        private StatementScope _dmlScopesHierarchy;

        private ParseNode _parseTree;

        /// <summary>
        /// Registers recovery handlers for nine statement contexts. A context with no entry falls
        /// back to the semicolon follow-up for end-of-text errors, or fails.
        /// </summary>
        static ParseContext()
        {
            _sErrorContextFollowupTable = new Dictionary<StatementContext, ErrorContextFollowup>();
            _sErrorContextFollowupTable.Add(StatementContext.for_update_clause, ForUpdateClauseErrorContextFollowup);
            _sErrorContextFollowupTable.Add(StatementContext.from_clause, FromClauseErrorContextFollowup);
            _sErrorContextFollowupTable.Add(StatementContext.group_by_clause, GroupByClauseErrorContextFollowup);
            _sErrorContextFollowupTable.Add(StatementContext.having_clause, HavingClauseErrorContextFollowup);
            _sErrorContextFollowupTable.Add(StatementContext.into_list, IntoListErrorContextFollowup);
            _sErrorContextFollowupTable.Add(StatementContext.order_by_clause, OrderByClauseErrorContextFollowup);
            _sErrorContextFollowupTable.Add(StatementContext.select_list, SelectListErrorContextFollowup);
            _sErrorContextFollowupTable.Add(StatementContext.where_clause, WhereClauseClauseErrorContextFollowup);
            _sErrorContextFollowupTable.Add(StatementContext.select_clause, SelectClauseClauseErrorContextFollowup);
        }

        /// <summary>
        /// Creates empty result lists. The ErrorInfo object gets a back reference to this context.
        /// </summary>
        internal ParseContext(LsRuleProcessorContext rpCtx)
        {
            _ruleProcessorContext = rpCtx;

            ColumnAliases = new List<AliasedItem>();
            TableAliases = new List<AliasedItem>();
            DmlTableAliases = new List<AliasedItem>();
            QueryScopes = new List<StatementScope>();
            DmlScopes = new List<StatementScope>();
            CodeBlockItems = new List<CodeBlockItem>();

            ErrorInfo = new ParseErrorInfo(this);
        }

        /// <summary>
        /// Entry point for parsing. It must be called before any query, and only once per instance,
        /// because it adds global scopes and the recovery count is never reset.
        /// </summary>
        internal void ParseStatement(StatementParseContext spc)
        {
            ParseStatementContext = spc;

            // Global scopes cover the whole text [0, Length), so every valid position has at least
            // one enclosing scope.
            QueryScopes.Add((StatementScope)new QueryScope()
            {
                Start = 0,
                End = ParseStatementContext.ScriptText.Length,
                QueryScopeType = QueryScopeType.Global
            });
            DmlScopes.Add((StatementScope)new DmlScope()
            {
                Start = 0,
                End = ParseStatementContext.ScriptText.Length,
                DmlScopeType = DmlScopeType.Global
            });


            // Each pass builds a new parser helper. A pass that ends in a recoverable
            // ParserException loops again until five errors have been handled.
            while (_recoveryParseCount < c_RecoveryRetries)
            {
                try
                {
                    ParseStatementInternal();
                }
                catch (ParserException pe)
                {
                    // Only the two errors that HandleError throws after a successful follow-up (a
                    // scan error or end of text) lead to a retry. Any other parser error stops
                    // parsing.
                    if (pe.Error != ParserExceptionError.NoParseFollowUp &&
                        pe.Error != ParserExceptionError.StatementsAreIncomplete)
                    {
                        break;
                    }
                    // else we continue with looping
                    continue;
                }
                catch (Exception e)
                {
                    // Includes the plain Exception that HandleError throws when no follow-up
                    // handled the error, so parsing simply stops with Success false and ErrorInfo
                    // filled.
                    break;
                }

                // Reached when an attempt finishes without throwing, which ends the retry loop.
                break;
            }
        }

        /// <summary>
        /// Runs one full attempt: parse, completeness check, tree build, then the rule processors.
        /// Errors reach HandleError through the helper's ParseError event, and its exceptions leave
        /// through Parse or CheckStatementComplete.
        /// </summary>
        private void ParseStatementInternal()
        {
            // Built from ParseStatementContext.LexerTokens. The recovery handlers later insert
            // tokens into this helper's m_vLexerTokens.
            EarleyParsingHelper h = new EarleyParsingHelper(ParseStatementContext.ScriptText, ParseStatementContext.LexerTokens, ParseStatementContext.Grammar);
            try
            {
                _ruleProcessorContext.Script = h.m_vScriptText;
                // Subscribed for this attempt only. The finally block removes the handler so that
                // a helper from an earlier attempt cannot call back into this context.
                h.ParseError += HandleError;

                h.Parse();
                // Raises an end-of-text error through HandleError when the input ended before the
                // statement was complete.
                h.CheckStatementComplete();

                // Rule processors run only when a tree was built. A null tree leaves ParseTree
                // unchanged and ends the attempt without an error.
                var pt = h.BuildParseTree();
                if (pt != null)
                {
                    ParseTree = pt;

                    _ruleProcessorContext.Tokens = h.m_vLexerTokens;
                    // The rule processors start at CurrentParseNode, so it is set to the root here
                    // before RunRuleProcessors.
                    _ruleProcessorContext.RootParseNode = _ruleProcessorContext.CurrentParseNode = pt;
                    RunRuleProcessors();
                }
            }
            finally
            {
                h.ParseError -= HandleError;
                h = null;
            }
        }

        /// <summary>
        /// Called by the parser on each error. It records the error, tries a context-specific
        /// repair, and then throws to abort the current attempt so ParseStatement can retry.
        /// </summary>
        internal void HandleError(ParseErrorType errorType, EarleyParsingHelper h)
        {
            // Post-increment passes 0 for the first error, which makes ExtractErrorInfo gather
            // full details only once, while later errors only update the type and index.
            ExtractErrorInfo(errorType, h, _recoveryParseCount++);

            // No handler accepted the error, so a plain Exception ends the retry loop in
            // ParseStatement.
            if (!ErrorFollowup(errorType, h))
            {
                throw new Exception("No error follow-up handler");
            }
            else
            {
                // ErrorType was just set to errorType. Other error types fall through without
                // throwing, and the parser continues from the event.
                switch (ErrorInfo.ErrorType)
                {
                    case ParseErrorType.Scan:
                        throw new ParserException(ParserExceptionType.Parser, ParserExceptionError.NoParseFollowUp,
                            ErrorInfo.ErrorText);
                    case ParseErrorType.EndOfText:
                        throw new ParserException(ParserExceptionType.Parser, ParserExceptionError.StatementsAreIncomplete, ErrorInfo.ErrorText);
                }
            }
        }

        /// <summary>
        /// Fills ErrorInfo for a parse error. errorCount above 0 limits the update to the type and
        /// current index, so ErrorText and context details keep describing the first error.
        /// </summary>
        private void ExtractErrorInfo(ParseErrorType errorType, EarleyParsingHelper h, int errorCount = 0)
        {
            Success = false;

            ErrorInfo.ErrorType = errorType;

            // At end of text the input position is one past the last token, so the error is pinned
            // on the last real token.
            if (errorType == ParseErrorType.EndOfText)
                ErrorInfo.CurrentErrorIndex = h.m_vInputPosition - 1;
            else
                ErrorInfo.CurrentErrorIndex = h.m_vInputPosition;

            if (errorCount > 0)
            {
                return;
            }

            // The context stack is taken at the first error. ErrorFollowup reuses its top for the
            // first recovery and recomputes it for later ones.
            ErrorInfo.StatementContexts = h.GetStatementContexts(ParseStatementContext.ContextsSymbols, errorType == ParseErrorType.Scan);
            ErrorInfo.StatementContext = ErrorInfo.StatementContexts.Count ==0
                ? StatementContext.unknown
                : ErrorInfo.StatementContexts.Peek();

            // Snippet window in token indexes: from 20 tokens before the error to 40 tokens after
            // that start, clamped to the token list. For example, error token 25 of 30 gives
            // tokens 5 to 29.
            int pos1 = h.m_vInputPosition - 20;

            if (pos1 < 0)
                pos1 = 0;

            int pos2 = h.m_vInputPosition;

            if (errorType == ParseErrorType.EndOfText)
                pos2--;

            int c = h.m_vLexerTokens.Count;
            // pos3 is clamped to the last token index, so a window near the end of a short token
            // list does not run past it.
            int pos3 = pos1 + 40;
            if (pos3 >= c)
                pos3 = c - 1;

            // Token indexes become character offsets into the script. pos2 becomes the error
            // token's offset relative to the snippet start, which is the caret column.
            pos1 = h.m_vLexerTokens[pos1].m_vBegin;
            pos3 = h.m_vLexerTokens[pos3].m_vEnd;
            pos2 = h.m_vLexerTokens[pos2].m_vBegin - pos1;
            string txt = h.m_vScriptText.Substring(pos1, pos3 - pos1);
            StringBuilder sb = new StringBuilder();

            // Builds a marker string as long as the snippet. Whitespace and control characters are
            // copied and all other characters become spaces, so tabs and line breaks line up with
            // the text above.
            for (int i = 0; i < pos2; i++)
            {
                char ch = txt[i];
                if (char.IsControl(ch) || char.IsWhiteSpace(ch))
                    sb.Append(ch);
                else
                    sb.Append(' ');
            }
            // Caret marks the start of the error token. Because the marker keeps every '\n' of the
            // snippet in place, both strings split into the same number of lines.
            sb.Append('^');
            for (int i = pos2 + 1; i < txt.Length; i++)
            {
                char ch = txt[i];
                if (char.IsControl(ch) || char.IsWhiteSpace(ch))
                    sb.Append(ch);
                else
                    sb.Append(' ');
            }
            string result = sb.ToString();
            sb.Clear();
            // Each snippet line is followed by its marker line, so the caret appears directly
            // under the offending token on the right line. The whole block is framed by ">>>"
            // lines.
            char[] delim = new char[] { '\n' };
            string[] txtts = txt.Split(delim);
            string[] resultt = result.Split(delim);

            // Opening frame line. The matching closing line is appended after the interleaved text
            // and marker lines.
            sb.Append(">>>\n");
            for (int i = 0; i < txtts.Length; i++)
            {
                sb.Append(txtts[i]);
                sb.Append('\n');
                sb.Append(resultt[i]);
                sb.Append('\n');
            }
            sb.Append(">>>\n");
            // Expected-token ids are taken only for scan and end-of-text errors and are turned
            // into grammar symbol names for ErrorInfo.FollowupTokens.
            int[] tlist = null;
            switch (errorType)
            {
                case ParseErrorType.Scan:
                    tlist = h.GetExpectedTokens();
                    break;
                case ParseErrorType.EndOfText:
                    tlist = h.GetEndOfTextExpectedTokens();
                    break;
            }
            if (tlist != null)
            {
                List<string> followupTokens = new List<string>(tlist.Length);
                for (int i = 0; i < tlist.Length; i++)
                {
                    followupTokens.Add(h.m_vEarleyParserGrammar.m_vAllSymbols[tlist[i]]);
                }
                ErrorInfo.FollowupTokens = followupTokens;
            }
            // FirstErrorIndex is set only here, on the first error, while CurrentErrorIndex keeps
            // moving with later errors.
            ErrorInfo.FirstErrorIndex = ErrorInfo.CurrentErrorIndex;

            // The element at the first error and the one before it. Either is null when its index
            // falls outside the token list.
            ErrorInfo.CurrentStatementElement = GetStatementElement(ErrorInfo.FirstErrorIndex);
            ErrorInfo.PreviousStatementElement = GetStatementElement(ErrorInfo.FirstErrorIndex - 1);

            // Message text depends on the error kind. For a scan error the offending token content
            // and the snippet are passed to the format string.
            switch (errorType)
            {
                case ParseErrorType.Scan:
                    txt = String.Format(OracleScParserErrorStrings.GetErrorString(ParserExceptionError.NoParseFollowUp),
                        h.m_vActivePositionLexerToken.m_vContent, sb.ToString());
                    break;
                case ParseErrorType.EndOfText:
                    txt = String.Format("Statement is incomplete\n{0}", sb.ToString());
                    break;
            }
            ErrorInfo.ErrorText = txt;
        }

        /// <summary>
        /// Describes the lexer token at a token index as a StatementTerminal, or returns null for
        /// an index outside the list.
        /// </summary>
        private StatementElement GetStatementElement(int pos)
        {
            List<LexerToken> lts = ParseStatementContext.LexerTokens;

            if (pos < 0 || pos >= lts.Count)
            {
                return null;
            }

            LexerToken lt = lts[pos];
            // Resolves the token to its grammar symbol id. That id supplies both the symbol name
            // (for example "'FROM'" or "identifier") and the flags stored on the element.
            ParseStatementContext.Grammar.GetTokensInfo(lt, out int ltid, out bool t);
            return new StatementTerminal(ParseStatementContext.Grammar.m_vAllSymbols[ltid], lt.m_vContent, lt.m_vBegin, lt.m_vEnd,
                ParseStatementContext.Grammar.m_vSymbolsFlags[ltid], lt.m_vType);
        }

        /// <summary>
        /// Processes rules over the subtree at CurrentParseNode, which ParseStatementInternal sets
        /// to the tree root before this call.
        /// </summary>
        internal void RunRuleProcessors()
        {
            OracleMbEarleyRuleMultiProcessor.ProcessSubtreeRules(_ruleProcessorContext.CurrentParseNode, 0, -1, _ruleProcessorContext);
        }

        /// <summary>
        /// Picks a recovery action for an error. It returns true when the token list was repaired
        /// or the error was otherwise accepted, and false when HandleError should give up.
        /// </summary>
        private bool ErrorFollowup(ParseErrorType errorType, EarleyParsingHelper h)
        {
            // _recoveryParseCount has already been incremented, so 1 means the first error, whose
            // context ExtractErrorInfo stored. Later errors skip that work, so the context is read
            // again from the helper.
            StatementContext statementContext = _recoveryParseCount > 1
                    ? h.GetStatementContext(ParseStatementContext.ContextsSymbols, errorType == ParseErrorType.Scan)
                    : ErrorInfo.StatementContext;
            if (_sErrorContextFollowupTable.TryGetValue(statementContext, out ErrorContextFollowup f))
            {
                if (f(errorType, h, this))
                {
                    return true;
                }
            }
            // Fallback for incomplete input when no context handler applied: a ';' token is
            // appended, and true is returned even if that does not complete the statement.
            if (errorType == ParseErrorType.EndOfText)
            {
                SemicolonErrorFollowup(errorType, h);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts a zero-width IDENTIFIER token before token index pos, at the character offset
        /// where that token begins, or at the end of the text when pos is at or past the end.
        /// Keywords such as UPDATE, BY and FROM are inserted through this method too.
        /// </summary>
        private void InsertIdentifier(EarleyParsingHelper h, int pos, string str = s_errorInsertIdentifier)
        {
            // The placeholder sits at a real text offset but has no width, so its content does not
            // match the script text it points to.
            int position = pos >= h.m_vLexerTokens.Count ? h.m_vScriptText.Length : h.m_vLexerTokens[pos].m_vBegin;

            LexerToken lt = new LexerToken(h.m_vScriptText, position, position, Token.IDENTIFIER)
            {
                m_vContent = str
            };
            h.m_vLexerTokens.Insert(pos, lt);
        }

        /// <summary>
        /// Same placement rules as InsertIdentifier, but creates an OPERATION token for symbols
        /// such as "=" or ";".
        /// </summary>
        private void InsertOperation(EarleyParsingHelper h, int pos, string op)
        {
            int position = pos >= h.m_vLexerTokens.Count ? h.m_vScriptText.Length : h.m_vLexerTokens[pos].m_vBegin;

            LexerToken lt = new LexerToken(h.m_vScriptText, position, position, Token.OPERATION)
            {
                m_vContent = op
            };
            h.m_vLexerTokens.Insert(pos, lt);
        }

        /// <summary>
        /// Recovers a broken FOR UPDATE clause by adding the next expected piece after the element
        /// at the error. For example, text ending in "... FOR" gets "UPDATE"; if the next error is
        /// after that UPDATE, "OF" is added, and then an identifier and ';'.
        /// </summary>
        private static bool ForUpdateClauseErrorContextFollowup(ParseErrorType errorType, EarleyParsingHelper h, ParseContext pc)
        {
            var es = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex);
            var esp = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex - 1);
            switch (es.Symbol)
            {
                case "'FOR'":
                    {
                        // The insertion goes after the token at the input position, or at the end
                        // when the input position already equals the token count (an end-of-text
                        // error).
                        int pos1 = h.m_vInputPosition == h.m_vLexerTokens.Count ? h.m_vInputPosition : h.m_vInputPosition + 1;
                        pc.InsertIdentifier(h, pos1++, "UPDATE");
                    }
                    return true;
                case "'UPDATE'":
                    {
                        int pos1 = h.m_vInputPosition == h.m_vLexerTokens.Count ? h.m_vInputPosition : h.m_vInputPosition + 1;
                        pc.InsertIdentifier(h, pos1++, "OF");
                    }
                    return true;
                case "'OF'":
                case "','":
                case "'.'":
                    {
                        int pos1 = h.m_vInputPosition == h.m_vLexerTokens.Count ? h.m_vInputPosition : h.m_vInputPosition + 1;
                        pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        // After the last column name position a ';' is added too when the input
                        // ended, so the completed clause is also terminated.
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                // A ';' right after OF, ',' or '.' means a column name is missing, so a
                // placeholder goes before the ';' at the input position.
                case "';'":
                    {
                        string str = esp.Symbol;
                        switch (str)
                        {
                            case "'OF'":
                            case "','":
                            case "'.'":
                                {
                                    int pos1 = h.m_vInputPosition;
                                    pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                                }
                                return true;
                        }
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Supplies a placeholder table name after FROM, or after ',' or '.' in the table list, and
        /// at end of text also a closing ';'.
        /// </summary>
        private static bool FromClauseErrorContextFollowup(ParseErrorType errorType, EarleyParsingHelper h, ParseContext pc)
        {
            var es = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex);
            var esp = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex - 1);
            switch (es.Symbol)
            {
                case "'FROM'":
                    {
                        // Unlike the FOR UPDATE handler, this one also treats an input position
                        // past the token count as the end.
                        int pos1 = h.m_vInputPosition >= h.m_vLexerTokens.Count ? h.m_vInputPosition : h.m_vInputPosition + 1;
                        pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                case "','":
                case "'.'":
                    {
                        int pos1 = h.m_vInputPosition >= h.m_vLexerTokens.Count ? h.m_vInputPosition : h.m_vInputPosition + 1;
                        pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Completes GROUP BY: GROUP gets a BY, and BY, ',' or '.' get a placeholder expression,
        /// with a ';' when the input ended.
        /// </summary>
        private static bool GroupByClauseErrorContextFollowup(ParseErrorType errorType, EarleyParsingHelper h, ParseContext pc)
        {
            var es = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex);
            var esp = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex - 1);
            switch (es.Symbol)
            {
                // An input position at or past the end means insertion at the end of the token
                // list. Otherwise the insertion goes after the token at the input position.
                case "'GROUP'":
                    {
                        int pos1 = h.m_vInputPosition >= h.m_vLexerTokens.Count ? h.m_vInputPosition : h.m_vInputPosition + 1;
                        pc.InsertIdentifier(h, pos1++, "BY");
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                case "'BY'":
                case "','":
                case "'.'":
                    {
                        int pos1 = h.m_vInputPosition >= h.m_vLexerTokens.Count ? h.m_vInputPosition : h.m_vInputPosition + 1;
                        pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                // A ';' directly after ',' or '.' means an expression is missing before the ';',
                // so a placeholder is inserted at the input position, just before the ';'.
                case "';'":
                    if (esp != null)
                    {
                        switch (esp.Symbol)
                        {
                            case "'.'":
                            case "','":
                                {
                                    int pos1 = h.m_vInputPosition;
                                    pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                                }
                                return true;
                        }
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Makes a HAVING condition whole by inserting placeholder operands and an "=" where they
        /// are missing, and a ';' when the input ended.
        /// </summary>
        private static bool HavingClauseErrorContextFollowup(ParseErrorType errorType, EarleyParsingHelper h, ParseContext pc)
        {
            var es = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex);
            var esp = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex - 1);
            switch (es.Symbol)
            {
                // A bare HAVING gets a full "_aux_ = _aux_" condition after it. For example "...
                // HAVING" at end of text becomes "... HAVING _aux_ = _aux_ ;".
                case "'HAVING'":
                    {
                        int pos1 = h.m_vInputPosition >= h.m_vLexerTokens.Count ? h.m_vInputPosition : h.m_vInputPosition + 1;
                        pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        pc.InsertOperation(h, pos1++, "=");
                        pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                // A comparison operator with no right operand gets a placeholder at the input
                // position. At end of text that is after the operator.
                case "'='":
                case "'>'":
                case "'<'":
                    {
                        int pos1 = h.m_vInputPosition;
                        pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                // An identifier directly after HAVING (or with nothing before it) is turned into
                // "x = _aux_". Otherwise only the ';' at end of text is added, and the error is
                // still reported as handled.
                case "identifier":
                    {
                        int pos1 = h.m_vInputPosition;
                        if (esp == null || esp.Symbol == "'HAVING'")
                        {
                            pc.InsertOperation(h, pos1++, "=");
                            pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        }
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                // Any non-reserved identifier token is treated like the identifier case above.
                // Other tokens are not handled here.
                default:
                    if (es.ElementType == StatementElementType.Terminal)
                    {
                        StatementTerminal sts = (StatementTerminal)es;
                        if (sts.TerminalType == TerminalType.Identifier && !sts.IsReservedWord)
                        {
                            int pos1 = h.m_vInputPosition;
                            if (esp == null || esp.Symbol == "'HAVING'")
                            {
                                pc.InsertOperation(h, pos1++, "=");
                                pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                            }
                            if (errorType == ParseErrorType.EndOfText)
                            {
                                pc.InsertOperation(h, pos1++, ";");
                            }
                            return true;
                        }
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// A missing target after INTO, ',' or '.' gets a placeholder, inserted after the token at
        /// the input position or at the end of the list.
        /// </summary>
        private static bool IntoListErrorContextFollowup(ParseErrorType errorType, EarleyParsingHelper h, ParseContext pc)
        {
            var es = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex);
            var esp = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex - 1);
            switch (es.Symbol)
            {
                case "'INTO'":
                case "','":
                case "'.'":
                    {
                        // Steps past the token at the input position only when one exists, so an
                        // end-of-text error inserts at the end.
                        int pos1 = h.m_vInputPosition;
                        if (h.m_vLexerTokens.Count > pos1)
                        {
                            pos1++;
                        }
                        pc.InsertIdentifier(h, pos1, s_errorInsertIdentifier);

                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same recovery as GROUP BY, extended to ORDER and ORDER SIBLINGS, which both get a BY
        /// inserted.
        /// </summary>
        private static bool OrderByClauseErrorContextFollowup(ParseErrorType errorType, EarleyParsingHelper h, ParseContext pc)
        {
            var es = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex);
            var esp = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex - 1);
            switch (es.Symbol)
            {
                // ORDER and SIBLINGS both still need BY, which goes after the token at the input
                // position, with a ';' added at end of text.
                case "'ORDER'":
                case "'SIBLINGS'":
                    {
                        int pos1 = h.m_vInputPosition >= h.m_vLexerTokens.Count ? h.m_vInputPosition : h.m_vInputPosition + 1;
                        pc.InsertIdentifier(h, pos1++, "BY");
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                case "'BY'":
                case "','":
                case "'.'":
                    {
                        int pos1 = h.m_vInputPosition >= h.m_vLexerTokens.Count ? h.m_vInputPosition : h.m_vInputPosition + 1;
                        pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                case "';'":
                    if (esp != null)
                    {
                        switch (esp.Symbol)
                        {
                            case "'.'":
                            case "','":
                                {
                                    int pos1 = h.m_vInputPosition;
                                    pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                                }
                                return true;
                        }
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Repairs a select list: a missing column after SELECT, '.' or ',' gets a placeholder, and
        /// an identifier or ';' where the list should end gets a FROM inserted before it.
        /// </summary>
        private static bool SelectListErrorContextFollowup(ParseErrorType errorType, EarleyParsingHelper h, ParseContext pc)
        {
            var es = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex);
            var esp = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex - 1);
            switch (es.Symbol)
            {
                // "SELECT" or "t." with nothing usable after it gets a placeholder name after the
                // token at the input position.
                case "'SELECT'":
                case "'.'":
                    {
                        int pos1 = h.m_vInputPosition;
                        if (h.m_vLexerTokens.Count > pos1)
                        {
                            pos1++;
                        }
                        pc.InsertIdentifier(h, pos1, s_errorInsertIdentifier);
                    }
                    return true;
                // When the ',' follows a '.', the insertion point moves back one token before the
                // usual step past the input position.
                case "','":
                    {
                        int pos1 = h.m_vInputPosition;
                        if (esp != null && esp.Symbol == "'.'")
                        {
                            pos1--;
                        }
                        if (h.m_vLexerTokens.Count > pos1)
                        {
                            pos1++;
                        }
                        pc.InsertIdentifier(h, pos1, s_errorInsertIdentifier);
                    }
                    return true;
                // An identifier or ';' at the error position means the select list ended without
                // FROM, so FROM is inserted before that token.
                case "identifier":
                case "';'":
                    {
                        int pos1 = h.m_vInputPosition;
                        pc.InsertIdentifier(h, pos1, "FROM");
                    }
                    return true;
                default:
                    if (es.ElementType == StatementElementType.Terminal)
                    {
                        StatementTerminal sts = (StatementTerminal)es;
                        if (sts.TerminalType == TerminalType.Identifier && !sts.IsReservedWord)
                        {
                            int pos1 = h.m_vInputPosition;
                            pc.InsertIdentifier(h, pos1, "FROM");
                            return true;
                        }
                    }
                    break;
            }

            // Last resort for a dangling "x." before an unexpected token: a placeholder member
            // name is inserted at the input position.
            if (esp != null && esp.Symbol == "'.'")
            {
                int pos1 = h.m_vInputPosition;
                pc.InsertIdentifier(h, pos1, s_errorInsertIdentifier);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only a bare SELECT is repaired here, by adding a placeholder after the token at the
        /// input position.
        /// </summary>
        private static bool SelectClauseClauseErrorContextFollowup(ParseErrorType errorType, EarleyParsingHelper h, ParseContext pc)
        {
            var es = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex);
            var esp = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex - 1);
            switch (es.Symbol)
            {
                case "'SELECT'":
                    {
                        int pos1 = h.m_vInputPosition;
                        if (h.m_vLexerTokens.Count > pos1)
                        {
                            pos1++;
                        }
                        pc.InsertIdentifier(h, pos1, s_errorInsertIdentifier);
                    }
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a usable WHERE condition from partial input by inserting placeholder operands,
        /// "=" and ';' according to the error element and the one or two elements before it.
        /// </summary>
        private static bool WhereClauseClauseErrorContextFollowup(ParseErrorType errorType, EarleyParsingHelper h, ParseContext pc)
        {
            var es = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex);
            var esp = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex - 1);
            switch (es.Symbol)
            {
                // WHERE followed by a comparison operator or LIKE lacks only its left operand,
                // which goes right after WHERE at the error index plus one.
                case "'WHERE'":
                    {
                        // p is a token index one past the error element, used to check whether an
                        // operator follows WHERE.
                        var p = pc.ErrorInfo.CurrentErrorIndex + 1;
                        StatementElement e = pc.GetStatementElement(p);
                        if (e != null)
                        {
                            switch (e.Symbol)
                            {
                                case "'='":
                                case "'>'":
                                case "'<'":
                                case "'LIKE'":  
                                    pc.InsertIdentifier(h, p++, s_errorInsertIdentifier);
                                    return true;
                            }
                        }

                        // Otherwise a whole "_aux_ = _aux_" condition follows WHERE, ended with
                        // ';' at end of text.
                        p = h.m_vInputPosition >= h.m_vLexerTokens.Count ? h.m_vInputPosition : h.m_vInputPosition + 1;
                        pc.InsertIdentifier(h, p++, s_errorInsertIdentifier);
                        pc.InsertOperation(h, p++, "=");
                        pc.InsertIdentifier(h, p++, s_errorInsertIdentifier);
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, p++, ";");
                        }
                    }
                    return true;
                // An identifier directly after WHERE, or with nothing before it, becomes "x =
                // _aux_". Later identifiers only get the ';' at end of text.
                case "identifier":
                    {
                        int pos1 = h.m_vInputPosition;
                        if (esp == null || esp.Symbol == "'WHERE'")
                        {
                            pc.InsertOperation(h, pos1++, "=");
                            pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        }
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                // A dangling "t." gets a member placeholder. If the element two back is WHERE, as
                // in "WHERE t.", "= _aux_" is also added to complete the condition.
                case "'.'":
                    {
                        int pos1 = h.m_vInputPosition;
                        pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        StatementElement esp2 = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex - 2);
                        if (esp2 != null && esp2.Symbol == "'WHERE'")
                        {
                            pc.InsertOperation(h, pos1++, "=");
                            pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        }
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                // A comparison with no right-hand side gets a placeholder operand at the input
                // position.
                case "'='":
                case "'>'":
                case "'<'":
                case "'LIKE'":
                    {
                        int pos1 = h.m_vInputPosition;
                        pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                        if (errorType == ParseErrorType.EndOfText)
                        {
                            pc.InsertOperation(h, pos1++, ";");
                        }
                    }
                    return true;
                default:
                    if (es.ElementType == StatementElementType.Terminal)
                    {
                        StatementTerminal sts = (StatementTerminal)es;
                        if (sts.TerminalType == TerminalType.Identifier && !sts.IsReservedWord)
                        {
                            int pos1 = h.m_vInputPosition;
                            if (esp == null || esp.Symbol == "'WHERE'")
                            {
                                pc.InsertOperation(h, pos1++, "=");
                                pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                            }
                            if (errorType == ParseErrorType.EndOfText)
                            {
                                pc.InsertOperation(h, pos1++, ";");
                            }
                            return true;
                        }
                    }
                    // When the error element itself was not handled, the previous element decides.
                    // After an identifier or a non-reserved name, "= _aux_" is inserted. After an
                    // operator, only an operand is inserted.
                    if (esp != null)
                    {
                        switch (esp.Symbol)
                        {
                            case "identifier":
                                {
                                    int pos1 = h.m_vInputPosition;
                                    pc.InsertOperation(h, pos1++, "=");
                                    pc.InsertIdentifier(h, pos1);
                                }
                                return true;
                            // After a '.', "_aux_ =" is added first only when WHERE sits three
                            // elements back, and then an identifier placeholder.
                            case "'.'":
                                {
                                    int pos1 = h.m_vInputPosition;
                                    StatementElement esp3 = pc.GetStatementElement(pc.ErrorInfo.CurrentErrorIndex - 3);
                                    if (esp3 != null && esp3.Symbol == "'WHERE'")
                                    {
                                        pc.InsertIdentifier(h, pos1++, s_errorInsertIdentifier);
                                        pc.InsertOperation(h, pos1++, "=");
                                    }
                                    pc.InsertIdentifier(h, pos1);
                                }
                                return true;
                            case "'='":
                            case "'>'":
                            case "'<'":
                                {
                                    int pos1 = h.m_vInputPosition;
                                    pc.InsertIdentifier(h, pos1);
                                }
                                return true;
                            default:
                                if (esp.ElementType == StatementElementType.Terminal)
                                {
                                    StatementTerminal sts = (StatementTerminal)esp;
                                    if (sts.TerminalType == TerminalType.Identifier && !sts.IsReservedWord)
                                    {
                                        int pos1 = h.m_vInputPosition;
                                        pc.InsertOperation(h, pos1++, "=");
                                        pc.InsertIdentifier(h, pos1);
                                        return true;
                                    }
                                }
                                break;
                        }
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Appends ';' as a zero-width token at the very end of the text, after all existing
        /// tokens.
        /// </summary>
        private void SemicolonErrorFollowup(ParseErrorType errorType, EarleyParsingHelper h)
        {
            int position = h.m_vScriptText.Length;
            LexerToken lt = new LexerToken(h.m_vScriptText, position, position, Token.OPERATION)
            {
                m_vContent = ";"
            };
            h.m_vLexerTokens.Add(lt);
        }

        /// <summary>
        /// Returns the aliases of the innermost query scope that contains the position, filtered by
        /// object type, where Unknown returns all of them. Aliases of enclosing scopes are not
        /// included.
        /// </summary>
        public List<AliasedItem> GetInScopeAliasedItems(int position, ParsedObjectType type)
        {
            if (position < 0 || position >= ParseStatementContext.ScriptText.Length)
            {
                throw new Exception("Position is out statement text bounds");
            }
            List<AliasedItem> ls = new List<AliasedItem>();

            // Aliases are sorted into scopes once. Aliases added to the lists after the first call
            // are not picked up.
            if (!_scopesItemListsBuilt)
            {
                BuildScopesAliasedItemsLists();
            }

            // The loop body runs at most once, because s is set to null after the first pass. It
            // only guards against a missing or non-query scope.
            for(QueryScope s = GetActiveScope(position) as QueryScope; s != null; s = null )
            {
                if (s.AliasedItems != null)
                {
                    // ParsedObjectType.Unknown acts as "any type". Any other value keeps only
                    // aliases whose parsed object has exactly that type.
                    if (type == ParsedObjectType.Unknown)
                    {
                        ls.AddRange(s.AliasedItems);
                    }
                    else
                    {
                        foreach (AliasedItem als in s.AliasedItems)
                        {
                            if (als.ParsedObject.ParsedObjectType == type)
                            {
                                ls.Add(als);
                            }
                        }
                    }
                }

            }
            return ls;
        }

        /// <summary>
        /// Converts a zero-based line and column with GetPositionFromLineAndColumn, which throws
        /// for positions on line breaks.
        /// </summary>
        public List<AliasedItem> GetInScopeAliasedItems(int line, int column, ParsedObjectType type)
        {
            int pos = GetPositionFromLineAndColumn(line, column);
            return GetInScopeAliasedItems(pos, type);
        }

        /// <summary>
        /// DML counterpart of GetInScopeAliasedItems, using DmlTableAliases and the innermost
        /// DmlScope at the position.
        /// </summary>
        public List<AliasedItem> GetInScopeDmlItems(int position, ParsedObjectType type)
        {
            if (position < 0 || position >= ParseStatementContext.ScriptText.Length)
            {
                throw new Exception("Position is out statement text bounds");
            }
            List<AliasedItem> ls = new List<AliasedItem>();

            if (!_scopesDmlItemListsBuilt)
            {
                BuildScopesDmlItemsLists();
            }

            for (DmlScope s = GetDmlActiveScope(position) as DmlScope; s != null; s = null)
            {
                if (s.AliasedItems != null)
                {
                    if (type == ParsedObjectType.Unknown)
                    {
                        ls.AddRange(s.AliasedItems);
                    }
                    else
                    {
                        foreach (AliasedItem als in s.AliasedItems)
                        {
                            if (als.ParsedObject.ParsedObjectType == type)
                            {
                                ls.Add(als);
                            }
                        }
                    }
                }
            }
            return ls;
        }

        public List<AliasedItem> GetInScopeDmlItems(int line, int column, ParsedObjectType type)
        {
            int pos = GetPositionFromLineAndColumn(line, column);
            return GetInScopeDmlItems(pos, type);
        }



        /// <summary>
        /// Walks the parse tree from the root to the token under the position and returns the
        /// grammar elements on that path, with the deepest element on top of the stack. Returns
        /// null when there is no tree.
        /// </summary>
        public Stack<StatementElement> GetStatementsElementContext(int position)
        {
            ParseNode pn = ParseTree;
            if (pn == null)
            {
                return null;
            }
            Stack<StatementElement> s = new Stack<StatementElement>();

            // The range starts as the whole script and narrows to the exact token span of each
            // child chosen on the way down.
            int rangeBegin = 0;
            int rangeEnd = _ruleProcessorContext.Script.Length;

            if (position < rangeBegin || position >= rangeEnd)
            {
                throw new Exception("Position is out statement text bounds");
            }

            EarleyParserGrammarDefinition g = _ruleProcessorContext.Parser.EarleyGrammar;

            while (pn != null)
            {
                // A node can stand for a chain of rules, and each rule's head is pushed as a
                // nonterminal with the current range.
                if (pn.RulesUsed != null)
                {
                    foreach (int i in pn.RulesUsed)
                    {
                        ParserRuleTuple r = g.m_vRules[i];
                        s.Push(new StatementNonTerminal(g.m_vAllSymbols[r.Head], r.ToString(), rangeBegin, rangeEnd,
                            g.m_vSymbolsFlags[r.Head]));
                    }
                }
                int payloadIn = pn.PayloadIn;
                int payloadInSymbolFlags = g.m_vSymbolsFlags[payloadIn];
                // The low bit of the payload symbol's flags ends the walk. That node is pushed as
                // a terminal with its text and token type.
                if ((byte) (payloadInSymbolFlags & 1) != (byte) 0)
                {
                    s.Push(new StatementTerminal(g.m_vAllSymbols[payloadIn], pn.Content(_ruleProcessorContext.Tokens, _ruleProcessorContext.Script),
                        rangeBegin, rangeEnd, payloadInSymbolFlags, _ruleProcessorContext.Tokens[pn.From].m_vType));
                    break;
                }

                // Only a child whose token span holds the position is followed. Gaps between
                // tokens match no child.
                List<ParseNode> pns = pn.Children;
                pn = null;
                foreach (ParseNode pner in pns)
                {
                    rangeBegin = _ruleProcessorContext.Tokens[pner.From].m_vBegin;
                    if (position >= rangeBegin)
                    {
                        rangeEnd = _ruleProcessorContext.Tokens[pner.To - 1].m_vEnd;
                        if (position < rangeEnd)
                        {
                            // A single-token child whose first content character differs from the
                            // script text at its start is skipped, so the search moves on to the
                            // next child.
                            if (pner.From == pner.To - 1)
                            {
                                LexerToken lt = _ruleProcessorContext.Tokens[pner.From];
                                if (lt.m_vContent[0] != lt.m_vReferrencedText[lt.m_vBegin])
                                {
                                    continue;
                                }
                            }
                            pn = pner;
                            break;
                        }
                    }
                }
                // The position lies between tokens, so a "Whitespace or comment" pseudo-terminal
                // closes the stack.
                if (pn == null)
                {
                    s.Push(new StatementTerminal("Whitespace or comment", "", position, position + 1, 0, Token.UNKNOWN));
                    break;
                }
            }

            return s;
        }

        /// <summary>
        /// Line and column variant, with the same zero-based rules as GetPositionFromLineAndColumn.
        /// </summary>
        public Stack<StatementElement> GetStatementsElementContext(int line, int column)
        {
            int pos = GetPositionFromLineAndColumn(line, column);
            return GetStatementsElementContext(pos);
        }

        /// <summary>
        /// Returns the statement contexts (such as where_clause) that enclose the position,
        /// outermost at the bottom. Unlike the element walk, a node's range here also spans the
        /// whitespace around it.
        /// </summary>
        public Stack<StatementContext> GetStatementsContexts(int position)
        {

            int rangeBegin = 0;
            int rangeEnd = _ruleProcessorContext.Script.Length;

            if (position < rangeBegin || position >= rangeEnd)
            {
                throw new Exception("Position is out statement text bounds");
            }

            // With no parse tree the loop does not run, and the result is just unknown.
            ParseNode pn = ParseTree;
            Stack<StatementContext> s = new Stack<StatementContext>();

            EarleyParserGrammarDefinition g = _ruleProcessorContext.Parser.EarleyGrammar;
            Dictionary<int, StatementContext> scs = ParseStatementContext.ContextsSymbols;

            while (pn != null)
            {
                if (pn.RulesUsed != null)
                {
                    foreach (int i in pn.RulesUsed)
                    {
                        ParserRuleTuple r = g.m_vRules[i];
                        int headr = r.m_vHead;
                        // For a left- or right-recursive rule, when the position falls inside the
                        // recursive child, the head is not pushed here. The same context is pushed
                        // once when the walk reaches that child, which keeps list-like rules from
                        // stacking duplicates.
                        if (!r.IsUnary)
                        {
                            if (headr == r.m_vRhs[0])
                            {
                                ParseNode pn2 = pn.Children[0];
                                if (pn2.From == 0)
                                {
                                    rangeBegin = _ruleProcessorContext.Tokens[pn2.From].m_vBegin;
                                }
                                else
                                {
                                    rangeBegin = _ruleProcessorContext.Tokens[pn2.From - 1].m_vEnd;
                                }
                                rangeEnd = _ruleProcessorContext.Tokens[pn2.To].m_vBegin;
                                if (position >= rangeBegin && position < rangeEnd)
                                {
                                    continue;
                                }
                            }
                            else if (headr == r.m_vRhs[r.m_vRhs.Length - 1])
                            {
                                // For the last child, the range runs from the end of the token
                                // before it to the start of the next token, or to the last token's
                                // end when the child reaches the end of the list.
                                ParseNode pn2 = pn.Children[r.m_vRhs.Length - 1];
                                rangeBegin = _ruleProcessorContext.Tokens[pn2.From - 1].m_vEnd;
                                if (pn2.To == _ruleProcessorContext.Tokens.Count)
                                {
                                    rangeEnd = _ruleProcessorContext.Tokens[pn2.To - 1].m_vEnd;
                                }
                                else
                                {
                                    rangeEnd = _ruleProcessorContext.Tokens[pn2.To].m_vBegin;
                                }
                                if (position >= rangeBegin && position < rangeEnd)
                                {
                                    continue;
                                }
                            }
                        }
                        // Only rule heads registered in ContextsSymbols count as statement
                        // contexts. Other nonterminals are passed over.
                        if (scs.ContainsKey(headr))
                        {
                            s.Push(scs[headr]);
                        }
                    }
                }

                // A plain terminal node with no rule chain is a leaf, so the walk ends.
                bool b = g.IsTerminal(pn.PayloadIn) && pn.RulesUsed == null;
                if (b)
                {
                    break;
                }

                List<ParseNode> pns = pn.Children;
                pn = null;
                foreach (ParseNode pner in pns)
                {
                    b = g.IsTerminal(pner.PayloadIn) && pner.RulesUsed == null;
                    // Terminal children use their exact token bounds. Other children reach back to
                    // the end of the previous token and forward to the start of the next, so
                    // whitespace goes to the nonterminal around it.
                    if (b || pner.From == 0)
                    {
                        rangeBegin = _ruleProcessorContext.Tokens[pner.From].m_vBegin;
                    }
                    else
                    {
                        rangeBegin = _ruleProcessorContext.Tokens[pner.From - 1].m_vEnd;
                    }
                    if (position >= rangeBegin)
                    {
                        if (b || pner.To == _ruleProcessorContext.Tokens.Count)
                        {
                            rangeEnd = _ruleProcessorContext.Tokens[pner.To - 1].m_vEnd;
                        }
                        else
                        {
                            rangeEnd = _ruleProcessorContext.Tokens[pner.To].m_vBegin;
                        }
                        if (position < rangeEnd)
                        {
                            pn = pner;
                            break;
                        }
                    }
                }
            }
            // Guarantees a non-empty stack, so callers can always Peek.
            if (s.Count == 0)
            {
                s.Push(StatementContext.unknown);
            }
            return s;
        }

        public Stack<StatementContext> GetStatementsContexts(int line, int column)
        {
            int pos = GetPositionFromLineAndColumn(line, column);
            return GetStatementsContexts(pos);
        }

        /// <summary>
        /// Finds the first top-level code block item containing the position and returns the chain
        /// from its outermost parent down to the deepest nested item or parameter, with the deepest
        /// on top. Returns null when none contains it.
        /// </summary>
        public Stack<CodeBlockItem> GetCodeBlockItems(int position)
        {
            foreach(CodeBlockItem cbi in CodeBlockItems)
            {
                if (cbi.Range.Start <= position && position < cbi.Range.End)
                {
                    CodeBlockItem currItem = cbi;
                    // s gets the item first and its outermost ancestor last. Popping s into s2
                    // reverses this, so the ancestor ends up at the bottom and the found item on
                    // top.
                    Stack < CodeBlockItem > s = new Stack<CodeBlockItem>();
                    while (currItem != null)
                    {
                        s.Push(currItem);
                        currItem = currItem.Parent;
                    }
                    Stack<CodeBlockItem> s2 = new Stack<CodeBlockItem>();
                    while (s.Count != 0)
                    {
                        s2.Push(s.Pop());
                    }

                    // Descends through nested subprograms. In each step the first nested item
                    // holding the position is pushed and becomes the next level, if it is itself a
                    // subprogram.
                    CodeBlockSubprogram cbs = cbi as CodeBlockSubprogram;
                    while(cbs != null)
                    {
                        bool found = false;
                        if ((cbs.BlockItems?.Count ?? 0) != 0)
                        {
                            foreach (CodeBlockItem cib2 in cbs.BlockItems)
                            {
                                if (cib2.Range.Start <= position && position < cib2.Range.End)
                                {
                                    s2.Push(cib2);
                                    cbs = cib2 as CodeBlockSubprogram;
                                    found = true;
                                    break;
                                }
                            }
                        }
                        // Parameters of the current level are checked after its nested items. A
                        // matching parameter is pushed and ends the descent, because a parameter
                        // has nothing inside it.
                        if ((cbs?.Parameters?.Count ?? 0) != 0)
                        {
                            foreach (CodeBlockParameter cbp in cbs.Parameters)
                            {
                                if (cbp.Range.Start <= position && position < cbp.Range.End)
                                {
                                    s2.Push(cbp);
                                    found = false;
                                    break;
                                }
                            }
                        }
                        // The loop stops when nothing at this level held the position or a
                        // parameter was matched.
                        if (!found)
                        {
                            break;
                        }
                    }

                    return s2;
                }
            }
            return null;
        }

        public Stack<CodeBlockItem> GetCodeBlockItems(int line, int column)
        {
            int pos = GetPositionFromLineAndColumn(line, column);
            return GetCodeBlockItems(pos);
        }

        /// <summary>
        /// Maps a zero-based line and column to a text offset. The column must be inside the line's
        /// content, which excludes the line break, so line breaks and empty lines have no valid
        /// column.
        /// </summary>
        public int GetPositionFromLineAndColumn(int line, int column)
        {
            if (_textLines == null)
            {
                _textLines = GetTextLinesInfo(ParseStatementContext.ScriptText);
            }
            if (line < 0 || line >= _textLines.Count)
            {
                throw new Exception(
                    string.Format("Invalid line number. Must be a number between 0 and {0}, inclusive.",
                        _textLines.Count - 1));
            }
            LineInfo l = _textLines[line];
            if (column < 0 || column >= l.Length)
            {
                throw new Exception(
                    string.Format("Invalid column number. Must be a number between 0 and {0}, inclusive.",
                        l.Length - 1));
            }
            return l.Start + column;
        }

        /// <summary>
        /// Binary search over the sorted line starts. A position inside a line's content returns
        /// (line, column). A position on a line break returns negated search bounds instead.
        /// </summary>
        public (int lineNo, int columnNo) GetLineAndColumnFromPosition(int pos)
        {
            (int lineNo, int columnNo) r = (-1, -1);

            if (_textLines == null)
            {
                _textLines = GetTextLinesInfo(ParseStatementContext.ScriptText);
            }

            var linesCount = _textLines.Count;
            if (linesCount == 0)
            {
                throw new Exception("There are no lines in the text");
            }

            LineInfo l2 = _textLines[linesCount - 1];
            
            // The accepted range runs from the first line's start to the last line's content end.
            // A trailing line break after the last line's content is rejected.
            if (pos < _textLines[0].Start || pos >= l2.Start + l2.Length)
            {
                throw new Exception(
                    string.Format("Position must be between {0} and {1}, inclusive.", _textLines[0].Start,  l2.Start + l2.Length - 1));
            }

            // Trace for "ab\ncd" (lines {0,2} and {3,2}) at position 2, the '\n': mid 1 gives max
            // 0, then mid 0 gives min 1. The loop ends with min > max and returns (0, -1).
            int min = 0;
            int max = linesCount;
            int mid = min;
            while (min <= max)
            {
                mid = min + (max - min) / 2;
                LineInfo l = _textLines[mid];
                if (pos < l.Start)
                {
                    max = mid - 1;
                }
                else
                {
                    if (pos < l.Start + l.Length)
                    {
                        break;
                    }
                    else
                    {
                        min = mid + 1;
                    }
                }
            }
            // min <= max holds only when the loop stopped on a line containing the position. The
            // negative column of the other branch marks a line-break position.
            if (min <= max)
            {
                r = (mid, pos - _textLines[mid].Start);
            }
            else
            {
                r = (-max, -min);
            }

            return r; 
        }

        /// <summary>
        /// Self-check that round-trips every text offset through both conversions, skipping
        /// line-break positions (negative column). It throws at the first mismatch and returns -1
        /// when all pass.
        /// </summary>
        internal int TestLineColumnPosition()
        {
            for (int i = 0; i < ParseStatementContext.ScriptText.Length; i++)
            {
                (int line, int col) = GetLineAndColumnFromPosition(i);
                if (col >= 0 && i != GetPositionFromLineAndColumn(line, col ))
                {
                        throw new Exception(string.Format("TestLineColumnPosition failed at position {0}", i));
                }
            }
            return -1;
        }

        /// <summary>
        /// Sorts the scopes, takes the first one as root, then hangs each later scope under the
        /// deepest already placed scope that contains it. The sort order must therefore place
        /// enclosing scopes before the scopes they contain.
        /// </summary>
        private void BuildScopesHierarchy(List<StatementScope> ls, out StatementScope hierarchy)
        {
            // Sorts the caller's list in place, so QueryScopes or DmlScopes stays reordered
            // afterwards.
            ls.Sort();
            hierarchy = ls[0];
            StatementScope parentScope;
            for (int i = 1; i < ls.Count; i++)
            {
                StatementScope scope = ls[i];
                // Parents are looked up only among scopes placed in earlier iterations, which is
                // why the sort order matters.
                parentScope = GetParentScope(hierarchy, scope);
                scope.ParentScope = parentScope;
                if (parentScope.ChildrenScopes == null)
                {
                    parentScope.ChildrenScopes = new List<StatementScope>();
                }
                parentScope.ChildrenScopes.Add(scope);
            }
        }

        /// <summary>
        /// Returns the deepest scope in the subtree at root whose [Start, End] bounds contain the
        /// given scope, or null when root itself does not contain it. Containment is inclusive at
        /// both ends.
        /// </summary>
        private StatementScope GetParentScope(StatementScope root, StatementScope scope)
        {
            if (scope.Start < root.Start || scope.End > root.End)
            {
                return null;
            }
            if (root.ChildrenScopes == null)
            {
                return root;
            }
            // The first child that contains the scope is followed. When no child contains it, root
            // itself is the answer.
            foreach (StatementScope nextLevelScope in root.ChildrenScopes)
            {
                StatementScope c = GetParentScope(nextLevelScope, scope);
                if (c != null)
                {
                    return c;
                }
            }
            return root;
        }

        /// <summary>
        /// Looks up the innermost query scope for a position by probing with a one-character range
        /// [position, position + 1).
        /// </summary>
        public StatementScope GetActiveScope(int position)
        {
            return GetParentScope(QueryScopesHierarchy, new QueryScope() {Start = position, End = position + 1});
        }
        /// <summary>
        /// DML counterpart of GetActiveScope, using the DML scope tree and the same one-character
        /// probe.
        /// </summary>
        public StatementScope GetDmlActiveScope(int position)
        {
            return GetParentScope(DmlScopesHierarchy, new DmlScope() { Start = position, End = position + 1 });
        }
        
        /// <summary>
        /// Appends each alias to the AliasedItems list of the innermost query scope holding its
        /// range start. Within a scope, column aliases come before table aliases.
        /// </summary>
        private void BuildScopesAliasedItemsLists()
        {        
            foreach (AliasedItem als in ColumnAliases)
            {
                if (GetActiveScope(als.Range.Start) is QueryScope qs)
                {
                    List<AliasedItem> l = qs.AliasedItems;
                    if (l == null)
                    {
                        l = new List<AliasedItem>();
                        qs.AliasedItems = l;
                    }

                    l.Add(als);
                }
            }

            foreach (AliasedItem als in TableAliases)
            {
                if (GetActiveScope(als.Range.Start) is QueryScope qs)
                {
                    List<AliasedItem> l = qs.AliasedItems;
                    if (l == null)
                    {
                        l = new List<AliasedItem>();
                        qs.AliasedItems = l;
                    }

                    l.Add(als);
                }
            }
            _scopesItemListsBuilt = true;
        }
        /// <summary>
        /// Same placement as for query aliases, but DML table aliases go into the innermost DML
        /// scope at their start.
        /// </summary>
        private void BuildScopesDmlItemsLists()
        {
            foreach (AliasedItem als in DmlTableAliases)
            {
                if (GetDmlActiveScope(als.Range.Start) is DmlScope qs)
                {
                    List<AliasedItem> l = qs.AliasedItems;
                    if (l == null)
                    {
                        l = new List<AliasedItem>();
                        qs.AliasedItems = l;
                    }

                    l.Add(als);
                }
            }
            _scopesDmlItemListsBuilt = true;
        }


        /// <summary>
        /// Splits text into lines ended by "\n", "\r" or "\r\n". Each Length leaves out the line
        /// break, and an empty or null string gives an empty list.
        /// </summary>
        internal static List<LineInfo> GetTextLinesInfo(string s)
        {
            List<LineInfo> r = new List<LineInfo>();
            if (string.IsNullOrEmpty(s))
            {
                return r;
            }

            int len = s.Length - 1;
            int start = 0;
            for (int i = 0; i <= len; i++)
            {
                switch (s[i])
                {
                    case '\n':
                        r.Add(new LineInfo() { Start = start, Length = i - start });
                        start = i + 1;
                        break;
                    // A '\r' that is followed by '\n' counts as one break, so the next line starts
                    // after both. For example, "a\r\nb" gives {0,1} and {3,1}.
                    case (char)0x0D:
                        r.Add(new LineInfo() { Start = start, Length = i - start });
                        if (i < len)
                        {
                            if (s[i + 1] == '\n')
                            {
                                i++;
                            }
                        }
                        start = i + 1;
                        break;
                }
            }
            // Text after the last break becomes the final line. A text ending in a break adds no
            // empty last line.
            if (start <= len)
                r.Add(new LineInfo() { Start = start, Length = len + 1 - start });
            return r;
        }
    }
}
