namespace ZalraNia.Services.LanguageService
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using Oracle.Tools.Shared.Stackparser;
    using Oracle.VsDevTools.ManagedSqlPlus;
    using OracleInternal.StatementsInfo;
    using ZalraNia.Infrastructure;
    using ZalraNia.Localization;
    using ZalraNia.Services.CodeNavigation.Contracts;
    using ZalraNia.Services.LanguageService.Contracts;
    using ZalraNia.Services.ScriptExecutionService.Contracts;
    using ZalraNia.Services.Workspace.Contracts;


    /// <summary>
    /// To store the information about any given script file. This is used for all PLSQL language service
    /// related functionality.
    /// This is primarily use to store all the PLSQL Program unit information
    /// </summary>
    internal class DocumentLangServiceInfo
    {
        #region Properties

        /// <summary>
        /// Gets the document content as string.
        /// </summary>
        /// <value>
        /// The Entire Document content.
        /// </value>
        public string DocumentContent { get; private set; }

        /// <summary>
        /// Gets line number where the parsing should start at.
        /// </summary>
        /// <value>
        /// The starting line in the editor.
        /// </value>
        public int StartingLine { get; private set; }

        /// <summary>
        /// Gets the starting character (column) in the file content to start parsing at.
        /// </summary>
        /// <value>
        /// The start character.
        /// </value>
        public int StartCharacter { get; private set; }

        /// <summary>
        /// Gets the parsing would stop at the given index on the <see cref="StartingLine"/>.
        /// if this value is set for a <see cref="StartingLine"/>, the parsing can happen directly from that
        /// line without having to look into the SQL SCAN command stored in metadata cache
        /// </summary>
        /// <value>
        /// The parser line.
        /// </value>
        public int ParserLine { get; private set; }

        /// <summary>
        /// Gets the document character count that is selected or has cursor position till which
        /// the parser should process the PL/SQL code (in case of single line text selected)
        /// </summary>
        /// <value>
        /// The end character.
        /// </value>
        public int EndCharacter { get; private set; }

        /// <summary>
        /// Gets the parser column value at which cursor position exist in the document.
        /// </summary>
        /// <value>
        /// The parser column number.
        /// </value>
        public int ParserColumn { get; private set; }

        /// <summary>
        /// Gets the current full line text.
        /// </summary>
        /// <value>
        /// The current line text.
        /// </value>
        public string CurrentLine { get; private set; }

        /// <summary>
        /// Gets the metadata cache information.
        /// </summary>
        /// <value>
        /// The metadata cache information.
        /// </value>
        public ScriptMetadataCache MetaDataCacheInfo { get; private set; }

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentLangServiceInfo" /> class.
        /// When we are retrieving the single line text where the signature help is requested
        /// </summary>
        /// <param name="documentInEditor">The document information in editor.</param>
        /// <param name="line">The line.</param>
        public DocumentLangServiceInfo(PLSQLScriptFile documentInEditor, int line)
        {
            // Get the text at the line.
            this.CurrentLine = documentInEditor.FileLines[line];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentLangServiceInfo" /> class.
        /// The constructor for definition industnelliSense
        /// </summary>
        /// <param name="textPosition">The text position.</param>
        /// <param name="documentInEditor">The document in editor.</param>
        /// <param name="metaDataCacheInof">The meta data cache inof.</param>
        public DocumentLangServiceInfo(TextDocumentPositionParams textPosition, PLSQLScriptFile documentInEditor, ScriptMetadataCache metaDataCacheInof)
        {
            this.MetaDataCacheInfo = metaDataCacheInof;
            this.ParserLine = textPosition.Position.Line;
            this.ParserColumn = textPosition.Position.Character;
            // ParserLine indexes FileLines directly, so a position past the last line throws.
            this.CurrentLine = documentInEditor.FileLines[this.ParserLine];
        }

        #region Implementation

        #region Regex Patterns

        /// <summary>
        /// The formal parameter list regex.
        /// </summary>
        private static Regex formalParamaterListRegex = new Regex(
            @"^\((\s)*" +
            @"(-\r\n)?" +
            @"(\s)*" +
            @"(([\w_$#]+)|(""[^""]+"")|('[^'""]+'))" +
            @"(\s)*" +
            @"(-\r\n)?" +
            @"(\s)*" +
            @"=>" +
            @"[^,]*" +
            "\r\n" +
            @"    (,(\s)*" +
            @"(-\r\n)?" +
            @"(\s)*" +
            @"((([\w_$#]+)|(""[^""]+"")|('[^'""]+'))" +
            @"(\s)*" +
            @"(-\r\n)?" +
            @"(\s)*" +
            @"=>" +
            @"[^,]*)?)*\)$",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);

        /// <summary>
        /// The formal parameter regex.
        /// </summary>
        private static Regex formalParameterRegex = new Regex(
            @"^(?<paramName>" +
            @"([\w_$#]+)|(""[^""]+"")|('[^'""]+'))" +
            @"=>" +
            @"\S*$",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);

        #endregion

        #endregion

        #region Get Possible Tokens and Candidate Scope Items

        #region Tokens in Scope

        /// <summary>
        /// Gets the parameters list.
        /// </summary>
        /// <param name="tokenRequest">The token request.</param>
        /// <param name="lstTokens">The List of tokens.</param>
        /// <param name="index">The index.</param>
        /// <returns>
        /// Method parmeters list
        /// </returns>
        private static List<string> GetParameters(TokenRequestParameter tokenRequest, List<LexerToken> lstTokens, int index)
        {
            // Depth is counted downward. -1 means inside the call's own parentheses, each nested
            // '(' subtracts one and each ')' adds one, so 0 means the call's closing parenthesis
            // was reached.
            int parenthesisCount;

            // Find Open parenthesis (to see if there is a function call)
            int tempIndex = index + 1;
            // Only whitespace may sit between the name and '('. Anything else, comments included,
            // makes this return null.
            while (tempIndex < lstTokens.Count && lstTokens[tempIndex].type == Token.TK_WHITESPACE)
                tempIndex++;

            if ((tempIndex < lstTokens.Count) && lstTokens[tempIndex].content.Equals("("))
            {
                parenthesisCount = -1;
            }
            else
            {
                // null means no argument list follows, which differs from the empty list returned
                // for 'name()'.
                return null;
            }

            string currentFormalParameter = string.Empty;
            Match match;
            List<string> parameters = new List<string>();
            LexerToken currentToken;
            for (int i = tempIndex + 1; i < lstTokens.Count && parenthesisCount != 0; i++)
            {
                currentToken = lstTokens[i];
                switch (currentToken.type)
                {
                    case Token.TK_PAREN:
                        if (currentToken.content.Equals("("))
                        {
                            // This also means the current argument is nested
                            parenthesisCount--;
                        }
                        else if (currentToken.content.Equals(")"))
                        {
                            // leave this if we are out of current snippet parenthesis count
                            parenthesisCount++;

                            // A ')' that closes a nested call only raises the depth; it is not
                            // appended to the argument text.
                            if (parenthesisCount != 0)
                            {
                                continue;
                            }

                            // Arguments are joined without whitespace, so a named argument reads
                            // like 'p_id=>10' and yields 'p_id'. A positional one such as '10'
                            // does not match and is recorded as an empty string, which keeps later
                            // names at their positions.
                            match = formalParameterRegex.Match(currentFormalParameter);
                            if (match != null && match.Success)
                            {
                                currentFormalParameter = match.Groups["paramName"].Value;
                                if (!string.IsNullOrEmpty(currentFormalParameter))
                                {
                                    parameters.Add(ParserUtils.getDBFormattedName(currentFormalParameter));
                                }
                            }
                            else if (!string.IsNullOrEmpty(currentFormalParameter))
                            {
                                // Unlike the comma case, an empty argument here adds nothing, so
                                // 'f()' gives no entries and 'f(1,)' gives one.
                                parameters.Add(string.Empty);
                            }

                            currentFormalParameter = string.Empty;
                        }
                        else if (currentToken.content.Equals(","))
                        {
                            // Commas inside nested calls belong to the argument; only commas at
                            // depth -1 split parameters.
                            if (parenthesisCount != -1)
                            {
                                continue;
                            }

                            match = formalParameterRegex.Match(currentFormalParameter);
                            if (match != null && match.Success)
                            {
                                currentFormalParameter = match.Groups["paramName"].Value;
                                if (!string.IsNullOrEmpty(currentFormalParameter))
                                {
                                    parameters.Add(ParserUtils.getDBFormattedName(currentFormalParameter));
                                }
                            }
                            else
                            {
                                // Here an empty argument is recorded too, so 'f(,1)' gives two
                                // empty entries.
                                parameters.Add(string.Empty);
                            }

                            currentFormalParameter = string.Empty;
                        }
                        else if (currentToken.content.Equals(";") ||
                                 currentToken.content.Equals("IS", StringComparison.OrdinalIgnoreCase) ||
                                 currentToken.content.Equals("AS", StringComparison.OrdinalIgnoreCase))
                        {
                            // A terminator ends the scan early and returns only the parameters
                            // completed so far; the argument in progress is dropped.
                            return parameters;
                        }
                        else if (!IsLineContinuationCharacter(lstTokens, i))
                        {
                            // A '-' that starts a line continuation is left out of the argument
                            // text.
                            currentFormalParameter += currentToken.content;
                        }

                        break;
                    case Token.TK_ID:
                    case Token.TK_GENERIC:
                    case Token.TK_RESERVED:
                    case Token.TK_STRING:
                        currentFormalParameter += currentToken.content;
                        break;
                    case Token.TK_BLOCK_COMMENT:
                    case Token.TK_LINE_COMMENT:
                    case Token.TK_WHITESPACE:
                        break;
                    default:
                        currentFormalParameter += currentToken.content;
                        break;
                }
            }

            // Running out of tokens before the closing parenthesis, as on a line still being
            // typed, returns the parameters completed so far.
            return parameters;
        }

        /// <summary>
        /// Returns set of token characters before opening parenthesis and amount of commas inside them.
        /// For example, when we got response that '(' character is pressed we have to show signature help popup
        /// based on previous word token and then (ranked by the formal param name / position of the comma
        /// that were entered in parenthesis).
        /// </summary>
        /// <param name="document">Representation of the current document (script) on the client side.</param>
        /// <param name="tokenRequest">The token request.</param>
        /// <returns>previous word, comma count</returns>
        private static (string, int) GetTokenTillOpenParenthesisAndCommaCount(
            PLSQLScriptFile document,
            TokenRequestParameter tokenRequest)
        {
            IList<LexerToken> tokens = null;
            // The loop runs while this is >= 0, so at most 51 lines are scanned, counting the
            // cursor line.
            int remainingLines = 50; // To stop search if we lose track
            int parenthesisCount = 0, commaCount = 0;

            string strText = string.Empty;
            StringBuilder stroutput = new StringBuilder();

            int currentLine = tokenRequest.Line;
            while (currentLine >= 0 && remainingLines >= 0)
            {
                if (currentLine == tokenRequest.Line)
                {
                    strText = document.FileLines?[currentLine];
                    if (!string.IsNullOrEmpty(strText))
                    {
                        // On the cursor line only the text left of the cursor counts; Column must
                        // not exceed the line length.
                        strText = strText.Substring(0, tokenRequest.Column);
                    }
                }
                else
                {
                    strText = document.FileLines[currentLine];
                }

                tokens = LexerToken.tokenize(strText, true);
                // Tokens are walked right to left. A ')' opens a nested group to skip and a '('
                // closes it; the '(' that takes the count below zero is the one enclosing the
                // cursor.
                for (int tokenIdx = tokens.Count - 1; tokenIdx >= 0; tokenIdx--)
                {
                    LexerToken token = tokens[tokenIdx];
                    if (token is null)
                    {
                        continue;
                    }

                    if (token.type == Token.TK_PAREN && token.content.Equals("("))
                    {
                        parenthesisCount--;
                        if (parenthesisCount < 0)
                        {
                            // This is the last and we can break out now
                            for (int idx = 0; idx < tokenIdx; idx++)
                            {
                                stroutput.Append(tokens[idx].content);
                            }

                            // Returns the text before that '(' on its own line, plus the commas
                            // seen at the cursor's level. Example: 'x := pkg.proc(a, f(b, c), '
                            // gives ('x := pkg.proc', 2); the comma inside f is skipped because
                            // the depth there is 1.
                            return (stroutput.ToString(), commaCount);
                        }
                    }
                    else if (token.type == Token.TK_PAREN && token.content.Equals(")"))
                    {
                        parenthesisCount++;
                    }
                    else if (token.type == Token.TK_PAREN && token.content.Equals(",") && parenthesisCount == 0)
                    {
                        commaCount++;
                    }
                }

                currentLine--;
                remainingLines--;
            }

            // No enclosing '(' was found within the scanned lines, so this returns empty text and
            // a comma count of 0, even if commas were seen.
            return (stroutput.ToString(), 0);
        }

        /// <summary>
        /// Gets previous word from line text.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="tokenRequest">The token request.</param>
        /// <param name="strText">The line text.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>
        /// Line text token with offset and comma count
        /// </returns>
        private static (string, int, List<string>, string) GetPreviousWordFromLineText(
            PLSQLScriptFile document,
            TokenRequestParameter tokenRequest,
            string strText,
            int offset)
        {
            // Returns (name, comma count, formal parameter names or null, hovered formal parameter
            // name or null). Only MethodParameter sets the comma count, and only Hover fills the
            // list and the last item.
            TokenSource source = tokenRequest.Source;
            StringBuilder stroutput = new StringBuilder();
            List<LexerToken> tokens = null;
            int commaCount = 0;
            List<string> paramList = null;
            string parameterToken = null;

            switch (source)
            {
                //// Show the automcomplete from the column position
                case TokenSource.AutoComplete:
                    if (!string.IsNullOrEmpty(strText))
                    {
                        // Text right of the cursor is dropped and the rest trimmed, so the name is
                        // the run of tokens ending at the cursor. Example: 'SELECT * FROM hr.emp'
                        // with the cursor at the end gives 'hr.emp'.
                        strText = strText.Substring(0, tokenRequest.Column).Trim();

                        // First get all the token from current line
                        tokens = LexerToken.tokenize(strText, true);

                        // Joinging Dot
                        // If there are any dot joins like Schema.Table.Column
                        // we will have to join all tokens in between the dots
                        if (tokens != null && tokens.Count > 0)
                        {
                            int startIndex = tokens.Count - 1;
                            LexerToken token;

                            // Get DB object name by joining all the tokens separated by dot in between
                            int lastindex = -1;
                            // Walks back over identifiers, quoted names, keywords and dots; the
                            // first other token, such as whitespace, ends the name.
                            for (int index = startIndex; index >= 0; index--)
                            {
                                token = tokens[index];

                                // We need to have dot in between
                                // if current token is not either space/quoted identifier/period
                                if (token.type != Token.TK_ID &&
                                    token.type != Token.TK_STRING &&
                                    token.type != Token.TK_RESERVED &&
                                    !(token.type == Token.TK_PAREN && token.content.Equals(".")))
                                {
                                    break;
                                }

                                // store the index from where we have to iterate
                                if (lastindex == -1)
                                {
                                    lastindex = index;
                                }

                                startIndex = index;
                            }

                            // If the last token is not part of a name, that token alone is
                            // returned.
                            if (lastindex == -1)
                            {
                                lastindex = tokens.Count - 1;
                            }

                            // finally append the string that needs to be autocompleted
                            for (int i = startIndex; i <= lastindex; i++)
                            {
                                stroutput.Append(tokens[i].content);
                            }
                        }
                    }

                    break;

                //// for Quick Info we need to check the hover position inside a method formal param list
                case TokenSource.Hover:
                    if (!string.IsNullOrEmpty(strText))
                    {
                        // First get all the token from current line
                        tokens = LexerToken.tokenize(strText, true);
                        if (tokens != null && tokens.Count > 0)
                        {
                            // offset is a character position; scanner2parserOffset maps it to the
                            // index of the hovered token.
                            int startIndex = LexerToken.scanner2parserOffset(tokens, offset);
                            LexerToken strayToken;
                            bool isDot;
                            bool previousIsDot = false;
                            bool isFirstToken = true;
                            int strayIndex = -1;
                            // Walks back from the hovered token only, so hovering 'emp' in
                            // 'hr.emp.id' yields 'hr.emp'. Two dots in a row end the walk.
                            for (int strayOffset = startIndex; strayOffset >= 0; strayOffset--)
                            {
                                strayToken = tokens[strayOffset];
                                isDot = strayToken.type == Token.TK_PAREN && strayToken.content.Equals(".");

                                // stop at anything other than an identifier or a single dot
                                if (strayToken.type != Token.TK_ID &&
                                    strayToken.type != Token.TK_RESERVED &&
                                    (!isDot || previousIsDot))
                                {
                                    break;
                                }

                                // Only the hovered token itself is tested as a named-notation
                                // parameter. If it is one, the method name is resolved instead by
                                // recursing with that name's character offset, and the hovered
                                // name becomes the fourth item.
                                if (isFirstToken)
                                {
                                    // the hovered token may be a formal param name of a method call
                                    isFirstToken = false;
                                    int methodIndex = GetMethodNameIndexFromFormalParam(strayOffset, tokens);
                                    if (methodIndex >= 0)
                                    {
                                        var response = GetPreviousWordFromLineText(document, tokenRequest, strText, methodIndex);
                                        string dbObjectName = response.Item1;
                                        commaCount = response.Item2;
                                        paramList = response.Item3;
                                        return (dbObjectName, commaCount, paramList, ParserUtils.getDBFormattedName(strayToken.content));
                                    }
                                }

                                // store the index till where we have to iterate
                                if (strayIndex == -1)
                                {
                                    strayIndex = strayOffset;
                                }

                                startIndex = strayOffset;
                                previousIsDot = isDot;
                            }

                            // The walk can stop on a dot, so leading dots are skipped before
                            // joining; if only dots remain, nothing is returned and the list stays
                            // null.
                            if (strayIndex != -1)
                            {
                                // skip the leading dots
                                while (startIndex <= strayIndex &&
                                       tokens[startIndex].type != Token.TK_ID &&
                                       tokens[startIndex].type != Token.TK_STRING &&
                                       tokens[startIndex].type != Token.TK_RESERVED)
                                {
                                    startIndex++;
                                }

                                if (startIndex <= strayIndex)
                                {
                                    for (int i = startIndex; i <= strayIndex; i++)
                                    {
                                        stroutput.Append(tokens[i].content);
                                    }

                                    // Formal parameter names come from the argument list after the
                                    // hovered token; this is null when no '(' follows it.
                                    paramList = GetParameters(tokenRequest, tokens, strayIndex);
                                }
                            }
                        } // if (tokens != null && tokens.Count > 0)
                    }

                    break;

                // to see if we are inside a method formal param list
                case TokenSource.MethodParameter:
                    (string text, int count) = GetTokenTillOpenParenthesisAndCommaCount(document, tokenRequest);
                    // This text is everything before the '(' enclosing the cursor, possibly taken
                    // from an earlier line.
                    strText = text;
                    commaCount = count;

                    // First get all the token from current line
                    tokens = LexerToken.tokenize(strText, true);

                    // Joinging Dot
                    // If there are any dot joins like Schema.Table.Column
                    // we will have to join all tokens in between the dots
                    if (tokens != null && tokens.Count > 0)
                    {
                        int startIndex = tokens.Count - 1;
                        int index;

                        // Get DB object name by joining all the tokens separated by dot in between
                        LexerToken token;
                        // The last token is always kept and the walk starts one before it, so a
                        // trailing space, as in 'proc (', stays in the name; ParseIdentifier trims
                        // it later. Example: 'x := pkg.proc' gives 'pkg.proc'.
                        for (index = startIndex - 1; index >= 0; index--)
                        {
                            token = tokens[index];

                            // We need to have dot in between
                            // if current token is not either space/quoted identifier/period
                            if (token.type != Token.TK_ID &&
                                token.type != Token.TK_STRING &&
                                token.type != Token.TK_RESERVED &&
                                !(token.type == Token.TK_PAREN && token.content.Equals(".")))
                            {
                                break;
                            }

                            startIndex = index;
                        }

                        // finally append the string that needs to be autocompleted
                        for (index = startIndex; index < tokens.Count; index++)
                        {
                            stroutput.Append(tokens[index].content);
                        }
                    }

                    break;

                default:
                    break;
            }

            return (stroutput.ToString(), commaCount, paramList, parameterToken);
        }

        /// <summary>
        /// Gets the index of the method name from formal param.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="lstTokens">The List of tokens.</param>
        /// <returns>
        /// Index in list of tokens
        /// </returns>
        private static int GetMethodNameIndexFromFormalParam(
            int startIndex,
            List<LexerToken> lstTokens)
        {
            // Returns the character offset of the method name when the token at startIndex is a
            // named-notation parameter, such as 'p_id' in 'proc(p_id => 1)'; otherwise returns -1.
            LexerToken strayToken = lstTokens[startIndex];

            // Find assignment and association operator
            // since there could be some whitespace/comments before the assignment operator
            // we need to iterate over the tokens until we find a white spaces
            int tempIndex = startIndex + 1;
            while (tempIndex < lstTokens.Count && lstTokens[tempIndex].type == Token.TK_WHITESPACE)
                tempIndex++;

            // A SQL*Plus continuation '-' may separate the name from '=>'; the '-' and the
            // line-break token after it are skipped.
            if (IsLineContinuationCharacter(lstTokens, tempIndex))
            {
                tempIndex += 2;

                while (tempIndex < lstTokens.Count && lstTokens[tempIndex].type == Token.TK_WHITESPACE)
                    tempIndex++;
            }

            // '=>' is expected as two tokens, '=' followed by '>'.
            if (((tempIndex + 1) < lstTokens.Count) &&
                lstTokens[tempIndex].content.Equals("=") &&
                lstTokens[tempIndex + 1].content.Equals(">"))
            {
                // if the formal param list name is followed by has association token(=>)
                // find tokens that follow association operator until
                // we find a open parenthesis (based on nested call)
                int parenthesisCount = 1;
                string snippet = strayToken.content + lstTokens[tempIndex].content + lstTokens[tempIndex + 1].content;

                // Forward pass collects tokens up to and including the ')' that closes the
                // argument list. The count starts at 1 because the parameter already sits inside
                // it, and comments are left out of the snippet.
                tempIndex += 2;

                // first try matching the formal param list
                while (tempIndex < lstTokens.Count && parenthesisCount > 0)
                {
                    switch (lstTokens[tempIndex].type)
                    {
                        case Token.TK_BLOCK_COMMENT:
                        case Token.TK_LINE_COMMENT:

                            // ignore comments
                            break;
                        default:
                            if (lstTokens[tempIndex].content.Equals("("))
                            {
                                parenthesisCount++;
                            }

                            if (lstTokens[tempIndex].content.Equals(")"))
                            {
                                parenthesisCount--;
                            }

                            snippet += lstTokens[tempIndex].content;
                            break;
                    }

                    tempIndex++;
                }

                // now try method name outside the formal param
                parenthesisCount = 1;
                // Backward pass prepends tokens back to and including the '(' that opens the list.
                tempIndex = startIndex - 1;
                while (tempIndex > 0 && parenthesisCount > 0)
                {
                    switch (lstTokens[tempIndex].type)
                    {
                        case Token.TK_BLOCK_COMMENT:
                        case Token.TK_LINE_COMMENT:

                            // ignore comments
                            break;
                        default:
                            if (lstTokens[tempIndex].content.Equals("("))
                            {
                                // opening parenthesis (decrease count)
                                parenthesisCount--;
                            }

                            if (lstTokens[tempIndex].content.Equals(")"))
                            {
                                // closing parenthesis (increase count)
                                parenthesisCount++;
                            }

                            snippet = lstTokens[tempIndex].content + snippet;
                            break;
                    }

                    tempIndex--;
                }

                // The snippet must form a complete named list such as '(a => 1, b => 2)'. Under
                // IgnorePatternWhitespace, the raw line break and indent inside the pattern are
                // ignored, while the escaped '\r\n' after '-' still matches a continuation.
                if (formalParamaterListRegex.IsMatch(snippet))
                {
                    // advance and skip white spaces till we got the method name token
                    while (tempIndex >= 0 && lstTokens[tempIndex].type == Token.TK_WHITESPACE)
                    {
                        tempIndex--;
                    }

                    // Skips whitespace back to the method name and returns its begin offset, the
                    // character position that the Hover case expects.
                    return tempIndex >= 0 ? lstTokens[tempIndex].begin : -1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Determines if the current position is a line continuation character
        /// </summary>
        /// <param name="tokens">The individual tokens</param>
        /// <param name="index">The index in the tokens list</param>
        /// <returns></returns>
        private static bool IsLineContinuationCharacter(List<LexerToken> tokens, int index)
        {
            // Returns false whenever the next token would be past the end, so any index can be
            // passed. Accepts '-' followed by '\n', or by '\r' and '\n' as two tokens.
            return index + 1 < tokens.Count && tokens[index].content.Equals("-") &&
                (tokens[index + 1].content.Equals("\n") ||
                (index + 2 < tokens.Count && (tokens[index + 1].content + tokens[index + 2].content).Equals("\r\n")));
        }
        #endregion

        /// <summary>
        /// Creates the default document information.
        /// No metadata cache is created currently
        /// </summary>
        /// <param name="textDocumentPosition">The text document position.</param>
        /// <param name="documentInEditor">The document in editor.</param>
        /// <returns>
        /// Metadata Cache instance
        /// </returns>
        public static DocumentLangServiceInfo CreateDefaultDocumentInfo(
            TextDocumentPositionParams textDocumentPosition,
            PLSQLScriptFile documentInEditor)
        {
            // MetaDataCacheInfo is null for documents created this way.
            return new DocumentLangServiceInfo(textDocumentPosition, documentInEditor, null);
        }

        /// <summary>
        /// Requests the tokens from given text position (column)
        /// </summary>
        /// <param name="documentInEditor">The document in editor.</param>
        /// <param name="tokenRequest">The token request.</param>
        /// <param name="strText">The line text.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>
        /// Token request response
        /// </returns>
        public static TokenRequestResponse GetTokens(
            PLSQLScriptFile documentInEditor,
            TokenRequestParameter tokenRequest,
            string strText = null,
            int offset = -1)
        {
            TokenTerminator currentTerminator = TokenTerminator.None;
            TokenRequestResponse response = new TokenRequestResponse();
            string dbObjectName = string.Empty;
            try
            {
                // A space-key request returns an empty response without reading the document.
                if (!tokenRequest.IsTokenSpaceKey)
                {
                    // A hover that supplies an offset uses the caller's text and offset; every
                    // other request reads the cursor line itself.
                    if (tokenRequest.Source != TokenSource.Hover || offset == -1)
                    {
                        offset = tokenRequest.Column;
                        strText = documentInEditor.FileLines[tokenRequest.Line];
                        // A cursor at column 0 or right after a space leaves no word to complete,
                        // so nothing is parsed and the token fields stay unset. A hover with its
                        // own offset leaves this false.
                        response.CtrlSpaceKeyPressed = tokenRequest.Column == 0 || strText[tokenRequest.Column - 1].Equals(' ');
                    }

                    if (response.CtrlSpaceKeyPressed == false)
                    {
                        (dbObjectName, response.CommaCount,
                            response.ParamList, response.ParameterToken) =
                            GetPreviousWordFromLineText(documentInEditor, tokenRequest, strText, offset);

                        // An empty name before '(' ends signature help; with the terminator set,
                        // ParseIdentifier is skipped below.
                        if (tokenRequest.Source == TokenSource.MethodParameter && string.IsNullOrEmpty(dbObjectName))
                        {
                            response.TokenTerminator = TokenTerminator.EndForSignatureProvider;
                        }

                        if (!(string.IsNullOrEmpty(dbObjectName) && response.TokenTerminator != TokenTerminator.None))
                        {
                            // One trailing dot is removed and recorded in the terminator, so 'hr.'
                            // is parsed as 'hr' with EndWithDOT.
                            if (dbObjectName.EndsWith("."))
                            {
                                dbObjectName = dbObjectName.Substring(0, dbObjectName.Length - 1);
                                response.TokenTerminator = TokenTerminator.EndWithDOT;
                            }

                            // A hover with no resolvable name returns null rather than an empty
                            // response.
                            if (tokenRequest.Source == TokenSource.Hover && string.IsNullOrEmpty(dbObjectName))
                            {
                                return null;
                            }

                            // Any other empty name still reaches ParseIdentifier, which throws for
                            // it; the catch below logs and rethrows.
                            ParseIdentifier(dbObjectName, ref response);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"Exception when processing given text at position: {tokenRequest.Column}");
                Logger.Log(ex);
                throw;
            }

            return response;
        }

        /// <summary>
        /// Parses the identifier tokens (characters).
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <param name="tokenInfo">The token request response.</param>
        /// <returns>
        /// Token request reponse
        /// </returns>
        private static TokenRequestResponse ParseIdentifier(string s, ref TokenRequestResponse tokenInfo)
        {
            // Parse the final token into its individual parts.

            if (s == null)
            {
                // null leaves tokenInfo untouched; an empty or all-whitespace string throws below.
                return tokenInfo;
            }

            // OK, break the string down into its individual parts. The parse is
            // fairly simple, we're looking for the following case-sensitive syntax
            //   {<user>{.<table>}{@<db_link>}}
            // It's possible to have an external DB identifier like this, too:
            //   {<user>{.<table>{@<db_link>}}} e.g. Employees.table2@DeptDb.

            // We don't do any fancy checking here like whether there are the right
            // number of parts or the parts are the right form -- that happens elsewhere.
            s = s.Trim() + " ";
            // The trailing space appended above makes sure the last unquoted part is closed inside
            // the loop. At most three dotted parts are kept, plus one db link.
            string[] identParts = new string[3];
            string[] dbIdentParts = new string[3];
            int pos = 0;
            char[] identChars = s.ToCharArray();
            bool isDelim = true;
            bool inToken = false;
            bool isQuotedIdent = false;
            bool isDBLinkToken = false;
            int tokenPos = -1;
            for (int idx = 0; idx < identChars.Length; idx++)
            {
                char c = identChars[idx];
                if (inToken)
                {
                    if (isQuotedIdent)
                    {
                        if (c != '"')
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (!char.IsWhiteSpace(c) && c != '.' && c != '@')
                        {
                            // This checks the first character because starting a token steps idx
                            // back, so the character is read again with tokenPos == idx. Example:
                            // '1emp' throws here.
                            if (tokenPos == idx && !char.IsLetter(c))
                            {
                                throw new Exception(LocalizedResources.MsgIdentifierUnquotedMustBeginWithLetter);
                            }

                            if (!char.IsLetterOrDigit(c) && c != '_' && c != '$' && c != '#')
                            {
                                throw new Exception(LocalizedResources.MsgIdentifierUnquotedCanOnlyContainAlphaNum);
                            }

                            continue;
                        }
                    }

                    // Reached on the closing quote of a quoted part, or on the first delimiter or
                    // whitespace after an unquoted one. The quotes are not part of ident, and an
                    // empty pair '""' throws.
                    int tokenLen = idx - tokenPos;
                    if (tokenLen == 0)
                    {
                        throw new Exception();
                    }

                    string ident = s.Substring(tokenPos, tokenLen);
                    string identForDB = ident;
                    if (!isQuotedIdent)
                    {
                        identForDB = ident.ToUpper(); // In the database, lower-case identifiers are folded to upper-case inside the database, and are case sensitive.
                    }

                    if (isDBLinkToken)
                    {
                        // The db link text keeps its original case.
                        tokenInfo.DBLink = ident;
                    }
                    else
                    {
                        // A fourth dotted part throws.
                        if (pos == identParts.Length)
                        {
                            throw new Exception(LocalizedResources.MsgIdentifierTooManyTokens);
                        }

                        identParts[pos] = ident;
                        dbIdentParts[pos] = identForDB;
                        pos++;
                    }

                    if (!isQuotedIdent)
                    {
                        // Steps back so the character that ended an unquoted part is handled as a
                        // delimiter on the next pass; the closing quote of a quoted part is simply
                        // consumed.
                        idx--;
                    }

                    inToken = false;
                    isQuotedIdent = false;
                    if (isDBLinkToken)
                    {
                        break; // A db link can only be the last token.
                    }
                }
                else if (!char.IsWhiteSpace(c))
                {
                    if (c == '.' || c == '@')
                    {
                        // A '.' or '@' with no part before it, as in '.emp' or 'hr..emp', throws.
                        if (isDelim)
                        {
                            throw new Exception(string.Format(LocalizedResources.MsgIdentifierDelimiterNoToken, c).ToString());
                        }

                        isDelim = true;
                        // Only the part right after '@' becomes the db link, as in 'emp@link'.
                        isDBLinkToken = c == '@';
                    }
                    else
                    {
                        // Two parts separated only by whitespace, as in 'hr emp', throw.
                        if (!isDelim)
                        {
                            throw new Exception(string.Format(LocalizedResources.MsgIdentifierNoDelimiter, c).ToString());
                        }

                        isDelim = false;
                        inToken = true;
                        isQuotedIdent = c == '"';
                        if (isQuotedIdent)
                        {
                            tokenPos = idx + 1;
                        }
                        else
                        {
                            tokenPos = idx;
                            // Re-reads the first character in token mode so the letter check
                            // applies to it.
                            idx--;
                        }
                    }
                }
            }

            if (isQuotedIdent)
            {
                // Unmatched quotes.
                throw new Exception();
            }

            // A trailing delimiter such as 'hr.emp@' throws; GetTokens has already removed one
            // trailing dot.
            if (pos > 0 & isDelim)
            {
                // Dangling delimiter
                throw new Exception();
            }

            // 'emp' fills Token2; 'hr.emp' fills Token3 'hr' and Token2 'emp'; 'hr.emp.id' also
            // fills Token1 'id'. The DB-formatted copies are upper-cased unless quoted, so
            // 'hr."Emp"' gives HR and Emp.
            switch (pos)
            {
                case 0:

                    // No Idents parsed.
                    throw new Exception(LocalizedResources.MsgIdentifierEmpty);
                case 1:
                    tokenInfo.Token2 = identParts[0];
                    tokenInfo.DBFormattedToken2 = dbIdentParts[0];
                    break;
                case 2:
                    tokenInfo.Token3 = identParts[0];
                    tokenInfo.Token2 = identParts[1];
                    tokenInfo.DBFormattedToken3 = dbIdentParts[0];
                    tokenInfo.DBFormattedToken2 = dbIdentParts[1];
                    break;
                case 3:
                    tokenInfo.Token3 = identParts[0];
                    tokenInfo.Token2 = identParts[1];
                    tokenInfo.Token1 = identParts[2];
                    tokenInfo.DBFormattedToken3 = dbIdentParts[0];
                    tokenInfo.DBFormattedToken2 = dbIdentParts[1];
                    tokenInfo.DBFormattedToken1 = dbIdentParts[2];
                    break;
            }

            return tokenInfo;
        }
        #endregion

        #region User Defined Items Matching.

        #region In-Scope Item list

        /// <summary>
        /// Gets the parent item from scope.
        /// </summary>
        /// <param name="scopeItems">Scope items.</param>
        /// <param name="cmd">The command.</param>
        /// <returns>True if schema and parent know</returns>
        private static bool GetParentItemFromScope(StatementScopeItems scopeItems, OracleSQLPlusISQLCommand cmd)
        {
            // Only package specs and bodies supply a parent: the package name becomes ParentName
            // and its owner SchemaName. Any other statement leaves both unchanged and returns
            // false.
            if (cmd.StmtSubType == OracleSQLPlusStmtSubType.G_S_CREATE_PACKAGE_HEADER ||
                cmd.StmtSubType == OracleSQLPlusStmtSubType.G_S_CREATE_PACKAGE_BODY)
            {
                DbObjectName objectName = OracleSQLPlusScriptParser.GetSymbolObjectName(cmd as OracleSQLPlusSQLCommand, false);
                scopeItems.ParentName = objectName.GetObjectName(true);
                scopeItems.SchemaName = objectName.GetParentName(true);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the items in scope.
        /// this calls the SQL Plus service
        /// </summary>
        /// <param name="tokenInfo">The token information.</param>
        /// <param name="parseContext">The parse context.</param>
        /// <param name="req">The req.</param>
        /// <param name="cmd">The command.</param>
        /// <param name="isIdentifier">To know if the item is Identifer or keyword</param>
        /// <returns>
        /// Statement scope item info
        /// </returns>
        public static (StatementScopeItems, AliasInfo, bool) GetItemsinScope(
            TokenRequestResponse tokenInfo,
            ParseContext parseContext,
            StatementContextRequestParams req,
            OracleSQLPlusISQLCommand cmd,
            bool isIdentifier)
        {
            // Returns the scope items, the aliases seen (null when a local or exact match ends the
            // search), and whether the token is treated as an identifier.
            StatementScopeItems scopeItems = new StatementScopeItems();

            // Only a bare name, meaning Token2 without Token1 or Token3, can be a local variable
            // or parameter.
            var isSingleToken = tokenInfo.Token1 == null &&
                tokenInfo.Token3 == null &&
                tokenInfo.Token2 != null;
            AliasInfo aliasInfo = null;
            bool parentFound = false;

            try
            {
                if (isSingleToken)
                {
                    // check if the first token is local item (like method parameter, local variable)
                    (List<SymbolInformationResponse> localObjList, string paramName) = CheckIfLocalMember(cmd, tokenInfo, req.ProviderType, req.Line);
                    // paramName is the routine whose parameter matched, or null.
                    scopeItems.ParentName = paramName;

                    if (localObjList.Count > 0)
                    {
                        // For a type-definition request, each local symbol is replaced by its data
                        // type. A dotted type becomes a schema-qualified token; an undotted one is
                        // looked up again as a local declaration.
                        if (req.ProviderType == IntellisenseProviderType.TypeDefinition)
                        {
                            // if the provider type is type definition
                            // we need to return the columns for cursor / user-defined object
                            List<SymbolInformationResponse> newtoken = new List<SymbolInformationResponse>();
                            scopeItems.MatchedTokens = new List<TokenRequestResponse>();
                            foreach (var item in localObjList)
                            {
                                if (item.DataType is null)
                                {
                                    // found nothing
                                }
                                else if (item.DataType.IsDottedName)
                                {
                                    TokenRequestResponse dbObject = new TokenRequestResponse
                                    {
                                        Token3 = item.DataType.GetParentName(false),
                                        Token2 = item.DataType.GetObjectName(false),
                                    };
                                    dbObject.DBFormattedToken3 = ParserUtils.getDBFormattedName(dbObject.Token3);
                                    dbObject.DBFormattedToken2 = ParserUtils.getDBFormattedName(dbObject.Token2);
                                    scopeItems.MatchedTokens.Add(dbObject);
                                }
                                else
                                {
                                    // not dotted, insert the item and find it if it is local object again
                                    tokenInfo.Token2 = item.DataType.GetObjectName(false);
                                    // tokenInfo itself is overwritten with the type name, so from
                                    // here on it describes the type, not the original variable.
                                    tokenInfo.DBFormattedToken2 = ParserUtils.getDBFormattedName(tokenInfo.Token2);
                                    var localResult = CheckIfLocalMember(cmd, tokenInfo, req.ProviderType, req.Line);
                                    List<SymbolInformationResponse> lstLocals = localResult.Item1;
                                    paramName = localResult.Item2;
                                    scopeItems.ParentName = paramName;
                                    // Only the first local match for a type is used.
                                    if (lstLocals != null && lstLocals.Count > 0)
                                    {
                                        newtoken.Add(lstLocals[0]);
                                    }
                                    else
                                    {
                                        scopeItems.MatchedTokens.Add(new TokenRequestResponse
                                        {
                                            Token2 = tokenInfo.Token2,
                                            DBFormattedToken2 = tokenInfo.DBFormattedToken2,
                                        });
                                    }
                                } // else if (item.DataType.IsDottedName)
                            } // foreach (var item in localObjList)

                            // No type resolved to a local declaration, so this returns the type
                            // names in MatchedTokens, with the package as parent when inside one,
                            // and treats the token as an identifier.
                            if (newtoken == null || newtoken.Count == 0)
                            {
                                GetParentItemFromScope(scopeItems, cmd);
                                return (scopeItems, null, true);
                            }
                            else
                            {
                                // The local type declarations replace the variables, so
                                // MatchedObjects below holds the types.
                                localObjList = newtoken;
                            }
                        } // if (req.ProviderType == IntellisenseProviderType.TypeDefinition)

                        foreach (var localObj in localObjList)
                        {
                            scopeItems.MatchedObjects.Add(ParserUtils.getParsedLocalObject(localObj));
                        }

                        scopeItems.MatchFound = true;
                    } // if (localObjList.Count > 0)
                }

                // check if matches with Schema/Object/Package/ etc.
                if (!scopeItems.MatchFound)
                {
                    // Runs only when no local matched; a package spec or body sets ParentName and
                    // SchemaName here and counts as an identifier.
                    parentFound = GetParentItemFromScope(scopeItems, cmd);
                }
            }
            catch (Exception ex)
            {
                // Local lookup failures are logged and swallowed; table and alias matching below
                // still runs.
                Logger.Log("Exception on getting local items" + ex, nameof(GetItemsinScope));
            }

            // A named-notation hover or an argument list also marks the token as an identifier.
            isIdentifier = isIdentifier || scopeItems.MatchFound || parentFound ||
                !string.IsNullOrEmpty(tokenInfo.ParameterToken) || tokenInfo.ParamList != null;

            // Now check if matching Table/Alias/columns exist in the list.
            if (!scopeItems.MatchFound)
            {
                // Type-definition requests skip table and alias matching and return only the local
                // and parent results.
                if (req.ProviderType != IntellisenseProviderType.TypeDefinition)
                {
                    (aliasInfo, isIdentifier) = GetTablesAndColumnsFromScope(scopeItems, tokenInfo, parseContext, req, cmd, isSingleToken, isIdentifier);
                }
                else
                {
                    return (scopeItems, null, isIdentifier);
                }
            }

            return (scopeItems, aliasInfo, isIdentifier);
        }

        /// <summary>
        /// Gets the tables and columns from scope.
        /// </summary>
        /// <param name="scopeItems">Scope Items info</param>
        /// <param name="tokenInfo">The token information.</param>
        /// <param name="parseContext">The parse context.</param>
        /// <param name="req">The req.</param>
        /// <param name="cmd">The command.</param>
        /// <param name="isSingleToken">if set to <c>true</c> [is single token].</param>
        /// <param name="isIdentifier">The is identifier.</param>
        /// <returns>
        /// Tables and columns in scope
        /// </returns>
        private static (AliasInfo, bool) GetTablesAndColumnsFromScope(
            StatementScopeItems scopeItems,
            TokenRequestResponse tokenInfo,
            ParseContext parseContext,
            StatementContextRequestParams req,
            OracleSQLPlusISQLCommand cmd,
            bool isSingleToken,
            bool isIdentifier)
        {
            // Fills scopeItems from the tables, aliases and columns visible at the cursor. Returns
            // the aliases seen, or null once an alias or table name matches, along with the
            // possibly widened identifier flag.
            bool matchFoundInAlias = false;
            bool matchFoundInColumn = false;
            AliasInfo aliasInfo = new AliasInfo();
            IParsedObject potentialMatch = null;

            // Scope search needs a parse context and an identifier; the CREATE TABLE and ALTER
            // TABLE checks below run either way.
            if (isIdentifier && parseContext is null == false)
            {
                try
                {
                    DmlScope activeScope = parseContext.GetDmlActiveScope(req.Offset) as DmlScope;
                    if (!(activeScope is null) &&
                        activeScope.DmlScopeType != DmlScopeType.DMLST_OTHERS_CLAUSE)
                    {
                        // ---- INSERT STATEMENT CASE
                        var inScopeDmlItems = parseContext.GetInScopeDmlItems(
                            req.Line - cmd.StartLine,
                            req.Column - cmd.StartColumn,
                            ParsedObjectType.POT_TABLE);
                        if (inScopeDmlItems != null)
                        {
                            scopeItems.Tables = new List<ParsedTable>();
                            foreach (var dmlItem in inScopeDmlItems)
                            {
                                ParsedTable table = ParserUtils.getParsedTable(dmlItem.ParsedObject as OracleInternal.StatementsInfo.ParsedTable, null);
                                // Only plain named tables are compared; a table given by an
                                // expression is neither matched nor listed.
                                if (table.TableReferenceExpression is null)
                                {
                                    // A matching DML target table wins at once: it becomes the
                                    // matched object and Tables is cleared.
                                    if (ParserUtils.tokenEquals(tokenInfo.DBFormattedToken2, table.Name) &&
                                        (isSingleToken || ParserUtils.tokenEquals(tokenInfo.DBFormattedToken3, table.Schema)))
                                    {
                                        scopeItems.MatchedObjects.Add(table);
                                        scopeItems.Tables = null;
                                        return (aliasInfo, isIdentifier);
                                    }
                                    else
                                    {
                                        scopeItems.Tables.Add(table);
                                    }
                                }
                            }
                        }
                    } // if (activeScope is null == false)

                    // ---- QUERY SPECIFICATION
                    var inScopeItems = parseContext.GetInScopeAliasedItems(
                        req.Line - cmd.StartLine,
                        req.Column - cmd.StartColumn,
                        ParsedObjectType.POT_ALIAS);
                    // The alias query covers the query blocks in scope; Tables keeps any DML
                    // tables collected above.
                    if (inScopeItems != null)
                    {
                        // ---- IN SCOPE ITEM EXIST
                        if (scopeItems.Tables is null)
                        {
                            // if not MetaDataCache.GetDmlActiveScope(...)
                            scopeItems.Tables = new List<ParsedTable>();
                        }

                        foreach (var parsedItem in inScopeItems)
                        {
                            switch (parsedItem.ParsedObject.ParsedObjectType)
                            {
                                case ParsedObjectType.POT_TABLE:
                                    ParsedTable table = ParserUtils.getParsedTable(parsedItem.ParsedObject as OracleInternal.StatementsInfo.ParsedTable, parseContext);

                                    if (!string.IsNullOrEmpty(parsedItem.Alias))
                                    {
                                        // A bare token equal to an alias is an alias match. An
                                        // alias equal to Token3 means the token is a column
                                        // qualified by that alias, as in 'e.ename' with alias e.
                                        if (isSingleToken && ParserUtils.tokenEquals(tokenInfo.DBFormattedToken2, parsedItem.Alias))
                                        {
                                            potentialMatch = ParserUtils.getParsedAlias(parsedItem);
                                            scopeItems.MatchFound = matchFoundInAlias = true;
                                        }
                                        else if (ParserUtils.tokenEquals(tokenInfo.DBFormattedToken3, parsedItem.Alias))
                                        {
                                            matchFoundInColumn = true;
                                        }
                                    }

                                    if (table.TableReferenceExpression is null)
                                    {
                                        // A bare name, or schema.table with no third part, that
                                        // matches a plain table ends the search.
                                        if (ParserUtils.tokenEquals(tokenInfo.DBFormattedToken2, table.Name) &&
                                            (isSingleToken
                                                || (ParserUtils.tokenEquals(tokenInfo.DBFormattedToken3, table.Schema) &&
                                                    tokenInfo.DBFormattedToken1 is null)))
                                        {
                                            potentialMatch = table;

                                            // There's an object with matching name, no need to search further
                                            scopeItems.Tables = null;
                                            matchFoundInAlias = true;
                                        }
                                        else
                                        {
                                            scopeItems.Tables.Add(table);
                                        }
                                    }

                                    aliasInfo.TableAliases.Add(ParserUtils.getAliasedItem(parsedItem, table));
                                    break;

                                case ParsedObjectType.POT_COLUMN:
                                    var col = parsedItem.ParsedObject as OracleInternal.StatementsInfo.ParsedColumn;
                                    // A column alias match sets MatchFound but does not end the
                                    // loop, so a later item can still replace potentialMatch.
                                    if (!string.IsNullOrEmpty(parsedItem.Alias) &&
                                        ParserUtils.tokenEquals(tokenInfo.DBFormattedToken2, parsedItem.Alias))
                                    {
                                        potentialMatch = ParserUtils.getParsedAlias(parsedItem);
                                        scopeItems.MatchFound = true;
                                    }

                                    if (col != null && col.ColumnExpression is null)
                                    {
                                        if (ParserUtils.tokenEquals(tokenInfo.DBFormattedToken2, col.Name))
                                        {
                                            potentialMatch = ParserUtils.getParsedColumn(col);
                                            // A bare name matches any column of that name, and
                                            // 'table.col' needs the column's table;
                                            // 'schema.table.col' is checked in the next branch.
                                            matchFoundInColumn = isSingleToken
                                                || (ParserUtils.tokenEquals(tokenInfo.DBFormattedToken3, col.Table) &&
                                                    tokenInfo.DBFormattedToken1 is null);
                                        }
                                        else if (ParserUtils.tokenEquals(tokenInfo.DBFormattedToken1, col.Name) &&
                                                 ParserUtils.tokenEquals(tokenInfo.DBFormattedToken2, col.Table) &&
                                                 ParserUtils.tokenEquals(tokenInfo.DBFormattedToken3, col.Schema))
                                        {
                                            potentialMatch = ParserUtils.getParsedColumn(col);
                                            matchFoundInColumn = true;
                                        }
                                    }

                                    break;
                            }

                            // The first alias or table-name match stops the loop, so items after
                            // it are not examined and the aliases are dropped.
                            if (matchFoundInAlias)
                            {
                                // In SQL*Plus, SELECT * FROM emp emp, is not considered ambigoius
                                scopeItems.Tables = null;
                                aliasInfo = null;
                                break;
                            }
                        }

                        if (potentialMatch != null)
                        {
                            // A column candidate is kept only if its qualification matched; tables
                            // and aliases are kept as found.
                            if (potentialMatch.ParsedObjectType != ParsedObjectType.POT_COLUMN || matchFoundInColumn)
                            {
                                scopeItems.MatchedObjects.Add(potentialMatch);
                            }
                        }
                    } // if (inScopeItems != null)
                }
                catch (Exception ex)
                {
                    // Errors here are logged, and the self-reference checks below still run.
                    Logger.Error("Exception on getting aliases in scope: " + ex.Message,
                        nameof(GetTablesAndColumnsFromScope));
                }
            }

            try
            {
                // SQL*Plus couldn't match an alias, but a CREATE TABLE and CREATE INDEX command can refer to themselves
                // without using aliases
                if (!scopeItems.MatchFound)
                {
                    // CREATE TABLE and ALTER TABLE can name their own table without an alias; that
                    // table is either matched or added to Tables.
                    if (cmd.StmtSubType == OracleSQLPlusStmtSubType.G_S_CREATE_TABLE)
                    {
                        DbObjectName objectName = OracleSQLPlusScriptParser.GetSymbolObjectName(cmd as OracleSQLPlusSQLCommand, false);
                        if (objectName != null)
                        {
                            ParsedTable table = ParserUtils.getParsedTableFromObjectName(objectName);
                            if (tokenInfo.DBFormattedToken2.Equals(table.DBFormatedName) &&
                                (isSingleToken ||
                                 tokenInfo.DBFormattedToken3.Equals(table.DBFormatedSchema)))
                            {
                                potentialMatch = table;
                                scopeItems.Tables = null;
                                isIdentifier = true;
                            }
                            else
                            {
                                if (scopeItems.Tables is null)
                                {
                                    scopeItems.Tables = new List<ParsedTable>();
                                }

                                scopeItems.Tables.Add(table);
                                // A bare token equal to the table's schema, such as 'hr' in CREATE
                                // TABLE hr.emp, is also an identifier.
                                if ((isSingleToken && tokenInfo.DBFormattedToken2.Equals(table.DBFormatedSchema)))
                                {
                                    isIdentifier = true;
                                }
                            }
                        }
                    }

                    if (cmd.StmtSubType == OracleSQLPlusStmtSubType.G_S_ALTER)
                    {
                        // The statement must read 'ALTER TABLE <name>': TABLE is expected as token
                        // 1, and the dotted name is read from token 2.
                        var lexerTokens = LexerToken.parse(cmd.ModifiedSQL);
                        if (lexerTokens != null &&
                            lexerTokens.Count > 2 &&
                            string.Equals(lexerTokens[1].content, "TABLE", StringComparison.OrdinalIgnoreCase))
                        {
                            DbObjectName objectName = OracleSQLPlusScriptParser.GetDottedObjectName(lexerTokens, 2).Item1;
                            ParsedTable table = ParserUtils.getParsedTableFromObjectName(objectName);
                            if (tokenInfo.DBFormattedToken2.Equals(objectName.GetObjectName(true)) &&
                                (isSingleToken ||
                                 tokenInfo.DBFormattedToken3.Equals(objectName.GetParentName(true))))
                            {
                                potentialMatch = table;
                                scopeItems.Tables = null;
                                isIdentifier = true;
                            }
                            else
                            {
                                if (scopeItems.Tables is null)
                                {
                                    scopeItems.Tables = new List<ParsedTable>();
                                }

                                scopeItems.Tables.Add(table);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception on getting local items" + ex, nameof(GetTablesAndColumnsFromScope));
            }

            return (aliasInfo, isIdentifier);
        }

        /// <summary>
        /// Checks if local member.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="tokenTuple">The token tuple.</param>
        /// <param name="providerType">Type of the provider.</param>
        /// <param name="line">The line.</param>
        /// <returns>
        /// List of local symbol information
        /// </returns>
        public static (List<SymbolInformationResponse>, string) CheckIfLocalMember(
            OracleSQLPlusISQLCommand cmd,
            TokenRequestResponse tokenTuple,
            IntellisenseProviderType providerType,
            int line)
        {
            // Finds local declarations or routine parameters named like Token2 and visible on
            // line. Returns an empty list when none match, (null, null) when the command has no
            // symbol information, and the routine whose parameter matched.
            List<SymbolInformationResponse> localSymbols = OracleSQLPlusScriptParser.getSymbolInfoFromCommand(cmd);
            if (localSymbols is null)
            {
                return (null, null);
            }

            string paramName = null;
            // Starts as the whole command and narrows to the innermost scope that declares a
            // match, so an inner declaration hides an outer one of the same name.
            ScriptSelection lineSelection = new ScriptSelection
            {
                StartLine = cmd.StartLine,
                EndLine = cmd.EndLine
            };
            List<SymbolInformationResponse> localObjList = new List<SymbolInformationResponse>();
            foreach (SymbolInformationResponse localSym in localSymbols)
            {
                // string.Equals compares ordinally and case-sensitively against the DB-formatted
                // token.
                if (!localSym.IsParent &&
                    string.Equals(tokenTuple.DBFormattedToken2, localSym.ObjectName) &&
                    line >= localSym.Scope.StartLine &&
                    line <= localSym.Scope.EndLine)
                {
                    bool reset = false;
                    // A nested scope replaces the current one and clears matches from outer scopes
                    // once its symbol is added. A scope that is neither nested nor equal to the
                    // current one is skipped.
                    if (localSym.Scope.IsNestedOf(lineSelection))
                    {
                        lineSelection = localSym.Scope;
                        reset = true;
                    }
                    else if (!localSym.Scope.Equals(lineSelection))
                    {
                        continue;
                    }

                    // With an argument list, overloads are filtered by count: for 2 arguments a
                    // procedure needs 2 parameters and a function 3. Unknown symbols never match.
                    if ((tokenTuple.ParamList != null &&
                             ((localSym.LocalObjectType == LocalSymbolType.Procedure &&
                               localSym.SymbolParams != null &&
                               localSym.SymbolParams.Count != tokenTuple.ParamList.Count) ||
                              (localSym.LocalObjectType == LocalSymbolType.Function &&
                                localSym.SymbolParams != null &&
                                localSym.SymbolParams.Count != (tokenTuple.ParamList.Count + 1)))) ||
                          localSym.LocalObjectType == LocalSymbolType.Unknown)
                    {
                        // it's not a match if parameter list is supplied and is not 0 and parameter list does
                        // not match
                        continue;
                    }

                    if (cmd.StmtSubType == OracleSQLPlusStmtSubType.G_S_CREATE_PACKAGE_HEADER ||
                        cmd.StmtSubType == OracleSQLPlusStmtSubType.G_S_CREATE_PACKAGE_BODY)
                    {
                        // In a package, variables, types and other non-routines are collected.
                        if (localSym.LocalObjectType != LocalSymbolType.Procedure &&
                            localSym.LocalObjectType != LocalSymbolType.Function)
                        {
                            if (reset)
                            {
                                localObjList.Clear();
                            }

                            localObjList.Add(localSym);
                        }

                        // For type definition, for definition in a PACKAGE spec, or for
                        // implementation in a PACKAGE BODY, only a symbol declared on the
                        // requested line is collected; others are skipped before the token is
                        // rewritten.
                        if (providerType == IntellisenseProviderType.TypeDefinition ||
                            (string.Equals((cmd as OracleSQLPlusSQLCommand)?.ObjectType, "PACKAGE", StringComparison.OrdinalIgnoreCase) &&
                             providerType == IntellisenseProviderType.Definition) ||
                            (string.Equals((cmd as OracleSQLPlusSQLCommand)?.ObjectType, "PACKAGE BODY", StringComparison.OrdinalIgnoreCase) &&
                             providerType == IntellisenseProviderType.Implementation))
                        {
                            if (line != localSym.StartLine)
                                continue;

                            if (reset)
                            {
                                localObjList.Clear();
                            }

                            localObjList.Add(localSym);
                        }

                        // The token is then qualified with the package name: for package hr.pkg,
                        // 'x' becomes hr.pkg.x, and for an undotted pkg it becomes pkg.x. Callers
                        // see the rewritten tokenTuple.
                        DbObjectName objectName = OracleSQLPlusScriptParser.GetSymbolObjectName(cmd as OracleSQLPlusSQLCommand, false);
                        if (objectName.IsDottedName)
                        {
                            tokenTuple.Token1 = tokenTuple.Token2;
                            tokenTuple.Token3 = objectName.GetParentName(false);
                            tokenTuple.Token2 = objectName.GetObjectName(false);

                            tokenTuple.DBFormattedToken1 = tokenTuple.DBFormattedToken2;
                            tokenTuple.DBFormattedToken3 = ParserUtils.getDBFormattedName(tokenTuple.Token3);
                            tokenTuple.DBFormattedToken2 = ParserUtils.getDBFormattedName(tokenTuple.Token2);
                        }
                        else
                        {
                            tokenTuple.Token3 = objectName.GetObjectName(false);
                            tokenTuple.DBFormattedToken3 = ParserUtils.getDBFormattedName(tokenTuple.Token3);
                        }

                        // call break as we won't have end tokens in packages
                        break;
                    }

                    // Outside packages, a cursor inside the symbol's own lines, such as in a
                    // procedure body, returns that symbol alone.
                    if (line >= localSym.StartLine && line <= localSym.EndLine)
                    {
                        localObjList.Clear();
                        localObjList.Add(localSym);

                        return (localObjList, paramName);
                    }
                    else
                    {
                        if (reset)
                        {
                            localObjList.Clear();
                        }

                        localObjList.Add(localSym);
                    }
                }
                else if (localSym.SymbolParams != null)
                {
                    // Check in method parameter
                    foreach (MethodParam param in localSym.SymbolParams)
                    {
                        // Reached only when the symbol itself did not match; its parameters are
                        // checked instead.
                        if (string.Equals(tokenTuple.DBFormattedToken2, param.Name) &&
                            line >= param.Scope.StartLine &&
                            line <= param.Scope.EndLine)
                        {
                            // StartLine and EndLine both hold the routine's first line.
                            SymbolInformationResponse localObj = new SymbolInformationResponse
                            {
                                ObjectName = param.Name,
                                QuoteNeeded = param.QuoteNeeded,
                                LocalObjectType = LocalSymbolType.Parameter,
                                ObjectTypeName = "PARAMETER",
                                DataType = param.DataType,
                                Direction = param.Direction,
                                StartLine = localSym.StartLine,
                                EndLine = localSym.StartLine
                            };
                            // Reports the owning routine, quoted when its name needs quotes.
                            paramName = localSym.QuoteNeeded ?
                                "\"" + localSym.ObjectName + "\"" :
                                localSym.ObjectName;
                            // A cursor inside that routine returns the parameter alone; otherwise
                            // the parameter is added and the search goes on.
                            if (line >= localSym.StartLine && line <= localSym.EndLine)
                            {
                                localObjList.Clear();
                                localObjList.Add(localObj);

                                return (localObjList, paramName);
                            }
                            else
                            {
                                localObjList.Add(localObj);
                            }
                        }
                    }
                }
            }

            return (localObjList, paramName);
        }
        #endregion
        #endregion
    }
}
