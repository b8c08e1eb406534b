using Oracle.Management.Omo;
using ZalraNia.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace Oracle.Tools.Shared.Intellisense
{
    /// <summary>
    /// The sub objects intellisense lists for a schema object, from the describe class of its type.
    /// </summary>
    internal class OracleObjectMetaData
    {
        private readonly DatabaseVersion m_dbVersion;
        private readonly DbProvider m_provider;

        public OracleObjectMetaData(DatabaseVersion dbVersion, DbProvider provider)
        {
            m_dbVersion = dbVersion;
            m_provider = provider;
        }

        /// <summary>
        /// Columns of a table or view (also through a synonym), subprograms with parameters of a package,
        /// parameters of a procedure or function; an empty list for other types and unknown objects.
        /// </summary>
        public async Task<List<CompletionItem>> GetObjectsAsync(string name, string childObjectName, string owner, SchemaObjectType objType, DbConnection connection, CancellationToken token)
        {
            // Procedure and Function share one describe class. Any other type maps to null, so no
            // query runs and the caller gets an empty list.
            OracleMetaData metaData = objType switch
            {
                SchemaObjectType.Table => new OracleTableMetaData(),
                SchemaObjectType.View => new OracleViewMetaData(),
                SchemaObjectType.Synonym => new OracleSynonymMetaData(),
                SchemaObjectType.PublicSynonym => new OraclePublicSynonymMetaData(),
                SchemaObjectType.Procedure or SchemaObjectType.Function => new OracleProcedureMethodMetaData(),
                SchemaObjectType.Package => new OraclePackageMetaData(),
                _ => null
            };
            // The result is always a list, never null, for an unknown type.
            return metaData == null ? new List<CompletionItem>() : await metaData.FetchObjectsAsync(name, childObjectName, owner, m_provider, connection, m_dbVersion, token);
        }

        /// <summary>
        /// The sub objects of every object of the request, each item naming its owner and parent.
        /// </summary>
        public async Task<List<CompletionItem>> GetObjectsAsync(FetchMultipleObjectsRequestParameter reqParameter, DbConnection connection, CancellationToken token)
        {
            var objects = new List<CompletionItem>();
            // A null ObjectList is treated as empty. Results are appended in request order, one
            // object after another on the same connection.
            foreach (AllObjectsData obj in reqParameter.ObjectList ?? new List<AllObjectsData>())
            {
                // childObjectName is null, so a package here always lists all of its methods.
                objects.AddRange(await GetObjectsAsync(obj.Name, null, obj.Owner, obj.Type, connection, token));
            }
            return objects;
        }
    }

    /// <summary>
    /// Describes a standalone procedure or function: one item with its parameters (ALL_ARGUMENTS).
    /// </summary>
    internal class OracleProcedureMethodMetaData : OracleMetaData
    {
        public override async Task<List<CompletionItem>> FetchObjectsAsync(string name, string childObjectName, string owner, DbProvider provider, DbConnection connection, DatabaseVersion dbVersion, CancellationToken token)
        {
            var objects = new List<CompletionItem>();

            try
            {
                Logger.Log("Fetching procedure/function arguments....", "FetchObjectsAsync");
                using var reader = await ExecuteQuery(DescribeSQL.GetSQL("PROCEDURE", dbVersion), provider, connection, GetParameters(name, owner), token);
                Logger.Log("Fetched procedure/function arguments.", "FetchObjectsAsync");
                objects = await ReadSubprogramsAsync(reader, owner, null, token);
            }
            catch (Exception ex)
            {
                // Once the token is cancelled, any failure is swallowed and the empty list is
                // returned. objects is assigned only after reading ends, so a partial result never
                // comes back. Without cancellation the exception reaches the caller.
                if (!token.IsCancellationRequested)
                    throw;
            }

            return objects;
        }

        /// <summary>
        /// Groups argument rows (ordered by SUBPROGRAM_ID, POSITION) into one item per subprogram.
        /// Position 0 without a name is a function's return; a subprogram without parameters has one row without an argument.
        /// </summary>
        protected async Task<List<CompletionItem>> ReadSubprogramsAsync(DbDataReader reader, string owner, string parentName, CancellationToken token)
        {
            var objects = new List<CompletionItem>();
            CompletionItem current = null;
            // While current is null the first row always opens an item, so -1 is only a start
            // value.
            long currentId = -1;
            while (reader != null && await reader.ReadAsync(token))
            {
                string objectName = (string)reader[OBJECT_NAME];
                long id = Convert.ToInt64(reader[SUBPROGRAM_ID]);
                // Rows must arrive grouped by subprogram. A new item starts whenever the id or the
                // name changes, so rows of one subprogram split apart by other rows would give two
                // items.
                if (current == null || id != currentId || objectName != current.Name)
                {
                    current = new CompletionItem
                    {
                        Name = objectName,
                        QuoteNeeded = UtilsBase.IdentifierNeedsQuotes(objectName),
                        ObjectType = SchemaObjectType.Procedure,
                        Owner = owner,
                        ParentName = parentName,
                        Parameters = new List<CompletionItem>()
                    };
                    currentId = id;
                    objects.Add(current);
                }

                // A null or empty ARGUMENT_NAME marks a row that is not a parameter. It adds
                // nothing to Parameters.
                string argumentName = reader[ARGUMENT_NAME] as string;
                string dataType = GetDataType(reader);
                if (string.IsNullOrEmpty(argumentName))
                {
                    // POSITION can be DBNull on the row of a subprogram without arguments. Only a
                    // nameless row at position 0 turns the item into a Function, and its data type
                    // becomes the return type.
                    if (!(reader[POSITION] is DBNull) && Convert.ToInt32(reader[POSITION]) == 0)
                    {
                        current.ObjectType = SchemaObjectType.Function;
                        current.DataType = dataType;
                    }
                    continue;
                }

                // A null IN_OUT is shown as IN, and IN_OUT2 is shown as IN_OUT1. Every other value
                // is kept as read.
                string direction = reader[IN_OUT] as string;
                current.Parameters.Add(new CompletionItem
                {
                    Name = argumentName,
                    QuoteNeeded = UtilsBase.IdentifierNeedsQuotes(argumentName),
                    ObjectType = SchemaObjectType.Parameter,
                    Owner = owner,
                    ParentName = objectName,
                    DataType = dataType,
                    Direction = string.Equals(direction, IN_OUT2) ? IN_OUT1 : direction ?? IN,
                    Defaulted = string.Equals(reader[DEFAULTED] as string, "Y")
                });
            }
            return objects;
        }

        /// <summary>
        /// The named type (owner.type.subtype) of a record, object or collection argument, else the data type.
        /// </summary>
        private static string GetDataType(DbDataReader reader)
        {
            // A TYPE_NAME of null or empty means a scalar argument, whose DATA_TYPE is returned as
            // is (possibly null).
            string typeName = reader[TYPE_NAME] as string;
            if (string.IsNullOrEmpty(typeName))
            {
                return reader[DATA_TYPE] as string;
            }

            string typeOwner = reader[TYPE_OWNER] as string;
            string typeSubName = reader[TYPE_SUBNAME] as string;
            // Example: owner HR, type PKG, subname REC gives "HR.PKG.REC". Without an owner it
            // gives "PKG.REC", and without a subname it gives "HR.PKG".
            return (string.IsNullOrEmpty(typeOwner) ? "" : typeOwner + ".") + typeName + (string.IsNullOrEmpty(typeSubName) ? "" : "." + typeSubName);
        }
    }

    /// <summary>
    /// Describes a package: its procedures and functions with their parameters, or only the method named by childObjectName.
    /// </summary>
    internal class OraclePackageMetaData : OracleProcedureMethodMetaData
    {
        public override async Task<List<CompletionItem>> FetchObjectsAsync(string name, string childObjectName, string owner, DbProvider provider, DbConnection connection, DatabaseVersion dbVersion, CancellationToken token)
        {
            var objects = new List<CompletionItem>();

            try
            {
                // An empty childObjectName means the whole package. Otherwise only that method is
                // described, with the extra name passed as a query parameter.
                bool oneMethod = !string.IsNullOrEmpty(childObjectName);
                string sql = DescribeSQL.GetSQL(oneMethod ? "PACKAGE_METHOD" : "PACKAGE", dbVersion);
                var parameters = oneMethod ? GetParameters(name, childObjectName, owner) : GetParameters(name, owner);
                Logger.Log("Fetching package methods....", "FetchObjectsAsync");
                using var reader = await ExecuteQuery(sql, provider, connection, parameters, token);
                Logger.Log("Fetched package methods.", "FetchObjectsAsync");
                // The package name becomes ParentName of each method. Each parameter names its
                // method as its parent.
                objects = await ReadSubprogramsAsync(reader, owner, name, token);
            }
            catch (Exception ex)
            {
                if (!token.IsCancellationRequested)
                    throw;
            }

            return objects;
        }
    }
}
