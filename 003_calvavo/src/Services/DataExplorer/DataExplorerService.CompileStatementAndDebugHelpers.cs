/*
 * Compiles PL/SQL objects with ALTER ... COMPILE statements, builds the column, key and
 * WHERE-clause pieces used when generating statements for a table or view, and signals a waiting
 * debug session. Compilation gets or opens the connection for the request's URI, builds the
 * statement in GetCompileCommand, runs it, and turns any server warning text into diagnostics and
 * a response sent through the request context. GetWhereClause calls GetPrimaryKeyColumns and
 * matches its names against the columns from GetTableColumns, so both must quote identifiers the
 * same way. The compile statement, the column fetch and the primary-key query are each wrapped in
 * ExplorerConnSemaphore, waited on before and released in a finally block.
 */
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Localization;
using ZalraNia.ManagedSqlPlus;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.DataExplorer;
using ZalraNia.Services.LanguageService;
using ZalraNia.Services.LanguageService.Contracts;
using ZalraNia.Utilities;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.DataModel;
using Oracle.Tools.Shared.DataTypes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DataColumnMapping = Oracle.Tools.Shared.DataModel.DataColumnMapping;

namespace ZalraNia.Services.DataExplorer
{
    internal partial class DataExplorerService : IHostedService, IOracleDbProviderNotify
    {
        #region Helper Functions

