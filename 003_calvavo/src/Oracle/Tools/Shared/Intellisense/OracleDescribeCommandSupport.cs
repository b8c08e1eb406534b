/*
 * Looks up Oracle synonyms, public synonyms, tables and views for describe-style completion and
 * turns the result rows into CompletionItem lists. Each class overrides FetchObjectsAsync from
 * OracleMetaData and works in two steps. A short first query classifies the object, and its answer
 * picks a second SQL text from DescribeSQL whose rows are mapped to items. Private synonyms are
 * first resolved to their target owner and name and then passed to the shared
 * GetSynonymSubObjectsAsync, while public synonyms are passed to it directly. An exception thrown
 * after cancellation is swallowed, so the caller gets whatever list was built so far.
 */
using Newtonsoft.Json;
using Oracle.Management.Omo;
using ZalraNia.Infrastructure;
using ZalraNia.Utilities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace Oracle.Tools.Shared.Intellisense
{
    /// <summary>
    /// Resolves a private synonym to the object it points at, then lists that object's sub-items.
    /// </summary>
    internal class OracleSynonymMetaData : OracleMetaData
    {
        public override async Task<List<CompletionItem>> FetchObjectsAsync(string name, string childObjectName, string owner, DbProvider provider, DbConnection connection, DatabaseVersion dbVersion, CancellationToken token)
        {
            var objects = new List<CompletionItem>();

            try
            {
                var parameters = new List<AdapterParameter>();
                parameters = GetParameters(name, owner);
                // Both values start empty, so the target lookup below still runs when the SYNONYM
                // query returns no row, just with an empty owner and name.
                string table_owner = string.Empty; string table_name = string.Empty;
                string sql = DescribeSQL.GetSQL("SYNONYM", dbVersion);
                Logger.Log("Fetching synonym info....", "FetchObjectsAsync");
                var reader = await ExecuteQuery(sql, provider, connection, parameters, token);
                Logger.Log("Fetched synonym info.", "FetchObjectsAsync");

                // Each row overwrites the pair, so if several rows come back only the last one is
                // used.
                while (await reader.ReadAsync(token))
                {
                    table_owner = (string)reader["TABLE_OWNER"];
                    table_name = (string)reader["TABLE_NAME"];
                }

                // The resolved target name goes first and its owner third, matching the (name,
                // childObjectName, owner) order of GetSynonymSubObjectsAsync; childObjectName is
                // passed through unchanged for procedure and package lookups.
                objects = await GetSynonymSubObjectsAsync(table_name, childObjectName, table_owner, provider, connection, dbVersion, token);
            }

            catch (Exception ex)
            {
                // Errors are rethrown unless cancellation was requested, in which case the empty
                // list created at the start is returned instead of failing.
                if (!token.IsCancellationRequested)
                    throw;
            }

            return objects;
        }
    }

    /// <summary>
    /// Public synonyms skip the resolution query: name and owner go straight to the shared
    /// sub-object lookup.
    /// </summary>
    internal class OraclePublicSynonymMetaData : OracleMetaData
    {
        public override async Task<List<CompletionItem>> FetchObjectsAsync(string name, string childObjectName, string owner, DbProvider provider, DbConnection connection, DatabaseVersion dbVersion, CancellationToken token)
        {
            var objects = new List<CompletionItem>();

            try
            {
                objects = await GetSynonymSubObjectsAsync(name, childObjectName, owner, provider, connection, dbVersion, token);
            }

            catch (Exception ex)
            {
                if (!token.IsCancellationRequested)
                    throw;
            }

            return objects;
        }
    }

    internal class OracleTableMetaData : OracleMetaData
    {
        public override async Task<List<CompletionItem>> FetchObjectsAsync(string name, string childObjectName, string owner, DbProvider provider, DbConnection connection, DatabaseVersion dbVersion, CancellationToken token)
        {
            var objects = new List<CompletionItem>();

            try
            {
                // The first query only classifies the table, and its Kind column decides which
                // column query runs next.
                string query = DescribeSQL.GetSQL("TableType", dbVersion);
                var parameters = GetParameters(name, owner);
                Logger.Log("Fetching table type....", "FetchObjectsAsync");
                var reader = await ExecuteQuery(query, provider, connection, parameters, token);
                Logger.Log("Fetched table type.", "FetchObjectsAsync");
                string tableKind = string.Empty;
                if (reader != null)
                {
                    while (await reader.ReadAsync(token))
                    {
                        // The as cast turns a database null into null instead of throwing, and the
                        // last row read wins.
                        tableKind = reader[Kind] as string;
                    }
                }
                // RELATIONAL and OBJECT tables share one describe query, while XML tables use the
                // plain column query.
                switch (tableKind)
                {
                    case RELATIONAL:
                    case OBJECT:
                        Logger.Log("Fetching relational/object table info....", "FetchObjectsAsync");
                        query = DescribeSQL.GetSQL("Relational_Object_Table_View", dbVersion);
                        break;
                    case XML:
                        Logger.Log("Fetching xml table info....", "FetchObjectsAsync");
                        query = DescribeSQL.GetSQL("Table_Columns", dbVersion); ;
                        break;
                }

                // The second query reuses the same name/owner parameter list, so both SQL texts
                // have to bind those two values in the same order.
                if (!string.IsNullOrEmpty(query))
                {
                    reader = await ExecuteQuery(query, provider, connection, parameters, token);
                    Logger.Log("Fetched table info.", "FetchObjectsAsync");
                    if (reader != null)
                    {
                        while (await reader.ReadAsync(token))
                        {
                            // The data type is wrapped in double quotes when it would need quoting
                            // as an identifier, and Nullable becomes NOT NULL only for the exact
                            // value "N"; "Y" or any other value leaves it null.
                            objects.Add(new CompletionItem
                            {
                                Name = (string)reader[OracleTableMetaData.COLUMN_NAME],
                                QuoteNeeded = UtilsBase.IdentifierNeedsQuotes((string)reader[OracleTableMetaData.COLUMN_NAME]),
                                ObjectType = SchemaObjectType.Column,
                                DataType = UtilsBase.IdentifierNeedsQuotes((string)reader[DATA_TYPE]) ? "\"" + (string)reader[DATA_TYPE] + "\"" : (string)reader[DATA_TYPE],
                                Nullable = string.Equals((string)reader[NULLABLE], "N") ? "NOT NULL" : null,
                                Owner = owner,
                                ParentName = name
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Items are added row by row, so a lookup cancelled mid-read returns the columns
                // gathered so far instead of throwing.
                if (!token.IsCancellationRequested)
                    throw;
            }

            return objects;
        }
    }

    /// <summary>
    /// Follows the same two-step flow as OracleTableMetaData, keyed on the VIEW_TYPE query, with
    /// identical row mapping; OracleTableMetaData.COLUMN_NAME is simply the constant inherited from
    /// the base class.
    /// </summary>
    internal class OracleViewMetaData : OracleMetaData
    {

        public override async Task<List<CompletionItem>> FetchObjectsAsync(string name, string childObjectName, string owner, DbProvider provider, DbConnection connection, DatabaseVersion dbVersion, CancellationToken token)
        {
            var objects = new List<CompletionItem>();

            try
            {
                string query = DescribeSQL.GetSQL("VIEW_TYPE", dbVersion);
                var parameters = GetParameters(name, owner);
                Logger.Log("Fetching view type....", "FetchObjectsAsync");
                var reader = await ExecuteQuery(query, provider, connection, parameters, token);
                Logger.Log("Fetched view type.", "FetchObjectsAsync");
                string viewKind = string.Empty;
                if (reader != null)
                {
                    while (await reader.ReadAsync(token))
                    {
                        viewKind = reader[Kind] as string;
                    }
                }
                switch (viewKind)
                {
                    case RELATIONAL:
                    case OBJECT:
                        Logger.Log("Fetching relational/object view info....", "FetchObjectsAsync");
                        query = DescribeSQL.GetSQL("Relational_Object_Table_View", dbVersion);
                        break;
                    case XML:
                        Logger.Log("Fetching xml view info....", "FetchObjectsAsync");
                        query = DescribeSQL.GetSQL("Table_Columns", dbVersion);
                        break;
                }

                if (!string.IsNullOrEmpty(query))
                {
                    reader = await ExecuteQuery(query, provider, connection, parameters, token);
                    Logger.Log("Fetched view info....", "FetchObjectsAsync");
                    if (reader != null)
                    {
                        while (await reader.ReadAsync(token))
                        {
                            objects.Add(new CompletionItem
                            {
                                Name = (string)reader[OracleTableMetaData.COLUMN_NAME],
                                QuoteNeeded = UtilsBase.IdentifierNeedsQuotes((string)reader[OracleTableMetaData.COLUMN_NAME]),
                                ObjectType = SchemaObjectType.Column,
                                DataType = UtilsBase.IdentifierNeedsQuotes((string)reader[DATA_TYPE]) ? "\"" + (string)reader[DATA_TYPE] + "\"" : (string)reader[DATA_TYPE],
                                Nullable = string.Equals((string)reader[NULLABLE], "N") ? "NOT NULL" : null,
                                Owner = owner,
                                ParentName = name
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!token.IsCancellationRequested)
                    throw;
            }

            return objects;
        }
    }

    /// <summary>
    /// Adds no members, so both FetchObjectsAsync overloads fall back to the base versions and
    /// return an empty list.
    /// </summary>
    internal class OracleXMLTableMetaData : OracleMetaData
    {
    }

}
