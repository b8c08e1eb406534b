/*
 * Handles the CONNECT command. It parses the text into a proxy user, user name, password, connect
 * identifier, role and edition, chooses a connection mode, prompts for whatever is missing, and
 * opens a new session connection from a provider connection string. Execute drives the flow: it
 * commits and closes the current connection first, then fills a reusable DbConnectionStringBuilder
 * through SetConnectionProperty and passes the resulting string to InitializeConnection. Parse and
 * GetConnectNamingMethod are static, and PromptUserForParameters also uses them to re-read the
 * command combined with the user's answers.
 */
using System;

using System.Data.Common;
using System.Text.RegularExpressions;
using ZalraNia;
using Oracle.VsTools.DbSqlCore;
using ZalraNia.Contract;
using ZalraNia.Services.DataExplorer.Contracts;
using Newtonsoft.Json;
using Oracle.Management.Omo;

namespace Oracle.VsDevTools.ManagedSqlPlus.Commands
{
    internal class OracleSQLPlusConnectCommand : OracleSQLPlusISQLPlusCommand
    {

        internal static string Keyword
        {
            get
            {
                return "CONN[ECT]";
            }
        }

        /// <summary>
        /// Returns the lazily built, cached keyword pattern.
        /// </summary>
        internal override string GetKeywordRegex()
        {
            return KeywordRegex;
        }

        /// <summary>
        /// Generated from Keyword on first read and cached in m_KeywordRegex.
        /// </summary>
        private static string KeywordRegex
        {
            get
            {
                if (String.IsNullOrEmpty(m_KeywordRegex) == true)
                {
                    m_KeywordRegex = OracleSQLPlusHelper.GenerateShortCutRegex(Keyword);
                }
                return m_KeywordRegex;
            }
            set
            {
                m_KeywordRegex = value;
            }
        }

