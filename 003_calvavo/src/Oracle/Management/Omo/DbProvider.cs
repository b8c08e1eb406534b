using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Net;

namespace Oracle.Management.Omo
{
    /// <summary>
    /// The database provider the tools work through: connections, commands, readers, parameters and the
    /// Oracle specific settings on them. A driver assembly supplies the concrete class.
    /// </summary>
    public abstract class DbProvider
    {
        #region Connections

        public abstract DbConnection CreateDbProviderConnection();

        /// <summary>
        /// Creates a connection from a full connection string; tnsAdmin and walletLocation locate tnsnames.ora and the wallet.
        /// </summary>
        public abstract DbConnection CreateDbProviderConnection(string connectionString, string tnsAdmin, string walletLocation);

        /// <summary>
        /// Creates a connection from a connection string without credentials and the credential apart.
        /// </summary>
        public abstract DbConnection CreateDbProviderConnection(string connectionString, NetworkCredential credential, string tnsAdmin, string walletLocation);

        public abstract DbConnectionStringBuilder CreateDbProviderConnectionStringBuilder(string connectionString);

        /// <summary>
        /// The net service names of a tnsnames.ora file, each with its connect descriptor.
        /// </summary>
        public abstract Dictionary<string, string> GetDbProviderDataSources(string tnsnamesFile);

        public abstract void SetDbProviderConnectionInfoMessageHandler(DbConnection connection, IOracleDbProviderNotify notify);

        /// <summary>
        /// The ORA- number of a database error, or -1.
        /// </summary>
        public abstract int GetDbProviderExceptionNumber(Exception ex);

        /// <summary>
        /// Reads the lines that DBMS_OUTPUT holds for the session of the connection.
        /// </summary>
        public abstract void GetDBMSOutPut(ArrayList outputLines, DbConnection connection);

        public virtual string GetPDBName(DbConnection connection)
        {
            return GetUserEnv(connection, "CON_NAME");
        }

        public virtual string GetDatabaseEditionName(DbConnection connection)
        {
            return GetUserEnv(connection, "CURRENT_EDITION_NAME");
        }

        private static string GetUserEnv(DbConnection connection, string parameter)
        {
            if (connection == null || connection.State != ConnectionState.Open)
                return null;
            using (DbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT SYS_CONTEXT('USERENV', '" + parameter + "') FROM DUAL";
                return cmd.ExecuteScalar() as string;
            }
        }

        #endregion

        #region Commands and readers

        public abstract DbCommand CreateDbProviderCommand();

        public abstract void SetDbProviderCommandInitialLOBFetchSize(DbCommand command, int size);

        public abstract void SetDbProviderCommandInitialLongFetchSize(DbCommand command, int size);

        public abstract int GetDbProviderCommandInitialLOBFetchSize(DbCommand command);

        public abstract void SetDbProviderCommandBindByName(DbCommand command, bool bindByName);

        /// <summary>
        /// Sets how many bytes a reader fetches per round trip.
        /// </summary>
        public abstract void SetFetchSize(DbDataReader reader, long fetchSize);

        /// <summary>
        /// The result sets a stored unit returned through DBMS_SQL.RETURN_RESULT, as ref cursors.
        /// </summary>
        public abstract List<object> GetDbProviderImplicitRefCursors(DbCommand command);

        public abstract DbDataReader GetDataReaderFromRefCursor(object refCursor);

