using System.Collections.Generic;
using System.Data.Common;

/// <summary>
/// The result sets a PL/SQL block returns through DBMS_SQL.RETURN_RESULT.
/// </summary>
interface IImplictResultSet
{
    void AddResultSet(DbDataReader reader);

    /// <summary>
    /// This is a read-only view, so readers are added only through AddResultSet.
    /// </summary>
    IReadOnlyList<DbDataReader> ImplicitResultSetList { get; }

    bool ImplictResultExist();
}