        ///<summary>
        ///Compiles an Object
        ///</summary>
        private async Task<DataExplorerGenerateStatementResponse> CompileObjectRequestProcessorContinue(IContext<CompileCodeObjectResponse> context, CompileCodeObjectRequestParams requestParams)
        {
            // Results and errors go back through the context rather than the return value, which
            // is always null. A lost connection, or a connection that never reached the Open
            // state, ends in a thrown DataExplorerException instead of a sent error.
            Logger.Log("Compile object request processing continue - Start");
            DbConnection dbConnection = null;
            DbProvider dbProvider = null;
            // Starts as true so that a null or closed connection, which raises no exception, still
            // falls through to the throw after the try block.
            bool connectionLost = true;
            string queryText = string.Empty;
            try
            {
                dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODP);
                try
                {
                    // A failure here is only logged; dbConnection stays null and connectionLost
                    // stays true, so the method ends in the not-connected exception.
                    dbConnection = await LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>().GetOrOpenConnectionAsync(requestParams.ConnectionUri, "Default");
                }
                catch (Exception ex)
                {
                    Logger.Log("Compile object request processing continue - Failed to get or open connection");
                    Logger.Log(ex);
                }

                if (dbConnection != null && dbConnection.State == ConnectionState.Open)
                {
                    // Reset the connectionLost flag
                    connectionLost = false;
                    // Fetch basic properties of the object - to be used to decide where to fetch the source for this object
                    string modifiedDateTime = null;
                    // Registers this service for the connection's informational messages before
                    // the compile runs, so server messages raised by the compile can reach it.
                    dbProvider.SetDbProviderConnectionInfoMessageHandler(dbConnection, this);
                    // The database version is passed so the statement uses only compiler options
                    // that version supports.
                    queryText = GetCompileCommand(requestParams.Debug, requestParams.ObjectType, requestParams.Parameters, requestParams.SchemaName, requestParams.ObjectName, dbConnection.DBVersion());
                    using (var command = dbConnection.CreateCommand())
                    {
                        command.CommandType = System.Data.CommandType.Text;
                        command.CommandText = queryText;
                        ConnectionAdapter connAdapter = new ConnectionAdapter(dbProvider);
                        // Cleared before executing so the check after the compile sees only text
                        // from this compile.
                        WarningMessge = string.Empty;
                        try
                        {
                            // The semaphore is held across both the compile and the follow-up
                            // property query, so no other explorer call can use the connection
                            // between them.
                            await ExplorerConnSemaphore.WaitAsync();
                            _ = await connAdapter.ExecuteNonQueryAdapterAsync(command, QueryCancelTokenSrc.Token);
                            // The object's modification time is read after compiling so the
                            // response carries the time set by this compile; it stays null when
                            // the database returns none.
                            DBObjectBasicProps objBasicProps = DBObjectBasicProps.GetBasicPropertiesFromDB(requestParams.ObjectType, requestParams.ObjectName, requestParams.SchemaName, dbConnection, dbProvider);
                            if (objBasicProps.modifiedDateTime != null)
                            {
                                modifiedDateTime = objBasicProps.modifiedDateTime.ToString();
                            }
                        }
                        finally
                        {
                            ExplorerConnSemaphore.Release();
                        }
                    }
                    // Compile was successful 
                    // Check if any warning messages are present
                    // If present, fetch session errors and generate code and publish diagnostics
                    if (!string.IsNullOrWhiteSpace(WarningMessge))
                    {
                        // Fetch session errors for updated object
                        var objectType = Oracle.Tools.Shared.DataModel.CommonMethods.GetSchemaObjectTypeFromDDEXType(requestParams.ObjectType);
                        // Item1 is the error text shown to the user and Item2 the matching
                        // diagnostics; an empty Item1 means no errors were found for this object.
                        Tuple<string, List<Diagnostic>> warnings = ZalraNia.Utilities.Utils.FetchSourceTypeErrorText(dbConnection, dbProvider, requestParams.ObjectName, objectType, requestParams.SchemaName);
                        // OpenObject is set only when there is error text, which tells the client
                        // to open the object.
                        CompileCodeObjectResponse response = new CompileCodeObjectResponse(queryText, warnings.Item1, ZalraNia.Services.ScriptExecutionService.Contracts.ScriptExecutionMessageType.Warning, modifiedDateTime)
                        {
                            OpenObject = !string.IsNullOrEmpty(warnings.Item1)
                        };
                        if (requestParams.FileUri != null)
                        {  // Map the file uri to the code actions
                            // When the object has no error text, the map entry is replaced with an
                            // empty list, so earlier diagnostics for this file do not linger.
                            ObjectDiagnosticsMap[requestParams.FileUri] = response.OpenObject ? warnings.Item2 : new List<Diagnostic>();
                        }
                        // If object type is Package, then fetch errors for Body object as well
                        if (OracleDDEXObjectTypes.PACKAGE.Equals(requestParams.ObjectType))
                        {
                            // A package specification compiles without its body, so the body's
                            // errors are fetched separately under the PACKAGE BODY type and
                            // appended to the same response.
                            objectType = Oracle.Tools.Shared.DataModel.CommonMethods.GetSchemaObjectTypeFromDDEXType(OracleDDEXObjectTypes.PACKAGEBODY);
                            warnings = ZalraNia.Utilities.Utils.FetchSourceTypeErrorText(dbConnection, dbProvider, requestParams.ObjectName, objectType, requestParams.SchemaName);
                            if (!string.IsNullOrEmpty(warnings.Item1))
                            {
                                // Body error text is appended directly after the specification's
                                // text, in that order.
                                response.ResultDetails += warnings.Item1;
                                response.OpenObjectBody = true;
                                if (requestParams.BodyFileUri != null)
                                {  // Map the file uri to the code actions
                                    ObjectDiagnosticsMap[requestParams.BodyFileUri] = warnings.Item2;
                                }
                            }
                            else if (requestParams.BodyFileUri != null)
                            {  // Means no errors - clear diagnostics 
                                // With no body errors, an empty list is published so the body
                                // file's old markers are cleared.
                                LanguageServiceInstance.PublishDiagnostics(requestParams.BodyFileUri, new List<Diagnostic>());
                            }
                        }
                        await context.SendResultAsync(response);
                    }
                    else
                    {
                        // Both format arguments are zero, so the success text carries no counts.
                        string result = string.Format(LocalizedResources.SaveToDBSuccessMsg, 0, 0); // Generic message
                        // Compile was successful - Clear diagnostic map for recompiled source
                        if (requestParams.FileUri != null)
                        {
                            // Publishing an empty list clears markers left from an earlier failed
                            // compile of this file.
                            LanguageServiceInstance.PublishDiagnostics(requestParams.FileUri, new List<Diagnostic>());
                        }
                        // Compile body if it was included - clear diagnostics for body as well
                        if (requestParams.BodyFileUri != null)
                        {
                            LanguageServiceInstance.PublishDiagnostics(requestParams.BodyFileUri, new List<Diagnostic>());
                        }
                        await context.SendResultAsync(new CompileCodeObjectResponse(queryText, result, ZalraNia.Services.ScriptExecutionService.Contracts.ScriptExecutionMessageType.Message, modifiedDateTime));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure after the connection was obtained lands here, including errors the
                // database returns for the compile statement.
                Logger.Log("Compile object request processing continue - Failed");
                Logger.Log(ex);
                // Check if connection is lost
                connectionLost = ZalraNia.Utilities.Utils.IsConnectionLost(dbConnection, dbProvider, ex);
                if (!connectionLost)
                {
                    // Example: a statement "ALTER ... COMPILE \n" and message "X" give "ALTER ...
                    // COMPILE; X", so the client sees the statement that failed.
                    string error = queryText.TrimEnd() + "; " + ex.Message;
                    await context.SendExceptionAsync(new Exception(error));
                }
            }

            if (connectionLost)
            {
                throw new DataExplorerException(DataExplorerExceptionCodes.Error_NotConnectedToOracle, LocalizedResources.CouldnotFindConnection);
            }

            Logger.Log("Compile object request processing continue - Done");
            return null;
        }

        /// <summary>
        /// Build Compile command
        /// </summary>
        /// <param name="ObjectType">Object type of the object to compile</param>
        /// <param name="Parameters">Compiler flags for the object</param>
        /// <param name="SchemaName">Schema name of the object</param>
        /// <param name="ObjectName">Name of the object</param>
        /// <returns></returns>
        private string GetCompileCommand(bool Debug, OracleDDEXObjectTypes ObjectType, CompileFlags Parameters, string SchemaName, string ObjectName, DatabaseVersion dbVersion)
        {
            // OwnerType becomes the object-type keyword after ALTER. It is replaced below for
            // package bodies, which are altered through their package.
            string OwnerType = Oracle.Tools.Shared.DataModel.CommonMethods.GetSchemaObjectTypeFromDDEXType(ObjectType);
            var parameterClauses = new StringBuilder();
            var compileCommand = new StringBuilder();
            string bodyStatement = string.Empty;
            if (Debug)
            {
                // Before 11gR2 the DEBUG keyword goes into the COMPILE clause. From 11gR2 on,
                // debugging is asked for through optimize level 1, and only when the caller gave
                // no flags.
                if (dbVersion < DatabaseVersion.V11gR2)  // Old releases don't have plsql optimization flag
                    bodyStatement = "DEBUG ";
                else if (Parameters == null)
                    parameterClauses.AppendLine(getParameterClause("PLSQL_OPTIMIZE_LEVEL", "1"));
            }
            else
            {
                // Without debugging, older versions get PLSQL_DEBUG = FALSE even when flags are
                // given. Newer versions get optimize level 2 only when no flags are given, because
                // given flags set their own level below.
                if (dbVersion < DatabaseVersion.V11gR2)
                {
                    parameterClauses.AppendLine(getParameterClause("PLSQL_DEBUG", "FALSE"));
                }
                else if (Parameters == null)
                    parameterClauses.AppendLine(getParameterClause("PLSQL_OPTIMIZE_LEVEL", "2"));
            }
            if (Parameters != null)
            {
                // A negative OptimizeLevel means the level is not set, and no clause is written
                // for it.
                if (Parameters.OptimizeLevel >= 0)
                    parameterClauses.AppendLine(getParameterClause("PLSQL_OPTIMIZE_LEVEL", Parameters.OptimizeLevel.ToString()));

                if (!string.IsNullOrEmpty(Parameters.PlscopeIdentifiers))
                {
                    String identifiers = Parameters.PlscopeIdentifiers;
                    // Below 12cR2 only ALL and NONE are accepted as identifier settings; any other
                    // value is sent as NONE, and PlscopeStatements is not sent at all.
                    if (dbVersion < DatabaseVersion.V12cR2)
                    {
                        if (identifiers.Equals("ALL") || identifiers.Equals("NONE"))
                        {
                            parameterClauses.AppendLine(getParameterClause("PLSCOPE_SETTINGS", addColon("IDENTIFIERS", Parameters.PlscopeIdentifiers), true));
                        }
                        else
                        {
                            parameterClauses.AppendLine(getParameterClause("PLSCOPE_SETTINGS", addColon("IDENTIFIERS", "NONE"), true));
                        }
                    }
                    else
                    {
                        // Both parts share one quoted value, e.g. identifiers A and statements B
                        // give " PLSCOPE_SETTINGS = 'IDENTIFIERS:A, STATEMENTS:B'".
                        string plscopeSetting = addColon("IDENTIFIERS", Parameters.PlscopeIdentifiers);
                        if (!String.IsNullOrEmpty(Parameters.PlscopeStatements))
                            plscopeSetting += ", " + addColon("STATEMENTS", Parameters.PlscopeStatements);
                        parameterClauses.AppendLine(getParameterClause("PLSCOPE_SETTINGS", plscopeSetting, true));
                    }
                }
                else if (!string.IsNullOrEmpty(Parameters.PlscopeStatements) && dbVersion > DatabaseVersion.V12c)
                {
                    // A statements-only setting is written only when the version is strictly
                    // greater than V12c.
                    parameterClauses.AppendLine(getParameterClause("PLSCOPE_SETTINGS", addColon("STATEMENTS", Parameters.PlscopeStatements), true));
                }

                List<string> warningssettings = new List<string>();
                if (!string.IsNullOrEmpty(Parameters.AllWarnings))
                {
                    // The flag value comes first and the category second, each quoted on its own:
                    // AllWarnings "X" gives 'X:ALL'.
                    warningssettings.Add(addColon(Parameters.AllWarnings, "ALL", true));
                }

                if (!String.IsNullOrEmpty(Parameters.InformationalWarnings))
                {
                    warningssettings.Add(addColon(Parameters.InformationalWarnings, "INFORMATIONAL", true));
                }
                if (!String.IsNullOrEmpty(Parameters.PerformanceWarnings))
                {
                    warningssettings.Add(addColon(Parameters.PerformanceWarnings, "PERFORMANCE", true));
                }
                if (!String.IsNullOrEmpty(Parameters.SevereWarnings))
                {
                    warningssettings.Add(addColon(Parameters.SevereWarnings, "SEVERE", true));
                }
                if (warningssettings.Count > 0)
                {
                    // The quoted entries are joined with commas into one clause, e.g. "
                    // PLSQL_WARNINGS = 'X:ALL','Y:SEVERE'"; with no warning flags the clause is
                    // left out.
                    string warnings = string.Join<string>(',', warningssettings);
                    parameterClauses.AppendLine(getParameterClause("PLSQL_WARNINGS", warnings));
                }
            }

            if (ObjectType == OracleDDEXObjectTypes.PACKAGE)
            {
                bodyStatement += "PACKAGE";
            }
            else if (ObjectType == OracleDDEXObjectTypes.PACKAGEBODY)
            {
                // A package body is compiled with ALTER PACKAGE ... COMPILE BODY. With the
                // pre-11gR2 debug prefix this becomes "COMPILE DEBUG BODY", and a package becomes
                // "COMPILE DEBUG PACKAGE".
                OwnerType = "PACKAGE";
                bodyStatement += "BODY";
            }

            // Schema and object names are always double-quoted, with embedded quotes doubled, so
            // their case is kept. Example: schema S and name a"b give ALTER <type> "S"."a""b"
            // COMPILE, followed by each parameter clause on its own line.
            compileCommand.AppendLine("ALTER " + OwnerType + " \"" + SchemaName?.Replace("\"", "\"\"") + "\".\"" + ObjectName?.Replace("\"", "\"\"") + "\" COMPILE " + bodyStatement);
            compileCommand.Append(parameterClauses);
            return compileCommand.ToString();
        }

        /// <summary>
        /// Builds one " NAME = value" clause, with a leading space, for the compile statement.
        /// </summary>
        private string getParameterClause(string parameterName, string value, bool addQuote = false)
        {
            // With addQuote, single quotes in the value are doubled and the whole value is
            // wrapped, so O'x becomes 'O''x'.
            value = addQuote ? "'" + value?.Replace("'", "''") + "'" : value;
            return " " + parameterName + " = " + value;
        }

        /// <summary>
        /// Joins name and value with a colon, e.g. ("IDENTIFIERS", "ALL") gives IDENTIFIERS:ALL, or
        /// 'IDENTIFIERS:ALL' when quoted.
        /// </summary>
        private string addColon(string name, string value, bool addQuote = false)
        {
            string result = name + ":" + value;
            if (addQuote) // dbms_warning compile option and plscope warning has different format ('ALL' vs ALL)
                return "'" + result.Replace("'", "''") + "'";
            return result;
        }
        #endregion

        #region Generate Statements Helper Functions

        #region Get Qualified Schema Object Name
        /// <summary>
        /// Returns the object name, prefixed with "owner." only when the schema differs from the
        /// connection's current user. Each part is quoted only when UtilsBase says it needs quotes.
        /// </summary>
        private string GetQualifiedObjectName(ConnectionServiceProvider connectionService, DataExplorerGenerateStatementParams generateParams)
        {
            string qualifiedObjectName = string.Empty;
            // The comparison is exact and case-sensitive, so a schema that matches the current
            // user only in a different case still gets the owner prefix.
            if (!connectionService.GetCurrentUser(generateParams.ConnectionUri).Equals(generateParams.SchemaName))
            {
                string tempOwner = generateParams.SchemaName;
                if (UtilsBase.IdentifierNeedsQuotes(tempOwner))
                {
                    tempOwner = UtilsBase.AddQuotes(tempOwner);
                }
                qualifiedObjectName = tempOwner + ".";
            }
            string tempName = generateParams.ObjectName;
            if (UtilsBase.IdentifierNeedsQuotes(tempName))
            {
                tempName = UtilsBase.AddQuotes(tempName);
            }
            qualifiedObjectName += tempName;
            return qualifiedObjectName;
        }
        #endregion Get Qualified Schema Object Name

        #region Get Table Columns
        /// <summary>
        /// Reads the column metadata of the named object through the data-model connection and
        /// returns one TableColumn per row, in the order the rows come back. When no result set is
        /// returned, the list is empty.
        /// </summary>
        private async Task<List<TableColumn>> GetTableColumns(ConnectionServiceProvider connectionService, DbConnection dbConnection, DataExplorerGenerateStatementParams generateParams)
        {
            Logger.Log("Get Table Columns - Start");
            var tableColumns = new List<TableColumn>();

            var objectName = generateParams.ObjectName;
            var schemaName = generateParams.SchemaName;

            // Get a hook into the database through ODP.Net for querying the table column information against
            DataModelConnection con = connectionService.GetDataModelConnection(generateParams.ConnectionUri);

            // The Owner and Name restrictions limit the metadata query to the one object named in
            // the request.
            List<OracleDDEXRestriction> restrictions = new List<OracleDDEXRestriction>();
            restrictions.Add(new OracleDDEXRestriction(OracleDDEXRestrictionType.Owner, generateParams.SchemaName));
            restrictions.Add(new OracleDDEXRestriction(OracleDDEXRestrictionType.Name, generateParams.ObjectName));

            // This will be overwritten with the extract results
            QueryResult dataColumns = null;

            OracleDDEXObjectTypes objectToFetch = OracleDDEXObjectTypes.TABLECOLUMN;
            if (generateParams.ObjectType == OracleDDEXObjectTypes.TABLE)
            {
                objectToFetch = OracleDDEXObjectTypes.TABLECOLUMN;
            }

            // Try to get the table columns
            try
            {
                await ExplorerConnSemaphore.WaitAsync();
                // The trailing out value is discarded; only the returned rows in dataColumns are
                // used.
                _ = con.GetObjects(objectToFetch, restrictions.ToArray(), "", true, out dataColumns, out int _);
            }
            finally
            {
                ExplorerConnSemaphore.Release();
            }


            // Was there column results?
            if (objectToFetch == OracleDDEXObjectTypes.TABLECOLUMN && dataColumns != null)
            {
                // Loop through the results

                foreach (DataRowView drv in dataColumns)
                {
                    // Column names are quoted the same way as primary-key names in
                    // GetPrimaryKeyColumns, so GetWhereClause can match the two by plain string
                    // equality.
                    DataRow dr = drv.Row;

                    // Get the column name
                    string columnName = dr.IsNull(DataColumnMapping.TableColumnCOLUMN_NAME) ? string.Empty : (string)dr[DataColumnMapping.TableColumnCOLUMN_NAME];
                    if (UtilsBase.IdentifierNeedsQuotes(columnName))
                    {
                        columnName = UtilsBase.AddQuotes(columnName);
                    }

                    // Get the column type
                    string columnType = dr.IsNull(DataColumnMapping.TableColumnDATA_TYPE) ? string.Empty : (string)dr[DataColumnMapping.TableColumnDATA_TYPE];

                    // Stays false when building the type fails, and the bare DATA_TYPE text read
                    // above is then kept as the column type.
                    bool isstringDatatype = false;

                    // Get a detailed column type string built-up, including length, precision, and scale parameters
                    try
                    {
                        // Create a data type and populate it
                        OracleDataType columnDataType = new OracleDataType(isVariableArrayRef: true, isUDT: true);
                        // The type modifier column is passed along with the type name so the data
                        // type object knows the full base type.
                        columnDataType.SetDataTypeAttributes(dr[DataColumnMapping.TableColumnDATA_TYPE], dr[DataColumnMapping.TableColumnDATA_TYPE_MOD]);
                        columnDataType.TypeSchema = dr.IsNull(DataColumnMapping.TableColumnDATA_TYPE_OWNER) ? string.Empty : (string)dr[DataColumnMapping.TableColumnDATA_TYPE_OWNER];

                        // Precision
                        string precision = dr.IsNull(DataColumnMapping.TableColumnDATA_PRECISION) ? string.Empty : dr[DataColumnMapping.TableColumnDATA_PRECISION].ToString();
                        // Precision that is missing or not a number leaves Precision unchanged. A
                        // precision of 0 is then marked as the default, so no precision is written
                        // for it.
                        if (!string.IsNullOrEmpty(precision))
                        {
                            if (decimal.TryParse(precision, out decimal precisionValue))
                            {
                                columnDataType.Precision = precisionValue;
                            }
                        }
                        columnDataType.IsDefaultPrecision = columnDataType.Precision.Equals(0);

                        // Scale
                        string scale = dr.IsNull(DataColumnMapping.TableColumnDATA_SCALE) ? string.Empty : dr[DataColumnMapping.TableColumnDATA_SCALE].ToString();
                        // Scale follows the same rule: missing or not numeric leaves it unchanged,
                        // and 0 counts as the default scale.
                        if (!string.IsNullOrEmpty(scale))
                        {
                            if (decimal.TryParse(scale, out decimal scaleValue))
                            {
                                columnDataType.Scale = scaleValue;
                            }
                        }
                        columnDataType.IsDefaultScale = columnDataType.Scale.Equals(0);

                        // Size
                        string size = dr.IsNull(DataColumnMapping.TableColumnDATA_LENGTH) ? string.Empty : dr[DataColumnMapping.TableColumnDATA_LENGTH].ToString();
                        // decimal.Parse throws on text that is not a number. The catch below then
                        // keeps the bare type name for this column.
                        columnDataType.Size = string.IsNullOrEmpty(size) ? 0 : decimal.Parse(size);

                        // The type-support rules are chosen by database version, so the same
                        // column can render differently on different versions.
                        TypeUtilsBase typeSupportLevels = TypeUtilsFactory.GetTypeUtils(dbConnection.DBVersion());

                        // Generate the full data type statement
                        columnType = DataTypeSQLGenerator.GetDataTypeStatement(columnDataType, typeSupportLevels, false, dbConnection.DBVersion(), schemaName).Trim();
                        // Every type other than Decimal and Double counts as a string type, and
                        // its value is later wrapped in single quotes in the WHERE clause.
                        isstringDatatype = ((columnDataType.DbType != DbType.Decimal) && (columnDataType.DbType != DbType.Double));
                    }
                    catch (Exception e)
                    {
                        // A failure here is logged and skipped, so one bad column does not stop
                        // the others from being listed.
                        Logger.Log("Get Table Columns - Error on generating datatype clause");
                        Logger.Log(e);
                        // Eat the exception
                    }

                    // Is the column not null?
                    bool notNull = false;
                    string nullable = dr.IsNull(DataColumnMapping.TableColumnNULLABLE) ? string.Empty : (string)dr[DataColumnMapping.TableColumnNULLABLE];
                    // A column counts as NOT NULL only when NULLABLE has a value other than "Y"; a
                    // null or empty NULLABLE is treated as nullable.
                    if (!string.IsNullOrEmpty(nullable) && !string.Equals(nullable,"Y"))
                    {
                        notNull = true;
                    }

                    tableColumns.Add(new TableColumn() { ColumnName = columnName, NotNull = notNull, Datatype = columnType, StringDatatype = isstringDatatype });
                }
            }
            Logger.Log("Get Table Columns - Done");
            return tableColumns;
        }
        #endregion

        #region Get Primary Key Columns

        /// <summary>
        /// Returns the primary-key column names in key position order. Views and other non-table
        /// types get an empty list, and any database error also ends with the names read so far.
        /// </summary>
        private async Task<List<string>> GetPrimaryKeyColumns(ConnectionServiceProvider connectionService, DbConnection dbconn, DataExplorerGenerateStatementParams generateParams)
        {
            Logger.Log("Get Primary Key Columns - Start");
            var pkColumns = new List<string>();

            var objectName = generateParams.ObjectName;
            var schemaName = generateParams.SchemaName;

            // Only do the following for a table and not a view
            if (generateParams.ObjectType == OracleDDEXObjectTypes.TABLE)
            {
                try
                {
                    // The connection is passed in, so this provider only supplies the adapter used
                    // to run the query on that connection.
                    DbProvider dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODP);
                    ConnectionAdapter connectionAdapter = new ConnectionAdapter(dbProvider);

                    // New SQL statement for extracting the primary key column information (Must use CON and COL to ensure we get
                    // the right columns when a table lives in multiple schemas)
                    List<AdapterParameter> paramlist = new List<AdapterParameter>
                    {
                        new AdapterParameter("NAME", DbType.String, objectName, ParameterDirection.Input),
                        new AdapterParameter("OWNER", DbType.String, schemaName, ParameterDirection.Input)
                    };
                    DbDataReader reader = null;

                    try
                    {
                        // NAME and OWNER are bound as parameters rather than spliced into the
                        // text. The join on both owner and constraint name keeps key columns from
                        // a same-named table in another schema out of the result.
                        await ExplorerConnSemaphore.WaitAsync();
                        (reader, _) = await connectionAdapter.ExecuteQueryAdapterAsync("SELECT  COL.COLUMN_NAME NAME\r\nFROM    ALL_CONSTRAINTS CON, ALL_CONS_COLUMNS COL \r\nWHERE   CON.TABLE_NAME = :NAME\r\nAND     CON.CONSTRAINT_TYPE = 'P'\r\nAND     CON.OWNER = :OWNER\r\nAND     CON.OWNER = COL.OWNER\r\nAND     CON.CONSTRAINT_NAME = COL.CONSTRAINT_NAME \r\nORDER BY COL.POSITION", CommandType.Text, false, true, 0, -1, paramlist, dbconn, CancellationToken.None);
                        while (await reader.ReadAsync())
                        {
                            // Null names are skipped, so the list may hold fewer names than the
                            // constraint has columns.
                            if (!reader.IsDBNull(0))
                            {
                                string columnName = (string)reader[0];
                                // Quoted the same way as in GetTableColumns so that
                                // GetWhereClause's exact comparison finds the column.
                                if (UtilsBase.IdentifierNeedsQuotes(columnName))
                                {
                                    columnName = UtilsBase.AddQuotes(columnName);
                                }
                                pkColumns.Add(columnName);
                            }
                        }
                    }
                    finally
                    {
                        ExplorerConnSemaphore.Release();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log("Get Primary Key Columns - Error on getting primary key columns");
                    Logger.Log(ex);
                    // Eat the exception
                }
            }
            Logger.Log("Get Primary Key Columns - Done");
            return pkColumns;
        }
        #endregion

        #region Get Where Clause

        /// <summary>
        /// Builds the WHERE conditions as lines, each starting with a newline and DOUBLETAB. It
        /// uses every primary-key column found in tableColumns, or, with no key, a single fallback
        /// column. Each condition pairs the column with its data type text, in single quotes for
        /// string types.
        /// </summary>
        private async Task<string> GetWhereClause(ConnectionServiceProvider connectionService, DbConnection dbConnection,
            DataExplorerGenerateStatementParams generateParams, List<TableColumn> tableColumns)
        {
            var hasPrimaryKey = false;

            // Get the primary key columns
            List<string> pkColumns = await GetPrimaryKeyColumns(connectionService, dbConnection, generateParams);

            // Loop through the primary key columns in order to generate the where
            // clause and final statement
            var sb = new StringBuilder();

            // Example: key columns ID (type T1, not a string type) and CODE (type T2, a string
            // type) give two lines, "ID = T1" and "AND CODE = 'T2'".
            foreach (string pkColumn in pkColumns)
            {
                // Find the primary key column within the collection of table columns
                TableColumn column = tableColumns.FirstOrDefault(item => item.ColumnName.Equals(pkColumn));

                // Make sure the column got found in the tables list of columns (This really should succeed)
                if (column != null)
                {
                    // Add a line feed and some tabbing for alignment
                    _ = sb.Append(Environment.NewLine + DOUBLETAB);

                    // Do we need to add an AND?
                    if (hasPrimaryKey)
                    {
                        // Every condition after the first starts with AND, because hasPrimaryKey
                        // is set once the first key column has been written.
                        _ = sb.Append("AND ");
                    }
                    string dataType = column.StringDatatype ? "'" + column.Datatype + "'" : column.Datatype;
                    string whereClauseelement = column.ColumnName + " = " + dataType ;

                    _ = sb.Append(whereClauseelement);
                    // Don't add the AND if we encounter the next primary key column
                    hasPrimaryKey = true;
                }
            }

            // Didn't find a primary key?
            if (!hasPrimaryKey)
            {
                // GO find the first column in the table that can't accept nulls
                TableColumn column = tableColumns.FirstOrDefault(item => item.NotNull);

                // If it can't be found just go ahead an use the first column in the table
                column ??= tableColumns[0];

                // The fallback is the first NOT NULL column, or else the first column. An empty
                // tableColumns list makes the indexer throw, so callers must pass at least one
                // column.
                string dataType = column.StringDatatype ? "'" + column.Datatype + "'" : column.Datatype;
                string whereClauseelement = column.ColumnName + " = " + dataType;
                // Add a generic where clause
                _ = sb.Append(Environment.NewLine + DOUBLETAB + whereClauseelement);
            }
            return sb.ToString();
        }

        #endregion
        #endregion Generate Statements Helper Functions
        
        #region Debug operations
        ///<summary>
        /// Handle request to run PL/SQL Debugger
        ///</summary>
        private async Task<PlsqlDebugResponse> PlsqlDebugRequestProcessorAsync(IContext<PlsqlDebugResponse> context, PlsqlDebugRequestParams requestParams)
        {
            // Only signals an existing debug session. Without a session for the connection URI, it
            // still sends an empty success response.
            Logger.Log("PL/SQL debug request processing - Start");
            try
            {
                // Sessions are keyed by connection URI, so the signal reaches only the session
                // tied to this request's connection.
                if (m_debugSessions.ContainsKey(requestParams.ConnectionUri))
                {
                    // Notify vscode plsql debugger that execution is starting
                    m_debugSessions[requestParams.ConnectionUri].BlockExecutionStartSignal.Set();
                }

                await context.SendResultAsync(new PlsqlDebugResponse());
                Logger.Log("PL/SQL debug request processing - Done");
            }
            catch (Exception ex)
            {
                Logger.Log("PL/SQL debug request processing - Failed");
                Logger.Log(ex);
                // Errors are sent back through the context, and the method still returns null as
                // on success.
                await context.SendExceptionAsync(ex);
            }

            return null;
        }

        #endregion
    }
}