        /// <summary>
        /// The schema table of a reader, built from the reader's fields when the driver cannot give one.
        /// </summary>
        public virtual DataTable GetSchemaTable(DbDataReader reader, Action<bool> usingFallBack)
        {
            DataTable schema = null;
            try
            {
                schema = reader.GetSchemaTable();
            }
            catch (Exception)
            {
                schema = null;
            }
            bool fallBack = schema == null || !schema.Columns.Contains("ProviderType");
            usingFallBack?.Invoke(fallBack);
            if (!fallBack)
                return schema;

            schema = new DataTable("SchemaTable");
            schema.Columns.Add("ColumnName", typeof(string));
            schema.Columns.Add("ColumnOrdinal", typeof(int));
            schema.Columns.Add("ColumnSize", typeof(int));
            schema.Columns.Add("NumericPrecision", typeof(short));
            schema.Columns.Add("NumericScale", typeof(short));
            schema.Columns.Add("DataType", typeof(Type));
            schema.Columns.Add("ProviderType", typeof(object));
            schema.Columns.Add("AllowDBNull", typeof(bool));
            schema.Columns.Add("IsUnique", typeof(bool));
            schema.Columns.Add("IsKey", typeof(bool));
            schema.Columns.Add("IsRowID", typeof(bool));
            schema.Columns.Add("IsByteSemantic", typeof(bool));
            for (int i = 0; i < reader.FieldCount; i++)
            {
                Type type = reader.GetFieldType(i);
                schema.Rows.Add(reader.GetName(i), i, 4000, DBNull.Value, DBNull.Value, type,
                    GetProviderDbType(UtilsBase.GetPLSQLType(type.Name.ToUpperInvariant())), true, false, false, false, false);
            }
            return schema;
        }

        /// <summary>
        /// The display text of an object, REF or collection column.
        /// </summary>
        public virtual object GetString(DbDataReader reader, int index, int initialLOBFetchSize)
        {
            return reader.IsDBNull(index) ? DBNull.Value : (object)Convert.ToString(reader.GetValue(index), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The display value of a column: LOBs cut to the initial fetch size, binary values as hex.
        /// </summary>
        public virtual object GetStringValue(DbDataReader reader, int index, int initialLOBFetchSize)
        {
            return reader.IsDBNull(index) ? DBNull.Value : ConvertToValueFromOracleType(reader.GetValue(index), initialLOBFetchSize, -1, OracleBFileFetchMode.Disable, false);
        }

        #endregion

        #region Types and parameters

        /// <summary>
        /// The provider's type name (Varchar2, Decimal, Date, Blob, RefCursor, ...) of a ProviderType value.
        /// </summary>
        public abstract string GetProviderDbTypeName(object providerType);

        /// <summary>
        /// The ProviderType value for a .NET type name.
        /// </summary>
        public abstract object GetProviderDbType(string typeName);

        public abstract object GetProviderDbType(PLSQLType type);

        public abstract string GetParameterProviderDbTypeName(DbParameter parameter);

        /// <summary>
        /// A driver parameter typed after a stored unit's parameter.
        /// </summary>
        public abstract DbParameter GetODPParamFromOmoParam(CodeObjectParameterBase parameter);

        public virtual object GetValueFromODPParam(PLSQLType type, DbParameter parameter)
        {
            return parameter.Value;
        }

        /// <summary>
        /// Turns a fetched value into the value shown: text beyond maxFetchSize (from lobOffset) is cut,
        /// binary values become hex and, when asString is set, dates become text.
        /// </summary>
        public virtual object ConvertToValueFromOracleType(object value, int maxFetchSize, int lobOffset, OracleBFileFetchMode bfileFetchMode, bool asString)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return DBNull.Value;
                case string s:
                    int start = lobOffset > 0 ? Math.Min(lobOffset - 1, s.Length) : 0;
                    int length = maxFetchSize > 0 ? Math.Min(maxFetchSize, s.Length - start) : s.Length - start;
                    return s.Substring(start, length);
                case byte[] bytes:
                    return Convert.ToHexString(bytes);
                case DateTime date:
                    return asString ? date.ToString("dd-MMM-yy", CultureInfo.InvariantCulture).ToUpperInvariant() : (object)date;
                case decimal number:
                    return asString ? number.ToString(CultureInfo.InvariantCulture) : (object)number;
                default:
                    return value;
            }
        }

        #endregion
    }
}
