/*
 * Analyses the SQL or PL/SQL command around the editor cursor for auto-completion, using one
 * OracleLpParser shared by all callers. getAliasesAndStamentContext parses the command text and
 * shifts the cursor line so that it counts from the command start. It reads the statement context
 * at that position and, when the parse succeeded or recovered, converts the parser's in-scope
 * aliased items into this namespace's AliasInfo through ParserUtils. invokeLSParser lets callers
 * skip PL/SQL blocks longer than maximmumCodeLineToProcess lines. The other classes are local
 * types that hold each raw name next to its DB-formatted form, and ParserUtils builds them from
 * parser objects and maps line and column to buffer offsets.
 */
using Oracle.Management.Omo;
using Oracle.VsDevTools.ManagedSqlPlus;
using OracleInternal.SqlAndPlsqlParser;
using OracleInternal.StatementsInfo;
using ZalraNia.Infrastructure;
using ZalraNia.Services.CodeNavigation.Contracts;
using ZalraNia.Services.LanguageService.Contracts;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using ZalraNia.Services.Workspace.Contracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ZalraNia.Services.LanguageService
{
    /// <summary>
    /// Every member is static, so all callers share the parser that getParser creates.
    /// </summary>
    public class oracleAutoCompletionHelper
    {
        #region Private Fields
        /// <summary>
        /// parser singleton instance
        /// </summary>
        private static OracleLpParser _parser;

        /// <summary>
        /// restrict max line count that Language Server sends over to parser to parse
        /// </summary>
        public const int maximmumCodeLineToProcess = 5000;
        #endregion

        #region Private methods
        /// <summary>
        /// Creates the parser instance initially only once
        /// </summary>
        /// <returns>oracle lp instance</returns> 
        private static OracleLpParser getParser()
        {
            // The parser is created on first use, and every later call reuses the same instance.
            if (_parser == null)
            {
                _parser = new OracleLpParser(0);
            }
            return _parser;
        }
        #endregion

        #region public methods
        /// <summary>
        /// returns the parsecontext from the parser.
        /// </summary>
        /// <param name="statement">statement</param>
        /// <returns>ParseContext</returns>
        public static ParseContext getParseContext(string statement)
        {
            // The parser is obtained even when the statement is empty, so the first call always
            // creates it.
            OracleLpParser parser = getParser();
            // if object is not null and text is not empty
            if (!String.IsNullOrEmpty(statement))
            {
                // The result exposes Success and ErrorInfo, which getAliasesAndStamentContext uses
                // to decide whether position lookups can be trusted.
                return parser.CheckStatements(statement);
            }

            // Null or empty text returns null instead of a parse, so callers must check for null
            // before using the result.
            return null;
        }

        /// <summary>
        /// returns the statement context
        /// (You can check the position if its not beginning/end by yourself-ex, cursor is in the middle of a statement)
        /// </summary>
        /// <param name="_parseContext"></param>
        /// <param name="parseSuccessOrParseRecovered"></param>
        /// <param name="line">relative line number of the statement</param>
        /// <param name="column"></param>
        /// <returns></returns>
        private static StatementContext getStatementContext(ParseContext _parseContext, bool parseSuccessOrParseRecovered, int line, int column)
        {
            Stack<StatementContext> stmtContexts = null;
            StatementContext currentStatementContext = (StatementContext)(-1);

            // After a successful or recovered parse, contexts come from a lookup at the given line
            // and column. Otherwise they come from the stack stored in ErrorInfo, which does not
            // depend on the position, and they stay null when ErrorInfo is missing.
            try
            {
                // stack of statementcontexts
                stmtContexts = parseSuccessOrParseRecovered ? _parseContext.GetStatementsContexts(line, column) :
                    _parseContext.ErrorInfo != null ? _parseContext.ErrorInfo.StatementContexts : null;

                // statement context
                if (stmtContexts != null && stmtContexts.Count > 0)
                {
                    // Peek reads the last-pushed context without removing it from the parser's
                    // stack.
                    currentStatementContext = stmtContexts.Peek();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message);
            }

            // Returns (StatementContext)(-1) when no stack was found, the stack was empty or the
            // lookup threw.
            return currentStatementContext;
        }

        /// <summary>
        /// Parse the current command sql and get the 
        /// table/column aliases at cursor position
        /// </summary>
        /// <param name="currentLine">current line of intellisense trigger( '.' or ctrl_space)</param>
        /// <param name="tokenRequest">token  request object from the parameters.
        /// </param>
        /// <param name="statement">Sql statement to check for Aliases.
        /// </param>
        /// <returns>AliasInfo and the statement context at the cursor position</returns>
        public static (AliasInfo, StatementContext) getAliasesAndStamentContext(string currentLine, TokenRequestParameter tokenRequest, string statement, int commandStartLine)
        {
            // These defaults are what the caller gets for empty text or when an exception occurs
            // before anything is found.
            AliasInfo aliasInfo = new AliasInfo();
            StatementContext currentStatementContext = (StatementContext)(-1);

            try
            {
                //get parse context from the parser. returns null, if no statement found
                ParseContext _parseContext = getParseContext(statement);

                // getParseContext returns null only for null or empty text, so in that case
                // nothing is looked up.
                if (_parseContext != null)
                {
                    // tokenRequest.Column points to the next column
                    int column = tokenRequest.Column - 1;
                    // previous line, if first word of command was newline (Enter pressed)
                    if (!String.IsNullOrEmpty(currentLine) && currentLine.Trim().Length == 0)
                        column = 0;
                    // The position is usable when the parse succeeded, or when it failed but
                    // ErrorInfo reports that the parser recovered. This flag selects both the
                    // context source and whether aliases are read at all.
                    bool parseSuccessOrParseRecovered = _parseContext.Success || (!_parseContext.Success &&
                        _parseContext.ErrorInfo != null && _parseContext.ErrorInfo.ParseRecovered) ? true : false;

                    currentStatementContext =
                        getStatementContext(_parseContext, parseSuccessOrParseRecovered, tokenRequest.Line - commandStartLine, column);

                    // if parse success or parse recovered then get the aliased items
                    if (parseSuccessOrParseRecovered)
                    {
                        // Items are requested with ParsedObjectType.Unknown, and the switch below
                        // keeps only Table and Column items; every other kind is dropped.
                        List<OracleInternal.StatementsInfo.AliasedItem> aliasedItems = _parseContext.GetInScopeAliasedItems((int)(tokenRequest.Line - commandStartLine), column, ParsedObjectType.Unknown);
                        foreach (OracleInternal.StatementsInfo.AliasedItem aliasedItem in aliasedItems)
                        {
                            switch (aliasedItem.ParsedObject.ParsedObjectType)
                            {
                                // if its table alias, add to metadata object
                                case ParsedObjectType.Table:
                                    // The parse context is passed along so that a table given by a
                                    // reference expression also gets its
                                    // TableReferenceExpressionDetail filled.
                                    ParsedTable parsedTable = ParserUtils.getParsedTable(aliasedItem.ParsedObject as OracleInternal.StatementsInfo.ParsedTable, _parseContext);
                                    ZalraNia.Services.LanguageService.AliasedItem temp = ParserUtils.getAliasedItem(aliasedItem, parsedTable);
                                    // A table alias is skipped only when an entry with the same
                                    // alias already points to a plain table (no reference
                                    // expression) with the same schema and name. For example, FROM
                                    // EMPK EMPK reported twice yields one entry, while the same
                                    // alias on a different table yields two entries.
                                    bool isDuplicate = false;

                                    // for loop is added to handle one scenario: SELECT* FROM EMPK EMPK ORDER BY DEPTNO .. in this case cannot assume LDB.EMPK(1)==null || LDB.EMPK(2)==null 
                                    for (int i = 0; i < aliasInfo.TableAliases.Count; i++)
                                    {
                                        var item = aliasInfo.TableAliases[i];
                                        if (item.Alias == temp.Alias)
                                        {
                                            if (item.ParsedObject != null &&
                                                item.ParsedObject.ParsedObjectType == ParsedObjectType.Table)
                                            {
                                                ParsedTable parsesObj = item.ParsedObject as ParsedTable;
                                                if (parsesObj != null && parsesObj.TableReferenceExpression == null &&
                                                    parsesObj.Schema == parsedTable.Schema && parsesObj.Name == parsedTable.Name)
                                                {
                                                    isDuplicate = true;
                                                    break;
                                                }    
                                            }
                                        }
                                    }

                                    if (isDuplicate == false)
                                    {
                                        aliasInfo.TableAliases.Add(temp);
                                    }
                                    break;

                                // if its column alias, add to column aliases
                                case ParsedObjectType.Column:
                                    OracleInternal.StatementsInfo.ParsedColumn col = aliasedItem.ParsedObject as OracleInternal.StatementsInfo.ParsedColumn;
                                    ParsedColumn parsedColumn = null;
                                    // A column alias of an expression keeps a null ParsedObject
                                    // but is still added, so entries in ColumnAliases may carry no
                                    // column.
                                    if (col != null && col.ColumnExpression == null)
                                    {
                                        parsedColumn = ParserUtils.getParsedColumn(col);
                                    }
                                    // Column aliases are not checked for duplicates.
                                    aliasInfo.ColumnAliases.Add(ParserUtils.getAliasedItem(aliasedItem, parsedColumn));
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception, the aliases collected so far and any context already found
                // are still returned.
                Logger.Log(ex.Message);
            }

            return (aliasInfo, currentStatementContext);
        }

        /// <summary>
        /// Responsible for checking if the command is too long and not parse it.
        /// </summary>
        /// <param name="currentCommand">current sql plus command</param>
        /// <param name="statement">statement to check</param>
        /// <returns></returns>
        internal static bool invokeLSParser(OracleSQLPlusISQLCommand currentCommand, string statement)
        {
            // Defaults to parsing. Only a PL/SQL command that is shown to be too long turns this
            // off, and an exception leaves it true.
            bool shouldContinueToParse = true;

            // 1. check for plsql loop
            try
            {
                if (currentCommand != null && currentCommand.StmtType == OracleSQLPlusStmtType.G_C_PLSQL)
                {
                    int sourceLines = currentCommand.EndLine - currentCommand.StartLine;

                    if (sourceLines > maximmumCodeLineToProcess)
                    {
                        shouldContinueToParse = false;
                        Logger.Log(String.Format("Not parsing,source code lines: {0}", sourceLines));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }

            return shouldContinueToParse;
        }

        #endregion
    }

    // ------------------------------------------------------------------------
    /// <summary>
    /// Holds the table and column alias.
    /// </summary>
    public class AliasInfo
    {
        /// <summary>
        /// Constructor. Initializes the member variables.
        /// </summary>
        public AliasInfo()
        {
            // Both lists exist from construction, so code filling or reading them does not check
            // for null.
            ColumnAliases = new List<AliasedItem>();
            TableAliases = new List<AliasedItem>();
        }

        /// <summary>
        /// Column aliases.
        /// </summary>
        /// 
        public List<AliasedItem> ColumnAliases;

        /// <summary>
        /// Table aliases.
        /// </summary>
        /// 
        public List<AliasedItem> TableAliases;
    }

    /// <summary>
    /// The base property reports Unknown. ParsedColumn, ParsedTable and ParsedLocalObject override
    /// it, but ParsedAlias does not, so a ParsedAlias reports Unknown.
    /// </summary>
    public abstract class ParsedObjectBase : IParsedObject
    {
        public virtual ParsedObjectType ParsedObjectType
        {
            get { return ParsedObjectType.Unknown; }
        }
    }


    /// <summary>
    /// Holds each name part twice, raw and DB-formatted. The internal setters mean instances are
    /// filled inside this assembly, here by ParserUtils.
    /// </summary>
    public class ParsedColumn : ParsedObjectBase
    {
        public override ParsedObjectType ParsedObjectType
        {
            get
            {
                return ParsedObjectType.Column;
            }
        }

        public string Schema { get; internal set; }

        public string DBFormatedSchema { get; internal set; }

        public string Table { get; internal set; }

        public string DBFormatedTable { get; internal set; }

        public string Name { get; internal set; }

        public string DBFormatedName { get; internal set; }

        /// <summary>
        /// Non-null when the alias names an expression. getAliasesAndStamentContext then skips
        /// building a ParsedColumn for it.
        /// </summary>
        public string ColumnExpression { get; internal set; }
    }

    public class ParsedTable : ParsedObjectBase
    {
        public override ParsedObjectType ParsedObjectType
        {
            get
            {
                return ParsedObjectType.Table;
            }
        }

        public string Schema { get; internal set; }

        public string DBFormatedSchema { get; internal set; }

        public string Name { get; internal set; }

        public string DBFormatedName { get; internal set; }

        /// <summary>
        /// Non-null when the table is given by an expression. The duplicate check in
        /// getAliasesAndStamentContext only matches entries where this is null.
        /// </summary>
        public string TableReferenceExpression { get; internal set; }

        /// <summary>
        /// Stays null unless getParsedTable creates it, which it does only when a parse context is
        /// given and TableReferenceExpression is set.
        /// </summary>
        public List<AliasedItem> TableReferenceExpressionDetail { get; set; }

        /// <summary>
        /// Expects TableReferenceExpressionDetail to be created already. Each column item becomes a
        /// ParsedColumn and every other item is converted as a table; a non-table item yields a
        /// null ParsedObject because the as-cast gives null. Tables are converted with a null parse
        /// context, so nested expressions are not expanded further.
        /// </summary>
        public void populateTableReferenceExpression(List<OracleInternal.StatementsInfo.AliasedItem> aliasedItems)
        {
            ParsedObjectBase obj;
            foreach (OracleInternal.StatementsInfo.AliasedItem aliasedItem in aliasedItems)
            {
                AliasedItem item = new AliasedItem();

                if (aliasedItem.ParsedObject.ParsedObjectType == ParsedObjectType.Column)
                {
                    obj = ParserUtils.getParsedColumn((aliasedItem.ParsedObject as OracleInternal.StatementsInfo.ParsedColumn));
                }
                else
                {
                    obj = ParserUtils.getParsedTable((aliasedItem.ParsedObject as OracleInternal.StatementsInfo.ParsedTable), null);
                }
                item.Alias = aliasedItem.Alias;
                item.DBFormatedAlias = ParserUtils.getDBFormattedName(aliasedItem.Alias);
                item.ParsedObject = obj;
                this.TableReferenceExpressionDetail.Add(item);
            }
        }
    }

    public class ParsedLocalObject : ParsedObjectBase
    {
        public override ParsedObjectType ParsedObjectType
        {
            get
            {
                return ParsedObjectType.LocalObject;
            }
        }

        public LocalSymbolType ObjectType { get; set; }

        public string ObjectTypeStr { get; set; }

        public string Name { get; set; }

        public DbObjectName DataType { get; set; }

        public string Direction { get; set; }

        public List<MethodParam> MethodParams { get; set; }

        /// <summary>
        /// Covers whole lines only: getParsedLocalObject sets both columns to 0.
        /// </summary>
        public ScriptSelection Range { get; set; }
    }

    /// <summary>
    /// Built by ParserUtils.getParsedAlias, where AliasedSymbol holds either the raw name or the
    /// expression text, as IsExpression tells.
    /// </summary>
    public class ParsedAlias : ParsedObjectBase
    {
        public LocalSymbolType ObjectType { get; set; }

        public string Alias { get; set; }

        public string AliasedSymbol { get; set; }

        public string DBFormattedAliasedSymbol { get; set; }

        public bool IsExpression { get; set; }
    }

    public class AliasedItem
    {
        public string Alias { get; internal set; }

        public string DBFormatedAlias { get; internal set; }

        public IParsedObject ParsedObject { get; internal set; }
    }

    /// <summary>
    /// Holds a name as a token list plus display text. The constructor leaves isQuoted at its
    /// default false.
    /// </summary>
    public class DbObjectName
    {
        public DbObjectName()
        {
            DisplayName = String.Empty;
            NameTokens = new List<string>();
            IsDottedName = false;
        }

        public string DisplayName { get; set; }

        public List<string> NameTokens { get; set; }

        public bool IsDottedName { get; set; }

        public bool isQuoted {get; set;}

        /// <summary>
        /// Reads the third-from-last token. With tokens [A, B, C] it returns A, and with fewer than
        /// three tokens it returns null.
        /// </summary>
        public string GetParentName(bool dbFormatted = true)
        {
            if (this.NameTokens != null && this.NameTokens.Count > 2)
            {
                if (!dbFormatted)
                {
                    return this.NameTokens[this.NameTokens.Count - 3];
                }
                else
                {
                    return ParserUtils.getDBFormattedName(this.NameTokens[this.NameTokens.Count - 3]);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the last token, formatted by default. With tokens [A, B, C] it returns C, and
        /// with an empty or null list it returns null.
        /// </summary>
        public string GetObjectName(bool dbFormatted = true)
        {
            if (this.NameTokens != null && this.NameTokens.Count > 0)
            {
                if (!dbFormatted)
                {
                    return this.NameTokens[this.NameTokens.Count - 1];
                }
                else
                {
                    return ParserUtils.getDBFormattedName(this.NameTokens[this.NameTokens.Count - 1]);
                }
            }

            return null;
        }

        /// <summary>
        /// The first name added replaces this one and shares the added object's token list instead
        /// of copying it. Later names are appended: display "A" plus "B" becomes A, SPACE, B, and
        /// the tokens become [A, " ", B]. isQuoted and IsDottedName always take the last added
        /// name's values.
        /// </summary>
        public void AddToName(DbObjectName nameToAdd)
        {
            if (nameToAdd != null && nameToAdd.NameTokens != null)
            {
                if (String.IsNullOrEmpty(DisplayName) || this.NameTokens == null)
                {
                    this.DisplayName = nameToAdd.DisplayName;
                    this.NameTokens = nameToAdd.NameTokens;
                }
                else
                {
                    this.DisplayName += OracleSQLPlusConstants.SPACE + nameToAdd.DisplayName;

                    //Add space to the name tokens. Using the space to help split later
                    this.NameTokens.Add(" ");
                    //Add all the new name tokens
                    this.NameTokens.AddRange(nameToAdd.NameTokens);
                }

                isQuoted = nameToAdd.isQuoted;
                IsDottedName = nameToAdd.IsDottedName;
            }
        }
    }
    // ------------------------------------------------------------------------
    /// <summary>
    /// String formatting etc utility methods.
    /// </summary>
    public class ParserUtils
    {
        /// <summary>
        /// Null or empty input is returned unchanged; anything else goes through
        /// UtilsBase.DBFormattedString with the flags false and true.
        /// </summary>
        public static string getDBFormattedName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            return UtilsBase.DBFormattedString(name, false, true);
        }

        /// <summary>
        /// Gets the offset inside parser's internal buffer based on the line and column
        /// </summary>
        /// <returns></returns>
        public static int GetPositionFromLineAndColumn(ParseContext parseContext, PLSQLScriptFile document, int cursorLine, int cursorColumn,
            int cmdStartLine, int cmdStartColumn)
        {
            // The parser is tried first with the cursor made relative to the command start. A
            // negative result or an exception falls through to the manual calculation below.
            if (parseContext != null)
            {
                try
                {
                    int relativeLine = parseContext.GetPositionFromLineAndColumn((int)cursorLine - cmdStartLine, cursorColumn - cmdStartColumn);
                    if (relativeLine > -1)
                    {
                        return relativeLine;
                    }

                }
                catch (Exception)
                {
                    Logger.Error("Parse error");
                }
            }

            // Fall back to doing our own calculations
            try
            {
                // The manual path needs a document, a cursor line that is not before the command
                // start, and a cursor line that lies inside the file.
                if (document != null && cmdStartLine <= cursorLine && cursorLine < document.FileLines.Count)
                {
                    if (cursorLine == cmdStartLine)
                    {
                        // On the command's first line the offset is the column difference. For
                        // example, a command starting at column 4 with the cursor at column 10
                        // gives 6.
                        return( cursorColumn - cmdStartColumn);
                    }
                    else
                    {
                        {
                            // The offset starts with the rest of the first line plus a newline,
                            // then adds each whole line in between at its length plus 2, then the
                            // cursor column. For example, a first line of length 20 starting at
                            // column 4 with a two-character newline gives 18; one 10-character
                            // middle line brings it to 30, and cursor column 5 gives 35.
                            int pos = (document.FileLines[cmdStartLine].Length - cmdStartColumn) +
                                Environment.NewLine.Length;
                            for (int i = cmdStartLine + 1; i < cursorLine; i++)
                            {
                                pos += document.FileLines[i].Length + 2;
                            }
                            return (pos + cursorColumn);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }            

            // -1 means neither the parser nor the manual calculation produced an offset.
            return -1;
        }


        /// <summary>
        /// Compares the formatted token with the DB formatted form of the symbol to compare.
        /// </summary>
        /// <param name="formattedToken">formatted token</param>
        /// <param name="symbolToCompare">symbol to compare</param>
        /// <returns>True, if match</returns>
        public static bool tokenEquals(string formattedToken, string symbolToCompare)
        {
            // Either argument being null gives false. Otherwise formattedToken is compared as-is,
            // with ordinal string equality, against the DB-formatted symbol.
            if (formattedToken == null || symbolToCompare == null)
            {
                return false;
            }

            return formattedToken.Equals(getDBFormattedName(symbolToCompare));
        }

        /// <summary>
        /// Copies the names with their formatted forms. Only with a parse context and a reference
        /// expression does it also collect the aliased items in scope, which
        /// getAliasesAndStamentContext relies on.
        /// </summary>
        public static ParsedTable getParsedTable(OracleInternal.StatementsInfo.ParsedTable parsedTable, ParseContext _parseContext)
        {
            if (parsedTable == null)
            {
                return null;
            }

            ParsedTable returnObj = new ParsedTable
            {
                Name = parsedTable.Name,
                DBFormatedName = getDBFormattedName(parsedTable.Name),
                Schema = parsedTable.Schema,
                DBFormatedSchema = getDBFormattedName(parsedTable.Schema),
                TableReferenceExpression = parsedTable.TableReferenceExpression
            };

            if (_parseContext != null)
            {
                if (parsedTable.TableReferenceExpression != null)
                {
                    returnObj.TableReferenceExpressionDetail = new List<AliasedItem>();
                    // The scope is looked up at the middle of the table's range. For example, a
                    // range from 40 to 60 looks it up at 50, and with no scope found, items are
                    // read from position 0.
                    StatementScope scope = _parseContext.GetActiveScope(parsedTable.Range.Start + (parsedTable.Range.End - parsedTable.Range.Start) / 2);
                    int start = scope != null ? scope.Start : 0;
                    var aliasedItems = _parseContext.GetInScopeAliasedItems(start, ParsedObjectType.Unknown);
                    returnObj.populateTableReferenceExpression(aliasedItems);
                }
            }

            return returnObj;
        }

        /// <summary>
        /// The table name is the last token and the schema is the third-from-last token, or null
        /// for shorter names.
        /// </summary>
        public static ParsedTable getParsedTableFromObjectName(DbObjectName symbolName)
        {
            if (symbolName == null)
            {
                return null;
            }

            return new ParsedTable
            {
                Name = symbolName.GetObjectName(dbFormatted: false),
                DBFormatedName = symbolName.GetObjectName(),
                Schema = symbolName.GetParentName(dbFormatted: false),
                DBFormatedSchema = symbolName.GetParentName()
            };
        }

        /// <summary>
        /// Null input gives null. ColumnExpression is copied unformatted, while the name parts get
        /// formatted counterparts.
        /// </summary>
        public static ParsedColumn getParsedColumn(OracleInternal.StatementsInfo.ParsedColumn parsedColumn)
        {
            if (parsedColumn == null)
            {
                return null;
            }

            return new ParsedColumn
            {
                Name = parsedColumn.Name,
                DBFormatedName = getDBFormattedName(parsedColumn.Name),
                Schema = parsedColumn.Schema,
                DBFormatedSchema = getDBFormattedName(parsedColumn.Schema),
                Table = parsedColumn.Table,
                DBFormatedTable = getDBFormattedName(parsedColumn.Table),
                ColumnExpression = parsedColumn.ColumnExpression
            };
        }

        /// <summary>
        /// The wrapped object may be null, as getAliasesAndStamentContext passes for expression
        /// column aliases.
        /// </summary>
        public static AliasedItem getAliasedItem(OracleInternal.StatementsInfo.AliasedItem aliasedItem, IParsedObject parsedObject)
        {
            if (aliasedItem == null)
            {
                return null;
            }

            return new AliasedItem
            {
                Alias = aliasedItem.Alias,
                DBFormatedAlias = getDBFormattedName(aliasedItem.Alias),
                ParsedObject = parsedObject
            };
        }

        /// <summary>
        /// Anything that is not a table is handled as a column. AliasedSymbol is the expression
        /// text when there is one, but DBFormattedAliasedSymbol is always built from the plain
        /// name.
        /// </summary>
        public static ParsedAlias getParsedAlias(OracleInternal.StatementsInfo.AliasedItem aliasedItem)
        {
            if (aliasedItem == null)
            {
                return null;
            }

            if (aliasedItem.ParsedObject.ParsedObjectType == ParsedObjectType.Table)
            {
                OracleInternal.StatementsInfo.ParsedTable table = aliasedItem.ParsedObject as OracleInternal.StatementsInfo.ParsedTable;

                if (table == null)
                {
                    return null;
                }

                return new ParsedAlias
                {
                    Alias = aliasedItem.Alias,
                    AliasedSymbol = table.TableReferenceExpression == null ? table.Name : table.TableReferenceExpression,
                    DBFormattedAliasedSymbol = getDBFormattedName(table.Name),
                    IsExpression = table.TableReferenceExpression != null,
                    ObjectType = LocalSymbolType.TableAlias
                };
            }
            else
            {
                OracleInternal.StatementsInfo.ParsedColumn column = aliasedItem.ParsedObject as OracleInternal.StatementsInfo.ParsedColumn;

                if (column == null)
                {
                    return null;
                }

                return new ParsedAlias
                {
                    Alias = aliasedItem.Alias,
                    AliasedSymbol = column.ColumnExpression == null ? column.Name : column.ColumnExpression,
                    DBFormattedAliasedSymbol = getDBFormattedName(column.Name),
                    IsExpression = column.ColumnExpression != null,
                    ObjectType = LocalSymbolType.ColumnAlias
                };
            }
        }

        /// <summary>
        /// Names that need quoting are wrapped in double quotes, and the range spans whole lines,
        /// with both columns set to 0.
        /// </summary>
        public static ParsedLocalObject getParsedLocalObject(SymbolInformationResponse symbol)
        {
            if (symbol == null)
            {
                return null;
            }

            return new ParsedLocalObject
            {
                Name = symbol.QuoteNeeded ? "\"" + symbol.ObjectName + "\"" : symbol.ObjectName,
                ObjectType = symbol.LocalObjectType,
                ObjectTypeStr = symbol.ObjectTypeName,
                MethodParams = symbol.SymbolParams,
                Range = new ScriptSelection
                {
                    StartLine = symbol.StartLine,
                    StartColumn = 0,
                    EndLine = symbol.EndLine,
                    EndColumn = 0
                },
                DataType = symbol.DataType,
                Direction = symbol.Direction
            };
        }
    }
}
