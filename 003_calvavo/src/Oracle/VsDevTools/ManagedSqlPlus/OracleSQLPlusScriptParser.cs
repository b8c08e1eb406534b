/*
 * Splits a script of SQL, PL/SQL and client commands into command objects and derives outline
 * symbols from them. Next() takes the next non-blank line from the shared reader, or text left
 * over after a terminator on the previous line. It classifies that line through a chain of keyword
 * lookups, lets identifyEndOfStatement read on to the command's end, then adds object type, bind
 * and substitution variables and absolute position. The reader, a zero-based line counter and the
 * leftover strings carry state between calls. A reader must exist first, from the script
 * constructor or Parse, and parse() loops Next() until null. Static methods build symbol entries
 * from a command's tokens.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using Oracle.Tools.Shared.Stackparser;

using ZalraNia.Infrastructure;
using ZalraNia.Services.ScriptExecutionService;

using System.Linq;
using System.IO;
using Newtonsoft.Json.Linq;
using Oracle.VsDevTools.ManagedSqlPlus.Commands;
using ZalraNia.Services.LanguageService;
using ZalraNia.Services.CodeNavigation.Contracts;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using Oracle.Management;
using Oracle.Management.Omo;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// Holds one reader and its line and column counters, so one instance parses one script at a
    /// time. Compound commands are split by creating a new instance for each piece (see
    /// ParseCompoundCommand).
    /// </summary>
    internal class OracleSQLPlusScriptParser : OracleSQLPlusIScriptParser, IDisposable
    {
        public const string PROP_ERROR_STRING = "prop_error_string";

        public const string PROP_PRINTED_STRING = "prop_printed_string";

        /// <summary>
        /// Property key for a subcommand's on/off state. It is true after 'on' and false after
        /// 'off', and fillSubCmd and refineStmtRecognition default it to true when the argument is
        /// anything else.
        /// </summary>
        public const string PROP_STATUS_BOOLEAN = "prop_status_boolean";

        /// <summary>
        /// Property key for the raw argument token of a set-style command, kept in its original
        /// case. For example 'ON' is stored as 'ON', while the status check uses the lowercase
        /// form.
        /// </summary>
        public const string PROP_STRING = "prop_file_string";

        /// <summary>
        /// Flag stored on a compound set command once lateEvaluateInitCompoundSetCommand has split
        /// it, so a second call on the same object leaves its subcommands alone.
        /// </summary>
        public const string SET_PARSED = "SET_PARSED";

        /// <summary>
        /// Property key under which refineStmtRecognition stores the getTokens array of a plain set
        /// line, e.g. ['set','echo','on'].
        /// </summary>
        public const string SET_TOKENS = "SET_TOKENS";

        //this instance variable is a hack to handle the set commands
        private string m_leftOver;

        /// <summary>
        /// Last raw line the end-finding routines worked on. Its length gives EndColumn as start
        /// column + length - 1, so each routine must set it before returning.
        /// </summary>
        private string m_currentUnformattedLine;
        /// <summary>
        /// Offset in its source line at which the pending leftover text begins. getTop copies it
        /// into m_readerColumnStart and resets it to 0 whenever it has to read a fresh line.
        /// </summary>
        private int m_leftOverStartCol;

        /// <summary>
        /// reads the input. this will be passed from Parse method
        /// </summary>
        private StreamReaderWrapper wrappedReader;

        /// <summary>
        /// Zero-based index of the line on which the current command starts. getTop captures it
        /// before any end-finding routine reads further lines.
        /// </summary>
        private int m_readerLineStartCnt;

        /// <summary>
        /// Column at which the current command starts in its line. It is 0 for a freshly read line,
        /// or the leftover offset when the command continues a line already partly consumed.
        /// </summary>
        private int m_readerColumnStart;

        /// <summary>
        /// This holds the subcommands in a set command
        /// </summary>
        private string m_setLeftOver;

        /// <summary>
        /// Full path of the script file when one was given. It is used as the command's ScriptPath;
        /// text input falls back to the session's OwnerUri.
        /// </summary>
        private string m_scrName;

        /// <summary>
        /// Lines of the whole script keyed from 1, filled only by the script constructor.
        /// getPropertiesWhenMultipleTokensKnown peeks ahead in it to join a create statement split
        /// over lines.
        /// </summary>
        private Dictionary<int, string> m_scriptLines = null;

        /// <summary>
        /// Zero-based index of the last line read. It is -1 before reading, so the first ReadLine
        /// in getTop brings it to 0; every routine that calls ReadLine increments it.
        /// </summary>
        private int m_readerLineCnt = -1;

        /// <summary>
        /// Options for this parse. KeepHyphen decides whether a trailing continuation hyphen is
        /// kept with a line break, or removed and the lines joined with a space.
        /// </summary>
        public StatementParseOptions m_parseOptions;

        /// <summary>
        /// This variable is use to determine the type of statment, which needs user input
        /// </summary>
        private static List<OracleSQLPlusStmtSubType> CommandThatNeedUserInputReturnResultSet = null;

        /// <summary>
        /// Detects a file's encoding from its byte order mark and returns it, or Encoding.Default
        /// when the reader reports ASCII. The file is opened and closed just for this check.
        /// </summary>
        internal static Encoding GetEncoding(string fname)

        {
            Encoding encoding = null;
            using (var sr = new StreamReader(fname, detectEncodingFromByteOrderMarks: true))
            {
                // CurrentEncoding is only updated once the reader has read something, so Peek
                // forces that first read before the property is inspected.
                sr.Peek();
                encoding = sr.CurrentEncoding;
                if (encoding == Encoding.ASCII)
                {
                    encoding = Encoding.Default;
                }

            }
            return encoding;
        }


        /// <summary>
        /// Set by Dispose(bool) so that a second Dispose call returns without touching the reader
        /// again.
        /// </summary>
        private bool disposed;

        private WorkingMode _WorkingMode;

        /// <summary>
        /// ParseAndExecute makes ReadNextLine run prefixed lines met inside a SQL statement
        /// immediately through the session. Parse mode only collects commands.
        /// </summary>
        public WorkingMode WorkingMode
        {
            get
            {
                return _WorkingMode;
            }
            set
            {
                _WorkingMode = value;
            }
        }

        /// <summary>
        /// Builds a parser over a file path or literal text, reads every line once into
        /// m_scriptLines (keys 1..n, e.g. 'a\nb' gives {1:'a', 2:'b'}), then rewinds so Next()
        /// starts from line one. An empty script, or a source other than File or Text, leaves no
        /// reader, and Next() then returns null.
        /// </summary>
        internal OracleSQLPlusScriptParser(string script, IEnviornmentProvider session, WorkingMode workingMode = WorkingMode.Parse, ScriptSourceType source = ScriptSourceType.File) :
            this(session, workingMode)
        {
            if (!(string.IsNullOrEmpty(script)))
            {
                // For a file, the path is resolved to its full form, which is also recorded for
                // ScriptPath, and the encoding is detected with GetEncoding.
                if (source == ScriptSourceType.File)
                {
                    var fileInfo = new FileInfo(script);

                    if (fileInfo != null && (!string.IsNullOrEmpty(fileInfo.FullName)))
                    {
                        m_scrName = fileInfo.FullName;
                        wrappedReader = new StreamReaderWrapper(new StreamReader(m_scrName, GetEncoding(m_scrName)), Session);
                    }
                }
                else if (source == ScriptSourceType.Text)
                {
                    // Literal text is encoded as UTF-8 into a memory stream and read back with
                    // StreamReader's default UTF-8 decoding.
                    wrappedReader = new StreamReaderWrapper(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(script))), Session);
                }
                else
                    return;

                if (wrappedReader != null)
                {
                    // The read-ahead loop stops at the first null from ReadLine, which is end of
                    // input. Blank lines are stored too, so each key stays equal to the reader's
                    // zero-based line number plus one.
                    string line = wrappedReader.ReadLine();
                    m_scriptLines = new Dictionary<int, string>();
                    int ipos = 1;
                    while (line != null)
                    {
                        m_scriptLines[ipos] = line;
                        ipos++;
                        line = wrappedReader.ReadLine();
                    }
                    // The read-ahead consumed the stream, so the wrapper's buffered data is
                    // dropped and the stream rewound to position 0. RemoveByteOrderMark then runs
                    // on the rewound wrapper before Next() reads.
                    wrappedReader.DiscardBufferedData();
                    wrappedReader.Seek(0, SeekOrigin.Begin);
                    StreamReaderWrapper.RemoveByteOrderMark(wrappedReader);
                }
            }
        }

        /// <summary>
        /// Builds a parser without a reader; Next() returns null until Parse(...) supplies one.
        /// Options start at their defaults and can be replaced through Parse(script, options).
        /// </summary>
        public OracleSQLPlusScriptParser(IEnviornmentProvider session, WorkingMode workingMode)
        {
            Session = session;
            WorkingMode = workingMode;
            m_parseOptions = new StatementParseOptions();
        }


        /// <summary>
        /// Lexer states for amIInitial. Each value also indexes the row of m_startAndEnd that holds
        /// that state's opening and closing delimiters.
        /// </summary>
        internal const int INITIAL = 0;

        internal const int INSINGLELINECOMMENT = 1;

        internal const int INMULTILINECOMMENT = 2;

        /// <summary>
        /// State 3 uses the double-quote row, so text inside double quotes is skipped the same way
        /// as a quoted identifier.
        /// </summary>
        internal const int INALIAS = 3;

        internal const int INSINGLEQUOTE = 4;

        /// <summary>
        /// State 5 is the q-quote form. Its closing delimiter is built at run time from the
        /// character that follows q'.
        /// </summary>
        internal const int INQUOTEDQUOTE = 5;

        /// <summary>
        /// Leading fragments of set-option names. When a multi-option set line is split,
        /// checkAllTokens treats a token starting with any of them as the start of a new option
        /// (e.g. 'feedback' starts with 'feed'). Because 'table' starts with 'tab' and 'context'
        /// with 'con', the caller excludes those words again.
        /// </summary>
        internal static string[] cutOn = { "appi", "array", "auto", "blo", "cmds", "colsep",
                                   "con", "copyc", "copytypecheck", "def", "describe", 
                                   "echo", "editf", "emb", "errorl", "esc", "exitc", 
                                   "feed", "flagger", "flu", "hea", "instrance", "lin", 
                                   "lobof", "logsource", "long", "mark", "newp", "null", 
                                   "num", "pages", "pau", "recsep", "serverout",
                                   "shift", "show", "sqlbl", "sqlc", "sqln", "sqlpluscompat", 
                                   "sqlpre", "sqlp", "sqlt", "suf", "tab", "term", 
                                   "ti", "trim", "und", "ver", "wra", "xmlopt", "xquery" };


        /// <summary>
        /// Builds a new en-US culture on every access. Token lowercasing uses it so keyword lookups
        /// don't change with the user's locale.
        /// </summary>
        public System.Globalization.CultureInfo en_US
        { get { return new System.Globalization.CultureInfo("en-US"); } }

        /// <summary>
        /// Returns the next command, or null at end of input. Classification is a fixed chain in
        /// which the first non-null lookup wins: parser hint comment, terminator character, tokens
        /// needing no space, first word, multi-word prefix, half-recognized prefix such as set, and
        /// finally an unknown client command. The later steps depend on end finding, which fills
        /// the SQL text that object type, binds and substitution variables are read from.
        /// </summary>
        public virtual OracleSQLPlusISQLCommand Next()
        {
            (string top, int leftOverStartCol) topInfo = getTop(m_leftOver);

            string top = topInfo.top;
            int leftOverStartCol = topInfo.leftOverStartCol;

            // The leftover is consumed here, and the end-finding routines set it anew when a
            // terminator is followed by more text on the same line. Without this reset, the same
            // text would be returned again on every call.
            m_leftOver = null;
            m_leftOverStartCol = 0;

            // getTop returns null only when the reader is missing or exhausted, which ends parse()
            // and SymbolParse().
            if ((top == null))
            {
                return null;
            }
            else
            {
                //remove BOM character added by the reader
                top = wrappedReader.RemoveByteOrderMark(top);

                var stmtProperties = getPropertiesForParserHint(top);

                if (stmtProperties == null)
                {
                    stmtProperties = getPropertiesWhenTokenIsTerminatorChar(top);
                    if (stmtProperties == null)
                    {
                        stmtProperties = getPropertiesWhenNoSpaceRequired(top);
                        if (stmtProperties == null)
                        {
                            stmtProperties = getPropertiesWhenTokensKnown(top);
                            if (stmtProperties == null)
                            {
                                // m_readerLineCnt is zero-based while m_scriptLines is keyed from
                                // 1, so adding 1 gives the key of the line just read. This lets
                                // the lookup peek at the following line.
                                stmtProperties = getPropertiesWhenMultipleTokensKnown(top, m_readerLineCnt + 1);
                                if (stmtProperties == null)
                                {
                                    // Reached only when no other table knows the first word. It
                                    // matches prefixes such as 'set', which the end-finding code
                                    // and refineStmtRecognition then narrow down.
                                    stmtProperties = getHalfRecognizedMultiToken(top);
                                    
                                   
                                    if (stmtProperties == null)
                                    {
                                        // Unknown commands are client-type, so
                                        // identifyEndOfStatement reads them as one line plus any
                                        // hyphen-continued lines.
                                        stmtProperties = this.createUnknownStatementProperties();
                                    }
                                }
                            }
                        }
                    }
                }

                //add this for set worksheetname 
                stmtProperties = refineStmtRecognition(stmtProperties, top);

                // May return a different object than it receives, either a cmdsep compound command
                // or the first subcommand of a multi-option set line, so the result is reassigned.
                stmtProperties = identifyEndOfStatement(top, wrappedReader, stmtProperties);

                // These three steps read the OrigSQL/ModifiedSQL that identifyEndOfStatement
                // fills, so they must run after it.
                stmtProperties.ObjectType = GetObjectType(stmtProperties);
                stmtProperties.Binds = GetBindVariables(stmtProperties);
                AddSubstitutionVariables(stmtProperties);

                // A set line recognized only as generic set gets the specific subtype when exactly
                // one of its tokens names an option.
                if (stmtProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_SET)
                {
                    SetSetCommandSubtype(stmtProperties);
                }
                // The location uses the leading-whitespace count returned by getTop as the
                // absolute column.
                PopulateAbsoluteCommandLocation(stmtProperties,Session,leftOverStartCol);
                // Runs last because it reads the substitution variables added just above.
                MarkIfCommandNeedsUSerInput(stmtProperties);

                if (stmtProperties != null)
                {
                    // Every returned command gets a fresh GUID string as its Id, so two parses of
                    // the same text produce different ids.
                    stmtProperties.Id = Guid.NewGuid().ToString();
                }

                return stmtProperties;
            }
        }

        /// <summary>
        /// Sets IsUserInputNeeded when any line of the command holds at least one substitution
        /// variable, or when the subtype is in the static list (connect, accept, prompt, password,
        /// @, @@, start). Example: 'select &amp;x from dual' gives true through the variable, while
        /// 'select 1 from dual' gives false.
        /// </summary>
        private void MarkIfCommandNeedsUSerInput(OracleSQLPlusSQLCommand stmtProperties)
        {
            // The list is static, built on first use and shared by all instances. It is rebuilt
            // whenever it is found null or empty.
            if (CommandThatNeedUserInputReturnResultSet == null || CommandThatNeedUserInputReturnResultSet.Count == 0)
            {
                CommandThatNeedUserInputReturnResultSet = new List<OracleSQLPlusStmtSubType>()
                {
                    OracleSQLPlusStmtSubType.G_S_CONNECT,
                    OracleSQLPlusStmtSubType.G_S_ACCEPT,
                    OracleSQLPlusStmtSubType.G_S_PROMPT,
                    OracleSQLPlusStmtSubType.G_S_PWORD,
                    OracleSQLPlusStmtSubType.G_S_AT,
                    OracleSQLPlusStmtSubType.G_S_ATNESTED,
                    OracleSQLPlusStmtSubType.G_S_START
                };
            }
            bool result = false;
            bool varPreSnent = false;
            // Each entry pairs one line of the command with the variables found on it. Entries
            // with an empty list don't count.
            foreach (var var in stmtProperties.substitutionVariables)
            {
                if (var.Value != null && var.Value.Count > 0)
                {
                    varPreSnent = true;
                    break;
                }
            }
            //stmmt {&&name} execution wont prompt when substituion variable is presnet case
            if (varPreSnent || CommandThatNeedUserInputReturnResultSet.Contains(stmtProperties.StmtSubType))
            {
                result = true;
            }
            stmtProperties.IsUserInputNeeded = result;

        }

        private void PopulateAbsoluteCommandLocation(OracleSQLPlusSQLCommand cmd, IEnviornmentProvider enviornmentProvider, int startCol)
        {
            int lineToStartBasedOnSelection = 1;
            int linesToSkipBasedOnSelection = (enviornmentProvider.ExecutionRequestParams != null && enviornmentProvider.ExecutionRequestParams.ExecutionMode == ZalraNia.Services.ScriptExecutionService.Contracts.ScriptExecutionMode.Selection)
                        ? enviornmentProvider.ExecutionRequestParams.Selection.StartLine : 0;

            int absoluteStartLine = lineToStartBasedOnSelection + linesToSkipBasedOnSelection + cmd.StartLine;
            cmd.AbsoluteStartLine = absoluteStartLine;
            // A file parse reports its full path; a text parse reports the document URI held by
            // the session.
            cmd.ScriptPath = !string.IsNullOrEmpty(m_scrName) ? m_scrName : enviornmentProvider.OwnerUri;
            cmd.AbsoluteStartColumn = startCol;
        }

        /// <summary>
        /// Lexes the command text, skips every 'set' token and checks each other token with
        /// getSetCommand. The first match becomes the subtype, and a second match resets it to
        /// generic G_S_SET and stops, so only a line naming exactly one option is narrowed. Tokens
        /// that match no key, such as values, are ignored.
        /// </summary>
        private void SetSetCommandSubtype(OracleSQLPlusSQLCommand stmtProperties)
        {
            int iCount = 0;
            var tokens = LexerToken.parse(stmtProperties.OrigSQL);
            foreach (var lt in tokens)
            {
                if (lt.content.ToLowerInvariant() == "set")
                {
                    continue;
                }
                var Subproperties = getSetCommand(lt.content);
                if (Subproperties != null)
                {
                    if (iCount == 0)
                    {
                        stmtProperties.StmtSubType = Subproperties.StmtSubType;
                        iCount++;
                    }
                    else
                    {
                        stmtProperties.StmtSubType = OracleSQLPlusStmtSubType.G_S_SET;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Binds are collected only when the define character is not a colon, since a colon would
        /// then start substitution variables. They are also collected only for the statement kinds
        /// IsBindVariablesSupported accepts; otherwise the list is empty.
        /// </summary>
        private IList<BindVar> GetBindVariables(OracleSQLPlusSQLCommand command)
        {
            List<BindVar> binds;
            if (!(this.Session.SET_DEFINE.SubtitutionCharacter.Equals(OracleSQLPlusConstants.COLON)) &&
                IsBindVariablesSupported(command))
            {
                binds = ParseBindVariables(command.ModifiedSQL);
            }
            else
            {
                binds = new List<BindVar>();
            }
            // Always returns a new list, so callers can modify it without affecting the list that
            // was parsed.
            return new List<BindVar>(binds);
        }

        /// <summary>
        /// Client commands take binds only for EXECUTE. SQL and PL/SQL take them for anonymous
        /// blocks and for select, insert, update and delete. Everything else, DDL for instance,
        /// returns false.
        /// </summary>
        private bool IsBindVariablesSupported(OracleSQLPlusSQLCommand command)
        {
            bool result = false;
            if (command.IsSQLPlusCommand())
            {
                if (command.StmtSubType == OracleSQLPlusStmtSubType.G_S_EXECUTE)
                {
                    result = true;
                }
            }
            else
            {
                switch (command.StmtSubType)
                {
                    case OracleSQLPlusStmtSubType.G_S_BEGIN:
                    case OracleSQLPlusStmtSubType.G_S_DELETE:
                    case OracleSQLPlusStmtSubType.G_S_INSERT:
                    case OracleSQLPlusStmtSubType.G_S_SELECT:
                    case OracleSQLPlusStmtSubType.G_S_UPDATE:
                        result = true;
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Resets the leftover state and line counter, then calls Next() until it returns null. The
        /// reader is not rewound here, so it must be at the start of the script for a full result.
        /// </summary>
        public List<OracleSQLPlusISQLCommand> parse()
        {
            List<OracleSQLPlusISQLCommand> parsedCommands = new List<OracleSQLPlusISQLCommand>();
            m_leftOver = null;
            m_setLeftOver = null;
            m_readerLineCnt = -1;

            OracleSQLPlusISQLCommand command = Next();
            while (command != null)
            {
                parsedCommands.Add(command);
                command = Next();
            }

            return parsedCommands;
        }


        //different from normalize
        public String removeDashNewline(String input)
        {
            // Joins lines ended by a hyphen. A '-' followed only by spaces or tabs and then a line
            // break is removed together with that break; any other '-' is copied unchanged.
            // Example: 'set echo -\r\non' becomes 'set echo on', 'a-b' stays 'a-b', and a trailing
            // 'a- ' with no break also stays. Null or empty input returns an empty string.
            StringBuilder buffer = new StringBuilder();

            if (!string.IsNullOrEmpty(input))
            {
                int start = 0, location = 0, iter = 0, len = input.Length;
                do
                {
                    location = input.IndexOf("-", start);
                    if (location == -1)
                    {
                        buffer.Append(input.Substring(start));
                        break;
                    }
                    // Skips blanks after the hyphen, so 'a -  \n' still counts as a continuation.
                    for (iter = location + 1; ((iter < len) && (input.Substring(iter, 1).Equals(" ") || input.Substring(iter, 1).Equals("\t"))); ++iter)
                    {
                    }
                    if (iter < len)
                    {
                        if (input.Substring(iter, 1).Equals("\r") || input.Substring(iter, 1).Equals("\n"))
                        {
                            // Copies the text up to the hyphen, dropping the hyphen and the blanks
                            // after it.
                            buffer.Append(input.Substring(start, location - start));
                            iter++;
                            //Two new sequental line concern
                            if (iter < len && (input.Substring(iter, 1).Equals("\r") || input.Substring(iter, 1).Equals("\n")))
                            {
                                // A second break character is consumed as well, so '\r\n' counts
                                // as one break; '\n\n' is consumed the same way.
                                iter++;
                            }

                            start = iter;
                            // continue jumps to the while test. iter is then past the break, so
                            // the loop goes on unless the input has ended.
                            continue;
                        }
                    }
                    // A hyphen not followed by a break is kept: the text through the blanks after
                    // it is copied and scanning resumes there. If iter has reached the end, the
                    // loop stops with nothing left to copy.
                    buffer.Append(input.Substring(start, iter - start));
                    start = iter;
                } while (iter != len);
            }

            return (buffer.ToString());
        }

        /// <summary>
        /// Remove whitespace from command and convert to lower case
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public string stripLine(String line)
        {
            // Drops spaces, tabs, CR and LF and lowercases with the current culture, so 'Create
            // Or\tReplace' becomes 'createorreplace'. Multi-token keys are compared in this
            // squeezed form.
            return line.Replace(" ", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty).Replace("\t", string.Empty).ToLower();
        }


        private static OracleSQLPlusSQLCommand getPropertiesForParserHint(string line)
        {
            OracleSQLPlusSQLCommand stmtProperties = null;
            if ((line.StartsWith("/*")))
            {
                line = line.ToLower();
                foreach (string key in OracleSQLPlusSQLStatementTypes.HintTokens.Keys)
                {
                    if (line.StartsWith(key))
                    {
                        stmtProperties = OracleSQLPlusSQLStatementTypes.HintTokens[key];
                    }
                }
            }
            return stmtProperties;
        }

        /// <summary>
        /// Returns true when the end of inString lies outside every comment and quoted text, i.e.
        /// the scanner is back in INITIAL. It alternates between finding the earliest opener (line
        /// comment, block comment, double quote, single quote, q-quote) and finding that state's
        /// closer; an opener without a closer returns false. checkInLineComments uses this to tell
        /// a real '--' comment from one inside a string.
        /// </summary>
        private bool amIInitial(string inString, bool concat)
        {
            var quotes = 0; //single, double, q' quote
            var state = 0;
            var startIndex = 0;

            while (true)
            {
                if (state == 0)
                {
                    // curIndex starts as a sentinel and curState 0 means no opener was found. Each
                    // opener found earlier in the text replaces both.
                    int curIndex = 100000;
                    int curState = 0;
                    for (int i = 1; i < m_startAndEnd.Length; i++)
                    {
                        int index = inString.IndexOf(m_startAndEnd[i][0], startIndex);
                        if (((index != -1) && (index < curIndex)))
                        {
                            // A q-quote opener ending exactly at the end of the text has no
                            // delimiter character after it, so it is ignored.
                            if (!(i == INQUOTEDQUOTE) || ((index + 2) != inString.Length))
                            {
                                curIndex = index;
                                curState = i;
                            }
                        }
                    }
                    var i1 = INQUOTEDQUOTE;
                    // Row 5 holds the lowercase "q'". The uppercase form is searched for here
                    // separately and wins if it comes earlier.
                    int qIndex = inString.IndexOf(@"Q'", startIndex);

                    if (((qIndex != -1) && (qIndex < curIndex)))
                    {
                        if (!(i1 == INQUOTEDQUOTE) || ((qIndex + 2) != inString.Length))
                        {
                            curIndex = qIndex;
                            curState = i1;
                        }
                    }

                    if (curState == INQUOTEDQUOTE)
                    { // Q' quote

                        // The single character after q' is the custom delimiter, and
                        // getEndQuoteString maps it to its closer. Example: "q'[it's]'" gives '['
                        // with closer ']', so the state ends at "]'" and the apostrophe inside
                        // does not end it.
                        m_quoteString = inString.Substring((curIndex + 2), ((curIndex + 3) - (curIndex + 2)));
                        m_quoteString = this.getEndQuoteString(m_quoteString);

                    }
                    if (curState == INQUOTEDQUOTE)
                    {
                        quotes++;
                        state = INQUOTEDQUOTE;
                        // Resumes after q' and the delimiter character, three characters in all.
                        startIndex = (curIndex + 3);
                    }
                    else
                    {
                        if (curState == INSINGLEQUOTE)
                        {
                            quotes++;
                            state = INSINGLEQUOTE;
                            // Resumes right after the apostrophe. A doubled quote such as 'it''s'
                            // closes and reopens, which ends in the same state.
                            startIndex = (curIndex + 1);
                        }
                        else
                        {
                            // No opener is left in the rest of the text, so the scan is outside
                            // any quote or comment.
                            if ((curState == INITIAL))
                            {
                                return (state == INITIAL);
                            }
                            state = curState;
                            startIndex = (curIndex + m_startAndEnd[curState][0].Length);
                        }
                    }
                    continue;
                }
                // The closer of a line comment is '\n', so a '--' comment still open at the end of
                // inString yields false.
                var inQuote = m_startAndEnd[state][1];
                if (state == INQUOTEDQUOTE)
                {
                    // For q-quotes the closer is the delimiter's closing character followed by the
                    // apostrophe, e.g. ']' + "'".
                    inQuote = m_quoteString + inQuote;
                }
                int index1 = inString.IndexOf(inQuote, startIndex);
                if ((index1 == -1))
                {
                    return (state == INITIAL);
                }
                startIndex = (index1 + inQuote.Length);
                if (state == INSINGLEQUOTE || state == INQUOTEDQUOTE)
                {
                    quotes++;
                    // Clears the delimiter once the quote closes, so a later q-quote starts fresh.
                    m_quoteString = string.Empty;
                }
                state = INITIAL;
                continue;
            }
        }

        /// <summary>
        /// Returns true when the token starts with any cutOn fragment. Example: 'serveroutput'
        /// starts with 'serverout' and returns true, while 'on' matches none and returns false.
        /// </summary>
        private bool checkAllTokens(String token)
        {
            foreach (var temp in cutOn)
            {
                if (token.StartsWith(temp))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Joins the leading hyphen-continued lines of a statement that contains a '-'. Lines are
        /// split on '\n'; while each line ends with '-' and isn't a '--' comment, its last hyphen
        /// becomes a space and no line break is kept. The first line that doesn't qualify stops
        /// joining for the rest, which keep their '\n'. Example: 'a -\nb' becomes 'a  b'.
        /// </summary>
        private String checkforContinuationChars(String currstmt)
        {
            bool canContinue = true;

            if (currstmt.Contains("-"))
            {
                string[] tmpStmt = currstmt.Split('\n');
                string resultStmt = string.Empty;
                if (tmpStmt.Length > 0)
                {
                    foreach (var temp in tmpStmt)
                    {
                        string resultLine = string.Empty;
                        if ((canContinue && (temp.Replace("\\s+$", string.Empty).EndsWith(@"-") &&
                            !(temp.Replace("^\\s+", string.Empty).StartsWith("--")))))
                        {
                            bool flag = false;
                            // Walks the line backwards, so only the last hyphen becomes a space
                            // and earlier hyphens are copied.
                            foreach (char ch in temp.Reverse())
                            {
                                if (ch.Equals('-') && !flag)
                                {
                                    resultLine = " " + resultLine;
                                    flag = true;
                                }
                                else
                                {

                                    resultLine = ch.ToString() + resultLine;
                                }
                            }
                            resultStmt = resultStmt + resultLine;
                        }
                        else
                        {
                            canContinue = false;
                            resultLine = temp;
                            // Lines that are not continued keep their break; the final one is
                            // trimmed below.
                            resultStmt = resultStmt + resultLine + "\n";
                        }
                    }

                }
                else
                {
                    resultStmt = currstmt;
                }
                // Removes the trailing break the loop appended, cutting at the last '\r' for CRLF
                // endings and at the last '\n' otherwise. Results of two characters or fewer are
                // left as they are.
                if (resultStmt.Length > 2)
                {
                    if (resultStmt.EndsWith("\r\n"))
                    {
                        resultStmt = resultStmt.Substring(0, resultStmt.LastIndexOf('\r'));
                    }
                    else if (resultStmt.EndsWith("\n"))
                    {
                        resultStmt = resultStmt.Substring(0, resultStmt.LastIndexOf('\n'));
                    }
                }
                return resultStmt;
            }
            return currstmt;
        }

        /// <summary>
        /// Strips '--' comments from a statement after joining continued lines. A '--' whose
        /// preceding text amIInitial reports as outside quotes and comments is removed up to the
        /// next '\n', which becomes Environment.NewLine; with no break after it, everything to the
        /// end goes. Example: "select '--x' from t -- c" becomes "select '--x' from t ", because
        /// the first '--' is inside a string.
        /// </summary>
        private String checkInLineComments(String currstmt)
        {
            currstmt = checkforContinuationChars(currstmt);

            if (currstmt.Contains("--"))
            {
                var startIndex = 0;
                var currIndex = currstmt.IndexOf("--", startIndex);
                while (true)
                {
                    if ((currIndex == -1))
                    {
                        break;
                    }
                    if (amIInitial(currstmt.Substring(0, currIndex), true))
                    {
                        int nextIndex = currstmt.IndexOf("\n", currIndex);
                        if (nextIndex == -1 || nextIndex == currstmt.Length)
                        {
                            currstmt = currstmt.Substring(0, currIndex);
                            currIndex = -1;
                            continue;
                        }
                        else
                        {

                            currstmt = currstmt.Substring(0, currIndex) + System.Environment.NewLine + currstmt.Substring(nextIndex + 1);
                            // The search restarts from the same index because the text after the
                            // removed comment has moved into that position.
                            currIndex = currstmt.IndexOf("--", currIndex);
                            continue;
                        }
                    }
                    else
                    {
                        // A '--' inside a quote or comment is skipped by searching again from the
                        // next character.
                        currIndex++;
                        currIndex = currstmt.IndexOf("--", currIndex);

                    }
                }
            }
            return currstmt;
        }



        /// <summary>
        /// Last step of the classification chain: an executable client command whose subtype and
        /// result type are unknown.
        /// </summary>
        private OracleSQLPlusSQLCommand createUnknownStatementProperties()
        {
            OracleSQLPlusSQLCommand stmtProperties = new OracleSQLPlusSQLCommand(OracleSQLPlusStmtType.G_C_SQLPLUS, OracleSQLPlusStmtSubType.G_S_UNKNOWN, OracleSQLPlusStmtResultType.G_R_UNKNOWN, true);
            return stmtProperties;
        }


        /// <summary>
        /// Builds one subcommand from tokens[lastEnd+1..thisEnd] of a multi-option set line and
        /// adds it to the compound. The first token picks the type (a G_S_SET_UNKNOWN placeholder
        /// if getSetCommand finds none), the text is rebuilt as 'set' plus the tokens, and
        /// positions are copied from the compound. Example: ['set','echo','on','feed','off'] with
        /// lastEnd 0 and thisEnd 2 gives 'set echo on', status true, string 'on'.
        /// </summary>
        private OracleSQLPlusSQLCommand fillSubCmd(OracleSQLPlusSQLCompoundCommand compCmd,
            string[] tokens, int lastEnd, int thisEnd)
        {
            OracleSQLPlusSQLCommand retCmd = getSetCommand(tokens[lastEnd + 1]);
            if ((retCmd == null))
            {
                retCmd = new OracleSQLPlusSQLCommand(
                        OracleSQLPlusStmtType.G_C_SQLPLUS,
                        OracleSQLPlusStmtSubType.G_S_SET_UNKNOWN,
                        OracleSQLPlusStmtResultType.G_R_NONE,
                        false);
            }

            if ((retCmd != null) || tokens[lastEnd + 1].Equals("worksheetname", StringComparison.OrdinalIgnoreCase))
            {
                compCmd.addCommand(retCmd);

                // Starts the rebuilt text with 'set', so the subcommand reads as a complete set
                // command. Null tokens are skipped.
                StringBuilder newSql = new StringBuilder("set");
                //If there's a set command create an modifiedsql string with compCmd's lines
                for (var pos = lastEnd + 1; ((pos <= thisEnd) && (pos < tokens.Length)); pos++)
                {
                    if (tokens[pos] != null)
                        newSql.Append(" " + tokens[pos]);
                }

                // Each subcommand reports the whole compound's lines and columns, since the tokens
                // no longer carry positions of their own.
                retCmd.OrigStartLine = compCmd.OrigStartLine;
                retCmd.OrigEndLine = compCmd.OrigEndLine;

                retCmd.StartLine = compCmd.StartLine;
                retCmd.EndLine = compCmd.EndLine;
                retCmd.StartColumn = compCmd.StartColumn;
                retCmd.EndColumn = compCmd.EndColumn;
                retCmd.OrigSQL = newSql.ToString();
                retCmd.ModifiedSQL = retCmd.OrigSQL;

                //for set commands we can handle the state immediately
                //we could handle all subcommands already here
                //but we'll wait to the compound command is evaluated
                //before we start to populate subfields like
                //boolean status and value
                var pos1 = lastEnd + 1;
                // An option needs at least one argument token; an option name alone goes to
                // setError instead.
                if ((thisEnd >= pos1 + 1))
                {
                    string newtoken = tokens[pos1 + 1];
                    string newtokenLower = newtoken.ToLower();
                    if (newtokenLower.Equals("on"))
                    {
                        retCmd.setProperty(PROP_STATUS_BOOLEAN, true);
                    }

                    else if (newtokenLower.Equals("off"))
                    {
                        retCmd.setProperty(PROP_STATUS_BOOLEAN, false);
                    }

                    // The argument is stored as written; an empty token falls back to its
                    // lowercase form.
                    if ((!(string.IsNullOrEmpty(newtoken))))
                    {
                        retCmd.setProperty(PROP_STRING, newtoken);
                    }
                    else
                    {
                        retCmd.setProperty(PROP_STRING, newtokenLower);
                    }
                    //for set suffix, which take only one argument
                    if ((retCmd.getProperty(PROP_STATUS_BOOLEAN) == null))
                    {
                        // Arguments other than on/off leave no status, so the status defaults to
                        // true.
                        retCmd.setProperty(PROP_STATUS_BOOLEAN, true);
                    }
                    if ((retCmd.getProperty(PROP_STATUS_BOOLEAN) == null))
                    {
                        retCmd.setProperty(PROP_STATUS_BOOLEAN, true);
                    }
                }
                else
                {
                    setError(retCmd);
                }
            }
            else
            {
                compCmd.StmtSubType = OracleSQLPlusStmtSubType.G_S_SET_UNKNOWN;
            }
            return retCmd;
        }



        /// <summary>
        /// Handles single-line commands (comments and user-defined commands). The text gets a
        /// trailing '\n' and no more lines are read. EndColumn = start column + length - 1, so 'rem
        /// hi' at column 0 ends at column 5.
        /// </summary>
        private StringBuilder findEndOfLine(string line, OracleSQLPlusSQLCommand stmtProperties)
        {
            StringBuilder buffer = new StringBuilder();

            buffer.Append(line + "\n");

            stmtProperties.OrigStartLine = m_readerLineStartCnt;
            stmtProperties.OrigEndLine = m_readerLineCnt;
            stmtProperties.StartColumn = m_readerColumnStart;
            stmtProperties.EndColumn = m_readerColumnStart + line.Length - 1;

            return buffer;
        }


        private StringBuilder findEndOfMultiLineComment(string line, StreamReaderWrapper reader, OracleSQLPlusSQLCommand stmtProperties)
        {
            StringBuilder buffer = new StringBuilder();

            var moreLines = true;
            int iter = 1;
            while ((moreLines))
            {
                m_currentUnformattedLine = line;
                int index = line.IndexOf("*/");
                if ((index >= 0))
                {
                    moreLines = false;
                    // With nothing after the closer, the empty (non-null) leftover makes getTop
                    // skip to the next line, the same as having no leftover.
                    if (((index + 2) == line.Length))
                    {
                        m_leftOver = string.Empty;
                    }
                    else
                    {
                        m_leftOver = line.Substring((index + 2));
                        m_currentUnformattedLine = line = line.Substring(0, index + 2);
                        m_leftOverStartCol = index + 2;
                    }
                    buffer.Append(line + "\n");
                }
                else
                {
                    buffer.Append(line + "\n");

                    line = reader.ReadLine();

                    iter++;
                    // Each extra line read moves the zero-based line counter that OrigEndLine
                    // reports.
                    m_readerLineCnt++;

                    if ((line == null))
                    {
                        moreLines = false;
                        buffer.Append("*/");

                        //The previous version of this code returned "/*". We need to add the "*/" so we can parse multi-line comments to assign colors to nested comments
                    }
                }

            }
            // OrigStartLine and OrigEndLine are zero-based reader line indexes; the end column is
            // measured on the last line read.
            stmtProperties.OrigStartLine = m_readerLineStartCnt;
            stmtProperties.OrigEndLine = m_readerLineCnt;
            stmtProperties.StartColumn = m_readerColumnStart;
            stmtProperties.EndColumn = m_readerColumnStart + m_currentUnformattedLine.Length - 1;


            return buffer;
        }

        /// <summary>
        /// Finds the end of a client command; INPUT is delegated. Otherwise lines ending in '-' are
        /// joined: the executable text gets each line without its hyphen, separated by a space
        /// unless KeepHyphen, while the display text keeps the raw lines. Joining stops at a line
        /// without a trailing hyphen, or at an empty or missing next line. With cmdsep on, text
        /// holding several commands becomes a compound command, which replaces stmtProperties
        /// through the ref parameter.
        /// </summary>
        private StringBuilder findEndOfSQLPLUS(string line, StreamReaderWrapper reader,
            ref OracleSQLPlusSQLCommand stmtProperties)
        {
            StringBuilder buffer = new StringBuilder();
            if ((stmtProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_INPUT))
            {
                buffer = FindEndOfInputCommand(line, reader, stmtProperties);
            }
            else
            {

                StringBuilder displayStatement = new StringBuilder();

                bool moreLines = true;
                int iter = 1;
                bool hypenState = false;
                while ((moreLines))
                {
                    m_currentUnformattedLine = line;

                    // Example: 'prompt a -' then 'b' gives executable text 'prompt a  b' (the kept
                    // space plus the inserted one) and display text 'prompt a -\nb'.
                    if (line.Trim().EndsWith("-"))
                    {

                        moreLines = true;
                        // With KeepHyphen this returns the line with its hyphen plus '\r\n';
                        // without it, the text before the trailing hyphen.
                        var lineWithLineContinuationCharRemoved = RemoveCharacterFromEnd(line, "-");
                        if (hypenState)
                        {
                            buffer.Append(' ');
                        }
                        buffer.Append(lineWithLineContinuationCharRemoved);
                        displayStatement.Append(line).Append("\n");

                        line = reader.ReadLine();
                        iter++;
                        m_readerLineCnt++;

                        // An empty or missing line after a continuation ends the command. That
                        // line is consumed and counted but not added.
                        if (string.IsNullOrEmpty(line))
                        {
                            moreLines = false;
                        }
                        // From the second piece on, a space separates the pieces unless KeepHyphen
                        // is set, in which case each piece already ends with a line break.
                        hypenState = !m_parseOptions.KeepHyphen;
                    }
                    else
                    {
                        moreLines = false;
                        if (hypenState)
                        {
                            buffer.Append(' ');
                        }
                        buffer.Append(line);
                        displayStatement.Append(line);

                    }
                }

                //if this is one of the sqlplus command, then check whether cmdsep is on
                if (stmtProperties.IsCMDSEPSupported)
                {
                    // Only commands that accept cmdsep are split, and only when the setting is on
                    // and the text yields more than one real piece.
                    if (Session.SET_CMDSEP.On && IsCompundStatement(buffer.ToString(), Session.SET_CMDSEP))
                    {
                        // The compound keeps the joined text and the display text.
                        // ParseCompoundCommand parses each piece separately and each result is
                        // added as a subcommand.
                        OracleSQLPlusSQLCompoundCommand compCmd = new OracleSQLPlusSQLCompoundCommand(buffer.ToString());
                        compCmd.StmtType = OracleSQLPlusStmtType.G_C_SQLPLUS;
                        compCmd.StmtSubType = OracleSQLPlusStmtSubType.G_S_COMPOUND_STATEMENT;
                        compCmd.CanExecute = true;
                        compCmd.DisplaySQL = displayStatement.ToString();
                        var commands = ParseCompoundCommand(buffer.ToString(), Session.SET_CMDSEP);
                        foreach (OracleSQLPlusSQLCommand subProp in commands)
                        {
                            compCmd.addCommand(subProp);
                        }
                        compCmd.OrigStartLine = m_readerLineStartCnt;
                        compCmd.OrigEndLine = m_readerLineCnt;
                        stmtProperties.StartColumn = m_readerColumnStart;
                        stmtProperties.EndColumn = m_readerColumnStart + m_currentUnformattedLine.Length - 1;

                        // From here the caller sees the compound command instead of the classified
                        // one; the position fields below are set on it.
                        stmtProperties = compCmd;
                    }
                    else
                    {
                        // When the text is not compound, a trailing cmdsep or SQL terminator
                        // character is removed from the executable text while the display text
                        // keeps it.
                        string bufferString = buffer.ToString();
                        if (Session.SET_CMDSEP.On)
                        {
                            buffer = new StringBuilder(RemoveLastCharacterIfMatches(bufferString, Session.SET_CMDSEP.SpecialCharacter).Item1);
                        }
                        if (Session.SET_SQLTERMINATOR.On)
                        {
                            buffer = new StringBuilder(RemoveLastCharacterIfMatches(bufferString, Session.SET_SQLTERMINATOR.SpecialCharacter).Item1);
                        }

                        stmtProperties.DisplaySQL = displayStatement.ToString();

                    }
                }

                // Positions come from the reader counters: the start line from getTop, the end
                // line after the last continued line, and the end column from the last raw line.
                stmtProperties.OrigStartLine = m_readerLineStartCnt;
                stmtProperties.OrigEndLine = m_readerLineCnt;
                stmtProperties.StartColumn = m_readerColumnStart;
                stmtProperties.EndColumn = m_readerColumnStart + m_currentUnformattedLine.Length - 1;
            }

            return buffer;
        }



        /// <summary>
        /// Trims trailing whitespace and, if the text ends with the given character
        /// (case-insensitive) and is longer than one character, drops its last character. Returns
        /// the text and the removed terminator, or the original untrimmed text and an empty string.
        /// Example: 'select 1 from dual;  ' with ';' gives ('select 1 from dual', ';'), while a
        /// lone ';' is returned unchanged.
        /// </summary>
        private Tuple<string, string> RemoveLastCharacterIfMatches(string statement, string character)
        {
            string result = statement;
            string terminatorCharacter = string.Empty;
            if (!string.IsNullOrEmpty(statement) && !string.IsNullOrWhiteSpace(statement))
            {
                string trimmedStatement = statement.TrimEnd();

                if (trimmedStatement.Length > 1 && trimmedStatement.EndsWith(character, StringComparison.OrdinalIgnoreCase))
                {
                    result = trimmedStatement.Substring(0, trimmedStatement.Length - 1);
                    terminatorCharacter = character;
                }
            }
            return new Tuple<string, string>(result, terminatorCharacter);
        }

        /// <summary>
        /// Input file will be parsed here. This is used to find input values and the next statement after input statement till new line is found
        /// </summary>
        /// <param name="line"> This is the string to be parsed </param>
        /// <param name="reader"> This is used to read string if required </param>
        /// <param name="stmtProperties"> Statement properties are manupulated based on output</param>
        /// <returns></returns>
        private StringBuilder FindEndOfInputCommand(string line, StreamReaderWrapper reader, OracleSQLPlusSQLCommand stmtProperties)
        {
            StringBuilder statement = new StringBuilder();
            // With an argument ('input 10') the command is one line; a bare INPUT collects the
            // lines that follow as typed text.
            string ModifiedCommand = OracleSQLPlusHelper.RemoveContinuationChar(line).Trim();
            string[] InputCommandParts = ModifiedCommand.Split(OracleSQLPlusConstants.SEPRATOR_CHARS, StringSplitOptions.RemoveEmptyEntries);
            if (InputCommandParts.Length > 1)
            {
                // input 10 ==> 10 will be passed to the user command
                statement.Append(line);
            }
            else
            {
                // INPUT ==> Another set of lines conside typed next to it. input will stop on finding the statement terminator ';'
                var moreLines = true;
                int iter = 1;
                // Every collected line, starting with the INPUT line itself, is trimmed and
                // preceded by '\n'. The loop ends at a terminator line, which is read but not
                // added; a missing line counts as blank and ends it too. Example: 'input', 'abc',
                // ';' gives '\ninput\nabc\n', with the final '\n' added because the terminator was
                // the SQL terminator.
                while (moreLines)
                {
                    m_currentUnformattedLine = line;
                    if (IsTerminator(line, stmtProperties))
                    {
                        if (IsNewLineNeeded(line))
                        {
                            statement.Append("\n");
                        }
                        moreLines = false;
                        break;
                    }
                    {
                        statement.Append("\n");
                        statement.Append(line.Trim());
                        // The counter moves with each line read, so OrigEndLine ends up on the
                        // terminator line.
                        line = reader.ReadLine();
                        iter++;
                        m_readerLineCnt++;
                    }
                }
            }
            // Identify position of the statement
            stmtProperties.OrigStartLine = m_readerLineStartCnt;
            stmtProperties.OrigEndLine = m_readerLineCnt;
            stmtProperties.StartColumn = m_readerColumnStart;
            stmtProperties.EndColumn = m_readerColumnStart + m_currentUnformattedLine.Length - 1;
            return statement;
        }

        /// <summary>
        /// Check wheather a new line is required between input in file and next statement. Q: Why new line need to be inserted between input and next statement
        /// </summary>
        /// <param name="line"> Line to be checked </param>
        /// <returns> True / False based on the check </returns>
        private bool IsNewLineNeeded(string line)
        {
            // True only when the line, trimmed at its end, is exactly the SQL terminator
            // character.
            bool IsNewLineNeeded = false;

            if (IsLineIsBlockTerminator(Session.SET_SQLTERMINATOR.SpecialCharacter, line))
            {
                // for sqlterminator in input file
                IsNewLineNeeded = true;
            }
            return IsNewLineNeeded;
        }

        /// <summary>
        /// Check whether the line is terminator. Terminator means parser should have performend parsing till here. 
        /// </summary>
        /// <param name="line">line to be checked </param>
        /// <param name="statement"> type of statement </param>
        /// <returns> True / False based on the check</returns>
        private bool IsTerminator(string line, OracleSQLPlusSQLCommand statement)
        {
            // Checks in this order: a blank or missing line, a lone '/', the SQL terminator alone,
            // then the block terminator alone. The last three record the terminator on the
            // command; a blank line records none.
            bool isTerminator = false;
            if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line))
            {
                // no input input next statement at 2nd line
                isTerminator = true;
            }
            else if (IsSlashCommand(line))
            {
                // Terminator / found in line 
                statement.StatementTerminator = "/";
                isTerminator = true;
            }
            else if (IsLineIsBlockTerminator(Session.SET_SQLTERMINATOR.SpecialCharacter, line))
            {
                // sqlterminator found (Default : ;)
                statement.StatementTerminator = Session.SET_SQLTERMINATOR.SpecialCharacter;
                isTerminator = true;
            }
            else if (IsLineIsBlockTerminator(Session.SET_BLOCKTERMINATOR.SpecialCharacter, line))
            {
                // block terminator found
                statement.StatementTerminator = Session.SET_BLOCKTERMINATOR.SpecialCharacter;
                isTerminator = true;
            }

            return isTerminator;
        }

        /// <summary>
        /// Splits the text on the cmdsep character and parses each non-blank piece with a new
        /// Text-mode parser. Only the first command of each piece is kept, marked as nested, so a
        /// piece holding several commands contributes just its first.
        /// </summary>
        private List<OracleSQLPlusSQLCommand> ParseCompoundCommand(string compundCommandText, OracleSQLPlusSetCmdsepCommand cmdSep)
        {
            var results = new List<OracleSQLPlusSQLCommand>();
            var commandLines = StreamReaderWrapper.GetLines(compundCommandText, cmdSep.SpecialCharacter);

            foreach (var line in commandLines)
            {
                if (!(string.IsNullOrEmpty(line)) && !(string.IsNullOrWhiteSpace(line)))
                {
                    // The nested parser shares the session, so settings such as the terminators
                    // apply to the pieces too.
                    OracleSQLPlusISQLCommand command = new OracleSQLPlusScriptParser(line, Session, WorkingMode.Parse, ScriptSourceType.Text).Next();
                    command.NestedCommand = true;
                    results.Add((OracleSQLPlusSQLCommand)command);
                }
            }
            return results;
        }

        /// <summary>
        /// True when the split gives more than one piece. The exception is exactly two pieces with
        /// a blank second one, which is a single command that merely ends with the separator.
        /// </summary>
        private bool IsCompundStatement(string line, OracleSQLPlusSetCmdsepCommand cmdSep)
        {
            var splitLines = StreamReaderWrapper.GetLines(line, cmdSep.SpecialCharacter);
            return (splitLines.Count != 2 || (splitLines[1].Trim().Length != 0)) && splitLines.Count > 1;
        }


        /// <summary>
        /// Closing delimiter for a q-quote. Brackets, braces, angle brackets and parentheses map to
        /// their partner; any other character closes itself, e.g. '!' closes with '!'.
        /// </summary>
        private string getEndQuoteString(string inQuote)
        {
            var retStr = inQuote;
            switch (retStr)
            {
                case "[":
                    return "]";
                case "{":
                    return "}";
                case "<":
                    return ">";
                case "(":
                    return ")";
            }
            return retStr;
        }


        /// <summary>
        /// Some command have multiple tokens in them and we use the first token to determine the meaning. 
        /// Example: exit success commit;
        /// Should be "exit success" && "exit" both will not be used. 
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private OracleSQLPlusSQLCommand getHalfRecognizedMultiToken(String line)
        {
            // Keys are tried in dictionary order and the first match returns. 'set' needs its
            // three letters (any case) followed by a non-letter, so 'set echo' and 'set;' match
            // but 'setx' doesn't; a three-character line must equal 'set' in lowercase. Other keys
            // must be followed by a space or tab, compared in lowercase.
            OracleSQLPlusSQLCommand retCmd = null;

            foreach (var multiTokenString in OracleSQLPlusSQLStatementTypes.HalfRecognizedMultiToken.Keys)
            {
                if (line != null)
                {
                    line = line.TrimStart();
                    if (multiTokenString == "set")
                    {
                        if (line.Length > 3)
                        {
                            if (((line.Substring(0, 3).ToLowerInvariant() == multiTokenString)) && (!(char.IsLetter(line.Substring(3, 1), 0))))
                            {
                                return OracleSQLPlusSQLStatementTypes.HalfRecognizedMultiToken[multiTokenString];
                            }
                        }
                        else if ((line.Length == 3) && (line == multiTokenString))
                        {
                            return OracleSQLPlusSQLStatementTypes.HalfRecognizedMultiToken[multiTokenString];
                        }
                    }
                    else
                    {
                        if ((line.ToLower().StartsWith(multiTokenString + OracleSQLPlusConstants.SPACE))
                                || (line.ToLower().StartsWith(multiTokenString + "\t")))
                        {
                            return OracleSQLPlusSQLStatementTypes.HalfRecognizedMultiToken[multiTokenString];
                        }
                    }
                }
            }
            return retCmd;
        }



        /// <summary>
        /// Applies only to lines with more than one word. The line, squeezed by stripLine, is
        /// compared with each multi-token key. A match is confirmed by concatenating lexer tokens
        /// until they equal the key; otherwise a key 'droptable' would also accept 'drop tablespace
        /// x'. Generic set entries skip that check. If nothing matches and the line is just
        /// 'create', 'create or' or 'create or replace', the next script line is appended and the
        /// lookup repeated.
        /// </summary>
        private OracleSQLPlusSQLCommand getPropertiesWhenMultipleTokensKnown(string line, int lineNumber)
        {
            string curLine = stripLine(line);

            if (LineHasMultipleWords(line))
            {
                foreach (string multiTokenString in OracleSQLPlusSQLStatementTypes.MultiToken.Keys)
                {
                    if (curLine.StartsWith(multiTokenString))
                    {
                        var command = OracleSQLPlusSQLStatementTypes.MultiToken[multiTokenString];

                        if (CreateStatement(command))
                        {
                            //Check if command tokens starts from the start. 
                            //For eg. check if script has create or replace or editionable package(would have been created)
                            string lineText = string.Empty;
                            // For a key 'createpackage': 'create package p' builds 'create', then
                            // 'createpackage', which equals the key. 'create packages' builds
                            // 'createpackages', which is longer than the key, so the method
                            // returns null.
                            var lineTokens = LexerToken.parse(line, false, true);
                            bool isComplete = true;
                            foreach (var token in lineTokens)
                            {
                                lineText += token.content;
                                if (multiTokenString.Equals(lineText, StringComparison.OrdinalIgnoreCase))
                                {
                                    isComplete = true;
                                    break;
                                }
                                else if (!multiTokenString.StartsWith(lineText, StringComparison.OrdinalIgnoreCase)
                                    || lineText.Length >= multiTokenString.Length)
                                {
                                    // A concatenation that is no longer a prefix of the key, or
                                    // has reached the key's length without equalling it, means the
                                    // key matched only across a word boundary.
                                    isComplete = false;
                                    break;
                                }
                            }
                            if (isComplete)
                            {
                                return command;
                            }
                            return null;
                        }

                        return command;
                    }
                }
            }

            //check for multiline stuff
            // could be create or replaceable package
            if (m_scriptLines != null && lineNumber < m_scriptLines.Count)
            {
                string firstToken = curLine.ToLower();
                // firstToken is the whole squeezed line, so this fires only when the line holds
                // nothing beyond those words. Example: 'CREATE OR' followed by 'REPLACE PACKAGE p'
                // retries with 'CREATE OR REPLACE PACKAGE p'.
                if (firstToken == "create" || firstToken == "createor" || firstToken == "createorreplace")
                {
                    string nextLine = m_scriptLines[++lineNumber];
                    // A blank next line is joined only when sqlblanklines is on, because otherwise
                    // a blank line ends a SQL statement.
                    if (!string.IsNullOrEmpty(nextLine.Trim()) || Session.SET_SQLBLANKLINES.IsOn)
                    {
                        // The recursion advances lineNumber, so a header spread over several lines
                        // is joined one line per call.
                        return getPropertiesWhenMultipleTokensKnown(line + " " + nextLine, lineNumber);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True for any found command except the generic set entry; only these get the
        /// token-by-token check above.
        /// </summary>
        private static bool CreateStatement(OracleSQLPlusSQLCommand command)
        {
            return command != null && command.StmtSubType != OracleSQLPlusStmtSubType.G_S_SET;
        }

        private bool LineHasMultipleWords(string line)
        {
            // Splits on the newline constants, space and tab, dropping empty pieces. Two or more
            // pieces count as several words.
            if (line.Split(new string[] { OracleSQLPlusConstants.NEW_LINE, OracleSQLPlusConstants.SPACE.ToString(), OracleSQLPlusConstants.SLASH_N, "\t" },
                StringSplitOptions.RemoveEmptyEntries).Length > 1)
            {
                return true;
            }
            return false;
        }

        // check if any of the command is there in the list which is not space separated
        private OracleSQLPlusSQLCommand getPropertiesWhenNoSpaceRequired(String line)
        {
            // Looks up commands written without a following space: first the trimmed line's first
            // two characters, then its first character, so a two-character key wins over the
            // one-character key it begins with. A one-character line is looked up whole; blank or
            // null lines return null.
            OracleSQLPlusSQLCommand stmtDictionary = null;
            if (line == null || line.Trim().Length == 0)
                return null;

            string token = null;

            line = line.Trim();
            if (line.Length >= 2)
            {
                token = line.Substring(0, 2);
                if (OracleSQLPlusSQLStatementTypes.NoSpaceRequiredTokens.ContainsKey(token))
                {
                    stmtDictionary = OracleSQLPlusSQLStatementTypes.NoSpaceRequiredTokens[token];
                }
                else
                {
                    // Considering that all Data types will be handeled in the Program Building Block(PL/SQL)
                    token = line.Substring(0, 1);
                    if (OracleSQLPlusSQLStatementTypes.NoSpaceRequiredTokens.ContainsKey(token))
                    {
                        stmtDictionary = OracleSQLPlusSQLStatementTypes.NoSpaceRequiredTokens[token];
                    }
                }
            }
            else
            {
                token = line;
                if (OracleSQLPlusSQLStatementTypes.NoSpaceRequiredTokens.ContainsKey(token))
                {
                    stmtDictionary = OracleSQLPlusSQLStatementTypes.NoSpaceRequiredTokens[token];
                }
            }

            return stmtDictionary;
        }

        //Identify the statement based on the first token it is seen
        private OracleSQLPlusSQLCommand getPropertiesWhenTokensKnown(string line)
        {
            // Looks up the first lexer token, lowercased with en-US and stripped of trailing
            // semicolons, among the words that need a following space. A token that parses as an
            // integer maps to the 'change' entry, so a line starting with '5' is classified as
            // change.
            OracleSQLPlusSQLCommand retCmd = null;

            List<LexerToken> lexerTokens = LexerToken.parse(line);
            string token = lexerTokens != null && lexerTokens.Count > 0 ? lexerTokens[0].content : string.Empty;

            if (token.Length > 0)
            {
                // Remove ";" from statements like fileinfo;
                string tempToken = token;
                if (!String.IsNullOrEmpty(tempToken) && tempToken.EndsWith(";"))
                {
                    tempToken = tempToken.TrimEnd(';');
                }
                tempToken = tempToken.ToLower(en_US);
                retCmd = OracleSQLPlusSQLStatementTypes.SpaceRequiredTokens.ContainsKey(tempToken) ? OracleSQLPlusSQLStatementTypes.SpaceRequiredTokens[tempToken] : null;
                int lnNumberCandidate;
                if (retCmd == null && int.TryParse(tempToken, out lnNumberCandidate)) //If it is a line number, then its change statement. 
                {
                    retCmd = OracleSQLPlusSQLStatementTypes.SpaceRequiredTokens["change"];
                }
            }
            return retCmd;
        }

        private OracleSQLPlusSQLCommand getPropertiesWhenTokenIsTerminatorChar(string line)
        {
            // Handles lines starting with a terminator character. With the block terminator on, a
            // lone terminator gives the block-terminator entry; if that terminator is '/', a
            // second '/' after it (e.g. '//' or '/ /') does too. Any other text after it gives
            // null, and the SQL terminator is not tried. Otherwise, with the SQL terminator on,
            // any line starting with it gives the SQL-terminator entry.
            OracleSQLPlusSQLCommand retCmd = null;

            if (line == null || line.Trim().Length == 0)
                return null;

            line = line.Trim();
            if ((Session.SET_BLOCKTERMINATOR.On &&
                line.StartsWith(Session.SET_BLOCKTERMINATOR.SpecialCharacter, StringComparison.OrdinalIgnoreCase)))
            {
                if (line.Length == 1)
                {
                    retCmd = OracleSQLPlusSQLStatementTypes.TerminatorTokens["blo"];
                }
                else if (Session.SET_BLOCKTERMINATOR.SpecialCharacter.Equals("/", StringComparison.OrdinalIgnoreCase))
                {
                    line = line.Remove(0, 1).Trim();
                    if (line.StartsWith("/", StringComparison.OrdinalIgnoreCase))
                    {
                        retCmd = OracleSQLPlusSQLStatementTypes.TerminatorTokens["blo"];
                    }
                }
            }
            else if (Session.SET_SQLTERMINATOR.On &&
                line.StartsWith(Session.SET_SQLTERMINATOR.SpecialCharacter, StringComparison.OrdinalIgnoreCase))
            {
                retCmd = OracleSQLPlusSQLStatementTypes.TerminatorTokens["sqlT"];
            }
            return retCmd;
        }

        /// <summary>
        /// Returns the first set-command entry whose key the lowercased token starts with, so any
        /// extension of a key matches (a key 'xyz' accepts 'xyzabc'). Dictionary enumeration order
        /// decides between overlapping keys, and no match gives null.
        /// </summary>
        private OracleSQLPlusSQLCommand getSetCommand(string token)
        {
            var tokenLower = token.ToLower(en_US);

            foreach (string key in OracleSQLPlusSQLStatementTypes.SetCommands.Keys)
            {
                if (tokenLower.StartsWith(key))
                {
                    return OracleSQLPlusSQLStatementTypes.SetCommands[key];
                }
            }
            return null;
        }

        /// <summary>
        /// Splits a set-style line into words. Line breaks and tabs become spaces, the ends are
        /// trimmed and one trailing ';' is removed; words are then split on spaces while quoted
        /// runs stay whole. A quote opens only at the start or after a space, and a doubled quote
        /// inside counts as an escaped quote. Example: "set colsep 'a b';" gives ['set', 'colsep',
        /// "'a b'"].
        /// </summary>
        private string[] getTokens(string line)
        {
            //this function to be renamed to get subTokens
            line = Regex.Replace(line, "\r\n|[\r\n\u2028\u2029\u0085]|\t", " ");
            // A single pass of Replace can leave runs of spaces, but the loop below skips runs of
            // any length anyway.
            line = line.Replace("  ", " ");
            line = line.Trim();
            if (line.EndsWith(";"))
            {
                line = line.Substring(0, (line.Length - 1));
            }

            var s = OracleSQLPlusState.NORM;
            var tokens = new List<string>();
            var tokenStart = 0;

            for (int iter = 0; iter < line.Length; iter++)
            {
                switch (s)
                {
                    case OracleSQLPlusState.INQUOTE:
                        // Inside a quote only the matching quote character matters; a doubled one
                        // is skipped as an escape.
                        if (((line[iter] == '\'')) == false)
                            continue;

                        //End-quote
                        if (((iter == line.Length - 1) == false) && line[iter + 1] == '\'')
                            iter++;
                        else
                        {
                            s = OracleSQLPlusState.NORM;
                            tokens.Add(line.Substring(tokenStart, ((iter + 1) - tokenStart)));
                            // Spaces after the closing quote are skipped, so the next word starts
                            // on a non-space.
                            for (; (iter + 1 != line.Length) && line[iter + 1] == ' '; iter++)
                            {
                            }
                            tokenStart = iter + 1;
                        }
                        continue;
                    case OracleSQLPlusState.INDOUBLEQUOTE:
                        if (((line[iter] == '"')) == false)
                            continue;

                        //End-quote
                        if (((iter == line.Length - 1) == false) && line[iter + 1] == '"')
                            iter++;
                        else
                        {
                            s = OracleSQLPlusState.NORM;
                            tokens.Add(line.Substring(tokenStart, ((iter + 1) - tokenStart)));
                            for (; (iter + 1 != line.Length) && line[iter + 1] == ' '; iter++)
                            {
                            }
                            tokenStart = iter + 1;
                        }
                        continue;
                }

                //Look for open-quote or space
                if (line[iter] == '\'')
                {
                    // A quote in the middle of a word, as in it's, does not start a quoted run.
                    if ((iter == 0) || (line[iter - 1] == ' '))
                    {
                        s = OracleSQLPlusState.INQUOTE;
                    }
                }
                else if (line[iter] == '"')
                {
                    if ((iter == 0) || (line[iter - 1] == ' '))
                    {
                        s = OracleSQLPlusState.INDOUBLEQUOTE;
                    }
                }
                else if (line[iter] == ' ')
                {
                    // A space ends the current word, and the inner loop swallows any further
                    // spaces.
                    tokens.Add(line.Substring(tokenStart, iter - tokenStart));
                    for (; (iter + 1 != line.Length) && line[iter + 1] == ' '; iter++)
                    {
                    }
                    tokenStart = iter + 1;
                }
            }
            // The last word has no space after it and is added here; an unterminated quote also
            // ends up here as one word.
            if ((tokenStart != line.Length))
            {
                tokens.Add(line.Substring(tokenStart));
            }
            return tokens.ToArray();
        }


        /// <summary>
        /// Reads the next non-blank line from the input, starting with the left over text if any
        /// </summary>
        /// <param name="inString"></param>
        /// <returns></returns>
        private (string top, int startReadCol) getTop(string inString)
        {
            // Takes the leftover if it is non-null, otherwise reads a line. Blank lines are
            // skipped, each counted, and the leftover column is reset because a fresh line starts
            // at 0. Returns the left-trimmed text and the number of whitespace characters removed,
            // and records the command's start line and column. Example: no leftover and line '
            // select 1' give ('select 1', 2). Null means end of input.
            string top = null;
            int startReadCol = 0;

            try
            {
                if (inString == null)
                {
                    if (wrappedReader != null)
                    {
                        top = wrappedReader.ReadLine();
                        m_readerLineCnt++;
                    }
                }
                else
                    top = inString;
                if (top == null)
                    return (null, startReadCol);

                // Blank means empty after trimming leading whitespace, so a whitespace-only
                // leftover is skipped the same way.
                while (string.IsNullOrEmpty(isWhitespaceLTrim(top).top))
                {
                    top = wrappedReader.ReadLine();
                    m_readerLineCnt++;
                    m_leftOverStartCol = 0;
                    if (top == null)
                        return (null, startReadCol);
                }

                var (isWhitespaceTop, index) = isWhitespaceLTrim(top);

                top = isWhitespaceTop;
                startReadCol = index;
                // The start line and column are captured before the end-finding routines advance
                // the counters. The column is the leftover's offset in its line, while
                // startReadCol counts the whitespace skipped within the text; Next() passes the
                // latter on as the absolute column.
                m_readerLineStartCnt = m_readerLineCnt;
                m_readerColumnStart = m_leftOverStartCol;
            }
            catch (Exception e)
            {
                // Errors from reading are logged and the text read so far is returned, so parsing
                // goes on or ends instead of throwing.
                Logger.Log(e, "getTop");
            }

            return (top, startReadCol);
        }



        /// <summary>
        /// Dispatches on statement type to the routine that reads to the command's end, then fills
        /// OrigSQL (text as read) and ModifiedSQL (text to run). Types not listed here, or a
        /// routine that throws, leave the text empty. Afterwards a compound set command is split:
        /// this call returns its first subcommand and queues the rest as leftover text for the
        /// following calls.
        /// </summary>
        private OracleSQLPlusSQLCommand identifyEndOfStatement(string line, StreamReaderWrapper reader, OracleSQLPlusSQLCommand stmtProperties)
        {
            StringBuilder endOfStatement = new StringBuilder();

            try
            {
                switch (stmtProperties.StmtType)
                {
                    case OracleSQLPlusStmtType.G_C_SQL:
                        // WITH needs its own routine because the same start can begin a plain
                        // query ended by the SQL terminator or a query with PL/SQL declarations
                        // ended by '/'.
                        if (stmtProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_WITH)
                        {
                            (StringBuilder statement, _) = findEndOfWithClauseSelectStatement(line, reader, stmtProperties);
                            endOfStatement = statement;
                        }
                        else
                        {
                            (StringBuilder statement, _) = findEndOfSQLAndPLSQL(line, reader, stmtProperties, true);
                            endOfStatement = statement;
                        }
                        break;
                    case OracleSQLPlusStmtType.G_C_PLSQL:
                        (StringBuilder statementPL, _) = findEndOfSQLAndPLSQL(line, reader, stmtProperties, false);
                        endOfStatement = statementPL;
                        break;
                    case OracleSQLPlusStmtType.G_C_SQLPLUS:
                        // Passed by ref because cmdsep splitting can replace the command with a
                        // compound one.
                        endOfStatement = findEndOfSQLPLUS(line, reader, ref stmtProperties);
                        break;
                    case OracleSQLPlusStmtType.G_C_COMMENT:
                    case OracleSQLPlusStmtType.G_C_USERDEFINED:
                        endOfStatement = findEndOfLine(line, stmtProperties);
                        break;
                    case OracleSQLPlusStmtType.G_C_UNKNOWN:
                    case OracleSQLPlusStmtType.G_C_MULTILINECOMMENT:
                        endOfStatement = findEndOfMultiLineComment(line, reader, stmtProperties);
                        break;
                }

            }
            catch (Exception ex)
            {
                // A failure is logged and the command is finished with whatever text was gathered
                // before it.
                Logger.Log(ex ,"identifyEndOfStatement");
            }
            if ((endOfStatement.Length > 0))
            {
                // A line that is only the SQL terminator runs as 'list', with the original text
                // kept for display.
                if (stmtProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_SQLTERMINATOR_CHAR)
                {
                    stmtProperties.OrigSQL = endOfStatement.ToString();
                    stmtProperties.ModifiedSQL = "list";
                }

                else if (stmtProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_BLOCKTERMINATOR_CHAR)
                {
                    stmtProperties.OrigSQL = endOfStatement.ToString();
                    // A lone block terminator is not executable; any other text starting with it
                    // runs as '/'.
                    if (stmtProperties.OrigSQL.Trim().Length == 1)
                    {
                        stmtProperties.ModifiedSQL = stmtProperties.OrigSQL = endOfStatement.ToString();
                        stmtProperties.CanExecute = false;
                    }
                    else
                    {
                        stmtProperties.ModifiedSQL = "/";
                    }
                }
                else
                {
                    var withInLines = endOfStatement.ToString();
                    // Only PL/SQL and DML result types have inline '--' comments removed from the
                    // executable text; wrapped source is left untouched.
                    if (((stmtProperties.StmtResultType == OracleSQLPlusStmtResultType.G_R_PLSQL)
                                    || (stmtProperties.StmtResultType == OracleSQLPlusStmtResultType.G_R_DML)))
                    {
                        if (!(isWrapped(endOfStatement.ToString())))
                        {
                            withInLines = checkInLineComments(endOfStatement.ToString());
                        }
                    }
                    stmtProperties.OrigSQL = endOfStatement.ToString();
                    stmtProperties.ModifiedSQL = withInLines;
                }
            }
            else
            {
                stmtProperties.OrigSQL = endOfStatement.ToString();
                stmtProperties.ModifiedSQL = endOfStatement.ToString();
            }

            // Applies only to a compound command still typed as generic set.
            // lateEvaluateInitCompoundSetCommand splits it into subcommands. It dash-joins the
            // text before tokenizing unless m_setLeftOver is already set, which means the text is
            // a rebuilt leftover already on one line.
            if ((stmtProperties.StmtSubType.Equals(OracleSQLPlusStmtSubType.G_S_SET))
                    && (stmtProperties is OracleSQLPlusSQLCompoundCommand))
            {
                OracleSQLPlusSQLCompoundCommand retCmd = (OracleSQLPlusSQLCompoundCommand)stmtProperties;

                {
                    // based on the case of the command, sub commands are taken out. 
                    lateEvaluateInitCompoundSetCommand(retCmd, m_setLeftOver != null);

                    if (!(stmtProperties.StmtSubType.Equals(OracleSQLPlusStmtSubType.G_S_SET_UNKNOWN)))
                    {
                        // On the first split of a line, the real leftover after the set command
                        // (or an empty string) is saved, so it can be restored once every
                        // subcommand has been returned.
                        if ((m_setLeftOver == null))
                        {
                            if ((m_leftOver == null))
                            {
                                m_setLeftOver = string.Empty;
                            }
                            else
                            {
                                m_setLeftOver = m_leftOver;

                            }
                        }


                        var cmds = retCmd.Commands;

                        var bufferLeftOver = new StringBuilder("set ");

                        var skip = false;
                        // The first subcommand becomes this call's result. The others are rebuilt
                        // as 'set opt value ...' by dropping each one's leading 'set', and queued
                        // as leftover. Example: 'set echo on feed off' returns 'set echo on' and
                        // leaves 'set feed off ' for the next call.
                        foreach (OracleSQLPlusSQLCommand c in cmds)
                        {
                            if ((!(skip)))
                            {
                                stmtProperties = c;
                                skip = true;
                            }
                            else
                            {
                                bufferLeftOver.Append(c.Sql.Trim().Substring(3).Trim()).Append(' ');
                            }
                        }
                        // When only one subcommand was left, the saved leftover is restored and
                        // the set state cleared, so the text after the set line is parsed next.
                        if (cmds.Count == 1)
                        {
                            m_leftOver = m_setLeftOver;
                            m_setLeftOver = null;
                        }
                        else
                        {
                            m_leftOver = bufferLeftOver.ToString();
                        }
                    }
                }
            }
            else if ((m_setLeftOver != null))
            {
                // A queued set leftover that didn't come back as a compound set command also
                // restores the saved leftover.
                m_leftOver = m_setLeftOver;
                m_setLeftOver = null;
            }

            return stmtProperties;
        }

        /// <summary>
        /// Handle the parsing of the WITH clause style select statement
        /// </summary>
        /// <param name="line"></param>
        /// <param name="reader"></param>
        /// <param name="statementProperties"></param>
        /// <returns></returns>
        private (StringBuilder statement, StringBuilder displayStatement) findEndOfWithClauseSelectStatement(string line, StreamReaderWrapper reader, OracleSQLPlusSQLCommand statementProperties)
        {

            // Saves the counters, so a query that ends on its first line can report that line as
            // both start and end.
            int readerLineStartCntStore = m_readerLineStartCnt;
            int readerLineCntStore = m_readerLineCnt;

            var premierTerminator = Session.SET_SQLTERMINATOR;
            var premierPrefix = Session.SET_SQLPREFIX;

            TerminatorType withClauseType = TerminatorType.Unknown;
            int tokenInspected = 0;
            bool withTypeFound = false;

            StringBuilder displayStatement = new StringBuilder();
            StringBuilder sqlStatement = new StringBuilder();

            var lineCount = 1;
            bool isTerminatorInLine = false;

            // Reads lines until the kind of WITH is decided from the first two tokens overall;
            // each examined line is appended and the next one read. isTerminatorInLine records
            // whether the deciding line already holds the terminator token.
            while (!withTypeFound)
            {
                m_currentUnformattedLine = line;

                var tokens = LexerToken.parse(line, false, true);
                (withTypeFound, withClauseType) = GetWithClauseType(withClauseType, ref tokenInspected, withTypeFound, tokens);
                isTerminatorInLine = withClauseType != TerminatorType.Unknown && IsLastLine(withClauseType, tokens, Session);
                AppendLineAndIncrementCount(ref line, reader, sqlStatement, ref lineCount, premierPrefix, displayStatement, false, statementProperties);
            }

            bool isSql = false;
            if (withClauseType == TerminatorType.SQL)
            {
                isSql = true;
            }
            OracleSQLPlusStmtType originalStmtType = statementProperties.StmtType;
            // The shared routine branches on StmtType, so the type is set to SQL or PL/SQL for the
            // rest of the statement and restored afterwards.
            statementProperties.StmtType = isSql ? OracleSQLPlusStmtType.G_C_SQL : OracleSQLPlusStmtType.G_C_PLSQL;

            // When the deciding line already ended the statement, or input ended, nothing more is
            // read.
            if (isTerminatorInLine||line is null)
            {
                line = string.Empty;
            }
            else
            {
                line = (findEndOfSQLAndPLSQL(line, reader, statementProperties, isSql)).statement.ToString();
            }

            //set the statement back to original just incase some caller is checking the type to behave.
            statementProperties.StmtType = originalStmtType;

            sqlStatement.Append(line);

            string statementForParsing = sqlStatement.ToString();
            sqlStatement.Clear();
            // A trailing SQL terminator is removed from the executable text only; the display text
            // keeps the lines as read.
            sqlStatement.Append(RemoveLastCharacterIfMatches(statementForParsing, premierTerminator.SpecialCharacter).Item1);
            displayStatement.Append(line);
            statementForParsing = displayStatement.ToString();
            displayStatement.Clear();
            displayStatement.Append(statementForParsing);
            // The command is always reported as a select, whichever terminator was used.
            statementProperties.StmtSubType = OracleSQLPlusStmtSubType.G_S_SELECT;

            // Identify position of the statement
            statementProperties.OrigStartLine = readerLineStartCntStore;
            // The end line is the saved counter when the query ended on its deciding line,
            // otherwise the value findEndOfSQLAndPLSQL set.
            statementProperties.OrigEndLine = isTerminatorInLine?readerLineCntStore:statementProperties.OrigEndLine;
            statementProperties.StartColumn = m_readerColumnStart;
            statementProperties.EndColumn = m_readerColumnStart + m_currentUnformattedLine.Length - 1;
            statementProperties.DisplaySQL = displayStatement.ToString();
            return (sqlStatement, displayStatement);
        }

        private bool IsLastLine(TerminatorType withClauseType, List<LexerToken> tokens, IEnviornmentProvider session)
        {
            // SQL ends at the session's SQL terminator and PL/SQL at '/'. The line counts as last
            // if any token equals that string exactly.
            var terminatorString = withClauseType == TerminatorType.SQL ? session.SET_SQLTERMINATOR.SpecialCharacter : "/";
            foreach (var token  in tokens)
            {
                if (token.content== terminatorString)
                    return true;
            }

            return false;
        }

        //currently the when a query is not prefixed with PL/SQL decl block, there's few keywords after a select to determine whether we are PL/SQL or SQL.
        private static (bool withTypeFound, TerminatorType withClauseType) GetWithClauseType(TerminatorType withClauseType, ref int tokenInspected, bool withTypeFound, List<LexerToken> tokens)
        {
            // tokenInspected is passed by ref so the count spans lines. The first token (the WITH)
            // never decides. At the second token, 'function' or 'procedure' gives PL/SQL and
            // anything else gives SQL, so 'with function f ...' is PL/SQL and 'with t as (...)' is
            // SQL. A line holding only 'with' leaves the kind Unknown, and the caller reads
            // another line.
            foreach (LexerToken token in tokens)
            {
                bool isEndOfWith = IsWithClauseHasPLSQL(token);
                tokenInspected++;
                if (isEndOfWith)
                {
                    withClauseType = TerminatorType.PLSQL;
                    withTypeFound = true;
                    break;
                }

                // Considering number of token inspected, 
                // 1. To detect SQL WITH SELECT
                // 2. To detect WITH PLSQL DECLE
                if (tokenInspected < 2)
                {
                    withClauseType = TerminatorType.Unknown;
                    continue;
                }
                else
                {
                    withClauseType = TerminatorType.SQL;
                    withTypeFound = true;
                    break;
                }
            }

            return (withTypeFound, withClauseType);
        }

        /// <summary>
        /// checks to see if the token.content is function or procedure
        /// Can be used to check for any additional tokens
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private static bool IsWithClauseHasPLSQL(LexerToken token)
        {
            // Compares the uppercased token with the FUNCTION and PROCEDURE constants; null or
            // empty tokens give false.
            return token != null &&
                                !string.IsNullOrEmpty(token.content) &&
                                (token.content.ToUpperInvariant() == OracleSQLPlusConstants.FUNCTION || token.content.ToUpperInvariant() == OracleSQLPlusConstants.PROCEDURE);
        }

        private (string top, int spacesfromLeft) isWhitespaceLTrim(string top)
        {
            // Returns the text from its first non-whitespace character together with that
            // character's index. '  x' gives ('x', 2), an all-whitespace line gives ('', -1), and
            // null or empty input comes back unchanged with -1.
            int startIndex = -1;
            if (!(string.IsNullOrEmpty(top)))
            {
                for (int i = 0; i < top.Length; i++)
                {
                    if ((!(char.IsWhiteSpace(top[i]))))
                    {
                        startIndex = i;
                        break;
                    }
                }
                if ((startIndex == -1))
                {
                    top = string.Empty;
                }
                else if (startIndex != 0)
                {
                    top = top.Substring(startIndex);
                }
            }
            return (top, startIndex);
        }

        /// <summary>
        /// Detects wrapped source. The lowercased text, with inline comments removed, must contain
        /// 'wrapped' as a separate word: preceded by whitespace at index 3 or later, and followed
        /// by whitespace and at least one more character. Example: 'create package p wrapped\nabc'
        /// gives true, while a statement naming a table 'wrapped_tab' gives false.
        /// </summary>
        private bool isWrapped(String currentStatement)
        {
            var lowerCaseStmt = currentStatement.ToLower();
            //not wrapped, can stop further checking
            if (lowerCaseStmt.IndexOf("wrapped") == -1)
                return false;

            //check for comments
            //use following instead of removeComments since removeComments does not remove line comment
            var trimmedStmt = checkInLineComments(lowerCaseStmt);

            //has "wrapped", check if "wrapped" is a separate word
            var wipos = trimmedStmt.IndexOf("wrapped");

            var wrapped = false;

            if (wipos > 2 && trimmedStmt.Length > (wipos + 8))
            {
                var wc1 = trimmedStmt[wipos - 1];
                var wc2 = trimmedStmt[wipos + 7];

                if (char.IsWhiteSpace(wc1) && char.IsWhiteSpace(wc2))
                    wrapped = true;
            }
            return wrapped;
        }

        /// <summary>
        /// Splits a compound set command once, with SET_PARSED guarding repeats. Tokens are walked
        /// from index 1, and each token after the current option's name is tested as the start of a
        /// new option through getSetCommand or the cutOn prefixes, minus exceptions for words that
        /// are really arguments. At a new start, the tokens from the last boundary up to it become
        /// a subcommand through fillSubCmd; whatever is left after the loop becomes the last one.
        /// </summary>
        private void lateEvaluateInitCompoundSetCommand(OracleSQLPlusSQLCompoundCommand cmd, Boolean newlineRemoved)
        {
            Object parsedCmd = cmd.getProperty(SET_PARSED);
            if (parsedCmd == null || (bool)parsedCmd == false)//not parsing
            {
                string[] tokens = null;

                if (!newlineRemoved)
                {
                    // Dash-joined lines are merged first, so a hyphen-continued set line tokenizes
                    // as one line.
                    tokens = getTokens(removeDashNewline(cmd.OrigSQL));
                }
                else
                {
                    tokens = getTokens(cmd.OrigSQL);
                }

                cmd.setProperty(SET_PARSED, (Boolean)true);
                if ((tokens != null))
                {
                    var lastEnd = 0;
                    for (var pos = 1; pos < tokens.Length; pos++)
                    {
                        OracleSQLPlusSQLCommand thisCmd = null;
                        Boolean isTable = false;
                        // The token right after a boundary is the option name itself and is never
                        // tested as a new start.
                        if ((pos != lastEnd + 1))
                        {
                            var tokenLower = tokens[pos].ToLower(en_US);
                            thisCmd = getSetCommand(tokenLower);
                            if ((thisCmd != null))
                            {
                                // 'table', 'worksheetname' and 'spool' never start a new option
                                // here, even when a key matches them.
                                if ((tokenLower.Equals("table") || (tokenLower.Equals("worksheetname")) || tokenLower.Equals("spool")))
                                {
                                    thisCmd = null; //TABLE doesnt have legal subcommands; WORKSHEETNAME neither
                                    continue;
                                }
                            }

                            if ((thisCmd == null))
                            {
                                // Without a set-command match, a cutOn prefix also marks a new
                                // start, e.g. 'feedback' after 'set echo on'.
                                isTable = checkAllTokens(tokenLower);
                                if (((isTable == true)) && ((tokenLower.Equals("context"))))
                                {
                                    isTable = false; //context is a legal set command
                                }
                                if (((isTable == true)))
                                {
                                    if (((tokenLower.Equals("table")) || (tokenLower.Equals("worksheetname")) || (tokenLower.Equals("spool"))))
                                    {//set tab off and set worksheetname xxxx are too difficult to handle
                                        isTable = false;
                                    }
                                }
                            }

                            // A 'head' inside a markup option stays part of that option when at
                            // least two tokens follow it and the next one is neither on nor off.
                            if ((tokenLower.Equals("head")) &&
                                (tokens[lastEnd + 1].ToLower(en_US).StartsWith("mark")) && ((pos + 1) < (tokens.Length - 1)) &&
                                !(((tokens[pos + 1].ToLower(en_US).Equals("on")) || (tokens[pos + 1].ToLower(en_US).Equals("off")))
                                 ) //set head mark csv on
                                )
                            {
                                //test case: set colsep "s set head on mark CVS on
                                thisCmd = null;
                                isTable = false;
                            }
                        }

                        var currentToken = string.Empty;
                        var prevToken = string.Empty;

                        if (((thisCmd != null)) || ((isTable == true)))
                        {
                            // currentToken is the last token of the option being closed; prevToken
                            // is the one before it when the option has more than one token.
                            currentToken = tokens[pos - 1].ToLower(en_US);
                            if (pos > lastEnd + 1)
                            {
                                prevToken = tokens[pos - 2].ToLower(en_US);
                            }

                            //exception handling set errorlogging table and set identifier
                            if ((pos > lastEnd + 1) && (((tokens[lastEnd + 1].ToLower(en_US).StartsWith("errorl")) &&
                                                           (((currentToken.Equals("table")) || (currentToken.Equals("identifier"))) &&
                                                              ((!(prevToken.Equals("table")) && !(prevToken.Equals("identifier"))))))
                                                                || ((tokens[lastEnd + 1].ToLower(en_US).StartsWith("mark")) &&
                                                                    ((currentToken.Equals("table"))
                                                                     ||
                                                                     (currentToken.Equals("body"))
                                                                     ||
                                                                     (currentToken.Equals("head"))
                                                                    ) &&
                                                              ((!(prevToken.Equals("table"))) && !(prevToken.Equals("body")) && !(prevToken.Equals("head"))))))
                            {
                                // For errorlogging, a candidate right after 'table' or
                                // 'identifier' is that keyword's argument; for markup the same
                                // holds after 'table', 'body' or 'head'. This doesn't apply when
                                // the token before was also such a keyword.
                                thisCmd = null;
                            }

                            //new line handling issue: test case: set embedded trim trunc recsep off newline
                            if ((pos == lastEnd + 2) && (currentToken.StartsWith("appi") || currentToken.StartsWith("editf") || currentToken.StartsWith("colsep")
                                 || (currentToken.Equals("null")) || currentToken.StartsWith("pau") || (currentToken.StartsWith("worksheetname"))
                                                             || currentToken.StartsWith("numf") || currentToken.StartsWith("sqlco") || currentToken.StartsWith("sqlp")
                                                              || (currentToken.Equals("instance")) || (currentToken.Equals("logsource")) || (currentToken.StartsWith("suf"))))
                            {
                                // When the current option so far is only its name (pos is two past
                                // the boundary) and that option takes a free-form value, such as
                                // colsep, null, pause or sqlprompt, the candidate is its value.
                                // Example: in 'set colsep feed', 'feed' is colsep's value, not a
                                // new option.
                                thisCmd = null;
                            }

                            // 'set xquery context ...' and 'set xquery baseuri ...' take one more
                            // value, so a candidate three past the boundary after those words is
                            // also kept.
                            if ((pos == lastEnd + 3))
                            {
                                if (tokens[pos - 2].ToLower().Equals("xquery"))
                                {
                                    if ((currentToken.Equals("context") || currentToken.Equals("baseuri")))
                                    {
                                        thisCmd = null;
                                    }
                                }
                            }

                        }

                        if (((thisCmd != null)) || ((isTable == true)))
                        {
                            // Closes the option ending just before pos and moves the boundary
                            // there; pos is then the next option's name.
                            fillSubCmd(cmd, tokens, lastEnd, pos - 1);
                            lastEnd = pos - 1;
                        }
                    }

                    // The tokens after the last boundary form the final subcommand. Example:
                    // ['set','echo','on','feedback','off'] closes 'set echo on' at 'feedback' and
                    // adds 'set feedback off' here.
                    if ((lastEnd != tokens.Length - 1))
                    {
                        fillSubCmd(cmd, tokens, lastEnd, tokens.Length - 1);
                    }
                }
            }
        }

        /// <summary>
        /// this function changes a little to prevent extra/wrong pattern match
        /// </summary>
        /// <param name="stmtProperties"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        private OracleSQLPlusSQLCommand refineStmtRecognition(OracleSQLPlusSQLCommand stmtProperties, string line)
        {
            // Adjusts a command after classification. For a generic set line: 'set constraint(s)',
            // 'set role' and 'set transaction' become their set-command entry retyped as SQL; 'set
            // worksheetname' becomes user-defined with its third token as argument; anything else
            // keeps its tokens in SET_TOKENS. Set-style, create and worksheetname commands take
            // the third token as argument (the fifth after 'replace'); spool and define take an
            // optional second. 'on'/'off' set the status, which otherwise defaults to true.
            string token = null;
            string status = null;

            if (stmtProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_SET)
            {
                string formattedCommand = OracleSQLPlusHelper.ReplaceTabWithSpace(line);
                string[] setSQLCommandTokens = getTokens(formattedCommand);

                //set xyz 
                if (setSQLCommandTokens.Length >= 2)
                {
                    if (setSQLCommandTokens[1].Equals("constraint", StringComparison.CurrentCultureIgnoreCase)
                        || setSQLCommandTokens[1].Equals("constraints", StringComparison.CurrentCultureIgnoreCase)
                        || setSQLCommandTokens[1].Equals("role", StringComparison.CurrentCultureIgnoreCase)
                        || setSQLCommandTokens[1].Equals("transaction", StringComparison.CurrentCultureIgnoreCase))
                    {
                        OracleSQLPlusSQLCommand stmtDictionary = getSetCommand(setSQLCommandTokens[1]);
                        // Position fields are copied from the classified object as they stand; end
                        // finding fills the real ones later.
                        stmtDictionary.OrigSQL = line;
                        stmtDictionary.ModifiedSQL = line;
                        stmtDictionary.StartLine = stmtProperties.StartLine;
                        stmtDictionary.EndLine = stmtProperties.EndLine;
                        stmtDictionary.Lines = stmtProperties.Lines;
                        stmtDictionary.OrigEndLine = stmtProperties.OrigEndLine;
                        stmtDictionary.OrigStartLine = stmtProperties.OrigStartLine;
                        stmtDictionary.StartColumn = stmtProperties.StartColumn;
                        stmtDictionary.EndColumn = stmtProperties.EndColumn;
                        stmtDictionary.StmtType = OracleSQLPlusStmtType.G_C_SQL;
                        stmtProperties = stmtDictionary;
                    }
                    else if (setSQLCommandTokens[1].Equals("worksheetname", StringComparison.CurrentCultureIgnoreCase))
                    {
                        OracleSQLPlusSQLCommand stmtDictionary = getSetCommand(setSQLCommandTokens[1]);
                        stmtDictionary.OrigSQL = line;
                        stmtDictionary.ModifiedSQL = line;
                        stmtDictionary.StartLine = stmtProperties.StartLine;
                        stmtDictionary.EndLine = stmtProperties.EndLine;
                        stmtDictionary.Lines = stmtProperties.Lines;
                        stmtDictionary.OrigEndLine = stmtProperties.OrigEndLine;
                        stmtDictionary.OrigStartLine = stmtProperties.OrigStartLine;
                        stmtDictionary.StartColumn = stmtProperties.StartColumn;
                        stmtDictionary.EndColumn = stmtProperties.EndColumn;
                        stmtDictionary.StmtType = OracleSQLPlusStmtType.G_C_USERDEFINED;
                        stmtProperties = stmtDictionary;

                        //find the subCommand
                        if (setSQLCommandTokens.Length > 2)
                        {
                            // The worksheet name is the third token; with none, setError is called
                            // and the command returned.
                            token = setSQLCommandTokens[2];
                            status = setSQLCommandTokens[2].ToLower();
                        }
                        else
                        {
                            setError(stmtProperties);
                            return stmtProperties;
                        }

                        if (status.Equals("on"))
                        {
                            stmtProperties.setProperty(PROP_STATUS_BOOLEAN, true);
                        }

                        else if (status.Equals("off"))
                        {
                            stmtProperties.setProperty(PROP_STATUS_BOOLEAN, false);
                        }

                        if ((token != null && !String.IsNullOrEmpty(token)))
                        {
                            stmtProperties.setProperty(PROP_STRING, token);
                        }
                        else
                        {
                            stmtProperties.setProperty(PROP_STRING, status);
                        }

                        if ((stmtProperties.getProperty(PROP_STATUS_BOOLEAN) == null))
                            stmtProperties.setProperty(PROP_STATUS_BOOLEAN, true);
                    }
                    else
                    {
                        // Plain set options keep their token array for later evaluation and are
                        // classed as client commands.
                        stmtProperties.setProperty(SET_TOKENS, setSQLCommandTokens);
                        stmtProperties.StmtClass = OracleSQLPlusStmtType.G_C_SQLPLUS;
                    }
                }
                else
                {
                    setError(stmtProperties);
                    stmtProperties.StmtClass = OracleSQLPlusStmtType.G_C_SQLPLUS;
                }

                return stmtProperties;
            }

            if ((stmtProperties.SqlPlusSetCmd || stmtProperties.CreateCmd
                    || (stmtProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_SET_WORKSHEETNAME)))
            {
                // Example: 'create or replace synonym s for t' has 'replace' as its third token,
                // so the fifth, 's', becomes the argument.
                string[] myTokens = getTokens(line);
                if (myTokens.Length > 2)
                {
                    token = myTokens[2];
                    status = myTokens[2].ToLower();
                }
                else
                {
                    setError(stmtProperties);
                    return stmtProperties;
                }

                if ((status.Equals("replace")))
                {
                    if (myTokens.Length > 4)
                    {
                        token = myTokens[4];
                        status = myTokens[4];
                    }
                    else
                    {
                        setError(stmtProperties);
                        return stmtProperties;
                    }
                }
            }
            else if (((stmtProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_SPOOL)
                        || (stmtProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_DEFINE)))
            {
                //spool/define may have no arguments
                string[] myTokens = getTokens(line);
                // Spool and define may stand alone; with no argument the command is returned
                // without status properties.
                if (myTokens.Length > 1)
                {
                    token = myTokens[1];
                    status = myTokens[1].ToLower();
                }
                else
                {
                    return stmtProperties;
                }
            }
            else
            {
                return stmtProperties;
            }

            // The status comes from the lowercased argument, while the stored string keeps its
            // original case.
            if (status.Equals("on"))
            {
                stmtProperties.setProperty(PROP_STATUS_BOOLEAN, true);
            }

            else if (status.Equals("off"))
            {
                stmtProperties.setProperty(PROP_STATUS_BOOLEAN, false);
            }

            if ((token != null && !(String.IsNullOrEmpty(token))))
            {
                stmtProperties.setProperty(PROP_STRING, token);
            }
            else
            {
                stmtProperties.setProperty(PROP_STRING, status);
            }
            if ((stmtProperties.getProperty(PROP_STATUS_BOOLEAN) == null))
            {
                stmtProperties.setProperty(PROP_STATUS_BOOLEAN, true);
            }
            return stmtProperties;
        }

        private void setError(OracleSQLPlusSQLCommand stmtProperties)
        {
        }

        /// <summary>
        /// Fills command.substitutionVariables with one entry per line, pairing the line text with
        /// the substitution variables on it. Lines are first trimmed of separator characters at
        /// their end and joined again, with continuation characters removed when the first line
        /// continues. With define off, every entry has an empty list.
        /// </summary>
        private void AddSubstitutionVariables(OracleSQLPlusISQLCommand command)
        {
            string line = string.Empty;

            // User-defined commands are scanned in their modified text; all others in their
            // original text.
            if (command.StmtType == OracleSQLPlusStmtType.G_C_USERDEFINED) //for create alias;
            {
                line = command.ModifiedSQL;
            }
            else
            {
                line = command.SQLOrig;
            }

            string[] splittedStatement = OracleSQLPlusHelper.SplitTextOnNewLine(line, false, true);
            if (splittedStatement != null && splittedStatement.Length != 0)
            {
                for (int Loopindex = 0; Loopindex < splittedStatement.Length; Loopindex++)
                {
                    if (!string.IsNullOrEmpty(splittedStatement[Loopindex]))
                    {
                        splittedStatement[Loopindex] = splittedStatement[Loopindex]
                                    .TrimEnd(OracleSQLPlusConstants.SEPRATOR_CHARS);
                    }
                }
                // Example: 'prompt &a -' continued on the next line is joined before scanning, so
                // positions refer to the joined text.
                if (IsLineContinues(splittedStatement[0])) // remove continuation character
                {
                    line = OracleSQLPlusHelper.RemoveContinuationChar(
                                OracleSQLPlusHelper.JoinTheLinesUsingNewLine(splittedStatement, true));
                }
                else
                {
                    line = OracleSQLPlusHelper.JoinTheLinesUsingNewLine(splittedStatement, true);
                }
            }

            string[] textLine = OracleSQLPlusHelper.SplitTextOnNewLine(line, false, true);

            int noOfLine = 0;
            int commentStart = -1;
            int commentEnd = -1;
            int commentEscapeIndex = -1;
            bool foundBlockComment = false;
            foreach (string singleLine in textLine)
            {
                List<OracleSQLPlusSubstitutionVariable> substVariables = new List<OracleSQLPlusSubstitutionVariable>();

                if (Session.SET_DEFINE.On)
                {
                    noOfLine++;
                    /*
                     * "describe &view_name" -- "&view_name" won't be replaced by bind variable
                     * "select abc&view_name" -- "&view_name" will be replaced by bind variable
                    */
                    string pattern = string.Empty;
                    // Without an escape character, the pattern is one or more define characters
                    // followed by a word. With one, a character other than the escape must come
                    // before the define characters, so an escaped reference is skipped. The concat
                    // setting supplies the optional terminator part, and IgnorePatternWhitespace
                    // makes the space inside the second pattern insignificant.
                    if (string.IsNullOrWhiteSpace(Session.SET_ESCAPE.SpecialCharacter))
                    {
                        pattern = string.Format("((?<command>({0}+)))(?<variableName>(\\w+)){1}?"
                             , Regex.Escape(Session.SET_DEFINE.SubtitutionCharacter)
                             , Session.SET_CONCAT.GetSubtitutionVariableTerminatorExpression());
                    }
                    else
                    {
                        pattern = string.Format("(?<command>( ([^{0}]{1}+)))(?<variableName>(\\w+)){2}?"
                        , Regex.Escape(Session.SET_ESCAPE.SpecialCharacter)
                        , Regex.Escape(Session.SET_DEFINE.SubtitutionCharacter)
                        , Session.SET_CONCAT.GetSubtitutionVariableTerminatorExpression());
                    }

                    Regex r = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
                    MatchCollection matches = r.Matches(singleLine);

                    //for multiline comment in first statement's case
                    if (foundBlockComment)
                    {
                        // A block comment left open on an earlier line covers this line from its
                        // start.
                        commentStart = -1;
                    }
                    else
                    {
                        commentEscapeIndex = singleLine.IndexOf(@"/*");
                        if (commentEscapeIndex > -1)
                        {
                            commentStart = commentEscapeIndex;
                            foundBlockComment = true;
                        }
                        //"statement --&varname1" -- 'varname1' won't be parsed as an substitution variable
                        else
                        {
                            commentEscapeIndex = singleLine.IndexOf(@"--");
                            commentStart = commentEscapeIndex > -1 ? commentEscapeIndex : singleLine.Length;
                            commentEnd = commentEscapeIndex > -1 ? singleLine.Length : -1;
                        }
                    }

                    if (foundBlockComment)
                    {
                        commentEscapeIndex = singleLine.IndexOf(@"*/");
                        if (commentEscapeIndex > -1)
                        {
                            commentEnd = commentEscapeIndex;
                            foundBlockComment = false;
                        }
                        else
                        {
                            commentEnd = singleLine.Length;//The line is inside block comment
                        }
                    }

                    foreach (Match match in matches)
                    {
                        string variableName = match.Groups["variableName"].Value;
                        // The match's name is located by its first occurrence in the line and
                        // skipped if that lies strictly inside the comment window.
                        int variableNameFoundIndex = singleLine.IndexOf(variableName);

                        //the variable name is in block/single line comment
                        if (variableNameFoundIndex > commentStart && variableNameFoundIndex < commentEnd)
                            continue;

                        // Stored variables use an even number of define characters, e.g. '&&v'.
                        // Positions point at the first define character, so 'select &&v' gives
                        // name index 9 and position 7.
                        bool isStoredCommand = IsSubtitutedValueNeedToBeStored(match.Groups["command"].Value);
                        int variableNamePosition = AdjustMatchPosition(match.Groups["variableName"].Index, isStoredCommand);
                        bool terminatorPresent = (string.IsNullOrEmpty(match.Groups["terminator"].Value)) ? false : true;
                        substVariables.Add(new OracleSQLPlusSubstitutionVariable()
                        {
                            Name = variableName,
                            StoreValue = isStoredCommand,
                            postion = variableNamePosition,
                            IsTerminatorPresent = terminatorPresent
                        });
                    }
                }

                // An entry is added for every line, even one with no variables, so the entries
                // line up with the command's lines.
                command.substitutionVariables.Add(new KeyValuePair<string, List<OracleSQLPlusSubstitutionVariable>>(singleLine, substVariables));
            }
        }

        /// <summary>
        /// Steps back from the name to the first define character: two places for a stored
        /// reference, one otherwise.
        /// </summary>
        private int AdjustMatchPosition(int index, bool willBeStored)
        {
            if (willBeStored)
                index = index - 2; //&&
            else
                index = index - 1;
            return index;
        }

        /// <summary>
        /// An even length of the trimmed match prefix means stored: '&amp;&amp;' (2) is stored and
        /// '&amp;' (1) is not. With an escape character set, the prefix also includes the character
        /// before the define characters, and Trim removes it only when it is whitespace, so '
        /// &amp;&amp;v' counts 2.
        /// </summary>
        private bool IsSubtitutedValueNeedToBeStored(string command)
        {
            bool result;
            //even numer presence of subtituion character before orignal subtituion variable name
            //implies substituted value needs to be stored
            if ((command.Trim().Length % 2) != 0)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Opens a reader for a file (full path and detected encoding) or for text (UTF-8), then
        /// parses every command with parse(). Unlike the script constructor, it doesn't fill
        /// m_scriptLines.
        /// </summary>
        public List<OracleSQLPlusISQLCommand> Parse(string script, ScriptSourceType source)
        {
            switch (source)
            {
                case ScriptSourceType.File:
                    var fileInfo = new FileInfo(script);
                    if (fileInfo != null && (!string.IsNullOrEmpty(fileInfo.FullName)))
                    {
                        m_scrName = fileInfo.FullName;
                        wrappedReader = new StreamReaderWrapper(new StreamReader(m_scrName, GetEncoding(m_scrName)), Session);
                    }
                    break;

                case ScriptSourceType.Text:
                        wrappedReader = new StreamReaderWrapper(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(script))), Session);

                    break;
            }

            List<OracleSQLPlusISQLCommand> results;
            try
            {
                results = new List<OracleSQLPlusISQLCommand>();
                results = parse();
            }
            finally
            {
                // The reader is disposed whether or not parsing throws; the next Parse call opens
                // a new one.
                wrappedReader.Dispose();
            }

            return results;
        }

        public List<OracleSQLPlusISQLCommand> Parse(string script)
        {
            // Defaults to text input: the string is the script itself, not a path.
            return this.Parse(script,ScriptSourceType.Text);
        }

        /// <summary>
        /// Null options keep the current ones; non-null options stay in effect for later parses on
        /// this instance.
        /// </summary>
        public List<OracleSQLPlusISQLCommand> Parse(string script, StatementParseOptions options)
        {
            if (options != null)
            {
                m_parseOptions = options;
            }
            return this.Parse(script, ScriptSourceType.Text);
        }

        /// <summary>
        /// Walks the commands of the instance's current reader, resetting the same state as
        /// parse(), and collects symbols from each with getSymbolInfoFromCommand. Commands giving
        /// null or no symbols add nothing.
        /// </summary>
        public List<SymbolInformationResponse> SymbolParse(string scriptContents)
        {
            List<SymbolInformationResponse> symbols;
            List<SymbolInformationResponse> parsedSymbols = new List<SymbolInformationResponse>();

            m_leftOver = null;
            m_setLeftOver = null;
            m_readerLineCnt = -1;

            OracleSQLPlusISQLCommand command = Next();
            while (command != null)
            {
                symbols = getSymbolInfoFromCommand(command);       //Get names for all members in this command
                if (symbols != null && symbols.Count > 0)
                {
                    parsedSymbols.AddRange(symbols);
                }
                command = Next();
            }
            return parsedSymbols;
        }

        /// <summary>
        /// Standard dispose pattern: the reader is the only resource released, and finalization is
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is true only when called from Dispose(); the flag makes repeated calls return
        /// at once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed == true)
            {
                return;
            }

            if (disposing == true)
            {
                if (wrappedReader != null)
                {
                    wrappedReader.Dispose();
                    wrappedReader = null;
                }
            }

            disposed = true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="line"></param>
        /// <param name="reader"></param>
        /// <param name="statementProperties"></param>
        /// <param name="semiColonTerminates"></param>
        /// <returns></returns>
        private (StringBuilder statement, StringBuilder displayStatement) findEndOfSQLAndPLSQL(string line, StreamReaderWrapper reader, OracleSQLPlusSQLCommand statementProperties, bool semiColonTerminates)
        {


            // Reads a SQL or PL/SQL statement to its end using the session's blank-line,
            // terminator and prefix settings. The loop flag moreLines actually means finished.
            // Each branch either appends the line and reads the next, or ends the statement,
            // recording in newLineString how it ended and setting CanExecute. Text after a SQL
            // terminator on the same line, and a RUN or '/' line where noted, is left in
            // m_leftOver for the next command.
            OracleSQLPlusSetSQLBlanklinesCommand blankLines = Session.SET_SQLBLANKLINES;
            OracleSQLPlusSetSQLTerminatorCommand sqlTerminator = Session.SET_SQLTERMINATOR;
            OracleSQLPlusSetBlockTerminatorCommand blockTerminator = Session.SET_BLOCKTERMINATOR;
            OracleSQLPlusSetSQLPrefixCommand sqlPrefix = Session.SET_SQLPREFIX;

            bool moreLines = false;
            bool hyphenState = false;

            StringBuilder statement = new StringBuilder();
            StringBuilder displayStatement = new StringBuilder();


            // Computed once from the first line. When that line ends in '-', every later line
            // reaching the continuation branch is joined without a line break, with its trailing
            // hyphen removed if it has one.
            bool hasContineChar = IsLineContinues(line);

            int lineCount = 1;
            string newLineString = string.Empty;
            while ((moreLines == false))
            {
                // End of input ends the statement as executable.
                if (EndOfFile(line))
                {
                    moreLines = true;
                    statementProperties.CanExecute = true;
                }
                else
                {
                    m_currentUnformattedLine = line;
                    if (statementProperties.StmtType == OracleSQLPlusStmtType.G_C_SQL)
                    {
                        // In SQL, '--' lines are always kept without ending the statement. Blank
                        // lines are kept when sqlblanklines is on; for comment-SQL this holds only
                        // while a quoted string is open.
                        if ((blankLines.IsOn && IsBlankLine(line) && (!(statementProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_COMMENT_SQL)))
                                    || ((blankLines.IsOn && IsBlankLine(line) && statementProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_COMMENT_SQL && statementProperties.IsProcessingQuotedString))
                                    || IsSingleLineComment(line))
                        {
                            AppendLineAndIncrementCount(ref line, reader, statement, ref lineCount, sqlPrefix, displayStatement, false, statementProperties);
                        }
                        else if ((IsBlankLine(line)))
                        {
                            // A blank line with sqlblanklines off ends the statement without
                            // running it (comment-SQL still runs), and the line break is recorded
                            // as the terminator.
                            statementProperties.CanExecute = false;
                            if (statementProperties.StmtSubType == OracleSQLPlusStmtSubType.G_S_COMMENT_SQL)
                                statementProperties.CanExecute = true;
                            moreLines = true;
                            newLineString = Environment.NewLine;
                            statement.AppendLine(line);
                            displayStatement.AppendLine(line);
                        }
                        else if (blockTerminator.On && IsLineIsBlockTerminator(blockTerminator.SpecialCharacter, line))
                        {
                            // A lone block terminator ends the statement, leaving it buffered but
                            // not executable.
                            moreLines = true;
                            newLineString = blockTerminator.SpecialCharacter;
                            statementProperties.CanExecute = false;
                        }
                        else
                        {
                            if (sqlTerminator.On)
                            {
                                // Ends at a SQL terminator at the end of the line, or at one
                                // followed by more text outside a string. CanSplit also tracks
                                // across lines whether a quoted string is open, which is why it
                                // runs even on lines without a terminator.
                                if (IsLineTerminating(sqlTerminator, line) || CanSplit(line, sqlTerminator.SpecialCharacter, statementProperties))
                                {
                                    string leftOver = string.Empty;
                                    if (CanSplit(line, sqlTerminator.SpecialCharacter, statementProperties))
                                    {
                                        // Example: 'select 1 from dual; select 2 from dual;' keeps
                                        // the part before the first terminator and leaves the rest
                                        // as m_leftOver, whose start column is set to the kept
                                        // part's length.
                                        var lineInfo = this.GetLineAndLeftOver(line, sqlTerminator.SpecialCharacter);
                                        line = lineInfo.line;
                                        leftOver = lineInfo.leftOver;
                                        m_leftOverStartCol = line.Length;
                                        m_currentUnformattedLine = line;
                                    }
                                    moreLines = true;
                                    newLineString = sqlTerminator.SpecialCharacter;
                                    // The terminator is removed from the executable text and
                                    // recorded in StatementTerminator instead.
                                    line = RemoveCharacterFromEnd(line, sqlTerminator.SpecialCharacter);

                                    if (hyphenState)
                                    {
                                        statement.Append(" ");
                                        displayStatement.Append(" ");
                                    }
                                    statement.Append(line);
                                    displayStatement.Append(line);
                                    m_leftOver = leftOver;
                                    // continue re-tests the loop flag, which is now set to
                                    // finished.
                                    continue;
                                }
                            }

                            // A lone '/' ends the statement and is consumed as its terminator.
                            if (IsSlashCommand(line))
                            {
                                moreLines = true;
                                newLineString = string.Empty;
                                if (statementProperties.StmtType == OracleSQLPlusStmtType.G_C_PLSQL) //if its a plsql block and we're seeing a / then its time to make it leftover so that when we start parsing the next PL/SQL statement, we will identify its a PL/SQL anonymous block. And the last stmmt itself will be considered as having executed its terminator.
                                {
                                    m_leftOver = line;
                                }
                            }
                            else if (IsRunCommand(line))
                            {
                                // RUN ends the statement, marks it to run only through RUN, and
                                // leaves 'run' as leftover so it is parsed as its own command
                                // next.
                                moreLines = true;
                                newLineString = string.Empty;
                                statementProperties.ExecuteOnlyAsRunCommand = true;
                                m_leftOver = line;
                            }
                            else if (hasContineChar)
                            {
                                line = RemoveCharacterFromEnd(line, "-");
                                if (hyphenState)
                                {
                                    displayStatement.Append(" ");
                                    statement.Append(" ");
                                }
                                // After the first joined piece, a space goes before each following
                                // piece unless KeepHyphen is set.
                                hyphenState = !this.m_parseOptions.KeepHyphen;
                                statement.Append(line);
                                displayStatement.Append(line);
                                // Reads directly instead of through AppendLineAndIncrementCount,
                                // so the joined piece gets no line break.
                                line = ReadNextLine(statementProperties, reader, sqlPrefix, displayStatement);
                                lineCount++;
                                m_readerLineCnt++;
                            }
                            else
                            {
                                AppendLineAndIncrementCount(ref line, reader, statement, ref lineCount, sqlPrefix, displayStatement, hyphenState, statementProperties);
                            }
                        }
                    }
                    else if (statementProperties.StmtType == OracleSQLPlusStmtType.G_C_PLSQL)
                    {
                        //plsql could be sqlplus variable binds which start with :
                        //var cur1 refcursor; 
                        //begin
                        //  :cur1 :=  er;
                        //end;
                        statementProperties.CanExecute = false;
                        //exit if Block terminator is found
                        if (blockTerminator.On && IsLineIsBlockTerminator(blockTerminator.SpecialCharacter, line))
                        {
                            moreLines = true;
                            newLineString = blockTerminator.SpecialCharacter;
                        }
                        else if (IsSlashCommand(line))
                        {
                            moreLines = true;
                            newLineString = string.Empty;

                            if (sqlTerminator.On && sqlTerminator.SpecialCharacter.Equals("/", StringComparison.OrdinalIgnoreCase))
                            {
                                statementProperties.CanExecute = true;
                            }
                            else if (statementProperties.StmtType == OracleSQLPlusStmtType.G_C_PLSQL)
                            {
                                newLineString = "/";
                                statementProperties.CanExecute = true;
                            }
                        }
                        else if (IsRunCommand(line))
                        {
                            moreLines = true;
                            newLineString = string.Empty;

                            if (sqlTerminator.On && sqlTerminator.SpecialCharacter.Equals("/", StringComparison.OrdinalIgnoreCase))
                            {
                                statementProperties.CanExecute = true;
                            }
                            else if (statementProperties.StmtType == OracleSQLPlusStmtType.G_C_PLSQL)
                            {
                                m_leftOver = line;
                                newLineString = "/";
                                statementProperties.CanExecute = true;
                            }
                            statementProperties.ExecuteOnlyAsRunCommand = true;
                        }
                        else
                        {
                            AppendLineAndIncrementCount(ref line, reader, statement, ref lineCount, sqlPrefix, displayStatement, hyphenState, statementProperties);
                        }
                    }
                }

            }

            // Identify position of the statement
            statementProperties.OrigStartLine = this.m_readerLineStartCnt;
            statementProperties.OrigEndLine = this.m_readerLineCnt;
            statementProperties.StartColumn = this.m_readerColumnStart;
            statementProperties.EndColumn = statementProperties.StartColumn + ((string.IsNullOrEmpty(this.m_currentUnformattedLine)) ? 0 : this.m_currentUnformattedLine.Length - 1);

            statementProperties.StatementTerminator = newLineString;
            statementProperties.DisplaySQL = displayStatement.ToString();

            return (statement, displayStatement);
        }

        private bool CanSplit(string line, string terminator, OracleSQLPlusSQLCommand statementProperties)
        {
            List<LexerToken> tokens = null;
            var commandLines = StreamReaderWrapper.GetLines(line, terminator, ref tokens);
            if (commandLines.Count() > 1)
            {
                if (statementProperties.IsProcessingQuotedString)
                {
                    bool hasStartingQuote = false;
                    bool hasTerminatorAfterStartingQuote = false;
                    foreach (LexerToken lr in tokens)
                    {
                        switch (lr.type)
                        {
                            case Token.TOKEN_STRING:
                                if (lr.content.EndsWith('\''))
                                {
                                    hasStartingQuote = true;
                                    if (hasTerminatorAfterStartingQuote)
                                        return false;
                                }
                                break;
                            case Token.TOKEN_SEMICOLON:
                                if (lr.content == terminator)
                                {
                                    hasTerminatorAfterStartingQuote = true;
                                    if (!hasStartingQuote)
                                        return false;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                return true;
            }
            else if (tokens != null && tokens.Count > 0)
            {
                foreach (LexerToken lr in tokens)
                {
                    if (lr.type == Token.TOKEN_STRING)
                    {
                        if (lr.content.StartsWith('\''))
                        {
                            if (lr.content.EndsWith('\''))
                            {
                                statementProperties.IsProcessingQuotedString = false;
                            }
                            else
                            {
                                statementProperties.IsProcessingQuotedString = true;
                            }
                        }
                        else if (statementProperties.IsProcessingQuotedString)
                        {
                            if (lr.content.EndsWith('\''))
                                statementProperties.IsProcessingQuotedString = false;
                        }
                    }
                }
            }
            return false;
        }

        private static bool IsSingleLineComment(string line)
        {
            if (!(string.IsNullOrEmpty(line)) && line.Trim().StartsWith("--"))
            {
                return true;
            }
            return false;
        }

        private (string line, string leftOver) GetLineAndLeftOver(string line, string terminator)
        {
            string currentLine = string.Empty;
            string leftOver = string.Empty;

            List<string> commandLines = StreamReaderWrapper.GetLines(line, terminator);

            if (line.Count() == 0)
            {
                currentLine = string.Empty;
                leftOver = string.Empty;
            }

            if (commandLines.Count == 1)
            {
                currentLine = commandLines[0];
                leftOver = string.Empty;
            }
            else
            {
                currentLine = commandLines[0];
                leftOver = string.Join("", commandLines.TakeLast(commandLines.Count - 1));
            }

            return (currentLine, leftOver);
        }

        private bool ImmediateExecutionRequired(string newLine, string sqlPrefix)
        {
            bool result = false;
            if (!(string.IsNullOrEmpty(newLine)))
            {
                if (newLine.TrimStart().StartsWith(sqlPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                }
            }
            return result;

        }

        private string RemoveCharacterFromEnd(string line, string character)
        {
            var trimmedLine = line.TrimEnd();
            if (string.IsNullOrEmpty(trimmedLine))
            {
                return string.Empty;
            }
            if (character.Length > 0)
            {
                if (character.Equals("-") && this.m_parseOptions.KeepHyphen)
                {
                    return (trimmedLine + "\r\n");
                }
                var strippedLength = trimmedLine.LastIndexOf(character[0]);
                if (strippedLength > -1)
                {
                    if ((strippedLength == (trimmedLine.Length - 1)) || Char.IsControl(trimmedLine, strippedLength + 1))
                    {
                        return trimmedLine.Substring(0, strippedLength);
                    }
                }
            }
            return line;
        }

        private bool IsLineTerminating(OracleSQLPlusSetSQLTerminatorCommand sqlTerminator, string line)
        {
            bool IsLineTerminating = false;
            if (!(string.IsNullOrEmpty(line)))
            {
                if (line.TrimEnd().EndsWith(sqlTerminator.SpecialCharacter, StringComparison.OrdinalIgnoreCase))
                {
                    IsLineTerminating = true;
                }
            }
            return IsLineTerminating;
        }

        private static bool EndOfFile(string line)
        {
            return ((line == null));
        }

        private bool IsSlashCommand(string line)
        {
            if (!(string.IsNullOrEmpty(line)))
            {
                var formatedLine = line.Trim();
                return formatedLine.Length == 1 && (formatedLine.Equals("/", StringComparison.OrdinalIgnoreCase) || formatedLine.Equals("\n/", StringComparison.OrdinalIgnoreCase));
            }
            return false;
        }

        private bool IsRunCommand(string line)
        {
            if (!(string.IsNullOrEmpty(line)))
            {
                var formatedLine = line.Trim();
                return formatedLine.Length > 0 && formatedLine.Equals("run", StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        private void AppendLineAndIncrementCount(ref string line, StreamReaderWrapper reader,
            StringBuilder currentStatement, ref int lineCount, OracleSQLPlusSetSQLPrefixCommand sqlprefix, StringBuilder displayStatement, bool addSpaceToOffSetHyphenRemoval, OracleSQLPlusSQLCommand statementProperties)
        {
            if (addSpaceToOffSetHyphenRemoval)
            {
                currentStatement.AppendLine(" ");
                displayStatement.AppendLine(" ");
            }
            displayStatement.AppendLine(line);
            currentStatement.AppendLine(line);
            line = ReadNextLine(statementProperties, reader, sqlprefix, displayStatement);
            lineCount++;
            m_readerLineCnt++;
        }

        private string ReadNextLine(OracleSQLPlusSQLCommand statementProperties, StreamReaderWrapper reader, OracleSQLPlusSetSQLPrefixCommand sqlprefix, StringBuilder displayStatement)
        {
            string newLine = reader.ReadLine();
            int noOfSpace = 1;

            if ((statementProperties.StmtType == OracleSQLPlusStmtType.G_C_SQL) && ImmediateExecutionRequired(newLine, sqlprefix.SpecialCharacter) && WorkingMode == WorkingMode.ParseAndExecute)
            {
                displayStatement.AppendLine(newLine);

                string commandToExecute = string.Empty;
                int startIndexOfCommand = newLine.IndexOf((sqlprefix.SpecialCharacter)) + noOfSpace;
                if (startIndexOfCommand < newLine.Length)
                {
                    commandToExecute = newLine.Substring(startIndexOfCommand);
                }

                if (!string.IsNullOrEmpty(commandToExecute))
                {
                    Session.ExecuteScript(commandToExecute, ScriptSourceType.Text, ScriptExecutionRequestSource.ScriptExecution);
                }

                newLine = ReadNextLine(statementProperties, reader, sqlprefix, displayStatement);
            }
            return newLine;
        }

        private bool IsLineIsBlockTerminator(string terminatorChar, string line)
        {
            if (!(string.IsNullOrEmpty(line)))
            {
                var formattedLine = line.TrimEnd();
                if (formattedLine.Length == 1 && formattedLine.Equals(terminatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsBlankLine(string line)
        {
            return ((line != null) && ((line.Trim().Length == 0)));
        }

        private static bool IsLineContinues(string line)
        {
            bool IsLineContinues = false;
            if (line.Trim().EndsWith("-"))
            {
                IsLineContinues = true;
            }
            return IsLineContinues;
        }

        private IEnviornmentProvider Session { get; set; }

        internal static string GetObjectType(OracleSQLPlusISQLCommand command)
        {
            string result = string.Empty;
            if ((command.SQLOrig != null))
            {
                Regex nameParserRegx = null;
                if (OracleSQLPlusHelper.IsCreateStatement(command))
                {
                    nameParserRegx = createRegularExpression;
                }
                if ((command.StmtSubType == OracleSQLPlusStmtSubType.G_S_DROP))
                {
                    nameParserRegx = dropRegularExpression;
                }
                if ((command.StmtSubType == OracleSQLPlusStmtSubType.G_S_ALTER))
                {
                    nameParserRegx = alterRegularExpression;
                }
                if ((command.StmtSubType == OracleSQLPlusStmtSubType.G_S_ANALYZE))
                {
                    nameParserRegx = analyzeRegularExpression;
                }
                if ((command.StmtSubType == OracleSQLPlusStmtSubType.G_S_TRUNCATE))
                {
                    nameParserRegx = truncateRegularExpression;
                }

                //handle create statement eg : alter snaphot c##sample.cst1
                if ((nameParserRegx != null))
                {
                    foreach (Match match1 in nameParserRegx.Matches(command.SQLOrig))
                    {
                        if ((match1.Success))
                        {
                            result = OracleSQLPlusHelper.RemovePublicFromStartofString(match1.Groups["ObjectType"].Value);
                            break;
                        }
                    }
                    if (!(string.IsNullOrEmpty(result)))
                    {
                        result = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(result);
                    }
                }

                //Handle for Java Sources
                if ((string.IsNullOrEmpty(result)))
                {
                    (var type,_,_) = ParseJavaSourceOrResource(command.ModifiedSQL);
                    result = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(type);
                }
                if (!(string.IsNullOrEmpty(result)) && result.Trim().Equals("SNAPSHOT", StringComparison.OrdinalIgnoreCase))
                {
                    result = "MATERIALIZED VIEW";
                }
                else if ((!(string.IsNullOrEmpty(result))))
                {
                    if (result.Replace(OracleSQLPlusConstants.SPACE.ToString(), string.Empty).Replace('\t'.ToString(), string.Empty).Equals("SNAPSHOTLOG", StringComparison.OrdinalIgnoreCase))
                    {
                        result = "MATERIALIZED VIEW LOG";
                    }
                }
            }
            return result.TrimEnd();
        }

        internal static List<BindVar> ParseBindVariables(string commandText)
        {
            var lexerTokens = LexerToken.ParseWithSpacesWithoutComments(commandText.Trim());
            return ParseBindVariables(string.Join(string.Empty, lexerTokens.Select(o => o.content).ToList()), lexerTokens)
                                .Distinct()
                                .ToList();
        }


        private static List<BindVar> ParseBindVariables(string commandText, List<LexerToken> allTokens)
        {
            Logger.Log("ParseBindVariables - Start");

            List<BindVar> result = new List<BindVar>();
            try
            {
                bool isPreviousCharIsColon = false;
                string strVar;

                for (int iter = 0; iter < allTokens.Count; iter++)
                {
                    LexerToken lToken = allTokens[iter];

                    if (isPreviousCharIsColon)
                    {
                        if (lToken.type == Token.TOKEN_MISC || lToken.type == Token.TOKEN_SYMB)
                        {
                            try
                            {
                                strVar = lToken.content.Trim();
                                BindVar exsistingBindVal = result.FirstOrDefault(x => x.VarName.ToUpperInvariant().Equals(strVar.ToUpperInvariant()));
                                if (exsistingBindVal == null || !exsistingBindVal.PromptForVal) // we need to find if its the first use of bind variable in the statement
                                {
                                    if (exsistingBindVal == null)
                                    {
                                        exsistingBindVal = new BindVar
                                        {
                                            VarName = strVar,
                                            PromptForVal = true //we will update it later. It need a default value to keep its order
                                        };
                                        result.Add(exsistingBindVal);
                                    }
                                    //this statement should now determine whether the bind variable should be prompted for value
                                    bool bindVarPromptVal = true; //Prompt like SQLPlus
                                    for (int notFoundCountCond = iter + 1; notFoundCountCond < allTokens.Count; notFoundCountCond++)
                                    {
                                        LexerToken innerToken = allTokens[notFoundCountCond];
                                        if (innerToken.type != Token.TOKEN_SPACE)
                                        {
                                            if (!(OracleSQLPlusConstants.COLON.Equals(innerToken.content.Trim())
                                                  && ((notFoundCountCond + 1) < allTokens.Count)
                                                  && "=".Equals(allTokens[notFoundCountCond + 1].content.Trim())))
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                bindVarPromptVal = false;
                                                break;
                                            }
                                        }
                                    }

                                    exsistingBindVal.PromptForVal = bindVarPromptVal;
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Log("Error on finding if the variable needs to be prompted for value");
                                Logger.Log(e);
                            }
                        }
                        isPreviousCharIsColon = false;
                    }
                    else if (OracleSQLPlusConstants.COLON.Equals(lToken.content))
                    {
                        isPreviousCharIsColon = true;
                    }
                }

            }

            catch (Exception e)
            {
                Logger.Log("Error on parsing the query to find bind variables");
                Logger.Log(e);
            }
            Logger.Log("ParseBindVariables - End");

            return result;
        }

        internal static Tuple<string, string, string> ParseJavaSourceOrResource(string commandText)
        {
            commandText = OracleSQLPlusHelper.RemoveComments(commandText);
            string objectType = string.Empty;
            string schemaName = string.Empty;
            string objectName = string.Empty;
            //CREATE [ OR REPLACE ] [ [ AND [ RESOLVE | COMPILE ] ] [ NOFORCE ] ] 
            //   JAVA { SOURCE | RESOURCE } NAMED [ schema. ] objectName
            var javaSourceRegexString = String.Format(
                @"{0}{1}", "CREATE[\\s-]+ (OR[\\s-]+ REPLACE)?[\\s-]+ (AND[\\s-]+( (RESOLVE)|(COMPILE)))?[\\s-]*(NOFORCE)?[\\s-]*" +
                "(?<ObjectType>" +
                "(JAVA [\\s-]+((SOURCE)|(RESOURCE)))" +
                ")" +
                " [\\s-]+(NAMED)(\\s+)",
                @"((((?<schema>([""'][^\""']+[""'])|([\w_\$#]+))) \s*\. \s*((?<object>([""'][^\""']+[""'])|([\w_\$#]+)))) | ((?<object>([""'][^\""']+[""'])|([\w_\$#]+))))");
            Regex nameParserRegx = new Regex(javaSourceRegexString,
                RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
            Match match = nameParserRegx.Match(commandText);
            if (match != null && match.Success)
            {
                objectType = OracleSQLPlusHelper.RemovePublicFromStartofString(match.Groups["ObjectType"].Value);
                schemaName = match.Groups["schema"].Value;
                objectName = match.Groups["object"].Value;
            }
            return new Tuple<string, string, string>(objectType, schemaName, objectName);
        }

        static Dictionary<string, LocalSymbolType> documentSymbolMap = new Dictionary<string, LocalSymbolType>()
        {
            {"pragma",LocalSymbolType.Pragma},
            {"type",LocalSymbolType.Type },
            {"cursor",LocalSymbolType.Cursor},
            {"subtype",LocalSymbolType.Subtype },
            {"function",LocalSymbolType.Function },
            {"procedure",LocalSymbolType.Procedure },
            };

        internal static string ParseSetCommandToken(string commandText)
        {
            var result = OracleSQLPlusHelper.RemoveContinuationChar(commandText);
            string[] SplitParts = result.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string subType = null;
            if (SplitParts.Length >= 2)
            {
                subType = SplitParts[1];
            }
            return subType;
        }

        internal static OracleSQLPlusStmtSubType? GetSetCommandSubType(string token)
        {
            OracleSQLPlusStmtSubType? result = null;
            foreach (var typeSubType in OracleSQLPlusCommandParser.CommandStore)
            {
                if (typeSubType.Value is OracleSQLPlusISystemVariable)
                {
                    var currRegx = new Regex(typeSubType.Value.GetKeywordRegex(), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline
                                                   | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

                    var matchResult = currRegx.Match(token);

                    if (matchResult != null && matchResult.Success && token.Length == matchResult.Length)
                    {
                        result = typeSubType.Key;
                        break;
                    }
                }
            }
            return result;
        }

        public static List<SymbolInformationResponse> getSymbolInfoFromCommand(OracleSQLPlusISQLCommand cmd)
        {
            var fullCmd = cmd as OracleSQLPlusSQLCommand;
            List<SymbolInformationResponse> symbolInfo = new List<SymbolInformationResponse>();
            try
            {
                if (fullCmd != null && !OracleSQLPlusHelper.IsCreateStatement(cmd))
                {
                    switch (fullCmd.StmtSubType)
                    {
                        case OracleSQLPlusStmtSubType.G_S_BEGIN:
                        case OracleSQLPlusStmtSubType.G_S_PLSQLLABEL:
                            fullCmd.ObjectType = "ANONYMOUS BLOCK";
                            break;
                        case OracleSQLPlusStmtSubType.G_S_SELECT:
                            var stmtString = cmd.SQLOrig.Replace(Environment.NewLine, string.Empty);
                            Match m = OracleSQLPlusScriptParser.selectRegularExpression.Match(stmtString);
                            if (m != null && m.Success)
                            {
                                fullCmd.ObjectType = "SELECT";
                                symbolInfo.Add(new SymbolInformationResponse()
                                {
                                    DisplayName = "SELECT",
                                    ObjectName = "SELECT",
                                    ObjectTypeName = fullCmd.ObjectType,
                                    StartLine = fullCmd.StartLine,
                                    EndLine = fullCmd.EndLine,
                                    Scope = new ScriptSelection() { StartLine = fullCmd.StartLine, EndLine = fullCmd.EndLine },
                                    IsParent = true
                                });
                            }
                            return symbolInfo;
                        case OracleSQLPlusStmtSubType.G_S_DEFINE:
                        case OracleSQLPlusStmtSubType.G_S_VARIABLE:
                            fullCmd.ObjectType = "VARIABLE";
                            var dbDefn = GetSymbolObjectName(fullCmd);
                            symbolInfo.Add(new SymbolInformationResponse()
                            {
                                DisplayName = fullCmd.ObjectType + " " + dbDefn.DisplayName,
                                ObjectName = dbDefn.GetObjectName(true),
                                QuoteNeeded = dbDefn.isQuoted,
                                ObjectTypeName = fullCmd.ObjectType,
                                LocalObjectType = LocalSymbolType.Variable,
                                StartLine = fullCmd.StartLine,
                                EndLine = fullCmd.EndLine,
                                Scope = new ScriptSelection() { StartLine = fullCmd.StartLine, EndLine = fullCmd.EndLine }
                            });
                            return symbolInfo;

                        default:
                            return symbolInfo;
                    }
                }
                if (fullCmd != null && !string.IsNullOrEmpty(fullCmd.ObjectType))
                {
                    symbolInfo = GetObjectMembers(cmd);
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return symbolInfo;
        }
       
        public static List<SymbolInformationResponse> GetObjectMembers(OracleSQLPlusISQLCommand fullCmd)
        {
            OracleSQLPlusSQLCommand cmd = fullCmd as OracleSQLPlusSQLCommand;
            if (cmd == null)
            {
                return null;
            }
            List<SymbolInformationResponse> objectElements = null;
            List<LexerToken> tokens;

            var topInfo = new SymbolInformationResponse()
            {
                DisplayName = cmd.ObjectType + " " + GetSymbolObjectName(cmd, true).DisplayName,
                ObjectName = GetSymbolObjectName(cmd, true).GetObjectName(true),
                ObjectTypeName = cmd.ObjectType.ToUpper(),
                QuoteNeeded = GetSymbolObjectName(cmd, true).isQuoted,
                StartLine = cmd.StartLine,
                EndLine = cmd.EndLine,
                Scope = new ScriptSelection() { StartLine = cmd.StartLine, EndLine = cmd.EndLine },
                IsParent = true
            };
            List<SymbolInformationResponse> symbolsInfo = new List<SymbolInformationResponse>();
            symbolsInfo.Add(topInfo);
            bool isAnonymousPlsqlBlock = false;
            int pos;
            int endPos;
            switch (cmd.ObjectType.ToUpper())
            {
                case "PACKAGE":
                case "PROCEDURE":
                case "FUNCTION":
                    tokens = LexerToken.parse(cmd.ModifiedSQL);
                    pos = (!tokens[2].content.Equals("replace", StringComparison.OrdinalIgnoreCase)) ? 3 : 5;
                    break;
                case "TYPE BODY":
                case "PACKAGE BODY":
                    tokens = LexerToken.parse(cmd.ModifiedSQL);
                    pos = (tokens[2].content.Equals("replace", StringComparison.OrdinalIgnoreCase)) ? 6 : 4;
                    break;
                case "ANONYMOUS BLOCK":
                    isAnonymousPlsqlBlock = true;
                    tokens = LexerToken.parse(cmd.ModifiedSQL);
                    if (cmd.StmtSubType.Equals(OracleSQLPlusStmtSubType.G_S_PLSQLLABEL))
                    {
                        pos = 6;
                    }
                    else if (tokens[0].content.Equals("begin", StringComparison.OrdinalIgnoreCase))
                    {
                        return symbolsInfo;
                    }
                    else
                    {
                        pos = 1;
                    }
                    break;
                default:
                    {
                        return symbolsInfo;
                    }
            }
            if (!isAnonymousPlsqlBlock)
            {
                //first token is method name and second token or or Type is function or procedure
                if (cmd.StmtSubType == OracleSQLPlusStmtSubType.G_S_CREATE_PROCEDURE || cmd.StmtSubType == OracleSQLPlusStmtSubType.G_S_CREATE_FUNCTION)
                {
                    int parmIdx = -1;
                    DbObjectName retType = null;
                    while (pos < tokens.Count && !tokens[pos].content.Equals("IS", StringComparison.OrdinalIgnoreCase) && !tokens[pos].content.Equals("AS", StringComparison.OrdinalIgnoreCase))
                    {
                        if (parmIdx == -1 && tokens[pos].content.Equals("("))
                        {
                            parmIdx = pos + 1;
                        }
                        else if (tokens[pos].content.Equals("RETURN", StringComparison.OrdinalIgnoreCase) && pos + 1 < tokens.Count)
                        {
                            (retType, pos) = GetDataType(tokens, pos + 1);
                        }
                        pos++;
                    }
                    if (parmIdx > 0)
                    {
                        topInfo.SymbolParams = GetMethodParameters(tokens, parmIdx, pos, new ScriptSelection() { StartLine = cmd.StartLine, EndLine = cmd.EndLine }).symbolParams;
                    }
                    if (retType != null)
                    {
                        topInfo.DataType = retType;
                        topInfo.LocalObjectType = LocalSymbolType.Function;
                        List<MethodParam> tmpLst = new List<MethodParam>();
                        tmpLst.Add(new MethodParam("\"ReturnValue\"", retType, "OUT"));
                        if (topInfo.SymbolParams != null)
                        {
                            tmpLst.AddRange(topInfo.SymbolParams);
                        }
                        topInfo.SymbolParams = tmpLst;
                    }
                    else
                    {
                        topInfo.LocalObjectType = LocalSymbolType.Procedure;
                    }
                }
                else
                {
                    while (pos < tokens.Count && !tokens[pos].content.Equals("IS", StringComparison.OrdinalIgnoreCase) && !tokens[pos].content.Equals("AS", StringComparison.OrdinalIgnoreCase))
                    {
                        pos++;
                    }
                }


                if (pos == tokens.Count)
                {
                    return symbolsInfo;
                }
                pos++;
            }
            //exclude the closing END token and ';'
            if (tokens[tokens.Count - 2].content.Equals("END", StringComparison.OrdinalIgnoreCase))
            {
                endPos = tokens.Count - 3;
            }
            else if (tokens[tokens.Count - 3].content.Equals("END", StringComparison.OrdinalIgnoreCase))
            {
                //anonymous block withoout slash
                endPos = tokens.Count - 4;
            }
            else
            {
                endPos = tokens.Count - 1;
            }

            objectElements = GetElementsFromBody(tokens, pos, endPos, cmd, new ScriptSelection() { StartLine = cmd.StartLine, EndLine = cmd.EndLine }).symbolInformation;
            if (objectElements != null && objectElements.Count > 0)
            {
                symbolsInfo.AddRange(objectElements);
            }

            return symbolsInfo;
        }

        private static NestedSymbols GetElementsFromBody(List<LexerToken> tokens, int startPos, int endPos, OracleSQLPlusSQLCommand cmd, ScriptSelection scope)
        {
            List<SymbolInformationResponse> symbols = new List<SymbolInformationResponse>();
            SymbolInformationResponse item;
            List<MethodParam> paramsList = new List<MethodParam>();
            MethodParam returnType = null;
            ScriptSelection innerScope;
            DbObjectName retType;
            string tokenLower;
            string tokenDoubleCase;
            int bodyStart = startPos + 1;
            bool isBodyNested, isReturnFound;
            LocalSymbolType localObjType;
            bool isBodyUninstantiable;
            OracleSQLPlusSQLCommand retCmd;

            ScriptSelection nestedContext;
            string name;
            bool isNameQuoted;
            string sName;
            string type;
            int modifierLength;
            try
            {
                while (startPos <= endPos)//iterator to find objects in subbody
                {
                    isBodyUninstantiable = isBodyNested = false;
                    tokenLower = tokens[startPos].content.ToLower();

                    //skip the method modifiers of a type body (map member, final instantiable constructor ...)
                    modifierLength = GetTypeBodyModifierLength(tokens, startPos, tokenLower, cmd);
                    if (modifierLength > 0)
                    {
                        startPos += modifierLength;
                        bodyStart = startPos + 1;
                        continue;
                    }

                    switch (tokenLower)
                    {
                        case "begin":
                            //The file is partially parsed; 'declare xyz' and then 'begin' token are procedure/fucntion object.
                            while (bodyStart <= endPos && !tokens[bodyStart].content.Equals("declare", StringComparison.OrdinalIgnoreCase))
                            {
                                bodyStart++;
                            }
                            if (bodyStart > endPos)
                            {
                                return new NestedSymbols(symbols, startPos, null);
                            }
                            retCmd = new OracleSQLPlusSQLCommand(tokens[bodyStart].content) { StatementTerminator = ";", ObjectType = "ANONYMOUS BLOCK", StartLine = cmd.StartLine };
                            item = new SymbolInformationResponse() { DisplayName = "ANONYMOUS BLOCK", ObjectName = string.Empty, QuoteNeeded = false, ObjectTypeName = "ANONYMOUS BLOCK", LocalObjectType = LocalSymbolType.None, StartLine = tokens[bodyStart].line + cmd.StartLine, Scope = scope };
                            nestedContext = new ScriptSelection() { StartLine = tokens[bodyStart].line + cmd.StartLine };
                            NestedSymbols nestedBlock = GetElementsFromBody(tokens, bodyStart + 1, endPos, retCmd, nestedContext);
                            
                            bodyStart = getEndTokenIndex(tokens, nestedBlock.lastTokenIndex, endPos, null);
                            item.EndLine = nestedContext.EndLine = tokens[bodyStart].line + cmd.StartLine;
                            if (nestedBlock.symbolInformation != null && nestedBlock.symbolInformation.Count > 0)
                            {
                                symbols.AddRange(nestedBlock.symbolInformation);
                            }
                            symbols.Add(item);
                            return new NestedSymbols(symbols, endPos, null);//nothing can be inside method's body. so return now
                        case "end":
                        case "create":
                        case "select":
                        case "variable":
                        case "declare":
                            return new NestedSymbols(symbols, startPos, null);
                        case "$if":
                            while (bodyStart <= endPos && !tokens[bodyStart].content.Equals("$then", StringComparison.OrdinalIgnoreCase))
                            {
                                bodyStart++;
                            }
                            startPos = bodyStart + 1;
                            bodyStart = startPos + 1;
                            continue;
                        case "$end":
                        case "$error":
                        case "$else":
                            startPos = bodyStart + 1;
                            bodyStart = startPos + 1;
                            continue;
                        case "pragma":
                        case "type":
                        case "cursor":
                        case "subtype":
                            while (bodyStart <= endPos && !tokens[bodyStart].content.EndsWith(";"))
                            {
                                bodyStart++;
                            }
                            if (bodyStart > endPos)
                            {
                                return new NestedSymbols(symbols, endPos, null);
                            }
                            (name, isNameQuoted) = GetNameAsInDB(tokens[startPos + 1]);
                            sName = tokens[startPos].content.ToUpper();
                            item = new SymbolInformationResponse() { DisplayName = sName + " " + tokens[startPos + 1].content, ObjectName = name, QuoteNeeded = isNameQuoted, ObjectTypeName = sName, LocalObjectType = GetLocalSymbolType(tokens[startPos].content.ToLower()), StartLine = tokens[startPos].line + cmd.StartLine, EndLine = tokens[bodyStart].line + cmd.StartLine, Scope = scope };
                            symbols.Add(item);
                            startPos = bodyStart + 1;
                            bodyStart = startPos + 1;
                            continue;
                        case "function":
                        case "procedure":
                            if (cmd.ObjectType.Equals("PACKAGE", StringComparison.OrdinalIgnoreCase))
                            {
                                //methods declared in package's specification
                                isReturnFound = false;
                                MethodParam retParam = null;
                                LocalSymbolType retSymbol = LocalSymbolType.Procedure;
                                innerScope = new ScriptSelection() { StartLine = tokens[startPos].line + cmd.StartLine };
                                while (bodyStart <= endPos && !tokens[bodyStart].content.EndsWith(";"))
                                {
                                    tokenDoubleCase = tokens[bodyStart].content.ToUpper();
                                    if (tokenDoubleCase.Equals("("))
                                    {
                                        NestedSymbols parameters = GetMethodParameters(tokens, bodyStart + 1, endPos, innerScope);
                                        paramsList = parameters.symbolParams;
                                        bodyStart = parameters.lastTokenIndex + 1;
                                        continue;
                                    }
                                    else if (tokenDoubleCase.Equals("RETURN") && (++bodyStart <= endPos))// bodystart >endPos is handled in loop condition
                                    {
                                        isReturnFound = true;
                                        (retType, bodyStart) = GetDataType(tokens, bodyStart);
                                        retParam = new MethodParam("\"ReturnValue\"", retType, "OUT");
                                        bodyStart++;
                                        continue;
                                    }
                                    else if (isReturnFound)
                                    {
                                        if (tokenDoubleCase == "PIPELINED" || tokenDoubleCase == "DETERMINISTIC" || tokenDoubleCase == "PARALLEL_ENABLE" || tokenDoubleCase == "RESULT_CACHE")
                                        {
                                            bodyStart++;
                                        }
                                        else
                                        {
                                            (retType, bodyStart) = GetDataType(tokens, bodyStart);
                                            if (retParam != null && retParam.DataType != null)
                                            {
                                                retParam.DataType.AddToName(retType);
                                            }
                                            bodyStart++;
                                        }
                                    }
                                    else
                                    {
                                        bodyStart++;
                                    }
                                }

                                if (isReturnFound)
                                {
                                    retParam = GetDBParam(retParam);
                                    List<MethodParam> temp = new List<MethodParam>() { retParam };
                                    temp.AddRange(paramsList);
                                    paramsList = temp;
                                    retSymbol = LocalSymbolType.Function;
                                }
                                sName = tokens[startPos].content.ToUpper();
                                (name, isNameQuoted) = GetNameAsInDB(tokens[startPos + 1]);
                                item = new SymbolInformationResponse() { DisplayName = sName + " " + tokens[startPos + 1].content, ObjectName = name, QuoteNeeded = isNameQuoted, ObjectTypeName = "PACKAGE METHOD", LocalObjectType = retSymbol, StartLine = tokens[startPos].line + cmd.StartLine, EndLine = tokens[bodyStart].line + cmd.StartLine, SymbolParams = new List<MethodParam>(paramsList), DataType = isReturnFound ? paramsList[0].DataType : null, Scope = scope };
                                innerScope.EndLine = tokens[bodyStart].line + cmd.StartLine;
                                paramsList.Clear();
                                symbols.Add(item);
                                startPos = bodyStart + 1;
                                bodyStart = startPos + 1;
                                continue;
                            }
                            {
                                innerScope = new ScriptSelection() { StartLine = tokens[startPos].line + cmd.StartLine };
                                type = tokens[startPos].content;
                                isReturnFound = false;
                                returnType = null;
                                bool isForwardDeclaration = false;

                                while (bodyStart <= endPos)// a block which performes in between the search for '(' or RETURN or ';'
                                {
                                    tokenDoubleCase = tokens[bodyStart].content.ToUpper();
                                    switch (tokenDoubleCase)
                                    {
                                        case "IS":
                                        case "AS":
                                            isBodyNested = true; // Look to break from calling function
                                            if (!isReturnFound)
                                            {
                                                break;
                                            }
                                            List<MethodParam> tmpParams = new List<MethodParam>();// if a RETURN is found and new params are prefixed with existing params add into a single list
                                            if (returnType != null)
                                            {
                                                returnType = GetDBParam(returnType);
                                                tmpParams.Add(returnType);
                                            }
                                            if ((paramsList != null) && (paramsList.Count > 0))
                                            {
                                                tmpParams.AddRange(paramsList);
                                            }
                                            paramsList.Clear();
                                            paramsList = tmpParams;
                                            isReturnFound = false; // a new function is found, so reset this variable
                                            break;
                                        case "(":
                                            NestedSymbols parameters = GetMethodParameters(tokens, bodyStart + 1, endPos, innerScope);
                                            paramsList = parameters.symbolParams;
                                            bodyStart = parameters.lastTokenIndex;
                                            break;
                                        case "RETURN":
                                            bodyStart = bodyStart + 1;// skip to the retType;
                                            if (bodyStart <= endPos)
                                            {
                                                isReturnFound = true;
                                                (retType, bodyStart) = GetDataType(tokens, bodyStart);
                                                returnType = new MethodParam("\"ReturnValue\"", retType, "OUT");
                                            }
                                            break;
                                        case ";":
                                            isForwardDeclaration = true;
                                            break;
                                        default:
                                            break;
                                    }
                                    if (isBodyNested || isForwardDeclaration)
                                    {
                                        break;
                                    }
                                    bodyStart++;

                                }
                                if (!isForwardDeclaration)
                                {
                                    if (bodyStart > endPos)
                                    {
                                        return new NestedSymbols(symbols, endPos, null);
                                    }
                                    type += " " + tokens[bodyStart++].content;// move from '(', to body;
                                    retCmd = new OracleSQLPlusSQLCommand(type) { StatementTerminator = ";", ObjectType = tokens[startPos].content, StartLine = cmd.StartLine };
                                    NestedSymbols nested = GetElementsFromBody(tokens, bodyStart, endPos, retCmd, innerScope);
                                    if (nested != null)
                                    {
                                        if (nested.lastTokenIndex == -1)
                                        {
                                            isBodyUninstantiable = true;
                                        }
                                        else if (nested.lastTokenIndex <= endPos)
                                        {
                                            bodyStart = nested.lastTokenIndex;
                                        }
                                    }

                                    if (!isBodyUninstantiable)
                                    {
                                        bodyStart = getEndTokenIndex(tokens, bodyStart, endPos, tokens[startPos + 1].content);
                                    }

                                    while (bodyStart <= endPos && !tokens[bodyStart].content.Equals(";"))
                                    {
                                        bodyStart++;
                                    }
                                    if (bodyStart > endPos)
                                    {
                                        return new NestedSymbols(symbols, endPos, null);
                                    }

                                    if ((!isBodyUninstantiable) && nested.symbolInformation.Count > 0)
                                    {
                                        symbols.AddRange(nested.symbolInformation);
                                    }
                                }

                                // Add current method to symbols;
                                (name, isNameQuoted) = GetNameAsInDB(tokens[startPos + 1]);
                                sName = tokens[startPos].content.ToUpper();

                                innerScope.EndLine = tokens[bodyStart].line + cmd.StartLine;
                                item = new SymbolInformationResponse() { DisplayName = tokens[startPos].content.ToUpper() + " " + tokens[startPos + 1].content, ObjectName = name, QuoteNeeded = isNameQuoted, ObjectTypeName = sName, LocalObjectType = GetLocalSymbolType(tokens[startPos].content.ToLower()), StartLine = tokens[startPos].line + cmd.StartLine, EndLine = tokens[bodyStart].line + cmd.StartLine, SymbolParams = new List<MethodParam>(paramsList), Scope = scope };
                                item.DataType = item.LocalObjectType == LocalSymbolType.Function ? returnType?.DataType : null;
                                paramsList.Clear();
                                symbols.Add(item);
                                startPos = bodyStart + 1;
                                bodyStart = startPos + 1;
                                continue;
                            }
                        case "language":
                        case "external":
                            return new NestedSymbols(null, -1, null);
                        default:
                            while (bodyStart <= endPos && !tokens[bodyStart].content.EndsWith(";"))
                            {
                                bodyStart++;
                            }
                            if (bodyStart > endPos)
                            {
                                return new NestedSymbols(symbols, endPos, null);
                            }
                            tokenLower = tokens[startPos + 1].content.ToLower();
                            DbObjectName dataType = null;
                            switch (tokenLower)
                            {
                                case "constant":
                                    sName = "constant".ToUpper();
                                    localObjType = LocalSymbolType.Constant;
                                    dataType = GetDataType(tokens, startPos + 2).dataType;
                                    break;
                                case "exception":
                                    sName = "exception".ToUpper();
                                    localObjType = LocalSymbolType.Exception;
                                    break;
                                default:
                                    sName = "VARIABLE";
                                    localObjType = LocalSymbolType.Variable;
                                    dataType = GetDataType(tokens, startPos + 1).dataType;
                                    break;

                            }
                            (name, isNameQuoted) = GetNameAsInDB(tokens[startPos]);
                            item = new SymbolInformationResponse() { DisplayName = sName + " " + tokens[startPos].content, ObjectName = name, QuoteNeeded = isNameQuoted,  ObjectTypeName = sName, LocalObjectType = localObjType, DataType = dataType, StartLine = tokens[startPos].line + cmd.StartLine, EndLine = tokens[bodyStart].line + cmd.StartLine, Scope = scope };
                            symbols.Add(item);
                            startPos = bodyStart + 1;
                            bodyStart = startPos + 1;
                            continue;


                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return new NestedSymbols(symbols, startPos, null);

        }

        /// <summary>
        /// Returns the number of modifier tokens to skip before a method of a type body, or 0 when the token is not such a modifier
        /// </summary>
        private static int GetTypeBodyModifierLength(List<LexerToken> tokens, int startPos, string token, OracleSQLPlusSQLCommand cmd)
        {
            switch (token)
            {
                case "map":
                case "order":
                case "final":
                case "instantiable":
                case "constructor":
                case "member":
                case "static":
                    if (!cmd.ObjectType.Equals("TYPE BODY", StringComparison.OrdinalIgnoreCase))
                    {
                        return 0;
                    }
                    break;
                default:
                    return 0;
            }

            switch (token)
            {
                case "map":
                case "order":
                    return tokens[startPos + 1].content.Equals("member", StringComparison.OrdinalIgnoreCase) ? 2 : 0;
                case "final":
                    if (tokens[startPos + 1].content.Equals("instantiable", StringComparison.OrdinalIgnoreCase) && tokens[startPos + 2].content.Equals("constructor", StringComparison.OrdinalIgnoreCase))
                    {
                        return 3;
                    }
                    return tokens[startPos + 1].content.Equals("constructor", StringComparison.OrdinalIgnoreCase) ? 2 : 0;
                case "instantiable":
                    return tokens[startPos + 1].content.Equals("constructor", StringComparison.OrdinalIgnoreCase) ? 2 : 0;
                default:
                    return 1;
            }
        }

        private static int getEndTokenIndex(List<LexerToken> tokens, int index, int endPos, string subObjectName)
        {
            bool isBeginFound = false;
            int beginCount = 0;
            while (index <= endPos && !isBeginFound)
            {
                string token = tokens[index].content.ToLower();
                string nextToken;
                switch (token)
                {
                    case "begin"://to deal with nested 'begin .. end;.. end;' blocks
                        beginCount++;
                        break;
                    case "end":
                        if (index >= endPos)
                        {
                            break;
                        }
                        nextToken = tokens[index + 1].content;
                        if (nextToken.Equals(subObjectName, StringComparison.OrdinalIgnoreCase))
                        {
                            isBeginFound = true;
                            beginCount = 0;
                            break;
                        }
                        if (nextToken.Equals(";"))
                        {
                            beginCount--;
                            if (beginCount == 0)
                            {
                                isBeginFound = true;
                            }
                        }
                        break;
                    default:
                        break;
                }
                index++;
            }
            return (index > endPos) ? endPos : index;
        }

        private static (DbObjectName dataType, int Lastpos) GetDataType(List<LexerToken> tokens, int dataPos)
        {
            var tuple = GetDottedObjectName(tokens, dataPos);
            var dataType = tuple.Item1; var pos = tuple.Item2;
            if (pos + 2 < tokens.Count && tokens[pos + 1].content.Equals("%"))// anchor with datatype %ROWTYPE or %TYPE
            {
                dataType.DisplayName += tokens[pos + 1].content + tokens[pos + 2];
                dataType.NameTokens.Add(tokens[++pos].content);
                dataType.NameTokens.Add(tokens[++pos].content);
            }
            return (dataType, pos);
        }

        private static NestedSymbols GetMethodParameters(List<LexerToken> tokens, int i, int endPos, ScriptSelection scope)
        {
            MethodParam param = null;
            List<MethodParam> paramsList = new List<MethodParam>();
            bool isDefaultValue = false;
            int openBrackets = 1;
            try
            {
                for (; i <= endPos; i++)
                {
                    string newToken = tokens[i].content.ToUpper();
                    if (param == null)
                    {
                        (var name, var isQuoted) = GetNameAsInDB(tokens[i]);
                        param = new MethodParam(string.Empty, null, string.Empty) { Name = name, QuoteNeeded = isQuoted, DBDataType = string.Empty, Direction = string.Empty, DataType = new DbObjectName(), DerivedDataType = false, Scope = scope, Optional = OracleSQLPlusConstants.Optional_Param_False };
                        continue;
                    }
                    switch (newToken)
                    {
                        case "NOCOPY":
                            continue;
                        case "IN":
                        case "OUT":
                            param.Direction += newToken + OracleSQLPlusConstants.SPACE;
                            continue;
                        case "DEFAULT":
                        case ":":
                            isDefaultValue = true;
                            param.Optional = OracleSQLPlusConstants.Optional_Param_True;
                            continue;
                        case ",":
                            param = GetDBParam(param);
                            param.Direction = (string.IsNullOrEmpty(param.Direction)) ? "IN" : param.Direction.TrimEnd();
                            isDefaultValue = false;
                            paramsList.Add(param);
                            param = null;
                            continue;
                        case "(":
                            openBrackets++;
                            continue;
                        case ")":
                            if ((--openBrackets) != 0)
                            {
                                continue;
                            }
                            param = GetDBParam(param);
                            param.Direction = (string.IsNullOrEmpty(param.Direction)) ? "IN" : param.Direction.TrimEnd(); //default value
                            paramsList.Add(param);
                            return new NestedSymbols(null, i, paramsList);
                        default:
                            break;
                    }
                    if (!isDefaultValue)
                    {
                        var (datatype, pLast) = GetDataType(tokens, i);
                        param.DataType.AddToName(datatype);
                        if (pLast != i)
                        {
                            i = pLast;
                            param.DerivedDataType = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return new NestedSymbols(null, endPos, paramsList);
        }

        public static DbObjectName GetSymbolObjectName(OracleSQLPlusSQLCommand cmd, bool keepQuotes = false)
        {
            int index = 2;
            List<LexerToken> tokens = LexerToken.parse(cmd.ModifiedSQL);
            if (tokens.Count > 4 && tokens[2].content.Equals("replace", StringComparison.OrdinalIgnoreCase))
            {
                index = 4;
            }
            int pos;
            string type = cmd.ObjectType.ToUpper();
            switch (type)
            {
                case "ANONYMOUS BLOCK":
                    if (cmd.StmtSubType.Equals(OracleSQLPlusStmtSubType.G_S_PLSQLLABEL))
                    {
                        index = 2;
                    }
                    else
                    {
                        //some cases like declare A NUMBER;BEGIN DBMS_OUTPUT.PUT_LINE('E');END; parser is breaking this pattern to declare A [newline] NUMBER;BEGIN [newline] DBMS_OUTPUT.PUT_LINE('E');END;
                        return new DbObjectName();
                    }
                    break;
                case "CONTROLFILE":
                case "SELECT":
                    {
                        return new DbObjectName();
                    }
                case "VARIABLE":
                    index = 1;
                    break;
                    
                case "PACKAGE":
                case "FUNCTION":
                case "LIBRARY":
                case "PROCEDURE":
                case "TYPE":
                case "TRIGGER":
                    if (tokens.Count > index && (tokens[index - 1].content.Equals("EDITIONABLE", StringComparison.OrdinalIgnoreCase)
                        || tokens[index - 1].content.Equals("NONEDITIONABLE", StringComparison.OrdinalIgnoreCase)))
                    {
                        index++;
                    }
                    break;
                case "PACKAGE BODY":
                case "TYPE BODY":
                    index++;
                    if (tokens.Count > index + 1 && (tokens[index - 1].content.Equals("EDITIONABLE", StringComparison.OrdinalIgnoreCase)
                         || tokens[index - 1].content.Equals("NONEDITIONABLE", StringComparison.OrdinalIgnoreCase)))
                    {
                        index += 2;
                    }
                    break;
                case "SYNONYM":
                case "OUTLINE":
                    if (tokens.Count > index)
                    {
                        string token = tokens[index - 1].content.ToUpper();
                        if (token.Equals("PUBLIC") || token.Equals("PRIVATE"))
                        {
                            index++;
                        }
                    }
                    break;
                case "TABLE":
                    pos = index - 1;
                    while (pos < tokens.Count && !tokens[pos].content.Equals("TABLE", StringComparison.OrdinalIgnoreCase))
                    {
                        pos++;
                    }
                    index = pos + 1;
                    break;
                case "VIEW":
                    pos = index - 1;
                    while (pos < tokens.Count && !tokens[pos].content.Equals("VIEW", StringComparison.OrdinalIgnoreCase))
                    {
                        pos++;
                    }
                    index = pos + 1;
                    break;
                case "INDEX":
                    if (tokens.Count > index)
                    {
                        string token = tokens[1].content.ToUpper();
                        if ((token.Equals("UNIQUE") || token.Equals("BITMAP")))
                        {
                            index++;
                        }
                    }
                    break;

                case "TABLESPACE":
                    if (tokens.Count > index)
                    {
                        string token = tokens[1].content.ToUpper();
                        switch (token)
                        {
                            case "BIGFILE":
                            case "SMALLFILE":
                                index = ((tokens[2].content.Equals("TEMPORARY", StringComparison.OrdinalIgnoreCase))
                                    || (tokens[2].content.Equals("UNDO", StringComparison.OrdinalIgnoreCase))) ? 4 : 3;
                                break;

                            case "TEMPORARY": //1 option to ignore
                            case "UNDO":
                                index++;
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case "PFILE":
                case "SPFILE":
                    if (tokens.Count <= 3 || !tokens[2].content.Equals("="))
                    {
                        return new DbObjectName();
                    }
                    index = 3;//no option
                    break;
                case "SCHEMA":
                    //no option
                    if (!tokens[index].content.Equals("AUTHORIZATION", StringComparison.OrdinalIgnoreCase))
                    {
                        return new DbObjectName();
                    }
                    index++;
                    break;

                case "MATERIALIZED VIEW":
                case "RESTORE POINT":
                    if (!tokens[index - 1].content.Equals("SNAPSHOT", StringComparison.OrdinalIgnoreCase))
                    {
                        index++;
                    }
                    break;
                case "ROLLBACK SEGMENT":
                    index = (tokens[1].content.Equals("PUBLIC", StringComparison.OrdinalIgnoreCase)) ? 4 : 3;
                    break;
                case "MATERIALIZED VIEW LOG":
                    if (tokens[index - 1].content.Equals("SNAPSHOT", StringComparison.OrdinalIgnoreCase))
                    {
                        index += 2;
                    }
                    else
                    {
                        index += 3;
                    }
                    if (!tokens[index - 1].content.Equals("ON", StringComparison.OrdinalIgnoreCase))
                    {
                        return new DbObjectName();
                    }
                    break;
                case "DATABASE LINK":
                    index++;
                    if (tokens.Count > index)
                    {
                        switch (tokens[1].content.ToUpper())
                        {
                            case "PUBLIC":
                                index = 4;
                                break;

                            case "SHARED":
                                index = tokens[2].content.ToUpper().Equals("PUBLIC") ? 5 : 4;
                                break;
                            default:
                                break;
                        }
                    }
                    break;

                case "JAVA":
                    switch (tokens[index - 1].content.ToUpper())
                    {
                        case "AND":
                            index = (tokens[index + 1].content.Equals("NOFORCE", StringComparison.OrdinalIgnoreCase)) ? (index + 3) : index + 2;
                            break;
                        case "NOFORCE":
                            index = index + 1;
                            break;
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }
            if (index >= tokens.Count)
            {
                return new DbObjectName();
            }
            else
            {
                return GetDottedObjectName(tokens, index).dataType;
            }
        }

        public static (DbObjectName dataType, int endIdx) GetDottedObjectName(List<LexerToken> tokens, int index)
        {
            DbObjectName dataType = new DbObjectName();
            int endIdx;

            if (index + 2 < tokens.Count && tokens[index + 1].content.Equals("."))//has table_name.col_name pattern
            {
                List<string> nameTokens = new List<string>();
                nameTokens.Add(tokens[index].content);
                nameTokens.Add(tokens[index + 1].content);
                (dataType, endIdx) = GetDottedObjectName(tokens, index + 2);
                nameTokens.AddRange(dataType.NameTokens);
                dataType.NameTokens = nameTokens;
                dataType.IsDottedName = true;
                dataType.DisplayName = tokens[index].content + tokens[index + 1].content + dataType.DisplayName;
            }
            else
            {
                dataType.DisplayName = tokens[index].content;
                dataType.NameTokens.Add(tokens[index].content);
                dataType.isQuoted = (tokens[index].type == Token.TOKEN_STRING || tokens[index].type == Token.TOKEN_QSTRING);
                endIdx = index;
            }
            return (dataType, endIdx);
        }

        private static (string objectName, bool isQuoted) GetNameAsInDB(LexerToken name, bool keepQuotes = false)
        {
            if (name.type == Token.TOKEN_STRING || name.type == Token.TOKEN_QSTRING)
            {
                if (keepQuotes == false)
                {
                    return (name.content.Substring(1, name.content.Length - 2), true); 
                }
                else
                {
                    return (name.content, true);
                }
            }
            else
            {
                return (name.content.ToUpper(), false);
            }
        }

        private static MethodParam GetDBParam(MethodParam param)
        {
            if ((param != null) && (param.DataType != null) && (param.DataType.DisplayName != null))
            {
                param.DBDataType = GetDataTypeAsInDB(param.DataType.DisplayName.ToUpper());
                if (UtilsBase.GetPLSQLType(param.DBDataType) == PLSQLType.PLSQLType_OTHERORNONE) //test if its derived type
                {
                    param.DerivedDataType = true;
                }
            }
            return param;
        }

        private static string GetDataTypeAsInDB(string parsedType)
        {
            // Added this check for INTERVAL DAY TO SECOND
            // It has a special case because the return value which we get
            // contains a colon (:)
            if (parsedType == "DSINTERVAL_UNCONSTRAINED")
            {
                return "INTERVAL DAY TO SECOND";
            }
            else if (parsedType == "YMINTERVAL_UNCONSTRAINED")
            {
                return "INTERVAL YEAR TO MONTH";
            }
            else if (parsedType == "TIMESTAMP_LTZ_UNCONSTRAINED")
            {
                return "TIMESTAMP WITH LOCAL TIME ZONE";
            }
            else if (parsedType == "TIMESTAMP_TZ_UNCONSTRAINED")
            {
                return "TIMESTAMP WITH TIME ZONE";
            }
            else if (parsedType == "TIMESTAMP_UNCONSTRAINED")
            {
                return "TIMESTAMP";
            }
            else if (parsedType == "TIME_UNCONSTRAINED")
            {
                return "TIME";
            }
            else if (parsedType == "TIME_TZ_UNCONSTRAINED")
            {
                return "TIME WITH TIME ZONE";
            }

            else if (parsedType == "CHARACTER")
            {
                return "CHAR";
            }
            else if (parsedType == "BOOLEAN")
            {
                return "PL/SQL BOOLEAN";
            }
            else if (parsedType == "SYS_REFCURSOR")
            {
                return "REF CURSOR";
            }
            else if (parsedType == "BINARY LARGE OBJECT")
            {
                return "BLOB";
            }

            // Integer matches
            else if ((new Regex("^((INT(EGER)?)|(SMALLINT)|(DEC(IMAL)?)|(NUMERIC))$")).Match(parsedType).Success)
            {
                return "NUMBER";
            }
            // Varchar matches
            else if ((new Regex("^((VARCHAR)|(STRING)|(DBMS_ID(_30)?)|(DBMS_QUOTED_ID(_30)?)|(CHAR(ACTER)?\\s+VARYING))$")).Match(parsedType).Success)
            {
                return "VARCHAR2";
            }
            // NVarchar matches
            else if ((new Regex("^(((NCHAR)|(NATIONAL\\s+CHAR(ACTER)?))\\s+VARYING)$")).Match(parsedType).Success)
            {
                return "NVARCHAR2";
            }
            // NChar matches
            else if ((new Regex("^(NATIONAL\\s+CHAR(ACTER)?)$")).Match(parsedType).Success)
            {
                return "NCHAR";
            }
            // Real matches
            else if ((new Regex("^((REAL)|(DOUBLE\\s+PRECISION))$")).Match(parsedType).Success)
            {
                return "FLOAT";
            }
            // PLS_INTEGER matches
            else if ((new Regex("^((PLS_INTEGER)|(NATURAL(N)?)|(POSITIVE(N)?)|(SIGNTYPE))$")).Match(parsedType).Success)
            {
                return "BINARY_INTEGER";
            }
            // CLOB matches
            else if ((new Regex("^(CHAR(ACTER)?\\s+LARGE\\s+OBJECT)$")).Match(parsedType).Success)
            {
                return "CLOB";
            }
            // NCLOB matches
            else if ((new Regex("^((NATIONAL\\s+CHARACTER\\s+LARGE\\s+OBJECT)|(NCHAR\\s+LARGE\\s+OBJECT))$")).Match(parsedType).Success)
            {
                return "NCLOB";
            }
            // SIMPLE TYPES
            else if ((new Regex("^(SIMPLE_((INTEGER)|(FLOAT)|(DOUBLE)))$")).Match(parsedType).Success)
            {
                return parsedType.Replace("SIMPLE", "BINARY");
            }
            else
            {
                return parsedType;
            }
        }

        private static LocalSymbolType GetLocalSymbolType(string objectType)
        {
            LocalSymbolType localSymbolType = LocalSymbolType.None;
            documentSymbolMap.TryGetValue(objectType, out localSymbolType);
            return localSymbolType;
        }
        #region "private variables"

        //For alter
        private static string alterMtachExpression = string.Format("ALTER(\\s+)?(?<{1}>({0}))(\\s+)"
                                , "(CLUSTER)|\r\n                              (CONTEXT)|\r\n                              (CONTROLFILE)|\r\n                              ((SHARED\\s+)?(PUBLIC\\s+)?DATABASE\\s+LINK)|\r\n                              (DATABASE)|\r\n                              (DIMENSION)|\r\n                              (DIRECTORY)|\r\n                              (DISKGROUP)|\r\n                              (FUNCTION)|\r\n                              (INDEXTYPE)|\r\n                              ((((UNIQUE)|(BITMAP))\\s+)?INDEX)|\r\n                              ((AND\\s+((RESOLVE)|(COMPILE))\\s+)?(NOFORCE\\s+)?JAVA)|\r\n                              (LIBRARY)|\r\n                              (MATERIALIZED\\s+VIEW\\s+LOG)|\r\n                              (MATERIALIZED\\s+VIEW)|\r\n                              (NOFORCE\\s+VIEW)|\r\n                              (OPERATOR)|\r\n                              ((((PUBLIC)|(PRIVATE))\\s+)?OUTLINE)|\r\n                              (PACKAGE\\s+BODY)|\r\n                              (PACKAGE)|\r\n                              (PFILE)|\r\n                              (PROCEDURE)|\r\n                              (PROFILE)|\r\n                              (RESTORE\\s+POINT)|\r\n                              (ROLE)|\r\n                              ((PUBLIC\\s+)?ROLLBACK\\s+SEGMENT)|\r\n                              (SCHEMA)|\r\n                              (SEQUENCE)|\r\n                              (SPFILE)|\r\n                              (SYNONYM)|\r\n                              (PUBLIC\\s+SYNONYM)|\r\n                              ((((BIGFILE)|(SMALLFILE))\\s+)?(((TEMPORARY)|(UNDO))\\s+)?TABLESPACE)|\r\n                              (((((GLOBAL|PRIVATE)\\s+TEMPORARY)|(SHARDED)|(DUPLICATED)|(IMMUTABLE(\\s+BLOCKCHAIN)?)|(BLOCKCHAIN))\\s+)?TABLE)|\r\n                              (TRIGGER)|\r\n                              (TYPE\\s+BODY)|\r\n                              (TYPE)|\r\n                              (USER)|\r\n                              (((NO\\s+)?FORCE\\s+)?(((EDITIONING)|(EDITIONABLE(\\s+EDITIONING)?)|(NONEDITIONABLE))\\s+)?VIEW)|\r\n                              (SNAPSHOT\\s+LOG)|\r\n                            (SNAPSHOT)|(JAVA\\s+CLASS)|\r\n                                  (JAVA\\s+SOURCE)|\r\n                                  (RESOURCE\\s+COST)|\r\n                                  (SESSION)|\r\n                                  (SYSTEM)"
                                , "ObjectType");

        private static Regex alterRegularExpression = new Regex(alterMtachExpression,
                            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);

        private static Regex analyzeRegularExpression = new Regex(@"Analyze\s+(?<ObjectType>((TABLE)|(INDEX)|(CLUSTER)))",
                            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);

        private static string createMatchExpression = string.Format("CREATE\\s+(or)?(\\s+)?(REPLACE)?(\\s+)?((EDITIONABLE)|(NONEDITIONABLE))?(\\s+)?(?<{1}>({0}))(\\s+)"
                                , "(CLUSTER)|\r\n                              (CONTEXT)|\r\n                              (CONTROLFILE)|\r\n                              ((SHARED\\s+)?(PUBLIC\\s+)?DATABASE\\s+LINK)|\r\n                              (DATABASE)|\r\n                              (DIMENSION)|\r\n                              (DIRECTORY)|\r\n                              (DISKGROUP)|\r\n                              (FUNCTION)|\r\n                              (INDEXTYPE)|\r\n                              ((((UNIQUE)|(BITMAP))\\s+)?INDEX)|\r\n                              ((AND\\s+((RESOLVE)|(COMPILE))\\s+)?(NOFORCE\\s+)?JAVA)|\r\n                              (LIBRARY)|\r\n                              (MATERIALIZED\\s+VIEW\\s+LOG)|\r\n                              (MATERIALIZED\\s+VIEW)|\r\n                              (NOFORCE\\s+VIEW)|\r\n                              (OPERATOR)|\r\n                              ((((PUBLIC)|(PRIVATE))\\s+)?OUTLINE)|\r\n                              (PACKAGE\\s+BODY)|\r\n                              (PACKAGE)|\r\n                              (PFILE)|\r\n                              (PROCEDURE)|\r\n                              (PROFILE)|\r\n                              (RESTORE\\s+POINT)|\r\n                              (ROLE)|\r\n                              ((PUBLIC\\s+)?ROLLBACK\\s+SEGMENT)|\r\n                              (SCHEMA)|\r\n                              (SEQUENCE)|\r\n                              (SPFILE)|\r\n                              (SYNONYM)|\r\n                              (PUBLIC\\s+SYNONYM)|\r\n                              ((((BIGFILE)|(SMALLFILE))\\s+)?(((TEMPORARY)|(UNDO))\\s+)?TABLESPACE)|\r\n                              (((((GLOBAL|PRIVATE)\\s+TEMPORARY)|(SHARDED)|(DUPLICATED)|(IMMUTABLE(\\s+BLOCKCHAIN)?)|(BLOCKCHAIN))\\s+)?TABLE)|\r\n                              (TRIGGER)|\r\n                              (TYPE\\s+BODY)|\r\n                              (TYPE)|\r\n                              (USER)|\r\n                              (((NO\\s+)?FORCE\\s+)?(((EDITIONING)|(EDITIONABLE(\\s+EDITIONING)?)|(NONEDITIONABLE))\\s+)?VIEW)|\r\n                              (SNAPSHOT\\s+LOG)|\r\n                            (SNAPSHOT)"
                                , "ObjectType");


        private static Regex createRegularExpression = new Regex(createMatchExpression,
                            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);

        private static string dropMatchExpression = string.Format("DROP(\\s+)?(?<{1}>({0}))"
                                , "(CLUSTER)|\r\n                              (CONTEXT)|\r\n                              (CONTROLFILE)|\r\n                              ((SHARED\\s+)?(PUBLIC\\s+)?DATABASE\\s+LINK)|\r\n                              (DATABASE)|\r\n                              (DIMENSION)|\r\n                              (DIRECTORY)|\r\n                              (DISKGROUP)|\r\n                              (FUNCTION)|\r\n                              (INDEXTYPE)|\r\n                              ((((UNIQUE)|(BITMAP))\\s+)?INDEX)|\r\n                              ((AND\\s+((RESOLVE)|(COMPILE))\\s+)?(NOFORCE\\s+)?JAVA)|\r\n                              (LIBRARY)|\r\n                              (MATERIALIZED\\s+VIEW\\s+LOG)|\r\n                              (MATERIALIZED\\s+VIEW)|\r\n                              (NOFORCE\\s+VIEW)|\r\n                              (OPERATOR)|\r\n                              ((((PUBLIC)|(PRIVATE))\\s+)?OUTLINE)|\r\n                              (PACKAGE\\s+BODY)|\r\n                              (PACKAGE)|\r\n                              (PFILE)|\r\n                              (PROCEDURE)|\r\n                              (PROFILE)|\r\n                              (RESTORE\\s+POINT)|\r\n                              (ROLE)|\r\n                              ((PUBLIC\\s+)?ROLLBACK\\s+SEGMENT)|\r\n                              (SCHEMA)|\r\n                              (SEQUENCE)|\r\n                              (SPFILE)|\r\n                              (SYNONYM)|\r\n                              (PUBLIC\\s+SYNONYM)|\r\n                              ((((BIGFILE)|(SMALLFILE))\\s+)?(((TEMPORARY)|(UNDO))\\s+)?TABLESPACE)|\r\n                              (((((GLOBAL|PRIVATE)\\s+TEMPORARY)|(SHARDED)|(DUPLICATED)|(IMMUTABLE(\\s+BLOCKCHAIN)?)|(BLOCKCHAIN))\\s+)?TABLE)|\r\n                              (TRIGGER)|\r\n                              (TYPE\\s+BODY)|\r\n                              (TYPE)|\r\n                              (USER)|\r\n                              (((NO\\s+)?FORCE\\s+)?(((EDITIONING)|(EDITIONABLE(\\s+EDITIONING)?)|(NONEDITIONABLE))\\s+)?VIEW)|\r\n                              (SNAPSHOT\\s+LOG)|\r\n                            (SNAPSHOT)"
                                , "ObjectType");

        private static Regex dropRegularExpression = new Regex(dropMatchExpression,
                           RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);

        private static Regex truncateRegularExpression = new Regex(@"TRUNCATE\s+(?<ObjectType>((TABLE)|(CLUSTER)))",
                            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);


        private static Regex selectRegularExpression = new Regex(@"(\(\s*)?(WITH\s.*)?SELECT\s.+FROM\s.*",
                            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);


        private string m_quoteString = string.Empty;
        private static string[][] m_startAndEnd = { new string[] {string.Empty, string.Empty, "0"},
                                                    new string[] {"--", "\n", "1"},
                                                    new string[] {"/*", "*/", "2"},
                                                    new string[] {"\"", "\"", "3"},
                                                    new string[] {"'", "'", "4"},
                                                    new string[] {"q'", "'", "5"}};
        #endregion

        private enum TerminatorType
        {
            None,
            SQL,
            PLSQL,
            Unknown = 4
        }
    }
}
