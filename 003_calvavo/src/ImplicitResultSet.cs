/*
 * Collects data readers in the order they are added and reports whether at least one is held; the
 * class never disposes or removes them.
 */
using System.Collections.Generic;
using System.Data.Common;

class ImplictResultSet : IImplictResultSet
{
    List<DbDataReader> m_ImplicitResultSetList = null;

    public ImplictResultSet()
    {
        m_ImplicitResultSetList = new List<DbDataReader>();
    }

    public void AddResultSet(DbDataReader reader)
    {
        m_ImplicitResultSetList.Add(reader);
    }

    public IReadOnlyList<DbDataReader> ImplicitResultSetList => m_ImplicitResultSetList;

    public bool ImplictResultExist() => ImplicitResultSetList != null && ImplicitResultSetList.Count > 0;
    
}
