/*
 * Serves three data explorer requests: describing a schema object, generating INSERT, SELECT,
 * DELETE or CREATE statement text for an object, and compiling a code object. It also lists a code
 * object's parameters and fills in their default argument details. Each request handler logs, then
 * starts a background Task.Run that hands the real work to DataExplorerRequestProcessor as a
 * delegate. That task is registered in m_dataExplorerTasksInProgress under its connection URI,
 * guarded by tasksInProgressLockObj, and a continuation removes it when it ends. The shown worker
 * methods get the managed ODP provider and a connection from ConnectionServiceProvider, send their
 * result through the JSON RPC context, and throw DataExplorerException when no usable connection
 * exists.
 */
using Microsoft.VisualBasic;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.DataModel;
using Oracle.Tools.Shared.DescribeCommand;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.ManagedSqlPlus;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ZalraNia.Services.DataExplorer
{
    /// <summary>
    /// Class that manages handling request about using data explorer
    /// </summary>
    internal partial class DataExplorerService : IHostedService, IOracleDbProviderNotify
    {
        /// <summary>
        /// Asks the data model connection for objects of ddexType that match the restrictions and
        /// turns each result row into an object through CreateChildObject. When at least one object
        /// came back, it fetches default argument information for them before returning the list.
        /// The conversion step expects every created object to be a CodeObjectParameterBase; any
        /// other type would raise InvalidCastException.
        /// </summary>
        public async Task<List<Object>> GetParameters(DbConnection dbConnection,
                                                                DbProvider dbProvider,
                                                                OracleDDEXObjectTypes ddexType,
                                                                OracleDDEXRestriction[] restrictions,
                                                                DataModelConnection con)
        {
            con.GetObjects(ddexType, restrictions, "", true, out QueryResult qr, out int retCode);
            List<Object> Objects = new List<Object>
            ();
            foreach (DataRowView row in qr)
            {
                
                Objects.Add(
                    CreateChildObject(row, ddexType));
            }
            // Default argument information is only looked up when rows were returned, so an empty
            // result skips the extra database call and returns an empty list.
            if(Objects != null && Objects.Count > 0)
            {
                // Each element is cast to CodeObjectParameterBase. For reference-type elements the
                // new list holds the same instances, so details filled in below are visible
                // through the returned Objects list.
                List<CodeObjectParameterBase> objList = Objects.ConvertAll<CodeObjectParameterBase>(obj => (CodeObjectParameterBase)obj);
                await PopulateDefaultArgumentInfo(dbConnection, dbProvider, objList,
                                                                ddexType, restrictions);
            }
            return Objects;
        }


        /// <summary>
        /// Scans the restrictions and picks out the owner, procedure and package values, returning
        /// them as a tuple for building a qualified name. For example, restrictions Owner=HR,
        /// Package=PKG and Procedure=P give (HR, PKG, P). If a restriction type appears more than
        /// once, the later value overwrites the earlier one.
        /// </summary>
        private (string schema, string package, string procedure) GetObjectInfo(OracleDDEXObjectTypes ddexType,
            OracleDDEXRestriction[] restrictions)
        {
            // Starting from empty strings means any missing restriction yields an empty component
            // rather than null.
            string procedure = string.Empty;
            string schema = string.Empty;
            string package = string.Empty;
            for (int i = 0; i < restrictions.Length; i++)
            {
                switch (restrictions[i].m_vRestrictionType)
                {
                    case OracleDDEXRestrictionType.OracleDDEXRestrictionTypeOwner:
                        // The "as string" cast gives null when the restriction value is not a
                        // string, and that null replaces the empty default.
                        schema = restrictions[i].m_vRestriction as string;
                        break;
                    case OracleDDEXRestrictionType.OracleDDEXRestrictionTypeProcedure:
                        procedure = restrictions[i].m_vRestriction as string;
                        break;
                    case OracleDDEXRestrictionType.OracleDDEXRestrictionTypePackage:
                        package = restrictions[i].m_vRestriction as string;
                        break;
                    // Restriction types other than owner, procedure and package are skipped, and
                    // scanning moves on to the next element.
                    default:
                        continue;
                }

            }
            return (schema, package, procedure);
        }

        /// <summary>
        /// This method would populate allow user to input default vaues for
        /// arguments in debugging screens
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <param name="dbProvider"></param>
        /// <param name="paramColliction"></param>
        /// <param name="ddexType"></param>
        /// <param name="restrictions"></param>
        /// <returns></returns>
        public async Task PopulateDefaultArgumentInfo(DbConnection dbConnection, DbProvider dbProvider,
            List<CodeObjectParameterBase> paramColliction,
              OracleDDEXObjectTypes ddexType, OracleDDEXRestriction[] restrictions)
        {
            // Stays empty for object types the switch below does not handle, and in that case is
            // passed on unchanged to the default-info lookup.
            string qualifiedName = string.Empty;
            // With null restrictions no name can be built, so the parameters are left exactly as
            // they were.
            if (restrictions != null)
            {
                (string schema, string package, string procedure) = GetObjectInfo(ddexType, restrictions);
                switch (ddexType)
                {
                    // Standalone procedures and functions use a two-part name: each part is passed
                    // through AddQuotes and joined with a dot, for example AddQuotes("HR") + "." +
                    // AddQuotes("P").
                    case OracleDDEXObjectTypes.OracleDDEXObjectTypeProcedure:
                    case OracleDDEXObjectTypes.OracleDDEXObjectTypeFunction:
                        qualifiedName = qualifiedName = schema.AddQuotes()
                                        + "." + procedure.AddQuotes();
                        break;
                    // Subprograms and package members need the package as a middle part, giving
                    // schema.package.procedure, each part quoted the same way.
                    case OracleDDEXObjectTypes.OracleDDEXObjectTypeSubprogram:
                    case OracleDDEXObjectTypes.OracleDDEXObjectTypePackage:
                    case OracleDDEXObjectTypes.OracleDDEXObjectTypePackageBody:
                        qualifiedName = schema.AddQuotes() + "." + package.AddQuotes() + "." + procedure.AddQuotes();
                        break;
                }
                // A fresh adapter is created on the given provider for every call. The parameter
                // count and the list to fill are passed together, and the service's shared
                // QueryCancelTokenSrc token lets a cancellation of that source stop the lookup.
                ConnectionAdapter adapter = new ConnectionAdapter(dbProvider);
                await adapter.GetParamDefaultInfoAsync(qualifiedName, paramColliction.Count, dbConnection, QueryCancelTokenSrc.Token, paramColliction);
            }
        }

        #region Explorer Describe Object

        /// <summary>
        /// Verifies that the request for describe object and executes in a task thread.
        /// </summary>
        /// <param name="context">The json rpc event context</param>
        /// <param name="describeParams">Parameters for describe object request</param>
        /// <returns>Task with empty response value.</returns>
        private async Task<DataExplorerDescribeObjectResponse> DescribeObjectRequestProcessorAsync(
            IContext<DataExplorerDescribeObjectResponse> context, DataExplorerDescribeObjectParams describeParams)
        {
            // Only starting the background task happens here. The method returns null at once, and
            // the real response reaches the client later through the context. The catch block
            // covers failures while starting the task, not failures inside it.
            try
            {
                Logger.Log("Describe object request - Start");

                StartDescribeObjectRequestProcessor(context, describeParams);

                Logger.Log("Describe object request - Done");
            }
            catch (Exception e)
            {
                Logger.Log("Describe object request - Failed");

                Logger.Log(e);
                
                await context.SendExceptionAsync(e);
            }

            return null;
        }

        /// <summary>
        /// Runs the describe work on the thread pool and tracks the task per connection URI. A
        /// continuation removes the task from the in-progress collection when it completes, and
        /// both the add and the removal use tasksInProgressLockObj.
        /// </summary>
        private void StartDescribeObjectRequestProcessor(
            IContext<DataExplorerDescribeObjectResponse> context, DataExplorerDescribeObjectParams describeParams)
        {
            // The describe work is passed as a delegate, so it runs only when
            // DataExplorerRequestProcessor invokes it, together with the connection URI and the
            // context.
            Task fetchTask = Task.Run(() => DataExplorerRequestProcessor(() =>
                 DescribeObjectRequestProcessorContinue(context, describeParams),
                 describeParams.ConnectionUri, context));

            fetchTask.ContinueWithUpdatingTasksInProgress(
                Utils.RemoveFromTasksInProgress,
                m_dataExplorerTasksInProgress,
                describeParams.ConnectionUri,
                tasksInProgressLockObj,
                fetchTask);

            Utils.AddToTasksInProgress(
                this.m_dataExplorerTasksInProgress, 
                describeParams.ConnectionUri, 
                fetchTask, 
                this.tasksInProgressLockObj
            );
        }

        /// <summary>
        /// Opens or reuses the default connection for the URI, reads the object's metadata and
        /// sends it back as Data or as Error. connectionLost starts as true, so a connection that
        /// could not be obtained, or is not open, falls through to the DataExplorerException at the
        /// end.
        /// </summary>
        private async Task<DataExplorerDescribeObjectResponse> DescribeObjectRequestProcessorContinue(
            IContext<DataExplorerDescribeObjectResponse> context, DataExplorerDescribeObjectParams describeParams)
        {
            Logger.Log("Describe object request processing continue - Start");

            DbConnection dbConnection = null;

            DbProvider dbProvider = null;

            bool connectionLost = true;

            try
            {
                dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODPManaged);

                try
                {
                    // Errors while getting the connection are only logged. dbConnection then stays
                    // null, and the client receives the not-connected exception below instead of
                    // the raw error.
                    dbConnection = await LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>()
                        .GetOrOpenConnectionAsync(describeParams.ConnectionUri, "Default");
                }
                catch (Exception e)
                {
                    Logger.Log("Describe object request processing continue - Get or Open Connection Failed");

                    Logger.Log(e);
                }
                

                // Only an open connection proceeds; a null or non-open connection leaves
                // connectionLost true.
                if (dbConnection != null && dbConnection.State == System.Data.ConnectionState.Open)
                {
                    connectionLost = false;

                    // Translates the requested DDEX object type into the schema object type string
                    // that GetObjectMetaData takes.
                    string schObjectType = CommonMethods.GetSchemaObjectTypeFromDDEXType(
                        describeParams.ObjectType);

                    bool success;

                    string message;

                    try
                    {
                        // The semaphore lets only one metadata read use the explorer connection at
                        // a time. Its release in the finally block frees it even when the metadata
                        // call throws.
                        await ExplorerConnSemaphore.WaitAsync();

                        OracleObjectMetaData metaData = new OracleObjectMetaData(
                            dbProvider,
                            dbConnection.DBVersion(),
                            describeParams.SchemaName,
                            false, // metadata.SourcePaging = 1 used by everyone else
                            1,
                            1,
                            false,
                            true,   // include hidden
                            -1,     // no rownum truncation
                            true,   // replace slash
                            "");

                        (success, message) = metaData.GetObjectMetaData(dbConnection,
                            describeParams.ObjectName,
                            describeParams.SchemaName,
                            schObjectType,
                            false);
                    }
                    finally
                    {
                        ExplorerConnSemaphore.Release();
                    }

                    // A successful read sends the metadata text as Data. On failure the returned
                    // message is sent as an Error, so the client always gets a result when the
                    // connection was open.
                    await context.SendResultAsync(
                        new DataExplorerDescribeObjectResponse
                        {
                            Message = message,
                            MessageType = success ? DataExplorerDescribeObjectMessageType.Data :
                                DataExplorerDescribeObjectMessageType.Error
                        });
                }

            }
            catch (Exception e)
            {
                // Errors after the connection was obtained are checked here to decide whether they
                // mean the connection was lost.
                Logger.Log("Describe object request processing continue - Exception. Check if connection is lost.");

                Logger.Log(e);

                // connectionLost is recomputed from the exception. Errors unrelated to the
                // connection go to the client through SendExceptionAsync and the method then
                // returns normally.
                connectionLost = Utils.IsConnectionLost(dbConnection, dbProvider, e);

                if (!connectionLost)
                {
                    await context.SendExceptionAsync(e);
                }
            }

            // Reached both when no open connection was available and when the error was judged a
            // lost connection. The exception propagates out of the delegate run by
            // DataExplorerRequestProcessor.
            if (connectionLost)
            {
                Logger.Log("Describe object request processing continue - Connection is lost. Throw excepiion");

                throw new DataExplorerException(DataExplorerExceptionCodes.Error_NotConnectedToOracle,
                    Localization.LocalizedResources.CouldnotFindConnection);
            }

            Logger.Log("Describe object request processing continue - Done");

            // The response has already been sent through the context, so the returned value
            // carries nothing.
            return null;
        }

        #endregion // Explorer Describe Object

        #region Explorer Generate Statement

        /// <summary>
        /// Verifies that the request to generate statement
        /// and executes the task to generate statement.
        /// </summary>
        /// <param name="context">The JSON RPC event context</param>
        /// <param name="generateParams">Parameters for generate statement request</param>
        /// <returns>Task with empty response value.</returns>
        private async Task<DataExplorerGenerateStatementResponse> GenerateStatementRequestProcessorAsync(
            IContext<DataExplorerGenerateStatementResponse> context,
            DataExplorerGenerateStatementParams generateParams)
        {
            // Follows the same start-only pattern as the describe request. Here the Done line is
            // logged on both the success path and the failure path.
            Logger.Log("Generate statement request - Start");

            try
            {
                StartGenerateStatementRequestProcessor(context, generateParams);
            }
            catch (Exception e)
            {
                Logger.Log("Generate statement request - Failed");

                Logger.Log(e);

                await context.SendExceptionAsync(e);
            }

            Logger.Log("Generate statement request - Done");

            return null;
        }

        /// <summary>
        /// Starts a new task on a separate thread to process the requests.
        /// Sets the continuation task to perform after the main task completion.
        /// Sets the continuation task to remove the task from TasksInProgress Queue.
        /// Adds the task to TasksInProgress Queue.
        /// </summary>
        /// <param name="context">The JSON RPC event context</param>
        /// <param name="generateParams">Parameters for generate statement request</param>
        private void StartGenerateStatementRequestProcessor(
            IContext<DataExplorerGenerateStatementResponse> context,
            DataExplorerGenerateStatementParams generateParams)
        {
            // The generate work is queued on the thread pool as a delegate, so it runs only when
            // DataExplorerRequestProcessor invokes it, with the connection URI and context.
            Task fetchTask = Task.Run(() => DataExplorerRequestProcessor(() =>
                 GenerateStatementRequestProcessorContinue(context, generateParams),
                 generateParams.ConnectionUri, context));

            // The continuation removes this task from m_dataExplorerTasksInProgress under the
            // connection URI once it finishes, whatever its outcome.
            fetchTask.ContinueWithUpdatingTasksInProgress(
                Utils.RemoveFromTasksInProgress,
                m_dataExplorerTasksInProgress,
                generateParams.ConnectionUri,
                tasksInProgressLockObj,
                fetchTask);

            Utils.AddToTasksInProgress(
                this.m_dataExplorerTasksInProgress, 
                generateParams.ConnectionUri, 
                fetchTask, 
                this.tasksInProgressLockObj
            );
        }

        /// <summary>
        /// The continuation work that is executed in a separate thread for generating statement
        /// based on the request type.
        /// </summary>
        /// <param name="context">The JSON RPC event context</param>
        /// <param name="generateParams">Parameters for generate statement request</param>
        /// <returns>Empty response value.</returns>
        private async Task<DataExplorerGenerateStatementResponse> GenerateStatementRequestProcessorContinue(
            IContext<DataExplorerGenerateStatementResponse> context,
            DataExplorerGenerateStatementParams generateParams)
        {
            // Checks that the object exists, dispatches to the generator for the requested
            // statement type, and sends the statement or an error text. Connection failures are
            // handled the same way as in the describe path.
            Logger.Log("Generate statement request processing continue - Start");

            DbConnection dbConnection = null;

            DbProvider dbProvider = null;

            bool connectionLost = true;

            // Kept in a local because the Insert, Select and Delete generators use it to read
            // columns and build the qualified object name.
            ConnectionServiceProvider connectionService = null;

            try
            {
                dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ODPManaged);

                try
                {
                    connectionService =
                        LanguageServerHost.Instance.ServiceRegistry.GetService<ConnectionServiceProvider>();

                    dbConnection = await connectionService.GetOrOpenConnectionAsync(generateParams.ConnectionUri,
                        "Default");
                }
                catch (Exception e)
                {
                    Logger.Log("Generate statement request processing continue - Get or open connection failed");

                    Logger.Log(e);
                }

                if (dbConnection != null && dbConnection.State == System.Data.ConnectionState.Open)
                {
                    connectionLost = false;

                    bool stmtCreated = false;
                    string generatedStmt = string.Empty;

                    // Reads the object's basic properties first, so a missing object is reported
                    // as an error before any statement is built.
                    var dbObject = DBObjectBasicProps.GetBasicPropertiesFromDB(
                        generateParams.ObjectType, generateParams.ObjectName,
                        generateParams.SchemaName, dbConnection, dbProvider);

                    var messageType = DataExplorerGenerateStatementMessageType.Data;

                    string message;

                    // A missing object gives an Error whose text includes schema.object. For
                    // example, SchemaName HR and ObjectName EMP produce "HR.EMP" inside
                    // ErrObjNotExist.
                    if (!dbObject.ObjectExists)
                    {
                        messageType = DataExplorerGenerateStatementMessageType.Error;

                        string objName = string.Format("{0}.{1}", generateParams.SchemaName,
                            generateParams.ObjectName);

                        message = string.Format(Localization.LocalizedResources.ErrObjNotExist, objName);

                    }
                    else
                    {
                        // Any statement type not listed here leaves stmtCreated false, which leads
                        // to the cannot-generate error below.
                        switch (generateParams.StatementType)
                        {
                            case DataExplorerGenerateStatementType.Insert:
                                (stmtCreated, generatedStmt) =
                                    await GenerateInsertStatement(connectionService, dbConnection, generateParams);
                                break;
                            case DataExplorerGenerateStatementType.Select:
                                (stmtCreated, generatedStmt) =
                                    await GenerateSelectStatement(connectionService, dbConnection, generateParams);
                                break;
                            case DataExplorerGenerateStatementType.Delete:
                                (stmtCreated, generatedStmt) =
                                    await GenerateDeleteStatement(connectionService, dbConnection, generateParams);
                                break;
                            // The CREATE statement is the only one built synchronously, and it
                            // uses the provider rather than the connection service.
                            case DataExplorerGenerateStatementType.Create:
                                (stmtCreated, generatedStmt) =
                                    GenerateCreateStatement(dbConnection, generateParams, dbProvider);
                                break;
                        }

                        // A generator that returns false, such as one for a table with no columns
                        // or a failed CREATE lookup, is turned into an Error that names
                        // schema.object.
                        if (!stmtCreated)
                        {
                            messageType = DataExplorerGenerateStatementMessageType.Error;

                            string objName = string.Format("{0}.{1}", generateParams.SchemaName,
                                generateParams.ObjectName);

                            message = string.Format(Localization.LocalizedResources.ErrCannotGenerateStatement, objName);
                        }
                        else
                        {
                            message = generatedStmt;
                        }
                    }

                    await context.SendResultAsync(
                        new DataExplorerGenerateStatementResponse
                        {
                            Message = message,
                            MessageType = messageType
                        });
                }

            }
            catch (Exception e)
            {
                Logger.Log("Generate statement request processing continue - Failed");

                Logger.Log(e);

                connectionLost = Utils.IsConnectionLost(dbConnection, dbProvider, e);

                if (!connectionLost)
                {
                    await context.SendExceptionAsync(e);
                }
            }

            // When the connection was missing or lost, no response has been sent, so the exception
            // is the only signal that leaves this method.
            if (connectionLost)
            {
                throw new DataExplorerException(DataExplorerExceptionCodes.Error_NotConnectedToOracle,
                    Localization.LocalizedResources.CouldnotFindConnection);
            }

            Logger.Log("Generate statement request processing continue - Done");

            return null;
        }

        /// <summary>
        /// Generates insert statement based on the given params
        /// </summary>
        /// <param name="connectionService">instance of ConnectionServiceProvider</param>
        /// <param name="dbConnection">db connection to use</param>
        /// <param name="generateParams">Parameters for the generate statement. Contains information about the object.</param>
        /// <returns>The bool value - statement generated or not, 
        /// The string value - generated statement</returns>
        private async Task<(bool, string)> GenerateInsertStatement(ConnectionServiceProvider connectionService,
            DbConnection dbConnection, DataExplorerGenerateStatementParams generateParams)
        {
            // Builds an INSERT with one line per column and a descriptive placeholder per value.
            // For example, with an object name, columns ID (NOT NULL) and NAME (a string type)
            // give "INSERT INTO obj(", then DOUBLETAB ID and NAME lines, TAB ")", "VALUES", TAB
            // "(", the lines "ID:<type>:NOT NULL" and "'NAME:<type>'", and finally TAB ");".
            StringBuilder stmt = new StringBuilder(256);
            List<TableColumn> columns = await GetTableColumns(connectionService, dbConnection, generateParams);

            bool hasColumns = false;

            StringBuilder columnNames = new StringBuilder();
            StringBuilder columnNameValues = new StringBuilder();

            foreach (var column in columns)
            {
                // Each placeholder is name:datatype, with ":NOT NULL" added for required columns.
                // String-typed columns get the whole placeholder wrapped in single quotes, so it
                // reads as a string literal.
                string columnComments = column.ColumnName + ":" + column.Datatype;

                if (column.NotNull)
                {
                    columnComments = columnComments + ":NOT NULL";
                }
                if (column.StringDatatype)
                {
                    columnComments = "\'" + columnComments + "\'";
                }

                // hasColumns also marks "not the first column", so the comma and newline go before
                // every column except the first in both lists.
                if (hasColumns)
                {
                    columnNames.Append(",").Append(Environment.NewLine);
                    columnNameValues.Append(",").Append(Environment.NewLine);
                }

                columnNames.Append(DOUBLETAB).Append(column.ColumnName);
                columnNameValues.Append(DOUBLETAB).Append(columnComments);

                hasColumns = true;
            }

            // With no columns the builder stays empty and false is returned, which the caller
            // reports as a generation error.
            if (hasColumns)
            {
                string objName = GetQualifiedObjectName(connectionService, generateParams);

                stmt.Append("INSERT INTO " + objName + "(").Append(Environment.NewLine);
                stmt.Append(columnNames).Append(Environment.NewLine).Append(TAB).Append(")").Append(Environment.NewLine);
                stmt.Append("VALUES").Append(Environment.NewLine).Append(TAB).Append("(").Append(Environment.NewLine);
                stmt.Append(columnNameValues).Append(Environment.NewLine).Append(TAB).Append(")").Append(";");
            }

            return (hasColumns, stmt.ToString());
        }

        /// <summary>
        /// Generates Select statement based on the given params
        /// </summary>
        /// <param name="connectionService">instance of ConnectionServiceProvider</param>
        /// <param name="dbConnection">db connection to use</param>
        /// <param name="generateParams">Parameters for the generate statement. Contains information about the object.</param>
        /// <returns>The bool value - statement generated or not, 
        /// The string value - generated statement</returns>
        private async Task<(bool, string)> GenerateSelectStatement(ConnectionServiceProvider connectionService,
            DbConnection dbConnection, DataExplorerGenerateStatementParams generateParams)
        {
            // Lists every column, one per line with DOUBLETAB indentation, followed by the
            // qualified object name. With columns ID and NAME the text is "SELECT",
            // "<DOUBLETAB>ID,", "<DOUBLETAB>NAME", "FROM", "<DOUBLETAB>obj", then "WHERE" with the
            // where clause and ";" appended.
            StringBuilder stmt = new StringBuilder(256);

            List<TableColumn> columns = await GetTableColumns(connectionService, dbConnection, generateParams);
            StringBuilder columnNames = new StringBuilder();

            bool hasColumns = false;
            foreach (var column in columns)
            {
                if (hasColumns)
                {
                    columnNames.Append("," + Environment.NewLine);
                }

                columnNames.Append(DOUBLETAB + column.ColumnName);

                hasColumns = true;
            }

            if (hasColumns)
            {
                string objName = GetQualifiedObjectName(connectionService, generateParams);

                // The WHERE keyword has no trailing space or newline here; whatever GetWhereClause
                // returns is appended directly after it.
                stmt.Append("SELECT" + Environment.NewLine
                    + columnNames.ToString() + Environment.NewLine
                    + "FROM"+ Environment.NewLine + DOUBLETAB + objName + Environment.NewLine + "WHERE");

                // The already-loaded column list is passed on, so the where clause is built
                // without reading the columns again.
                string whereClause = await GetWhereClause(connectionService, dbConnection, generateParams, columns);
                stmt.Append(whereClause + ";");
            }

            return (hasColumns, stmt.ToString());
        }

        /// <summary>
        /// Generates delete statement based on the given params
        /// </summary>
        /// <param name="connectionService">instance of ConnectionServiceProvider</param>
        /// <param name="dbConnection">db connection to use</param>
        /// <param name="generateParams">Parameters for the generate statement. Contains information about the object.</param>
        /// <returns>The bool value - statement generated or not, 
        /// The string value - generated statement</returns>
        private async Task<(bool, string)> GenerateDeleteStatement(ConnectionServiceProvider connectionService,
            DbConnection dbConnection, DataExplorerGenerateStatementParams generateParams)
        {
            StringBuilder stmt = new StringBuilder(256);

            List<TableColumn> columns = await GetTableColumns(connectionService, dbConnection, generateParams);

            // For DELETE the columns only decide whether a statement can be made and feed the
            // where clause; none are listed in the text.
            bool hasColumns = (columns.Count > 0);

            if (hasColumns)
            {
                string objName = GetQualifiedObjectName(connectionService, generateParams);

                // The result is "DELETE FROM " plus the qualified name, a newline, "WHERE", the
                // where clause and a closing semicolon.
                stmt.Append("DELETE FROM " + objName + Environment.NewLine + "WHERE");

                string whereClause = await GetWhereClause(connectionService, dbConnection, generateParams, columns);
                stmt.Append(whereClause + ";");
            }

            return (hasColumns, stmt.ToString());

        }

        /// <summary>
        /// Generates create statement based on the given params and sends 
        /// back the create statement
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <param name="generateParams"></param>
        /// <param name="provider"></param>
        /// <returns>The bool value - statement generated or not, 
        /// The string value - generated statement</returns>
        private (bool, string) GenerateCreateStatement(DbConnection dbConnection,
            DataExplorerGenerateStatementParams generateParams, DbProvider provider)
        {
            // Asks CommonMethods for the object's source text and uses it as the CREATE statement.
            // Any exception is logged and swallowed, and the text stays empty.
            string createStmt = string.Empty;
            try
            {
                Logger.Log("Generate create stateement - Start");
                createStmt = CommonMethods.ExecuteNonQueryForSrcTypes(
                            generateParams.ObjectName, generateParams.SchemaName,
                            generateParams.ObjectType, dbConnection, provider);
                Logger.Log("Generate create stateement - Done");
            }
            catch (Exception ex)
            {
                Logger.Log("Generate create stateement - Failed");

                Logger.Log(ex);
            }
            
            // Null or empty text counts as not generated, which covers both the swallowed
            // exception and an empty result.
            return (!String.IsNullOrEmpty(createStmt), createStmt);

        }

        #endregion // Explorer Generate Statement

        #region Compile Code Object

        /// <summary>
        /// Verifies that the request for code object compilation and executes in a task thread.
        /// </summary>
        /// <param name="context">The json rpc event context</param>
        /// <param name="requestParams">Parameters for code object compilation request</param>
        /// <returns>Task with empty response value.</returns>
        private async Task<CompileCodeObjectResponse> CompileObjectRequestProcessorAsync(
            IContext<CompileCodeObjectResponse> context, CompileCodeObjectRequestParams requestParams)
        {
            // Only starts the compile task. The null return means the client's answer comes later
            // through the context, and the catch covers failures while starting the task.
            try
            {
                Logger.Log("Compile object request processing - Start");

                StartCompileObjectRequestProcessor(context, requestParams);

                Logger.Log("Compile object request processing - Done");
            }
            catch (Exception e)
            {
                Logger.Log("Compile object request processing - Failed");

                Logger.Log(e);

                await context.SendExceptionAsync(e);
            }

            return null;
        }

        /// <summary>
        /// Queues the compile work on the thread pool the same way as describe and generate. The
        /// task is tracked under its connection URI and removed by its continuation once it
        /// finishes.
        /// </summary>
        private void StartCompileObjectRequestProcessor(
            IContext<CompileCodeObjectResponse> context, CompileCodeObjectRequestParams requestParams)
        {
            Task compileTask = Task.Run(() => DataExplorerRequestProcessor(() =>
                CompileObjectRequestProcessorContinue(context, requestParams),
                requestParams.ConnectionUri, context));

            compileTask.ContinueWithUpdatingTasksInProgress(
                Utils.RemoveFromTasksInProgress,
                m_dataExplorerTasksInProgress,
                requestParams.ConnectionUri,
                tasksInProgressLockObj,
                compileTask);

            Utils.AddToTasksInProgress(
                this.m_dataExplorerTasksInProgress,
                requestParams.ConnectionUri,
                compileTask,
                this.tasksInProgressLockObj
            );
        }
        #endregion
    }
}