        private static string m_KeywordRegex;
        /// <summary>
        /// The static initializer reads KeywordRegex, so the pattern starts with the keyword. Its
        /// named groups are: an optional proxyUser ended by "[" (the user name may then be closed
        /// by "]"), userName, password after "/" but only when userName matched,
        /// connectionIdentifier after "@", role after "as", and an optional edition= clause that
        /// can carry its own "@" identifier. The command must end at ";" or at the end of the text.
        /// </summary>
        static string CONNECT_COMMAND_REGEX = KeywordRegex + @"[\s]*
( (?<proxyUser>(('[^-/@\]]+')|(""[^-/@\]]+"")|([^\s-/@\]]+)[^\s-/]+))\[)?[\s]*
((?<userName>(('[^-/@\]]+')|(""[^-/@\]]+"")|([^\s-/@\]]+)))[\s]*\]?)?
[\s]*(/[\s]*
(?(userName)(?<password>(('[^']*')|(""[^""]*"")|([^\s@""']*)))))?[\s]*
(@[\s-]*(?<connectionIdentifier>(('.*')|("".*"")|([^\s]+))))?
([\s]*as(?<invalidrole>([^\s]+)))?
([\s]*as[\s]+(?<role>([^\s@]+)))?
(([\s]*edition[\s]*=[\s]*(?<edition>((('[^-/@\]]+')|(""[^-/@\]]+"")|([^\s-/@\]]+)[^\s-@/]+)))(@[\s-]*(?<connectionIdentifier>(('.*')|("".* "")|([^\s]+))))?))? 
([\s]*((;)|($)))";

        /// <summary>
        /// Static initializers run in textual order, so this must stay below CONNECT_COMMAND_REGEX;
        /// otherwise that field would still be null here.
        /// </summary>
        static Regex m_regex = new Regex(CONNECT_COMMAND_REGEX, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);

        /// <summary>
        /// Created from the session's provider on the first Execute and cleared on later runs, so
        /// one builder serves every CONNECT run by this command object.
        /// </summary>
        private DbConnectionStringBuilder m_connectionStringBuilder;

        public override OracleSQLPlusIResultContainer Execute(OracleSQLPlusISQLCommand iSQLCommand, OracleSQLPlusSession sqlplusSession)
        {
            string sMethod = "OracleSQLPlusConnectCommand.Execute";
            sqlplusSession.TracingService.LogInformationEntry("Processing connect command - Start", sMethod);

            String userName = String.Empty;
            String pword = String.Empty;
            String connectionIdentifier = String.Empty;
            String role = String.Empty;
            OracleConnectCommandMode namingOption;
            // Item1 to Item6 are proxy user, user name, password, connect identifier, role and
            // naming mode. The edition is the eleventh element, reached below as Rest.Item4.
            var parsedConnectCommand = OracleSQLPlusConnectCommand.Parse(OracleSQLPlusHelper.RemoveContinuationChar(iSQLCommand.ModifiedSQL));
            userName = parsedConnectCommand.Item2;
            pword = parsedConnectCommand.Item3;
            connectionIdentifier = parsedConnectCommand.Item4;
            role = parsedConnectCommand.Item5;
            namingOption = parsedConnectCommand.Item6;

            // Have to always commit any changes - else connect closes pending transactions in some cases (e.g. Drop in SQL Server)
            sqlplusSession.CommitChanges();
            // Have to close any existing connection as we do not want to connect account to become
            //   last connection account, also saves having to re-derive username & instance for comparison 
            sqlplusSession.TracingService.LogInformationEntry("Close any existing connection", sMethod);
            sqlplusSession.CloseConnection();
            sqlplusSession.TracingService.LogInformationEntry("Closed any existing connection", sMethod);

            // On later runs the builder is cleared, so no key set by a previous CONNECT carries
            // over.
            if (this.m_connectionStringBuilder == null)
            {
                this.m_connectionStringBuilder = sqlplusSession.Provider.CreateDbProviderConnectionStringBuilder(null);
            }
            else
            {
                this.m_connectionStringBuilder.Clear();
            }
                       
            // Every mode except SLASH goes through the prompt step. For None, the mode is then
            // taken from the prompt result.
            if (namingOption == OracleConnectCommandMode.LogOn || 
                namingOption == OracleConnectCommandMode.Proxy ||
                namingOption == OracleConnectCommandMode.None)
            {
                var promptforParameters = this.PromptUserForParameters(sqlplusSession, userName, pword, connectionIdentifier, role, iSQLCommand);
                userName = promptforParameters.Item1;
                pword = promptforParameters.Item2;
                connectionIdentifier = promptforParameters.Item3;
                role = promptforParameters.Item4;
                if (namingOption == OracleConnectCommandMode.None)
                {
                    namingOption = promptforParameters.Item5;
                }
            }
            else if (namingOption == OracleConnectCommandMode.SLASH)
            {
                // A lone slash is sent as the user id, and no PASSWORD key is set.
                userName = "/";
            } 

            // In proxy mode the password goes to Proxy Password rather than PASSWORD, and only
            // when a proxy user was parsed.
            if (namingOption == OracleConnectCommandMode.Proxy)
            {
                if (!String.IsNullOrEmpty(parsedConnectCommand.Item1))
                {
                    sqlplusSession.TracingService.LogInformationEntry("Setting proxy userid for connection", sMethod);
                    this.SetConnectionProperty("Proxy User Id", parsedConnectCommand.Item1);
                    sqlplusSession.TracingService.LogInformationEntry("Setting proxy credentials for connection", sMethod);
                    this.SetConnectionProperty("Proxy Password", pword);
                }
            }

            sqlplusSession.TracingService.LogInformationEntry("Setting user for connection", sMethod);
            this.SetConnectionProperty("USER ID", userName);

            // Only LogOn mode sets PASSWORD.
            if (namingOption == OracleConnectCommandMode.LogOn)
            {
                sqlplusSession.TracingService.LogInformationEntry("Setting credentials for connection", sMethod);
                this.SetConnectionProperty("PASSWORD", pword);
            }

            // Without an @ identifier, the session's SET_INSTANCE value is used if it is set;
            // otherwise DATA SOURCE is set to the empty string.
            if (String.IsNullOrEmpty(connectionIdentifier))
            {
                if (String.IsNullOrEmpty(sqlplusSession.SET_INSTANCE.Instance) == false)
                {
                    connectionIdentifier = sqlplusSession.SET_INSTANCE.Instance;
                }
            }
            sqlplusSession.TracingService.LogInformationEntry("Setting data source for connection", sMethod);
            this.SetConnectionProperty("DATA SOURCE", connectionIdentifier);

            sqlplusSession.TracingService.LogInformationEntry("Setting dba privilege for connection", sMethod);
            this.SetConnectionProperty("DBA PRIVILEGE", role);

            // Pooling and metadata pooling are both switched off; false.ToString() gives "False".
            sqlplusSession.TracingService.LogInformationEntry("Setting Pooling to false", sMethod);
            this.SetConnectionProperty("POOLING", false.ToString());

            sqlplusSession.TracingService.LogInformationEntry("Setting MetaData Pooling to false", sMethod);
            this.SetConnectionProperty("METADATA POOLING", false.ToString());

            // The config and wallet locations come from ServerConfig, and Rest.Item4 passes the
            // parsed edition.
            sqlplusSession.InitializeConnection(this.GetConnectionString(sqlplusSession), 
                                                ServerConfig.Instance.Connection.ConfigFilesLocation,
                                                ServerConfig.Instance.Connection.WalletFileLocation,
                                                iSQLCommand,
                                                parsedConnectCommand.Rest.Item4);
            sqlplusSession.TracingService.LogInformationEntry("Processing connect command - Done", sMethod);
            // The connection itself is the effect; the returned container carries no rows.
            return new OracleSQLPlusResultContainer();
        }

        /// <summary>
        /// Returns the builder's ConnectionString, which includes the password when one was set, or
        /// empty before the first Execute.
        /// </summary>
        private string GetConnectionString(OracleSQLPlusSession sqlplusSession)
        {
            if (this.m_connectionStringBuilder != null)
            {
                return this.m_connectionStringBuilder.ConnectionString;
            }
            return String.Empty;
        }

        /// <summary>
        /// Builds a copy from the same string through the provider and replaces any PASSWORD and
        /// Proxy Password values with asterisks, leaving the builder used for connecting unchanged.
        /// </summary>
        private string GetConnectionStringForDisplay(OracleSQLPlusSession sqlplusSession)
        {
            if (this.m_connectionStringBuilder != null)
            {
                DbConnectionStringBuilder dupconnectionStringBuilder = sqlplusSession.Provider.CreateDbProviderConnectionStringBuilder(this.m_connectionStringBuilder.ConnectionString);
                if (dupconnectionStringBuilder.ContainsKey("PASSWORD"))
                {
                    dupconnectionStringBuilder["PASSWORD"] = "**********";
                }
                if(dupconnectionStringBuilder.ContainsKey("Proxy Password"))
                {
                    dupconnectionStringBuilder["Proxy Password"] = "**********";
                }
                return dupconnectionStringBuilder.ConnectionString;
            }
            return String.Empty;
        }

        /// <summary>
        /// Precedence: a proxy user gives Proxy; otherwise a user name gives LogOn; otherwise a
        /// slash anywhere in commandText gives SLASH; otherwise the mode is None. For example,
        /// "CONNECT /" has no user name and gives SLASH.
        /// </summary>
        private static OracleConnectCommandMode GetConnectNamingMethod(string proxyUser, string userName, string commandText)
        {
            userName = userName.Trim();
            OracleConnectCommandMode namingMethod = OracleConnectCommandMode.None;

            if (!String.IsNullOrEmpty(proxyUser))
            {
                namingMethod = OracleConnectCommandMode.Proxy;
            }
            else if (!String.IsNullOrEmpty(userName))
            {
                namingMethod = OracleConnectCommandMode.LogOn;
            }
            else if (String.IsNullOrEmpty(proxyUser) && String.IsNullOrEmpty(userName) && commandText.Contains("/"))
            {
                namingMethod = OracleConnectCommandMode.SLASH;
            }
            return namingMethod;
        }

        /// <summary>
        /// Returns eleven values and throws CONNECT_COMMAND_SYNTAX_ERROR when the pattern does not
        /// match. The positions come from the userName and password groups as offsets into
        /// commandText; a group that did not take part reports index 0 and length 0.
        /// </summary>
        private static (string ProxyUser, string UserName, string Password, string ConnectionIdentifier, string Role, OracleConnectCommandMode NamingMethod, int StartPos, int UserNameEndPos, int PasswordStartPos, int PasswordEndPos, string Edition) Parse(string commandText)
        {
            string sProxyUser = string.Empty; 
            string sUserName = string.Empty;
            string sPwd = string.Empty;
            string sConnectionIdentifier = string.Empty;
            string sRole = string.Empty;
            string sEdition = string.Empty;
            int iStartPos = -1, iUserNameEndPos = -1, iPwordStartPos = -1, iPwordEndPos = -1;

            Match connect_cmd_matches = m_regex.Match(commandText);
            if (connect_cmd_matches != null && connect_cmd_matches.Success == true)
            {
                sProxyUser = connect_cmd_matches.Groups["proxyUser"].Value ?? string.Empty;
                sUserName = connect_cmd_matches.Groups["userName"].Value ?? string.Empty;
                iStartPos = connect_cmd_matches.Groups["userName"].Index;
                iUserNameEndPos = iStartPos + connect_cmd_matches.Groups["userName"].Length;

                sPwd = connect_cmd_matches.Groups["password"].Value ?? string.Empty;
                iPwordStartPos = connect_cmd_matches.Groups["password"].Index;
                iPwordEndPos = iPwordStartPos + connect_cmd_matches.Groups["password"].Length;

                sConnectionIdentifier = connect_cmd_matches.Groups["connectionIdentifier"].Value ?? string.Empty;

                sRole = connect_cmd_matches.Groups["role"].Value ?? string.Empty;
                sEdition = connect_cmd_matches.Groups["edition"].Value ?? string.Empty;

            }
            else
            {
                throw OracleSQLPlusExceptionFactory.GetException(OracleSQLPlusErrorCode.CONNECT_COMMAND_SYNTAX_ERROR);
            }

            OracleConnectCommandMode namingMethod = GetConnectNamingMethod(sProxyUser, sUserName, commandText);

            return (sProxyUser, sUserName, sPwd, sConnectionIdentifier, sRole, namingMethod, iStartPos, iUserNameEndPos, iPwordStartPos, iPwordEndPos, sEdition);
        }

        /// <summary>
        /// Prompts only for what is missing, and after each answer parses the command text combined
        /// with that answer again to pick up extra parts. A missing user name triggers a mandatory
        /// prompt, and the command plus a space plus the answer is parsed, so an answer that
        /// contains a slash, an @ identifier or a role also supplies those. A still-empty password
        /// triggers a masked prompt, after which the user name, a slash and the command text are
        /// parsed together for the identifier and role.
        /// </summary>
        private Tuple <String, String, String, String, OracleConnectCommandMode> PromptUserForParameters(OracleSQLPlusSession session, String userName, String pword
            , String connectionIdentifier, String role, OracleSQLPlusISQLCommand iSQLCommand)
        {
            String sqlText = iSQLCommand.ModifiedSQL;
            OracleConnectCommandMode namingMethod = OracleConnectCommandMode.None;
            if (String.IsNullOrEmpty(userName))
            {
                OracleSQLPlusVariableUserInputEventArg eventArgs = new OracleSQLPlusVariableUserInputEventArg();
                eventArgs.Command = iSQLCommand;
                eventArgs.InputVariable = new ZalraNia.Services.DataExplorer.Contracts.InputVariable();
                eventArgs.InputVariable.PromptText = OracleSQLPlusConstants.USER_NAME_PROMPT;
                eventArgs.InputVariable.Name = OracleSQLPlusConstants.USERNAME_VARIABLE_NAME;
                eventArgs.InputVariable.PLSQLDataType = Oracle.Management.Omo.PLSQLType.OTHER;
                eventArgs.InputVariable.DataType = "CHAR";
                eventArgs.InputVariable.Mandatory = true; 

                userName = session.UIService.DoOperation<String, OracleSQLPlusVariableUserInputEventArg>(OracleSQLPlusOperationNames.PromptForUserInput, eventArgs, true);
                var parsedConnect = OracleSQLPlusConnectCommand.Parse(sqlText + OracleSQLPlusConstants.SPACE + userName);

                if (!String.IsNullOrEmpty(parsedConnect.Item2))
                {
                    userName = parsedConnect.Item2;
                }
                else
                {
                    userName = sqlText;
                }

                pword = parsedConnect.Item3;
                if (!String.IsNullOrEmpty(parsedConnect.Item4))
                {
                    connectionIdentifier = parsedConnect.Item4;
                }
                if (!String.IsNullOrEmpty(parsedConnect.Item5))
                {
                    role = parsedConnect.Item5;
                }
            }
            if (String.IsNullOrEmpty(pword) == true)
            {
                OracleSQLPlusVariableUserInputEventArg eventArgs = new OracleSQLPlusVariableUserInputEventArg();
                eventArgs.Command = iSQLCommand;
                eventArgs.InputVariable = new ZalraNia.Services.DataExplorer.Contracts.InputVariable();
                eventArgs.InputVariable.PromptText = OracleSQLPlusConstants.PASSWORD_PROMPT;
                eventArgs.InputVariable.Name = OracleSQLPlusConstants.PWORD_VARIABLE_NAME;
                eventArgs.InputVariable.PLSQLDataType = Oracle.Management.Omo.PLSQLType.OTHER;
                eventArgs.InputVariable.DataType = "CHAR";
                eventArgs.InputVariable.IsPassword = true;
                eventArgs.InputVariable.Mandatory = true;

                pword = session.UIService.DoOperation<String, OracleSQLPlusVariableUserInputEventArg>(OracleSQLPlusOperationNames.GetPassword, eventArgs, true);
                var parsedConnect = OracleSQLPlusConnectCommand.Parse(userName + "/" + sqlText);

                if (!String.IsNullOrEmpty(parsedConnect.Item4))
                {
                    connectionIdentifier = parsedConnect.Item4;
                }
                if (!String.IsNullOrEmpty(parsedConnect.Item5))
                {
                    role = parsedConnect.Item5;
                }
            }
            // Prefixing "/" guarantees that the slash test passes, so an empty user name here
            // yields SLASH and a non-empty one yields LogOn.
            namingMethod = GetConnectNamingMethod(String.Empty, userName, "/" + sqlText);
            return new Tuple<String, String, String, String, OracleConnectCommandMode>(userName, pword, connectionIdentifier, role, namingMethod);
        }

        /// <summary>
        /// Does nothing while the builder is null; Execute creates the builder before its first
        /// call here.
        /// </summary>
        private void SetConnectionProperty(string propertyName, string propertyValue)
        {
            if (this.m_connectionStringBuilder != null)
            {
                this.m_connectionStringBuilder[propertyName] = propertyValue;
            }
        }

    }
}
