using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.VsDevTools.ManagedSqlPlus.Commands
{
    /// <summary>
    /// What a WHENEVER handler does when an error happens.
    /// </summary>
    internal interface IErrorHandlingCommand
    {
        string Handle();
    }

    /// <summary>
    /// The text of a SQL*Plus command after its first word.
    /// </summary>
    internal static class OracleSQLPlusCommandText
    {
        internal static string Arguments(OracleSQLPlusISQLCommand command)
        {
            // Continuation characters go before the first word is split off, and Singleline lets
            // the arguments span lines. Example: "PROMPT  hello world " gives "hello world". A
            // null ModifiedSQL or a lone command word gives an empty string.
            string text = OracleSQLPlusHelper.RemoveContinuationChar(command.ModifiedSQL ?? string.Empty).Trim();
            Match match = Regex.Match(text, @"^\S+\s*(?<args>.*)$", RegexOptions.Singleline);
            return match.Success ? match.Groups["args"].Value.Trim() : string.Empty;
        }
    }

    /// <summary>PRO[MPT] [text]: writes the text.</summary>
    internal class OracleSQLPlusPromptCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            sQLPLUSSession.WriteToOutputWindow(iSQLCommand, OracleSQLPlusCommandText.Arguments(iSQLCommand), false, false, false);
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }

    /// <summary>DEF[INE] [name [= text]]: sets a substitution variable, shows one or lists them all.</summary>
    internal class OracleSQLPlusDefineCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            string args = OracleSQLPlusCommandText.Arguments(iSQLCommand);
            // Name is one \w+ word. "DEFINE x" shows x, "DEFINE x y" fails with SP2-0136, and
            // "DEFINE x = 'a b'" stores a b after trim and unquote.
            Match match = Regex.Match(args, @"^(?<name>\w+)\s*(=\s*(?<value>.*))?$", RegexOptions.Singleline);
            if (args.Length == 0)
            {
                sQLPLUSSession.WriteToOutputWindow(iSQLCommand, string.Join(Environment.NewLine, sQLPLUSSession.Defines.Select(Show)), false, false, false);
            }
            else if (!match.Success)
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, "SP2-0136: DEFINE requires an equal sign (=)");
            }
            else if (match.Groups["value"].Success)
            {
                sQLPLUSSession.Define(match.Groups["name"].Value, OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(match.Groups["value"].Value.Trim()));
            }
            else
            {
                OracleSQLPlusSubstitutionVariable variable = sQLPLUSSession.GetDefine(match.Groups["name"].Value);
                sQLPLUSSession.WriteToOutputWindow(iSQLCommand, variable != null ? Show(variable)
                    : string.Format("SP2-0135: symbol {0} is UNDEFINED", match.Groups["name"].Value.ToLowerInvariant()), false, false, false);
            }
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }

        private static string Show(OracleSQLPlusSubstitutionVariable variable)
        {
            // Example: "DEFINE X               = "1" (CHAR)", with the name padded to 15
            // characters.
            return string.Format("DEFINE {0,-15} = \"{1}\" ({2})", variable.Name, variable.Value, variable.SQLPlusDataType);
        }
    }

    /// <summary>UNDEF[INE] name ...: removes substitution variables.</summary>
    internal class OracleSQLPlusUndefineCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            // Each separated word is undefined in turn. No arguments does nothing.
            foreach (string name in OracleSQLPlusCommandText.Arguments(iSQLCommand).Split(OracleSQLPlusConstants.SEPRATOR_CHARS, StringSplitOptions.RemoveEmptyEntries))
            {
                sQLPLUSSession.Undefine(name);
            }
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }

    /// <summary>EXEC[UTE] statement: runs the statement as the anonymous block BEGIN statement; END;.</summary>
    internal class OracleSQLPlusExecuteCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            // Trailing semicolons are stripped so "EXEC p;" becomes "BEGIN p; END;" and not "p;;".
            string statement = OracleSQLPlusCommandText.Arguments(iSQLCommand).TrimEnd(';');
            OracleSQLPlusIResultContainer result = new OracleSQLPlusStatementExecutor(iSQLCommand, sQLPLUSSession, "BEGIN " + statement + "; END;").Execute();
            OracleSQLPlusHelper.PostExecute(sQLPLUSSession, iSQLCommand, result, OracleSQLPlusStmtSubType.G_S_BEGIN);
            return result;
        }
    }

    /// <summary>/ and R[UN]: runs the last SQL statement or PL/SQL block again (RUN lists it first).</summary>
    internal class OracleSQLPlusRunCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            OracleSQLPlusSQLCommand last = sQLPLUSSession.LastSqlCommand;
            if (last == null)
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, "SP2-0103: Nothing in SQL buffer to run.");
            }
            // RUN lists the buffer before running it. A command whose text is just "/" runs it
            // without listing.
            if (iSQLCommand.StmtSubType == OracleSQLPlusStmtSubType.G_S_RUN && !iSQLCommand.ModifiedSQL.Trim().Equals("/"))
            {
                sQLPLUSSession.WriteToOutputWindow(iSQLCommand, last.ModifiedSQL.TrimEnd(), false, false, false);
            }
            // A new command is built from the last one, carrying its SQL, display text, binds and
            // object type.
            var again = new OracleSQLPlusSQLCommand(last) { ModifiedSQL = last.ModifiedSQL, DisplaySQL = last.DisplaySQL, Binds = last.Binds, ObjectType = last.ObjectType };
            sQLPLUSSession.RunCommand(again);
            return null;
        }
    }

    /// <summary>
    /// EXIT|QUIT [SUCCESS|FAILURE|WARNING|n] [COMMIT|ROLLBACK]: ends the script; also the handler of WHENEVER ... EXIT.
    /// </summary>
    internal class OracleSQLPlusExitCommand : OracleSQLPlusISQLPlusCommand, IErrorHandlingCommand
    {
        public OracleSQLPlusExitCommand()
        {
        }

        public OracleSQLPlusExitCommand(OracleSQLPlusSession session, OracleSQLPlusWheneverCommandAction action)
        {
            Session = session;
            Action = action;
        }

        /// <summary>
        /// Defaults to COMMIT, so a handler built without an action commits.
        /// </summary>
        public OracleSQLPlusWheneverCommandAction Action { get; set; } = OracleSQLPlusWheneverCommandAction.COMMIT;

        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            Session = sQLPLUSSession;
            // A ROLLBACK word anywhere in the arguments rolls back; everything else commits.
            Action = Regex.IsMatch(OracleSQLPlusCommandText.Arguments(iSQLCommand), @"\bROLLBACK\b", RegexOptions.IgnoreCase)
                ? OracleSQLPlusWheneverCommandAction.ROLLBACK : OracleSQLPlusWheneverCommandAction.COMMIT;
            Handle();
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }

        public string Handle()
        {
            // The commit or rollback runs before aborting starts, while the session is still
            // usable.
            string done = PerformAction(Session, Action);
            Session.StartAborting();
            return done;
        }

        /// <summary>
        /// Commits or rolls back the session's transaction as the action says.
        /// </summary>
        internal static string PerformAction(OracleSQLPlusSession session, OracleSQLPlusWheneverCommandAction action)
        {
            switch (action)
            {
                case OracleSQLPlusWheneverCommandAction.COMMIT:
                    session.CommitChanges();
                    return "COMMIT";
                case OracleSQLPlusWheneverCommandAction.ROLLBACK:
                    session.RollbackChanges();
                    return "ROLLBACK";
                // NONE touches no transaction and reports an empty string.
                default:
                    return string.Empty;
            }
        }

        public override string ToString()
        {
            return "EXIT";
        }
    }

    /// <summary>
    /// WHENEVER {SQLERROR|OSERROR} {EXIT [...] [COMMIT|ROLLBACK] | CONTINUE [COMMIT|ROLLBACK|NONE]}: what the session does on an error.
    /// </summary>
    internal class OracleSQLPlusWheneverCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            // The kind must come first and EXIT or CONTINUE must follow, so "WHENEVER SQLERROR"
            // alone fails with the message below.
            Match match = Regex.Match(OracleSQLPlusCommandText.Arguments(iSQLCommand),
                @"^(?<kind>SQLERROR|OSERROR)\s+(?<what>EXIT|CONTINUE)\b(?<rest>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, "SP2-0591: Unable to allocate dynamic space needed (WHENEVER {OSERROR|SQLERROR} {EXIT|CONTINUE})");
            }
            string rest = match.Groups["rest"].Value;
            bool exit = match.Groups["what"].Value.Equals("EXIT", StringComparison.OrdinalIgnoreCase);
            // ROLLBACK wins over COMMIT. Without either, EXIT commits unless NONE is given, and
            // CONTINUE does nothing. Examples: "SQLERROR EXIT ROLLBACK" rolls back, "OSERROR EXIT"
            // commits, "SQLERROR CONTINUE" gives NONE.
            OracleSQLPlusWheneverCommandAction action = Regex.IsMatch(rest, @"\bROLLBACK\b", RegexOptions.IgnoreCase) ? OracleSQLPlusWheneverCommandAction.ROLLBACK
                : Regex.IsMatch(rest, @"\bCOMMIT\b", RegexOptions.IgnoreCase) || (exit && !Regex.IsMatch(rest, @"\bNONE\b", RegexOptions.IgnoreCase))
                    ? OracleSQLPlusWheneverCommandAction.COMMIT : OracleSQLPlusWheneverCommandAction.NONE;
            // The handler holds the session from now on. A later WHENEVER of the same kind
            // replaces it.
            IErrorHandlingCommand handler = exit ? new OracleSQLPlusExitCommand(sQLPLUSSession, action) : (IErrorHandlingCommand)new OracleSQLPlusContinueCommand(sQLPLUSSession, action);
            if (match.Groups["kind"].Value.Equals("SQLERROR", StringComparison.OrdinalIgnoreCase))
            {
                sQLPLUSSession.SqlErrorHandler = handler;
            }
            else
            {
                sQLPLUSSession.OsErrorHandler = handler;
            }
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }
}

