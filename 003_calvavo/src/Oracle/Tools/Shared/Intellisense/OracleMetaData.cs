/*
 * Provides query helpers and the shared base for Oracle completion metadata. The
 * LanguageServiceDbExtensions wrappers run a ConnectionAdapter call. If that call fails with a
 * lost connection while no cancellation is pending, they close and reopen the same DbConnection
 * and repeat the call once. OracleMetaData routes every describe query through the retrying
 * wrapper, builds ordered bind lists, and classifies synonym targets so it can dispatch to column,
 * procedure or package lookups. Subclasses override FetchObjectsAsync, whose base versions return
 * empty lists.
 */
using Oracle.Management.Omo;
using ZalraNia.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Utilities;

namespace Oracle.Tools.Shared.Intellisense
{
    public static class LanguageServiceDbExtensions
    {
        /// <summary>
        /// Returns the reader together with the row size the adapter reports. A failure is judged a
        /// lost connection by the unmanaged Oracle provider's check, whatever provider the adapter
        /// was built with. Only then, and only when the token is not cancelled, is one
        /// reconnect-and-retry made.
        /// </summary>
        internal static async Task<(DbDataReader,long)> ExecuteQueryAdapterExtAsync(this ConnectionAdapter connAdapter, string queryToexecute,
            CommandType cmdType, bool addtoStatementCache, bool bindbyName, int skipFrames, int Initlongfetchsize,
            List<AdapterParameter> paramCollection, DbConnection dbConnection, CancellationToken token, long fetcSize = 0)
        {
            DbDataReader reader = null;
            long rowSize = 0 ;
            bool reconnectAndProcessAgain = false;
            try
            {
                (reader, rowSize) = await connAdapter.ExecuteQueryAdapterAsync(queryToexecute, cmdType, addtoStatementCache, bindbyName
                            , skipFrames, Initlongfetchsize, paramCollection, dbConnection, token, fetcSize);

            }
            catch (Exception e)
            {
                if(!token.IsCancellationRequested && 
                    Utils.IsConnectionLost(dbConnection,ConnectionServiceProvider.GetProvider(Management.Omo.OracleDBProviderType.Unmanaged),e))
                {
                    reconnectAndProcessAgain = true;
                }
                else
                {
                    throw;
                }
            }
            // The retry sits outside the catch block, so an error from the second attempt, or
            // ConnectionReconnectFailedException from reconnecting, reaches the caller with no
            // further retry; it reuses the same parameters and fetch settings.
            if (reconnectAndProcessAgain)
            {
                ReconnectConnection(dbConnection);

                (reader, rowSize) = await connAdapter.ExecuteQueryAdapterAsync(queryToexecute, cmdType, addtoStatementCache, bindbyName
                       , skipFrames, Initlongfetchsize, paramCollection, dbConnection, token, fetcSize);
            }
            return (reader,rowSize);
        }

        /// <summary>
        /// Applies the same one-retry pattern to a ready DbCommand; because the reconnect acts on
        /// cmd.Connection, the same command object is executed again on the reopened connection.
        /// </summary>
        internal static async Task<DbDataReader> ExecuteQueryAdapterExtAsync(this ConnectionAdapter connAdapter, DbCommand cmd, CancellationToken cancellationToken)
        {
            DbDataReader reader = null;
            bool reconnectAndProcessAgain = false;
            try
            {
                reader = await connAdapter.ExecuteQueryAdapterAsync(cmd, cancellationToken);
            }
            catch (Exception e)
            {
                if (!cancellationToken.IsCancellationRequested &&
                    Utils.IsConnectionLost(cmd.Connection,ConnectionServiceProvider.GetProvider(Management.Omo.OracleDBProviderType.Unmanaged), e))
                {
                    reconnectAndProcessAgain = true;
                }
                else
                {
                    throw;
                }
            }
            if (reconnectAndProcessAgain)
            {
                ReconnectConnection(cmd.Connection);

                reader = await connAdapter.ExecuteQueryAdapterAsync(cmd, cancellationToken);
            }
            return reader;
        }

