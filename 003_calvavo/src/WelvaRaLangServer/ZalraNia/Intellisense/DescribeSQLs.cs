using System;
using System.Collections.Generic;
using Oracle.Management.Omo;

namespace Oracle.Tools.Shared.Intellisense
{
    /// <summary>
    /// The dictionary queries the describe classes run, by key. Binds are positional:
    /// :1 the object name, :2 the owner (for PACKAGE_METHOD: :1 package, :2 method, :3 owner).
    /// </summary>
    internal class DescribeSQLs
    {
        private const string COLUMNS = @"
SELECT  COLUMN_NAME,
        DATA_TYPE,
        NULLABLE
FROM    ALL_TAB_COLUMNS WHERE TABLE_NAME = :1 AND OWNER = :2 ORDER BY COLUMN_ID";

        private const string ARGUMENTS = @"
SELECT  OBJECT_NAME,
        SUBPROGRAM_ID,
        ARGUMENT_NAME,
        POSITION,
        DATA_TYPE,
        TYPE_OWNER,
        TYPE_NAME,
        TYPE_SUBNAME,
        IN_OUT,
        DEFAULTED
FROM    ALL_ARGUMENTS WHERE DATA_LEVEL = 0 AND ";

        private const string ARGUMENTS_ORDER = " ORDER BY SUBPROGRAM_ID, POSITION ASC";

        private readonly Dictionary<string, string> m_sqls = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "ObjType", @"
SELECT  OBJECT_TYPE
FROM    ALL_OBJECTS WHERE OBJECT_NAME = :1 AND OWNER = :2 AND OBJECT_TYPE IN ('TABLE', 'VIEW', 'PROCEDURE', 'FUNCTION', 'PACKAGE')" },
            { "SYNONYM", @"
SELECT  TABLE_OWNER,
        TABLE_NAME
FROM    ALL_SYNONYMS WHERE SYNONYM_NAME = :1 AND OWNER = :2" },
            { "TableType", @"
SELECT  CASE WHEN TABLE_TYPE IS NULL THEN 'RELATIONAL' WHEN TABLE_TYPE = 'XMLTYPE' THEN 'XML' ELSE 'OBJECT' END ""Kind""
FROM    ALL_ALL_TABLES WHERE TABLE_NAME = :1 AND OWNER = :2" },
            { "VIEW_TYPE", @"
SELECT  CASE WHEN VIEW_TYPE IS NULL THEN 'RELATIONAL' WHEN VIEW_TYPE = 'XMLTYPE' THEN 'XML' ELSE 'OBJECT' END ""Kind""
FROM    ALL_VIEWS WHERE VIEW_NAME = :1 AND OWNER = :2" },
            { "Relational_Object_Table_View", COLUMNS },
            { "Table_Columns", COLUMNS },
            { "PROCEDURE", ARGUMENTS + "OBJECT_NAME = :1 AND OWNER = :2 AND PACKAGE_NAME IS NULL" + ARGUMENTS_ORDER },
            { "PACKAGE", ARGUMENTS + "PACKAGE_NAME = :1 AND OWNER = :2" + ARGUMENTS_ORDER },
            { "PACKAGE_METHOD", ARGUMENTS + "PACKAGE_NAME = :1 AND OBJECT_NAME = :2 AND OWNER = :3" + ARGUMENTS_ORDER }
        };

        public static DescribeSQLs Instance { get; } = new DescribeSQLs();

        /// <summary>
        /// The query for a key; the same text serves every database version the tools support.
        /// </summary>
        public string GetSQL(string key, DatabaseVersion dbVersion)
        {
            if (!m_sqls.TryGetValue(key, out string sql))
            {
                throw new ArgumentException("No describe query for " + key, nameof(key));
            }
            return sql;
        }
    }
}