namespace Oracle.VsDevTools.ManagedSqlPlus.Commands
{
    /// <summary>VAR[IABLE] [name [type [= value]]]: declares a bind variable, shows one or lists them all.</summary>
    internal class OracleSQLPlusVariableCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            string args = OracleSQLPlusCommandText.Arguments(iSQLCommand).TrimEnd(';');
            // The type is everything up to "=" or the end. Example: "x varchar2 (20 char)" becomes
            // VARCHAR2(20CHAR) once spaces are removed below.
            Match match = Regex.Match(args, @"^(?<name>\w+)(\s+(?<type>[^=]+?))?(\s*=\s*(?<value>.+))?$", RegexOptions.Singleline);
            OracleSQLPlusBindVariableManager variables = sQLPLUSSession.BindVariableManager;
            // No arguments lists all variables, and a lone name shows that one.
            if (args.Length == 0 || (match.Success && !match.Groups["type"].Success))
            {
                // An unknown name is filtered out. The empty text then becomes SP2-0552, while an
                // empty list with no arguments writes empty text.
                var shown = args.Length == 0 ? variables.GetVariables() : new[] { variables.GetVariable(match.Groups["name"].Value) }.Where(v => v != null);
                string text = string.Join(Environment.NewLine + Environment.NewLine, shown.Select(v => "variable " + v.Name + Environment.NewLine + "datatype " + v.DataType));
                sQLPLUSSession.WriteToOutputWindow(iSQLCommand, text.Length > 0 || args.Length == 0 ? text
                    : string.Format("SP2-0552: Bind variable \"{0}\" not declared.", match.Groups["name"].Value.ToUpperInvariant()), false, false, false);
                return new OracleSQLPlusResultContainer(iSQLCommand);
            }
            string type = Regex.Replace(match.Groups["type"].Value.Trim().ToUpperInvariant(), @"\s+", string.Empty);
            // A failed match reaches here with an empty type, so it is rejected together with
            // unknown types.
            if (!match.Success || !Regex.IsMatch(type, @"^(NUMBER|BINARY_FLOAT|BINARY_DOUBLE|REFCURSOR|CLOB|NCLOB|BLOB|BFILE|(N?VARCHAR2|N?CHAR)(\(\d+(CHAR|BYTE)?\))?)$"))
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, "SP2-0553: Illegal variable name \"" + args + "\".");
            }
            // The name is stored upper-cased. A declaration without "= value" stores DBNull.
            var variable = new OracleSQLPlusBindVariable(sQLPLUSSession, match.Groups["name"].Value.ToUpperInvariant(), type, iSQLCommand) { Value = DBNull.Value };
            if (match.Groups["value"].Success)
            {
                variable.Value = OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(match.Groups["value"].Value.Trim());
            }
            variables.SetVariableValue(variable);
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }

    /// <summary>PRI[NT] [name ...]: shows the values of bind variables, each under its name.</summary>
    internal class OracleSQLPlusPrintCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            OracleSQLPlusBindVariableManager variables = sQLPLUSSession.BindVariableManager;
            string[] names = OracleSQLPlusCommandText.Arguments(iSQLCommand).TrimEnd(';').Split(OracleSQLPlusConstants.SEPRATOR_CHARS, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => n.TrimStart(':')).ToArray();
            var text = new StringBuilder();
            foreach (string name in names.Length > 0 ? names : variables.GetVariables().Select(v => v.Name).ToArray())
            {
                OracleSQLPlusBindVariable variable = variables.GetVariable(name);
                // Entries are separated by one blank line.
                if (text.Length > 0)
                {
                    text.AppendLine().AppendLine();
                }
                if (variable == null)
                {
                    text.Append(string.Format("SP2-0552: Bind variable \"{0}\" not declared.", name.ToUpperInvariant()));
                    continue;
                }
                // A cursor is sent as a result set once and then set to null, so a second PRINT
                // shows the null text.
                if (variable.DataType == "REFCURSOR" && variable.Value != null && !(variable.Value is DBNull))
                {
                    // the rows of a cursor go to the client as a result
                    sQLPLUSSession.SendQueryResult(iSQLCommand, sQLPLUSSession.Provider.GetDataReaderFromRefCursor(variable.Value));
                    variable.Value = null;
                    continue;
                }
                string value = variable.Value == null || variable.Value is DBNull ? sQLPLUSSession.SET_NULL.NullText : Convert.ToString(variable.Value, System.Globalization.CultureInfo.InvariantCulture);
                bool number = variable.DataType.StartsWith("NUMBER") || variable.DataType.StartsWith("BINARY_");
                // Numbers are right-aligned in at least 10 characters, other types left-aligned in
                // at least the name or value width. Example: NUMBER X = 42 gives "         X", ten
                // dashes, "        42".
                int width = Math.Max(number ? 10 : 1, Math.Max(variable.Name.Length, value.Length));
                string format = "{0," + (number ? string.Empty : "-") + width + "}";
                text.AppendLine(string.Format(format, variable.Name)).AppendLine(new string('-', width)).Append(string.Format(format, value));
            }
            if (text.Length > 0)
            {
                sQLPLUSSession.WriteToOutputWindow(iSQLCommand, text.ToString(), false, false, false);
            }
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }
}

