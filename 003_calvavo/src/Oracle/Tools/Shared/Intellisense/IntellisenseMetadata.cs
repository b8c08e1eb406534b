/*
 * Builds code-completion metadata for one open document from an Oracle connection and pushes it to
 * the host in batches over a communication channel. Callers queue per-schema requests on a locked
 * linked list, and FetchObjectsAsync drains that queue. For each request it runs up to four stages
 * (user list, schema objects, table columns, public synonyms) and sends a ready event when the
 * request completes. Each stage runs a data dictionary query through one shared connection adapter
 * and reads the rows into lists, sending a small first batch and then large ones. A single
 * cancellation source is shared by every fetch, so after CancelQueryExecution every later Fetch or
 * Prepare call on this instance returns without querying. The GetObjectsAsync overloads answer
 * on-demand lookups by delegating to OracleObjectMetaData with the current database version.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Oracle.Management.Omo;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Services.LanguageService.Contracts;

namespace Oracle.Tools.Shared.Intellisense
{
    public class IntellisenseMetadata
    {
        #region Private members
             
         /// <summary>
         /// Column key for the object name in the all-objects query. It is used both to read the
         /// name and to decide whether the name needs quoting.
         /// </summary>
         private const String OBJECT_NAME = "OBJECT_NAME";
        /// <summary>
        /// Guards every change to IntelliSenseFetchRequestList, so requests can be queued, removed
        /// or cleared from other threads while a drain loop is awaiting a stage.
        /// </summary>
        private readonly Object IntelliSenseFetchRequestListLockObj = new object();
        private DbProvider Provider;
        /// <summary>
        /// Created once with the instance and never replaced. Once CancelQueryExecution cancels it,
        /// every Fetch and Prepare method sees IsCancellationRequested and returns without
        /// querying, so fetching again needs a new instance.
        /// </summary>
        private CancellationTokenSource CancellationTokenSrc = new CancellationTokenSource();
        private ConnectionAdapter m_connectionAdapter;
        /// <summary>
        /// Rows per event after the first batch. It is also multiplied by the reported row size to
        /// set the provider fetch size, so database round trips line up with the batches that are
        /// sent.
        /// </summary>
        private const long BatchSize = 15000;
        /// <summary>
        /// Size of the first batch in each stream, kept small so the host gets some data quickly.
        /// For example, 15060 rows go out as events of 25, then 15000, then 35 rows.
        /// </summary>
        private const long InitialBatchSize = 25;

        /// <summary>
        /// Maps the OBJECT_TYPE text from ALL_OBJECTS to completion types. Its seven keys match the
        /// IN list of the objects query exactly. A type missing from this map would throw
        /// KeyNotFoundException while the rows are read.
        /// </summary>
        private Dictionary<String,SchemaObjectType> SchemaTypeVsObjectType = new Dictionary<String,SchemaObjectType>
        {
            {"TABLE",SchemaObjectType.Table},
            {"VIEW",SchemaObjectType.View },
            {"SEQUENCE",SchemaObjectType.Sequence  },
            {"PROCEDURE",SchemaObjectType.Procedure},
            {"PACKAGE",SchemaObjectType.Package},
            {"SYNONYM",SchemaObjectType.Synonym},
            {"FUNCTION",SchemaObjectType.Function}

        };

        /// <summary>
        /// Connected user
        /// </summary>
        private String ConnectedUser
        {
            get;
            set;
        }

        /// <summary>
        ///Current open document.
        /// </summary>
        public String DocumnetURI
        {
            get;
            set;
        }

        /// <summary>
        /// Database version
        /// </summary>
        private DatabaseVersion DBVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Pending per-schema requests, taken from the front by FetchObjectsAsync. Requests added
        /// with addtoFront jump ahead of earlier ones. Interrupted requests are put back at the end
        /// with their remaining stages.
        /// </summary>
        private LinkedList<IntelliSenseRequest> IntelliSenseFetchRequestList
        {
            get;
            set;
        }

        /// <summary>
        /// Set true at the start of each pass of the drain loop and set false only once the loop
        /// finds the queue empty.
        /// </summary>
        public bool IntelliSenseFetchForSchemaInProgress
        {
            get;
            set;
        }

        /// <summary>
        /// Adds the request at the head when addtoFront is true and at the tail otherwise. Either
        /// insertion changes the list count, which FetchObjectsAsync compares after each stage to
        /// decide whether to set aside the request it is working on.
        /// </summary>
        public void AddIntelliseFechRequestToList(bool addtoFront, IntelliSenseRequest intelliSenseRequest)
        {
            LinkedListNode<IntelliSenseRequest> intelliSenseRequestNode
                        = new LinkedListNode<IntelliSenseRequest>(intelliSenseRequest);

            lock (IntelliSenseFetchRequestListLockObj)
            {
                if (addtoFront)
                {
                    IntelliSenseFetchRequestList.AddFirst(intelliSenseRequestNode);
                }
                else
                {
                    IntelliSenseFetchRequestList.AddLast(intelliSenseRequestNode);
                }
            }
        }
        /// <summary>
        /// Empties the queue under the lock. FetchObjectsAsync compares counts, not contents, so a
        /// clear during a running stage also makes it re-queue the remaining stages of the current
        /// request.
        /// </summary>
        public void ClearIntelliseFechRequestList()
        {
            lock (IntelliSenseFetchRequestListLockObj)
            {
                IntelliSenseFetchRequestList.Clear();
            }
        }

        /// <summary>
        /// Removes the head request when removeFront is true and does nothing when it is false. The
        /// list must not be empty, because RemoveFirst throws InvalidOperationException on an empty
        /// list.
        /// </summary>
        public void RemoveItemFromIntelliseFechRequestList(bool removeFront)
        {
            lock (IntelliSenseFetchRequestListLockObj)
            {
                if (removeFront)
                {
                    IntelliSenseFetchRequestList.RemoveFirst();
                }
            }
        }
        #endregion Private members
        #region Constructors

        /// <summary>
        /// Stores the provider, document URI, user and database version, and creates the one
        /// ConnectionAdapter that every query of this instance goes through. Because of that,
        /// cancelling the adapter reaches whichever query is running. The request queue starts
        /// empty and no drain is marked as in progress.
        /// </summary>
        public IntellisenseMetadata(DbProvider dbProvider,
                                            String connectedUser,
                                            String docURI,
                                            DatabaseVersion dbBVersion)
        {
            m_connectionAdapter = new ConnectionAdapter(dbProvider);

            Provider = dbProvider;

            DocumnetURI = docURI;
            ConnectedUser = connectedUser;
            DBVersion = dbBVersion;
            IntelliSenseFetchRequestList = new LinkedList<IntelliSenseRequest>();
            IntelliSenseFetchForSchemaInProgress = false;

        }
        #endregion Constructors

        /// <summary>
        /// Looks up objects on demand by name, child name, owner and type. A new
        /// OracleObjectMetaData is built on each call, so it uses whatever DBVersion is current,
        /// which FetchAllObjectsAsync may have refreshed from the server.
        /// </summary>
        public async Task<List<CompletionItem>> GetObjectsAsync(String name, String childObjectName, String owner, SchemaObjectType objType, DbConnection dbConnection)
        {
            OracleObjectMetaData omd = new OracleObjectMetaData(DBVersion, Provider);

            return await omd.GetObjectsAsync(name, childObjectName, owner, objType, dbConnection, CancellationTokenSrc.Token);
        }

        /// <summary>
        /// Same delegation as the overload above, but several objects are described by one request
        /// parameter.
        /// </summary>
        public async Task<List<CompletionItem>> GetObjectsAsync(FetchMultipleObjectsRequestParameter reqParameter, DbConnection dbConnection)
        {
            OracleObjectMetaData omd = new OracleObjectMetaData(DBVersion, Provider);

            return await omd.GetObjectsAsync(reqParameter, dbConnection, CancellationTokenSrc.Token);
        }

        /// <summary>
        /// Fetch all data required for intellisense 
        /// </summary>
        /// <param name="dbConn"></param>
        /// <param name="hostingProviderService"></param>
        /// <returns></returns>
        public async Task FetchObjectsAsync(DbConnection dbConn, ICommunicationManager hostingProviderService)
        {
            LinkedListNode<IntelliSenseRequest> intelliSenseRequestNode = null;
            int previousRequestListcount = 0;
            string schema = String.Empty;
            bool connectedUser = false;
            string currentFileURI = String.Empty;
            string requestId = String.Empty;
            string connectedorOtherUser = String.Empty;
            IntelliSenseRequest intelliSenseRequest;

            // Drains the queue one request at a time, in stages. After each stage the loop checks
            // whether the queue size has changed. If it has, the rest of this request is queued at
            // the back and the loop restarts with the new head, so a request added to the front is
            // served before the remaining stages of the current one.
            while (IntelliSenseFetchRequestList.Count > 0)
            {
                IntelliSenseFetchForSchemaInProgress = true;

                // The head is read here and then removed under the lock. previousRequestListcount
                // is the queue size right after the removal and is the baseline for spotting
                // requests added while a stage awaits.
                intelliSenseRequestNode = IntelliSenseFetchRequestList.First;
                intelliSenseRequest = intelliSenseRequestNode.Value;
                RemoveItemFromIntelliseFechRequestList(true);

                previousRequestListcount = IntelliSenseFetchRequestList.Count;

                schema = intelliSenseRequest.Schema;
                connectedUser = intelliSenseRequest.ConnectedUser;
                connectedorOtherUser = connectedUser ? "connected" : "other";

                // Stage one: only a full request for the connected user fetches the user list,
                // which is sent to the host as the schema list.
                if (connectedUser && intelliSenseRequest.DataToFetch == DataToFetch.All)
                {
                    Logger.Log("Fetching schemalist for connected user.", "FetchObjectsAsync");

                    await FetchSchemaList(dbConn, schema, hostingProviderService);

                    Logger.Log("Fetched schemalist for connected user.", "FetchObjectsAsync");
                }
                // The queue size changed during stage one, so the request goes back as a full
                // request and the new head runs first. Example: with one request queued the
                // baseline is 0; if another is added at the front meanwhile, the count becomes 1,
                // the current request moves to the tail and the new one is processed next.
                if (previousRequestListcount != IntelliSenseFetchRequestList.Count)
                {
                    AddIntelliseFechRequestToList(false, new IntelliSenseRequest()
                    {
                        Schema = intelliSenseRequest.Schema,
                        ConnectedUser = intelliSenseRequest.ConnectedUser,
                        DataToFetch = DataToFetch.All
                    });
                    continue;
                }

                // Stage two: the schema's objects, fetched only for a full request.
                if (intelliSenseRequest.DataToFetch == DataToFetch.All)
                {
                    Logger.Log("Fetching objects for " + connectedorOtherUser + " user.", "FetchObjectsAsync");

                    await FetchAllObjectsAsync(dbConn, schema, hostingProviderService, connectedUser);

                    Logger.Log("Fetched objects for " + connectedorOtherUser + " user.", "FetchObjectsAsync");
                }
                // Interrupted after stage two. The request is re-queued with DataToFetch set to
                // All_Table_Columns combined with Public_Synonyms, the flags of the two later
                // stages.
                if (previousRequestListcount != IntelliSenseFetchRequestList.Count)
                {
                    AddIntelliseFechRequestToList(false, new IntelliSenseRequest()
                    {
                        Schema = intelliSenseRequest.Schema,
                        ConnectedUser = intelliSenseRequest.ConnectedUser,
                        DataToFetch = DataToFetch.All_Table_Columns | DataToFetch.Public_Synonyms
                    });
                    continue;
                }

                // Stage three: columns, run for a full request or for one whose DataToFetch equals
                // All_Table_Columns. The test compares the whole value with ==, not individual
                // flags.
                if (intelliSenseRequest.DataToFetch == DataToFetch.All || intelliSenseRequest.DataToFetch == DataToFetch.All_Table_Columns)
                {
                    Logger.Log("Fetching columns for " + connectedorOtherUser + " user.", "FetchObjectsAsync");

                    await FetchAllColumnsAsync(dbConn, schema, hostingProviderService, connectedUser);

                    Logger.Log("Fetched columns for " + connectedorOtherUser + " user.", "FetchObjectsAsync");
                }
                // Public synonyms are fetched only for connected-user requests. For another schema
                // the request ends after its columns and goes straight to the ready event.
                if (connectedUser)
                {
                    // Interrupted after stage three. Only the synonym stage is re-queued.
                    if (previousRequestListcount != IntelliSenseFetchRequestList.Count)
                    {
                        AddIntelliseFechRequestToList(false, new IntelliSenseRequest()
                        {
                            Schema = intelliSenseRequest.Schema,
                            ConnectedUser = intelliSenseRequest.ConnectedUser,
                            DataToFetch = DataToFetch.Public_Synonyms
                        });
                        continue;
                    }
                    if (intelliSenseRequest.DataToFetch == DataToFetch.All || intelliSenseRequest.DataToFetch == DataToFetch.Public_Synonyms)
                    {
                        Logger.Log("Fetching public synoyms for " + connectedorOtherUser + " user.", "FetchObjectsAsync");

                        await FetchPublicSynonymsAsync(dbConn, schema, hostingProviderService);

                        Logger.Log("Fetched public synoyms for " + connectedorOtherUser + " user.", "FetchObjectsAsync");
                    }
                }
                // Reached only when a request passes all of its stages without an interruption
                // causing a continue. The host is told that completion data for this document and
                // schema is ready.
                Logger.Log("Sending Intellisense built notification");

                await hostingProviderService.SendEventToChannelAsync(
                                IntelliSenseReadyEvent.Event, new IntellisenseReadyParameters()
                                {
                                    Uri = DocumnetURI,
                                    Schema = intelliSenseRequest.Schema
                                }
                    );

                Logger.Log("Intellisense built notification sent.");
            }
            // The queue was found empty at the top of the loop, so the drain is finished.
            IntelliSenseFetchForSchemaInProgress = false;
        } 

        /// <summary>
        /// Public function to fetch all objects metadata
        /// </summary>
        /// <param name="dbConn"></param>
        /// <param name="schema"></param>
        /// <param name="hostingProviderService"></param>
        /// <returns></returns>
        public async Task<List<AllObjectsData>> FetchAllObjectsAsync(DbConnection dbConn, String schema, ICommunicationManager hostingProviderService, bool connectedUser)
        {
            List<AllObjectsData> objectslist = null;
            // Returns null without querying when there is no connection or cancellation has been
            // requested. Otherwise DBVersion is refreshed from the server version string before
            // the query, and later GetObjectsAsync calls use the refreshed value.
            if (dbConn != null && !CancellationTokenSrc.IsCancellationRequested)
            {
                DBVersion = UtilsBase.GetDBVersion(dbConn.ServerVersion);

                objectslist = await PrepareAllObjectsListAsync(dbConn, schema,hostingProviderService, connectedUser);
            }
            return objectslist;
        }

        /// <summary>
        /// Public function to fetch all columns data
        /// </summary>
        /// <param name="dbConn"></param>
        /// <param name="schema"></param>
        /// <param name="hostingProviderService"></param>
        /// <returns></returns>
        public async Task<List<AllColumnData>> FetchAllColumnsAsync(DbConnection dbConn, String schema, ICommunicationManager hostingProviderService, bool connectedUser)
        {
            List<AllColumnData> columnList = null;
            // A null connection or earlier cancellation returns null without querying. The rows
            // themselves reach the host through channel events rather than through this result.
            if (dbConn != null && !CancellationTokenSrc.IsCancellationRequested)
            {
                columnList = await PrepareAllColumnsListAsync(dbConn, schema, hostingProviderService, connectedUser);
            }
            return columnList;
        }

        /// <summary>
        /// Public function to fetch the schema list
        /// </summary>
        /// <param name="dbConn"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public async Task<List<string>> FetchSchemaList(DbConnection dbConn, String schema,ICommunicationManager hostingProviderService)
        {            
            // Starts as an empty list, so a cancelled call or a connection that is not open yields
            // an empty list, not null.
            List<String> schemas = new List<String>();
            if (!CancellationTokenSrc.IsCancellationRequested)
            {
                DbCommand dbCommand = Provider.CreateDbProviderCommand();
                dbCommand.CommandText = "SELECT USERNAME FROM ALL_USERS ORDER BY USERNAME";
                DbDataReader reader = null;
                // dbConn must not be null, because its State is read without a check. When the
                // connection is not open, nothing is queried and the empty list is returned.
                if (dbConn.State == ConnectionState.Open)
                {
                    try
                    {                        
                        dbCommand = dbConn.CreateCommand();
                        dbCommand.CommandText = "SELECT USERNAME FROM ALL_USERS ORDER BY USERNAME";

                        Logger.Log("Executing sql to get user information.","FetchSchemaList");

                        // Runs the ordered ALL_USERS query through the shared adapter with the
                        // shared token, so CancelQueryExecution can stop it while it runs.
                        reader = await m_connectionAdapter.ExecuteQueryAdapterExtAsync(dbCommand, CancellationTokenSrc.Token);
                        
                        Logger.Log("Executed sql to get user information.", "FetchSchemaList");

                        String user = String.Empty;
                        int count = 0;

                        Logger.Log("Reading user information.", "FetchSchemaList");
                        // Each row adds one user name. The whole list is then sent in a single
                        // event, not in batches, together with the document URI and the requested
                        // schema.
                        while (await reader.ReadAsync())
                        {
                            schemas.Add((String)reader["USERNAME"]);
                            count++;
                        }                        
                        Logger.Log("Read user information.",  "FetchSchemaList");

                        Logger.Log("Sending users data to channel.", "FetchSchemaList");
                        
                        await hostingProviderService.SendEventToChannelAsync(
                        IntelliSenseSchemaList.Event,new IntelliSenseSchemaListEventParams() { OwnerUri = DocumnetURI, SchemaList = schemas ,Schema = schema});
                        
                        Logger.Log("Sent users data to channel.", "FetchSchemaList");
                    }
                    catch
                    {
                        Logger.Log("Exception while fetching user data.", "FetchSchemaList");
                        // A failure after cancellation counts as a normal stop and returns the
                        // names read so far. Any other failure is logged and rethrown to
                        // FetchObjectsAsync.
                        if (CancellationTokenSrc.Token.IsCancellationRequested)
                            return schemas;
                        throw;
                    }
                    finally
                    {
                        // Runs on every exit path, including the early return after cancellation,
                        // so the command is disposed and the reader closed each time.
                        if (dbCommand != null)
                            dbCommand.Dispose();
                        if (reader != null)
                            reader.Close();
                    }
                }
            }
            return schemas;
        }

        /// <summary>
        /// Public function to fetch the public synonyms
        /// </summary>
        /// <param name="dbConn"></param>
        /// <param name="schema"></param>
        /// <param name="hostingProviderService"></param>
        /// <returns></returns>
        public async Task<List<SynonymData>> FetchPublicSynonymsAsync(DbConnection dbConn, String schema, ICommunicationManager hostingProviderService)
        {
            List<SynonymData> publicSynonymsList = null;
            // Null connection or earlier cancellation returns null without querying. Otherwise the
            // synonyms are streamed to the host and the return value is whatever the reader left
            // unsent.
            if (dbConn != null && !CancellationTokenSrc.IsCancellationRequested)
            {
                publicSynonymsList = await PreparePublicSynonymsListAsync(dbConn, schema, hostingProviderService);
            }
            return publicSynonymsList;
        }

        /// <summary>
        /// Sets the provider fetch size to the reported row size times BatchSize. For example, a
        /// row size of 200 gives 200 * 15000 = 3,000,000, so one round trip can carry a full batch
        /// of rows of that size.
        /// </summary>
        private void SetFetchSize(DbDataReader reader, long rowSize)
        {
            long fetchSize = rowSize * IntellisenseMetadata.BatchSize;            
            Provider.SetFetchSize(reader, fetchSize);
        }

        #region Port from DBRetrieval

        /// <summary>
        /// Asychronously prepares a list with data of all all tables and columns in the connected database.
        /// NOTE: this list may in reality be very big. It may take considerable time to build it and also to retrieve
        /// potentially a number of rows representing all columns. Therefore the loop that frequently returns
        /// control to calling entity (for instance during fetching of data from database), checks the cancellation flag
        /// and aborts, if cancel has been requested.
        /// 
        /// Aborting in this method is done without raising errors up the callstack (which it might otherwise have done
        /// in the case of the exception "OperationCancelledException" being thrown).
        /// 
        /// Aborting is a valid way of terminating because of the way this method is intended to work.
        /// 
        /// </summary>
        /// <param name="dbConn">The database connection handle</param>
        /// <returns>The List of all objects and columns in the table</returns>
        internal async Task<List<AllColumnData>> PrepareAllColumnsListAsync(DbConnection dbConn,
            string schema, ICommunicationManager hostingProviderService, bool connectedUser)
        {
            // Holds only the rows of the batch not yet sent and is reset to null after each send.
            // So a complete read, or one with no rows, returns null, and a non-null result is the
            // unsent part of a batch cut short by cancellation.
            List<AllColumnData> columnList = null;
            string connectedorOtherUser = connectedUser ? "connected" : "other";
            if (!CancellationTokenSrc.IsCancellationRequested)
            {
                DbCommand cmd = Provider.CreateDbProviderCommand();

                if (dbConn.State == ConnectionState.Open)
                {
                    DbDataReader reader = null;

                    try
                    {
                        String tableName = String.Empty;
                        String columnName = String.Empty;
                        String dataType = String.Empty;
                        String nullable = String.Empty;
                        // Binds the schema name to the positional :1 placeholder, so the owner
                        // value is passed as a parameter and not built into the SQL text.
                        List<AdapterParameter> parameters = new List<AdapterParameter>
                        {
                            new AdapterParameter(schema, DbType.String)
                        };
                        if (!CancellationTokenSrc.IsCancellationRequested)
                        {
                            cmd = Provider.CreateDbProviderCommand();

                            if (dbConn.State == ConnectionState.Open)
                            {
                                String sql = @"
SELECT  TABLE_NAME,
        COLUMN_NAME,
        DATA_TYPE,
        NULLABLE,
        OWNER
FROM    ALL_TAB_COLUMNS WHERE <WHERECLAUSE> ORDER BY TABLE_NAME,COLUMN_ID";
                                // The placeholder becomes an owner filter. Rows are ordered by
                                // table name and column position, so each table's columns arrive
                                // together and in definition order.
                                sql = sql.Replace("<WHERECLAUSE>", "OWNER =:1");

                                Logger.Log("Executing all_table columns sql for user: " + connectedorOtherUser + ".", "PrepareAllColumnsListAsync");

                                (DbDataReader r, long size) = await m_connectionAdapter.ExecuteQueryAdapterExtAsync(sql
                                        , CommandType.Text
                                        , false
                                        , false
                                        , 0
                                        , -1
                                        , parameters
                                        , dbConn, CancellationTokenSrc.Token);

                                reader = r;
                                // Tunes how many rows each database round trip brings back, using
                                // the size the adapter returned with the reader.
                                SetFetchSize(reader, size);

                                Logger.Log("Executed all_table columns sql for user: " + connectedorOtherUser + ".", "PrepareAllColumnsListAsync");


                                // count is the number of rows in the current batch. batchSize
                                // starts at InitialBatchSize and switches to BatchSize after the
                                // first send.
                                long count = 0;
                                long batchCount = 1;
                                long batchSize = IntellisenseMetadata.InitialBatchSize;

                                // ReadAsync receives the shared token, so a cancellation during
                                // the read loop ends up in the catch below rather than finishing
                                // the read.
                                while (await reader.ReadAsync(CancellationTokenSrc.Token))
                                {
                                    // A new list is started for each batch instead of clearing the
                                    // old one, so this method never changes a list after it has
                                    // been handed to an event.
                                    if (columnList == null)
                                    {
                                        Logger.Log(String.Format("Reading all_table columns for batch# : {0}, user: {1}.", batchCount,connectedorOtherUser), "PrepareAllColumnsListAsync");

                                        columnList = new List<AllColumnData>();
                                    }
                                    // Data types that need quoting are wrapped in double quotes. A
                                    // NULLABLE value of "N" becomes "NOT NULL", and any other
                                    // value leaves Nullable null. QuoteNeeded is judged on the
                                    // column name.
                                    columnList.Add(new AllColumnData()
                                    {
                                        Name = (String)reader["COLUMN_NAME"],
                                        TableName = (String)reader["TABLE_NAME"],
                                        DataType = UtilsBase.IdentifierNeedsQuotes((string)reader["DATA_TYPE"], true) ? "\"" + (String)reader["DATA_TYPE"] + "\"" : (String)reader["DATA_TYPE"],
                                        Nullable = (String.Equals((String)reader["NULLABLE"], "N") ? "NOT NULL" : null),
                                        QuoteNeeded = UtilsBase.IdentifierNeedsQuotes((String)reader["COLUMN_NAME"], true),
                                        Owner = (String)reader["OWNER"]
                                    });
                                    count++;
                                    // When the batch is full it is sent with the document URI,
                                    // schema and connected-user flag. Then the counters reset and
                                    // later batches use the larger size.
                                    if (count == batchSize)
                                    {
                                        Logger.Log(String.Format("Sending all_table columns to channel for batch# : {0}, user: {1}, record Count:{2}.", batchCount,connectedorOtherUser, count), "PrepareAllColumnsListAsync");

                                        await hostingProviderService.SendEventToChannelAsync(
                                            IntelliSenseColumnsData.Event
                                            , new IntelliSenseColumnsDataEventParams()
                                            {
                                                OwnerUri = DocumnetURI,
                                                ColumnList = columnList,
                                                Schema = schema,
                                                ConnUser = connectedUser
                                            }
                                            );

                                        Logger.Log(String.Format("Sent all_table columns to channel for batch# : {0}, user: {1}, record Count:{2}.", batchCount,connectedorOtherUser,count), "PrepareAllColumnsListAsync");

                                        columnList = null;
                                        count = 0;
                                        batchCount++;
                                        batchSize = IntellisenseMetadata.BatchSize;
                                    }
                                }
                                // Sends the last partial batch. When the total is an exact batch
                                // boundary (for example exactly 25 rows) or there were no rows,
                                // count is zero here and nothing more is sent.
                                if (count > 0)
                                {
                                    Logger.Log(String.Format("Sending all_table columns to channel for user: {0}, record Count:{1}.", connectedorOtherUser,count), "PrepareAllColumnsListAsync");
                                    await hostingProviderService.SendEventToChannelAsync(
                                            IntelliSenseColumnsData.Event
                                            , new IntelliSenseColumnsDataEventParams()
                                            {
                                                OwnerUri = DocumnetURI,
                                                ColumnList = columnList,
                                                Schema = schema,
                                                ConnUser = connectedUser
                                            }
                                            );
                                    Logger.Log(String.Format("Sent all_table columns to channel for user: {0}, record Count:{1}.", connectedorOtherUser, count), "PrepareAllColumnsListAsync");

                                    columnList = null;
                                }
                            }
                        }
                    } catch 
                    {
                        Logger.Log("Exception while fetching all_table columns for user: " + connectedorOtherUser + ".", "PrepareAllColumnsListAsync");
                        // After cancellation the rows gathered but not yet sent are returned
                        // instead of throwing. Any other failure is logged and propagates to
                        // FetchObjectsAsync, which then stops its loop.
                        if (CancellationTokenSrc.Token.IsCancellationRequested)
                            return columnList;
                        throw;
                    }
                    finally
                    {
                        // Runs on every exit path, including the return after cancellation, so the
                        // command is disposed and the reader closed.
                        if (cmd != null)
                            cmd.Dispose();
                        if (reader != null)
                            reader.Close();
                    }
                }
            }
            return columnList;
        }

        /// <summary>
        /// Reads all synonyms owned by PUBLIC. The query does not use the schema argument, which is
        /// only echoed in each event. Batching, cancellation and cleanup follow the same pattern as
        /// the column reader, and the return value is likewise null unless cancellation interrupts
        /// a batch.
        /// </summary>
        private async Task<List<SynonymData>> PreparePublicSynonymsListAsync(DbConnection dbConn, string schema, ICommunicationManager hostingProviderService)
        {
            List<SynonymData> publicSynonyms = null;
            if (!CancellationTokenSrc.IsCancellationRequested)
            {
                DbCommand cmd = Provider.CreateDbProviderCommand();
                DbDataReader reader = null;
                if (dbConn.State == ConnectionState.Open)
                {
                    try
                    {
                        long count = 0;
                        string synonymName = String.Empty;
                        string tableOwner = String.Empty;
                        string tableName = String.Empty;

                        cmd = Provider.CreateDbProviderCommand();
                        Logger.Log("Executing public synonyms sql.", "PreparePublicSynonymsListAsync");

                        (DbDataReader r, long size) = await m_connectionAdapter.ExecuteQueryAdapterExtAsync(@"
SELECT  SYNONYM_NAME,               
        TABLE_OWNER,
        TABLE_NAME
FROM    ALL_SYNONYMS  WHERE OWNER = 'PUBLIC'"
                                        , CommandType.Text
                                        , false
                                        , false
                                        , 0
                                        , -1
                                        , null
                                        , dbConn, CancellationTokenSrc.Token);
                        reader = r;
                        SetFetchSize(reader, size);

                        Logger.Log("Executed public synonyms sql.", "PreparePublicSynonymsListAsync");

                        synonymName = String.Empty;
                        tableOwner = String.Empty;
                        tableName = String.Empty;

                        long batchCount = 1;

                        long batchSize = IntellisenseMetadata.InitialBatchSize;

                        while (await reader.ReadAsync(CancellationTokenSrc.Token))
                        {
                            if (publicSynonyms == null)
                            {
                                Logger.Log(String.Format("Reading public synonyms for batch# : {0}", batchCount), "PreparePublicSynonymsListAsync");
                                publicSynonyms = new List<SynonymData>();
                            }
                            // QuoteNeeded is judged on the synonym name only. The target owner and
                            // table name are passed through exactly as read.
                            publicSynonyms.Add(new SynonymData()
                            {
                                Name = (String)reader["SYNONYM_NAME"],
                                TableName = (String)reader["TABLE_NAME"],
                                TableOwner = (String)reader["TABLE_OWNER"],
                                QuoteNeeded = UtilsBase.IdentifierNeedsQuotes((String)reader["SYNONYM_NAME"], true)
                            });
                            count++;
                            // Here the batch size is raised before the send instead of after,
                            // which gives the same sizes: 25 rows in the first event, then 15000
                            // per event.
                            if (count == batchSize)
                            {
                                batchSize = IntellisenseMetadata.BatchSize;
                                Logger.Log(String.Format("Sending public synonyms to channel for batch# : {0}, record Count:{1}", batchCount, count), "PreparePublicSynonymsListAsync");
                                await hostingProviderService.SendEventToChannelAsync(
                                        IntelliSensePublicSynonymsData.Event
                                        , new IntelliSensePublicSynonymsDataEventParams()
                                        {
                                            OwnerUri = DocumnetURI,
                                            PublicSynonymList = publicSynonyms,
                                            Schema = schema
                                        }
                                        );
                                Logger.Log(String.Format("Sent public synonyms to channel for batch# : {0}, record Count:{1}", batchCount, count), "PreparePublicSynonymsListAsync");

                                count = 0;
                                publicSynonyms = null;
                                batchCount++;
                            }
                        }
                        // Sends the remaining rows. Nothing is sent here when the total ended
                        // exactly on a batch boundary.
                        if (count > 0)
                        {
                            Logger.Log(String.Format("Sending public synonyms to channel, record Count:{0} ", count), "PreparePublicSynonymsListAsync");

                            await hostingProviderService.SendEventToChannelAsync(
                                IntelliSensePublicSynonymsData.Event
                                , new IntelliSensePublicSynonymsDataEventParams()
                                {
                                    OwnerUri = DocumnetURI,
                                    PublicSynonymList = publicSynonyms,
                                    Schema = schema
                                }
                                );
                            Logger.Log(String.Format("Sent public synonyms to channel , record Count:{0} ", count), "PreparePublicSynonymsListAsync");


                            publicSynonyms = null;
                        }
                    }
                    catch
                    {
                        Logger.Log("Exception while fetching  public synonyms.", "PreparePublicSynonymsListAsync");
                        // After cancellation the unsent synonyms are returned quietly. Any other
                        // exception is rethrown after logging.
                        if (CancellationTokenSrc.Token.IsCancellationRequested)
                            return publicSynonyms;
                        throw;
                    }
                    finally
                    {

                        if (cmd != null)
                            cmd.Dispose();
                        if (reader != null)
                            reader.Close();
                    }
                }
            }
            return publicSynonyms;
        }

        /// <summary>
        /// Streams the schema's tables, views, sequences, procedures, packages, synonyms and
        /// functions to the host. It uses the same small-then-large batching, cancellation handling
        /// and cleanup as the column reader.
        /// </summary>
        private async Task<List<AllObjectsData>> PrepareAllObjectsListAsync(DbConnection dbConn
                                                ,string schema
                                                ,ICommunicationManager hostingProviderService
                                                ,bool connetedUser)
        {
            List<AllObjectsData> allobjectsList = null;
            DbCommand cmd = null;
            DbDataReader reader = null;
            string connectedorOtherUser = connetedUser ? "connected" : "other";
            if (!CancellationTokenSrc.IsCancellationRequested)
            {
                if (dbConn.State == ConnectionState.Open)
                {
                    // The schema name is bound to the positional :1 owner filter of the query
                    // below.
                    List<AdapterParameter> parameters = new List<AdapterParameter>
                        {
                            new AdapterParameter(schema, DbType.String)
                        };
                    try
                    {
                        cmd = Provider.CreateDbProviderCommand();
                        long count = 0;
                        String sql = @"
SELECT  OBJECT_NAME,
        OBJECT_TYPE
FROM    ALL_OBJECTS  WHERE OWNER = :1 AND OBJECT_TYPE IN ('TABLE' , 'VIEW', 'SEQUENCE', 'PROCEDURE', 'PACKAGE', 'SYNONYM' , 'FUNCTION')";

                        int tickCount = Environment.TickCount;
                        Logger.Log("Executing all objects sql for user: " + connectedorOtherUser, "PrepareAllObjectsListAsync");

                        (DbDataReader r, long size) = await m_connectionAdapter.ExecuteQueryAdapterExtAsync(sql
                                                    , CommandType.Text
                                                    , false
                                                    , false
                                                    , 0
                                                    , -1
                                                    , parameters
                                                    , dbConn, CancellationTokenSrc.Token);
                        reader = r;
                        SetFetchSize(reader, size);

                        Logger.Log("Executed all objects sql for user: " + connectedorOtherUser, "PrepareAllObjectsListAsync");

                        long batchCount = 1;
                        long batchSize = IntellisenseMetadata.InitialBatchSize;

                        while (await reader.ReadAsync(CancellationTokenSrc.Token))
                        {
                            if (allobjectsList == null)
                            {
                                allobjectsList = new List<AllObjectsData>();
                                Logger.Log(String.Format("Reading all objects for batch# : {0}, user: {1}", batchCount, connectedorOtherUser), "PrepareAllObjectsListAsync");
                            }

                            // Owner is taken from the schema argument, since the query filters on
                            // it and does not select OWNER. The type text is upper-cased before
                            // the map lookup, so the lookup does not depend on the case the driver
                            // returns.
                            allobjectsList.Add(new AllObjectsData()
                            {
                                Owner = schema,
                                Name = (String)reader[OBJECT_NAME],
                                QuoteNeeded = UtilsBase.IdentifierNeedsQuotes((String)reader[OBJECT_NAME], true),
                                Type = SchemaTypeVsObjectType[((String)reader["OBJECT_TYPE"])?.ToUpper()]
                            });
                            count++;
                            // A full batch is sent with the document URI and schema. The list is
                            // then replaced on the next row, and batches after the first hold
                            // BatchSize rows.
                            if (count == batchSize)
                            {
                                Logger.Log(String.Format("Sending all objects to channel for batch# : {0}, user: {1}", batchCount, connectedorOtherUser), "PrepareAllObjectsListAsync");

                                await hostingProviderService.SendEventToChannelAsync(
                                        IntelliSenseAllObjectsData.Event
                                        , new IntelliSenseAllObjectsDataEventParams()
                                        {
                                            OwnerUri = DocumnetURI,
                                            ObjectList = allobjectsList,
                                            Schema = schema
                                        }
                                        );

                                Logger.Log(String.Format("Sent all objects to channel for batch# : {0}, user: {1}.", batchCount, connectedorOtherUser), "PrepareAllObjectsListAsync");


                                allobjectsList = null;
                                count = 0;
                                batchCount++;
                                batchSize = IntellisenseMetadata.BatchSize;
                            }

                        }
                        // Sends any rows left after the loop. With exactly 25 rows the only event
                        // is the first batch and count is zero here.
                        if (count > 0)
                        {
                            Logger.Log(String.Format("Sending all objects to channel for user: {0}, record Count:{1}", connectedorOtherUser, count), "PrepareAllObjectsListAsync");

                            await hostingProviderService.SendEventToChannelAsync(
                                IntelliSenseAllObjectsData.Event
                                , new IntelliSenseAllObjectsDataEventParams()
                                {
                                    OwnerUri = DocumnetURI,
                                    ObjectList = allobjectsList,
                                    Schema = schema
                                }
                                );

                            Logger.Log(String.Format("Sent all objects to channel for user: {0}, record Count:{1}", connectedorOtherUser, count), "PrepareAllObjectsListAsync");

                            allobjectsList = null;
                        }

                    }
                    catch
                    {
                        Logger.Log("Exception while fetching  all objects for user: " + connectedorOtherUser,"PrepareAllObjectsListAsync");
                        // Cancellation turns the failure into a normal return of the unsent rows.
                        // Other errors are logged and rethrown.
                        if (CancellationTokenSrc.Token.IsCancellationRequested)
                            return allobjectsList;
                        throw;
                    }
                    finally
                    {
                        if (cmd != null)
                            cmd.Dispose();
                        if (reader != null)
                            reader.Close();
                    }
                }
            }
            return allobjectsList;
        }

        #endregion Port from DBRetrieval
        /// <summary>
        /// Cancels the shared token and then the adapter's running command. Any exception from
        /// either is swallowed, so the caller gets no error. Because the token source is not
        /// renewed, this instance stays cancelled for all later fetches.
        /// </summary>
        public void CancelQueryExecution()
        {
            try
            {
                CancellationTokenSrc.Cancel();                
                m_connectionAdapter?.Cancel();
            }
            catch
            {

            }
        }
    
    }
}