        /// <summary>
        /// This synchronous DataTable variant has no token, so it checks the adapter's own
        /// IsCancellationRequested, and dataTable is handed to the retry as it is, without being
        /// cleared here.
        /// </summary>
        internal static void FillDataTableExt(this ConnectionAdapter connAdapter, string queryToexecute,
            DataTable dataTable, CommandType cmdType, bool addtoStatementCache, bool bindbyName, int Initlongfetchsize,
            List<AdapterParameter> paramCollection, DbConnection dbConnection)
        {
            bool reconnectAndProcessAgain = false;
            try
            {
                connAdapter.FillDataTable(queryToexecute, dataTable, cmdType, addtoStatementCache, bindbyName
                            , Initlongfetchsize, paramCollection, dbConnection);

            }
            catch(Exception e)
            {
                if (!connAdapter.IsCancellationRequested &&
                    Utils.IsConnectionLost(dbConnection,ConnectionServiceProvider.GetProvider(Management.Omo.OracleDBProviderType.Unmanaged), e))
                {
                    reconnectAndProcessAgain = true;
                }
                else
                {
                    throw;
                }
            }
            if (reconnectAndProcessAgain)
            {
                ReconnectConnection(dbConnection);
                
                connAdapter.FillDataTable(queryToexecute, dataTable, cmdType, addtoStatementCache, bindbyName
                            , Initlongfetchsize, paramCollection, dbConnection);
            }
        }

        /// <summary>
        /// Closes the connection only when its state is exactly Open, logging and ignoring any
        /// close error, then always attempts Open.
        /// </summary>
        private static void ReconnectConnection(DbConnection dbConnection)
        {
            Logger.Log("Trying to reconnect Connection", "ReconnectConnection");
            if (dbConnection.State == ConnectionState.Open)
            {
                Logger.Log("Connection state is Open. Trying to close connection before reconnecting.", "ReconnectConnection");
                try
                {
                    dbConnection.Close();
                    Logger.Log("Connection closed.", "ReconnectConnection");
                }
                catch
                {
                    Logger.Log("Error on closing Connection.", "ReconnectConnection");
                }
            }
            try
            {
                // Any Open failure is logged and replaced by ConnectionReconnectFailedException,
                // which carries no message or inner exception.
                dbConnection.Open();
            }
            catch
            {
                Logger.Log("Error on re-opening Connection. Reconnecting of Connection failed.", "ReconnectConnection");

                throw new ConnectionReconnectFailedException();
            }
            Logger.Log("Reconnecting of Connection succeeded", "ReconnectConnection");
        }
    }

