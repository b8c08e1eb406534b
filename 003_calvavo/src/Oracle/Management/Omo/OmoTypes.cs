using System.Data;

namespace Oracle.Management.Omo
{
    /// <summary>
    /// The kinds of database provider callers ask for; one provider serves them all.
    /// </summary>
    public enum OracleDBProviderType
    {
        DotNetCore,
        ManagedCore,
        Managed,
        ODPManaged,
        ODP,
        ODPNET,
        ODPDotNet,
        Unmanaged,
        Pooled,
        EF
    }

    /// <summary>
    /// How BFILE values are fetched when converted to display values.
    /// </summary>
    public enum OracleBFileFetchMode
    {
        None,
        Disable
    }

    /// <summary>
    /// Database releases, ordered so that they compare with &lt; and &gt;.
    /// </summary>
    public enum DatabaseVersion
    {
        Unknown = 0,
        V10g = 100,
        V11g = 110,
        V11gR2 = 112,
        V12c = 121,
        DB_120 = V12c,
        V12cR2 = 122,
        V18c = 180,
        V19c = 190,
        V21c = 210,
        V23ai = 230
    }

    /// <summary>
    /// PL/SQL data types of parameters and bind variables; the PLSQL* names are the classes the callers test for.
    /// </summary>
    public enum PLSQLType
    {
        NONE,
        PLSQLNONE = NONE,
        VARCHAR2,
        NVARCHAR2,
        CHAR,
        NCHAR,
        NUMBER,
        INTEGER,
        BINARY_INTEGER,
        PLS_INTEGER,
        BINARY_FLOAT,
        BINARY_DOUBLE,
        DATE,
        TIMESTAMP,
        CLOB,
        NCLOB,
        BLOB,
        RAW,
        LONG,
        BOOLEAN,
        ROWID,
        REFCURSOR,
        PLSQLREFCURSOR = REFCURSOR,
        SYS_REFCURSOR,
        RESULTSET,
        PLSQLRESULTSET = RESULTSET,
        OTHER,
        PLSQLType_OTHERORNONE = OTHER
    }

    /// <summary>
    /// Receives the informational messages (warnings) a connection reports while a statement runs.
    /// </summary>
    public interface IOracleDbProviderNotify
    {
        void SetWarningMessage(string msg);
    }

    /// <summary>
    /// An object of the database as the explorer lists it: its schema and name.
    /// </summary>
    public class DatabaseObject
    {
        public string Schema { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A parameter of a stored procedure, function or package method, as read from ALL_ARGUMENTS.
    /// </summary>
    public class CodeObjectParameterBase : DatabaseObject
    {
        public string Parent { get; set; }
        public int Ordinal { get; set; }
        /// <summary>IN, OUT or IN/OUT</summary>
        public string Direction { get; set; }
        public string DataType { get; set; }
        public string DataTypeName { get; set; }
        public string DataTypeOwner { get; set; }
        public int? Length { get; set; }
        public int? Precision { get; set; }
        public int? Scale { get; set; }
        public string TypeName { get; set; }
        public string TypeSubName { get; set; }
        public string PlsType { get; set; }
        public bool HasDefault { get; set; }
        public bool IsFunctionParameter { get; set; }
        public bool IsReturnValue { get; set; }
        public ParameterDirection DbDirection { get; set; }
    }
}