namespace Oracle.VsDevTools.ManagedSqlPlus.Commands
{
    /// <summary>
    /// @file, @@file and STA[RT] file [arg ...]: runs a script file (.sql when no extension is given);
    /// @@ looks beside the running script, @ and START in the start directory; the arguments are DEFINE'd as 1, 2, ...
    /// </summary>
    internal class OracleSQLPlusStartCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            string text = OracleSQLPlusHelper.RemoveContinuationChar(iSQLCommand.ModifiedSQL).Trim().TrimEnd(';');
            // START drops its command word. @ and @@ drop their leading @ characters.
            text = iSQLCommand.StmtSubType == OracleSQLPlusStmtSubType.G_S_START ? OracleSQLPlusCommandText.Arguments(iSQLCommand) : text.TrimStart('@');
            // A quoted word keeps its spaces: @"my file.sql" a gives the file my file.sql and
            // argument a.
            MatchCollection words = Regex.Matches(text, @"""[^""]*""|'[^']*'|\S+");
            if (words.Count == 0)
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, "SP2-1506: START, @ or @@ command has no arguments");
            }
            string file = OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(words[0].Value);
            // Any dot suffix counts as an extension, so "a.b" is not given ".sql".
            if (!System.IO.Path.HasExtension(file))
            {
                file += ".sql";
            }
            string directory = sQLPLUSSession.BaseDirectory;
            string running = (iSQLCommand as OracleSQLPlusSQLCommand)?.ScriptPath;
            if (iSQLCommand.StmtSubType == OracleSQLPlusStmtSubType.G_S_ATNESTED && !string.IsNullOrEmpty(running))
            {
                // Only @@ with a known running script resolves beside it, and a file: URI is
                // turned into a local path first. Otherwise BaseDirectory is used, or the process
                // directory when that is null.
                directory = System.IO.Path.GetDirectoryName(running.StartsWith("file:") ? ZalraNia.Utilities.PathUtils.SimplifyFileURItoPath(running).LocalFilePath : running);
            }
            // An absolute file path ignores the directory.
            string path = System.IO.Path.GetFullPath(file, directory ?? System.IO.Directory.GetCurrentDirectory());
            // The error shows the name as typed, with ".sql" added.
            if (!System.IO.File.Exists(path))
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, string.Format("SP2-0310: unable to open file \"{0}\"", file));
            }
            // Arguments are DEFINE'd as 1, 2, ... before the script runs, overwriting earlier
            // values. They are not removed afterwards.
            for (int i = 1; i < words.Count; i++)
            {
                sQLPLUSSession.Define(i.ToString(), OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(words[i].Value));
            }
            sQLPLUSSession.ExecuteScript(path, ScriptSourceType.File, ZalraNia.Services.ScriptExecutionService.Contracts.ScriptExecutionRequestSource.ScriptExecution);
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }

    /// <summary>SPO[OL] [file [CRE[ATE]|REP[LACE]|APP[END]] | OFF | OUT]: copies the output of the run to a file.</summary>
    internal class OracleSQLPlusSpoolCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            // Example: "SPOOL out" writes to out.lst in BaseDirectory.
            string[] words = OracleSQLPlusCommandText.Arguments(iSQLCommand).TrimEnd(';').Split(OracleSQLPlusConstants.SEPRATOR_CHARS, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                sQLPLUSSession.WriteToOutputWindow(iSQLCommand, sQLPLUSSession.SpoolFile == null ? "not spooling currently" : "currently spooling to " + sQLPLUSSession.SpoolFile, false, false, false);
            }
            else if (words[0].Equals("OFF", StringComparison.OrdinalIgnoreCase) || words[0].Equals("OUT", StringComparison.OrdinalIgnoreCase))
            {
                sQLPLUSSession.SpoolFile = null;
            }
            else
            {
                string file = OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(words[0]);
                string path = System.IO.Path.GetFullPath(System.IO.Path.HasExtension(file) ? file : file + ".lst", sQLPLUSSession.BaseDirectory ?? System.IO.Directory.GetCurrentDirectory());
                // Only a second word starting with APP appends. CRE, REP or any other word
                // truncates.
                bool append = words.Length > 1 && words[1].StartsWith("APP", StringComparison.OrdinalIgnoreCase);
                if (!append)
                {
                    // Creates or empties the file now, so a bad path fails before SpoolFile
                    // changes.
                    System.IO.File.WriteAllText(path, string.Empty);
                }
                sQLPLUSSession.SpoolFile = path;
            }
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }

    /// <summary>
    /// ACC[EPT] variable [NUM[BER]|CHAR|DATE|BINARY_FLOAT|BINARY_DOUBLE] [DEF[AULT] default] [PROMPT text|NOPR[OMPT]] [HIDE]:
    /// asks the client for a value and DEFINEs it.
    /// </summary>
    internal class OracleSQLPlusAcceptCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            string args = OracleSQLPlusCommandText.Arguments(iSQLCommand);
            // The clauses must come in this order (type, FORMAT, DEFAULT, PROMPT or NOPROMPT,
            // HIDE). Any other order fails with SP2-0003.
            Match match = Regex.Match(args, @"^(?<name>\w+)(\s+(?<type>NUM(BER)?|CHAR|DATE|BINARY_FLOAT|BINARY_DOUBLE)\b)?(\s+FOR(MAT)?\s+(?<format>\S+))?(\s+DEF(AULT)?\s+(?<default>'[^']*'|""[^""]*""|\S+))?(\s+(PROMPT\s+(?<prompt>'[^']*'|""[^""]*""|\S+)|NOPR(OMPT)?))?(\s+(?<hide>HIDE))?\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, "SP2-0003: Ill-formed ACCEPT command starting as " + args);
            }
            string type = match.Groups["type"].Success ? match.Groups["type"].Value.ToUpperInvariant() : "CHAR";
            var eventArgs = new OracleSQLPlusVariableUserInputEventArg { Command = iSQLCommand };
            eventArgs.InputVariable.Name = match.Groups["name"].Value;
            // NUM and NUMBER are both stored as NUMBER, and no type means CHAR.
            eventArgs.InputVariable.DataType = type.StartsWith("NUM") ? "NUMBER" : type;
            eventArgs.InputVariable.PromptText = OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(match.Groups["prompt"].Value);
            eventArgs.InputVariable.IsPassword = match.Groups["hide"].Success;
            eventArgs.InputVariable.Value = OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(match.Groups["default"].Value);
            string value = sQLPLUSSession.UIService.DoOperation<string, OracleSQLPlusVariableUserInputEventArg>(OracleSQLPlusOperationNames.PromptForUserInput, eventArgs, true);
            // An empty reply takes the default. With no default, an empty or null reply is
            // validated and then defined as an empty string.
            if (string.IsNullOrEmpty(value) && match.Groups["default"].Success)
            {
                value = OracleSQLPlusHelper.RemoveQuotesFromStringIfQuoted(match.Groups["default"].Value);
            }
            Tuple<bool, string> valid = OracleSQLPlusSubstitutionVariable.Validate(value, OracleSQLPlusSubstitutionVariable.GetDotNetType(eventArgs.InputVariable.DataType), eventArgs.InputVariable.DataType);
            if (!valid.Item1)
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, valid.Item2);
            }
            sQLPLUSSession.Define(match.Groups["name"].Value, value ?? string.Empty);
            // Define must run first so that GetDefine finds the variable whose type is set here.
            sQLPLUSSession.GetDefine(match.Groups["name"].Value).SQLPlusDataType = eventArgs.InputVariable.DataType;
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }

    /// <summary>DISC[ONNECT]: commits and closes the session's connection.</summary>
    internal class OracleSQLPlusDisconnectCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            // Commit before closing, so pending changes are kept.
            sQLPLUSSession.CommitChanges();
            sQLPLUSSession.CloseConnection();
            sQLPLUSSession.WriteToOutputWindow(iSQLCommand, "Disconnected.", false, false, false);
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }
}

namespace Oracle.VsDevTools.ManagedSqlPlus.Commands
{
    /// <summary>L[IST] and a line with only the SQL terminator: lists the SQL buffer, the last line marked with *.</summary>
    internal class OracleSQLPlusListCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            OracleSQLPlusSQLCommand last = sQLPLUSSession.LastSqlCommand;
            if (last == null)
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, "SP2-0223: No lines in SQL buffer.");
            }
            string[] lines = OracleSQLPlusHelper.SplitTextOnNewLine(last.ModifiedSQL.TrimEnd(), false, true);
            var text = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                // Example: "select 1" and "from dual" give "  1  select 1" and "  2* from dual".
                text.Append(string.Format("{0,3}{1} {2}", i + 1, i == lines.Length - 1 ? "*" : " ", lines[i]));
                if (i < lines.Length - 1)
                {
                    text.AppendLine();
                }
            }
            sQLPLUSSession.WriteToOutputWindow(iSQLCommand, text.ToString(), false, false, false);
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }
}

namespace Oracle.VsDevTools.ManagedSqlPlus.Commands
{
    /// <summary>DESC[RIBE] [schema.]object: the columns, arguments or methods of the object, through OracleObjectMetaData.</summary>
    internal class OracleSQLPlusDescribeCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            System.Data.Common.DbConnection connection = sQLPLUSSession.UilConn;
            if (connection == null || connection.State != System.Data.ConnectionState.Open)
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNSUPPORTED_COMMAND, "SP2-0640: Not connected");
            }
            if (!Oracle.Tools.Shared.DescribeCommand.OracleObjectMetaData.CheckValidityOfDescCommand(iSQLCommand.ModifiedSQL.Trim(), out string schema, out string name, out string dbLink, out string usage))
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, usage);
            }
            // The schema is shown in the output only when it was typed. Otherwise the current
            // schema is looked up.
            bool showSchema = !string.IsNullOrEmpty(schema);
            if (!showSchema)
            {
                schema = sQLPLUSSession.GetCurrentSchema();
            }
            var metaData = new Oracle.Tools.Shared.DescribeCommand.OracleObjectMetaData(sQLPLUSSession.Provider,
                Oracle.Management.Omo.UtilsBase.GetDBVersion(connection.ServerVersion), schema, false, 1, 1, false, false, -1, false, string.Empty);
            string status = string.Empty, detail = string.Empty;
            bool cyclic = false, databaseError = false;
            string text = metaData.GetObjectMetaData(connection, name, schema, true, !showSchema, showSchema, ref status, ref detail, ref cyclic, ref databaseError,
                Oracle.Tools.Shared.DescribeCommand.DescribeOutput.Text).GetResult();
            // A cyclic synonym replaces the text with the localized message. It and a database
            // error both mark the command as an error.
            if (cyclic)
            {
                text = string.Format(ZalraNia.Localization.LocalizedResources.CyclicSynonym, name);
            }
            if (cyclic || databaseError)
            {
                iSQLCommand.Type = ZalraNia.Services.ScriptExecutionService.Contracts.ScriptExecutionMessageType.Error;
            }
            sQLPLUSSession.WriteToOutputWindow(iSQLCommand, text, false, false, false);
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }
}

namespace Oracle.VsDevTools.ManagedSqlPlus.Commands
{
    /// <summary>I[NPUT] [text]: adds lines after the SQL buffer; a last line ending with ; runs the buffer.</summary>
    internal class OracleSQLPlusInputCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            // No text after INPUT adds nothing and leaves the buffer as is.
            string[] lines = OracleSQLPlusHelper.SplitTextOnNewLine(OracleSQLPlusCommandText.Arguments(iSQLCommand).Trim(), true, true);
            if (lines.Length == 0)
            {
                return new OracleSQLPlusResultContainer(iSQLCommand);
            }
            OracleSQLPlusSQLCommand last = sQLPLUSSession.LastSqlCommand;
            // Only the last line decides the run. All trailing semicolons of the joined text are
            // then removed, and lines are always joined with "\n".
            bool run = lines[lines.Length - 1].TrimEnd().EndsWith(";");
            string added = string.Join("\n", lines.Select(l => l.TrimEnd())).TrimEnd(';');
            string buffer = last == null ? added : last.ModifiedSQL.TrimEnd() + "\n" + added;
            // With no buffer a new SQL command is made. Otherwise the new one is built from the
            // last one.
            var command = last != null ? new OracleSQLPlusSQLCommand(last) : new OracleSQLPlusSQLCommand(buffer) { StmtType = OracleSQLPlusStmtType.G_C_SQL };
            command.ModifiedSQL = buffer;
            command.DisplaySQL = buffer;
            if (run)
            {
                sQLPLUSSession.RunCommand(command);
            }
            else
            {
                sQLPLUSSession.SetSqlBuffer(command);
            }
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }

    /// <summary>XQUERY expression: runs the XQuery expression through XMLTABLE and shows its result sequence.</summary>
    internal class OracleSQLPlusXQueryCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            string expression = OracleSQLPlusCommandText.Arguments(iSQLCommand).TrimEnd().TrimEnd('/').TrimEnd();
            // Single quotes are doubled so the expression stays one SQL literal: 'a' becomes
            // ''a''. A trailing "/" is stripped first.
            var query = new OracleSQLPlusSQLCommand(OracleSQLPlusStmtType.G_C_SQL, OracleSQLPlusStmtSubType.G_S_SELECT, OracleSQLPlusStmtResultType.G_R_QUERY, true)
            {
                ModifiedSQL = "SELECT COLUMN_VALUE \"Result Sequence\" FROM XMLTABLE('" + expression.Replace("'", "''") + "')",
                LinkQueryInfo = iSQLCommand.LinkQueryInfo
            };
            OracleSQLPlusIResultContainer result = new OracleSQLPlusStatementExecutor(query, sQLPLUSSession).Execute();
            // A payload that is not a reader sends nothing.
            if (result.Payload is System.Data.Common.DbDataReader reader)
            {
                sQLPLUSSession.SendQueryResult(iSQLCommand, reader);
            }
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }
    }

    /// <summary>PASSW[ORD] [user]: asks for the old and the new password and changes it.</summary>
    internal class OracleSQLPlusPasswordCommand : OracleSQLPlusISQLPlusCommand
    {
        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sQLPLUSSession)
        {
            string user = OracleSQLPlusCommandText.Arguments(iSQLCommand).TrimEnd(';');
            if (string.IsNullOrEmpty(user))
            {
                user = sQLPLUSSession.GetCurrentSchema();
            }
            // Every prompt asks for a password, under the same variable name.
            string Ask(string prompt)
            {
                var eventArgs = new OracleSQLPlusVariableUserInputEventArg { Command = iSQLCommand };
                eventArgs.InputVariable.Name = OracleSQLPlusConstants.PWORD_VARIABLE_NAME;
                eventArgs.InputVariable.PromptText = prompt;
                eventArgs.InputVariable.IsPassword = true;
                return sQLPLUSSession.UIService.DoOperation<string, OracleSQLPlusVariableUserInputEventArg>(OracleSQLPlusOperationNames.GetPassword, eventArgs, true);
            }
            string oldPassword = Ask("Old password: ");
            string newPassword = Ask("New password: ");
            // A retyped password that differs stops before any SQL runs.
            if (newPassword != Ask("Retype new password: "))
            {
                throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, "ERROR:\nORA-28008: invalid old password\n\nPassword unchanged");
            }
            using (System.Data.Common.DbCommand alter = sQLPLUSSession.UilConn.CreateCommand())
            {
                // The user must be a quoted name without NUL or a plain word of letters, digits,
                // _, $ and #. The passwords go inside double quotes, so they may hold neither "
                // nor NUL.
                if (!Regex.IsMatch(user, @"^(""[^""\0]+""|[\w$#]+)$") || !IsQuotable(newPassword) || !IsQuotable(oldPassword))
                {
                    throw new OracleSQLPlusException(OracleSQLPlusErrorCode.UNKNOWN_COMMAND_IGNORED, "ERROR:\nInvalid user name or password\n\nPassword unchanged");
                }
                alter.CommandText = string.Format("ALTER USER {0} IDENTIFIED BY \"{1}\" REPLACE \"{2}\"", user, newPassword, oldPassword);
                alter.ExecuteNonQuery();
            }
            sQLPLUSSession.WriteToOutputWindow(iSQLCommand, "Password changed", false, false, false);
            return new OracleSQLPlusResultContainer(iSQLCommand);
        }

        private static bool IsQuotable(string text)
        {
            // null is rejected, as is any text with a double quote or NUL.
            return text != null && text.IndexOf('"') < 0 && text.IndexOf('\0') < 0;
        }
    }
}