    /// <summary>
    /// Thrown by ReconnectConnection when reopening the connection fails.
    /// </summary>
    public class ConnectionReconnectFailedException : Exception
    {
        public ConnectionReconnectFailedException() { }
    }
    /// <summary>
    /// Base for the per-object-kind metadata classes, holding the SQL lookup, the query and
    /// parameter helpers, and the shared synonym dispatch.
    /// </summary>
    internal abstract class OracleMetaData
    {
        /// <summary>
        /// The bind fragments start with a space so they can be appended directly after a column
        /// name.
        /// </summary>
        internal const string WHERECLAUSE = "<WHERECLAUSE>";
        internal const string BIND_NAME = " = :NAME";
        internal const string OBJECT_BIND_NAME = " = :OBJECT_NAME";
        internal const string WHERE = "WHERE ";
        internal const string OBJECT_NAME = "OBJECT_NAME";
        internal const string SUBPROGRAM_ID = "SUBPROGRAM_ID";
        internal const string DATA_TYPE = "DATA_TYPE";
        internal const string TYPE_NAME = "TYPE_NAME";
        internal const string TYPE_SUBNAME = "TYPE_SUBNAME";
        internal const string TYPE_OWNER = "TYPE_OWNER";
        internal const string ARGUMENT_NAME = "ARGUMENT_NAME";
        internal const string IN_OUT = "IN_OUT";
        internal const string IN_OUT1 = "IN OUT";
        internal const string IN_OUT2 = "IN/OUT";
        internal const string IN = "IN";
        internal const string DEFAULTED = "DEFAULTED";
        internal const string PACKAGE_NAME = "PACKAGE_NAME";
        internal const string COLUMN_NAME = "COLUMN_NAME";
        internal const string ATTR_NAME = "ATTR_NAME";
        internal const string COLUMN = "COLUMN";
        public const string PACKAGEMETHODTOOLTIP = "PACKAGE METHOD";
        public const string OBJECTATTRIBUTETOOLTIP = "OBJECT ATTRIBUTE";
        public const string OBJECTMETHODTOOLTIP = "OBJECT METHOD";
        public const string PROCEDURE_NAME = "PROCEDURE_NAME";
        public const string METHOD_NAME = "METHOD_NAME";
        /// <summary>
        /// Kind values the table and view classification queries are compared against.
        /// </summary>
        public const string RELATIONAL = "RELATIONAL";
        public const string OBJECT = "OBJECT";
        public const string XML = "XML";
        public const string Kind = "Kind";
        internal const string DATA_LEVEL = "DATA_LEVEL";
        internal const string POSITION = "POSITION";
        internal const string ASC = " ASC";
        internal const string RETURN = "RETURN";
        internal const string NULLABLE= "NULLABLE";
        /// <summary>
        /// Set in the constructor to the shared DescribeSQLs.Instance; GetSQL picks a SQL text by
        /// key and database version.
        /// </summary>
        public DescribeSQLs DescribeSQL;
        /// <summary>
        /// Linear scan using the ordinal, case-sensitive string.Equals, where a null list counts as
        /// not found.
        /// </summary>
        protected bool ItemExistinList(List<CompletionItem> items, string name)
        {
            bool found = false;
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (string.Equals(item.Name, name))
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        protected virtual async Task<DbDataReader> ExecuteQuery(string sql, DbProvider provider, DbConnection connection, List<AdapterParameter> parameters, CancellationToken token)
        {
            // Each query gets a fresh ConnectionAdapter over the given provider and is sent as
            // plain text, outside the statement cache, through the retrying extension; the
            // reported row size is discarded.
            var oraQueryExecutor = new ConnectionAdapter(provider);
            DbDataReader reader = null;
            (reader,_) = await oraQueryExecutor.ExecuteQueryAdapterExtAsync(sql, CommandType.Text, false, false, 0, -1, parameters, connection, token);              
            return reader;
        }

        /// <summary>
        /// ExecuteQuery passes bindbyName as false, so the list order matters: name first, owner
        /// second.
        /// </summary>
        protected virtual List<AdapterParameter> GetParameters(string name, string owner)
        {
            List<AdapterParameter> parameters = new List<AdapterParameter>();
            parameters.Add(new AdapterParameter(name, DbType.String));
            parameters.Add(new AdapterParameter(owner, DbType.String));
            return parameters;
        }

        /// <summary>
        /// Three-value form for lookups that also need a method name, in the order name,
        /// methodName, owner.
        /// </summary>
        protected virtual List<AdapterParameter> GetParameters(string name, string methodName, string owner)
        {
            List<AdapterParameter> parameters = new List<AdapterParameter>();
            parameters.Add(new AdapterParameter(name, DbType.String));
            parameters.Add(new AdapterParameter(methodName, DbType.String));
            parameters.Add(new AdapterParameter(owner, DbType.String));
            return parameters;
        }
        /// <summary>
        /// Tables and views yield plain column items without DataType or Nullable. Procedures and
        /// functions go to OracleProcedureMethodMetaData and packages to OraclePackageMetaData,
        /// each with the same name, childObjectName and owner.
        /// </summary>
        protected async Task<List<CompletionItem>> GetSynonymSubObjectsAsync(string name, string childObjectName, string owner, DbProvider provider, DbConnection connection, DatabaseVersion dbVersion, CancellationToken token)
        {
            var parameters = new List<AdapterParameter>();
            parameters = GetParameters(name, owner);
            var sql = DescribeSQL.GetSQL("ObjType", dbVersion);
            Logger.Log("Fetching synonym type....", "GetSynonymSubObjectsAsync");
            var reader = await ExecuteQuery(sql, provider, connection, parameters, token);
            Logger.Log("Fetched synonym type.", "GetSynonymSubObjectsAsync");
            string objectType = string.Empty;
            var objects = new List<CompletionItem>();
            while (await reader.ReadAsync(token))
            {
                objectType = (string)reader["OBJECT_TYPE"];
                switch (objectType)
                {
                    // The column query reuses the name/owner parameters from the type lookup.
                    case "TABLE":
                    case "VIEW":
                        sql = DescribeSQL.GetSQL("Table_Columns", dbVersion);
                        Logger.Log("Fetching table/view info....", "GetSynonymSubObjectsAsync");
                        reader = await ExecuteQuery(sql, provider, connection, parameters, token);
                        Logger.Log("Fetched table/view info.", "GetSynonymSubObjectsAsync");
                        if (reader == null) continue;
                        while (await reader.ReadAsync(token))
                        {
                            objects.Add(new CompletionItem
                            {
                                Name = (string)reader[OracleTableMetaData.COLUMN_NAME],
                                QuoteNeeded = UtilsBase.IdentifierNeedsQuotes((string)reader[OracleTableMetaData.COLUMN_NAME]),
                                ObjectType = SchemaObjectType.Column,
                                Owner = owner,
                                ParentName = name
                            });
                        }
                        break;
                    // The delegate's list is assigned rather than appended, so it replaces any
                    // items gathered earlier.
                    case "PROCEDURE":
                    case "FUNCTION":
                        {
                            var proc = new OracleProcedureMethodMetaData();
                            Logger.Log("Fetching procedure/function info....", "GetSynonymSubObjectsAsync");
                            objects = await proc.FetchObjectsAsync(name, childObjectName, owner, provider, connection, dbVersion, token);
                            Logger.Log("Fetched procedure/function info.", "GetSynonymSubObjectsAsync");
                            break;
                        }
                    // This branch likewise replaces objects, and any OBJECT_TYPE not listed here
                    // adds nothing.
                    case "PACKAGE":
                        {
                            var pack = new OraclePackageMetaData();
                            Logger.Log("Fetching package info....", "GetSynonymSubObjectsAsync");
                            objects = await pack.FetchObjectsAsync(name, childObjectName, owner, provider, connection, dbVersion, token);
                            Logger.Log("Fetched package info.", "GetSynonymSubObjectsAsync");
                            break;
                        }
                }

            }
            return objects;
        }
        public OracleMetaData()
        {
            DescribeSQL = DescribeSQLs.Instance;
        }
        /// <summary>
        /// Default for kinds with no lookup: an already-completed task holding a new empty list,
        /// never null.
        /// </summary>
        public virtual async Task<List<CompletionItem>> FetchObjectsAsync(string name, string childObjectName, string owner, DbProvider provider, DbConnection connection, DatabaseVersion dbVersion, CancellationToken token)
        {

            return await Task.FromResult(new List<CompletionItem>());
        }
        /// <summary>
        /// The batch overload also returns a new empty list in the base class, so only overriding
        /// subclasses fetch anything.
        /// </summary>
        public virtual async Task<List<CompletionItem>> FetchObjectsAsync(FetchMultipleObjectsRequestParameter objectList, DbProvider provider, DbConnection connection, DatabaseVersion dbVersion, CancellationToken token)
        {

            return await Task.FromResult(new List<CompletionItem>());
        }

    }
}
