using System;
using System.Collections.Generic;
using Oracle.Management.Omo;

namespace Oracle.Tools.Shared.Intellisense
{
    /// <summary>
    /// The dictionary queries the describe classes run, by key. Binds are positional:
    /// :1 the object name, :2 the owner (for PACKAGE_METHOD: :1 package, :2 method, :3 owner).
    /// Subprograms come from ALL_PROCEDURES so that those without parameters are listed too.
    /// </summary>
    internal class DescribeSQLs
    {
        /// <summary>
        /// COLUMN_ID orders the columns as they are defined in the table.
        /// </summary>
        private const string COLUMNS = @"
SELECT  COLUMN_NAME,
        DATA_TYPE,
        NULLABLE
FROM    ALL_TAB_COLUMNS WHERE TABLE_NAME = :1 AND OWNER = :2 ORDER BY COLUMN_ID";

        /// <summary>
        /// {0} is the name column, {1} the argument join and {2} the filter. The LEFT JOIN gives a
        /// subprogram without arguments one row with null argument columns. DATA_LEVEL = 0 keeps
        /// top-level arguments only. The ordering keeps each subprogram's arguments together, in
        /// position order.
        /// </summary>
        private const string SUBPROGRAMS = @"
SELECT  {0} OBJECT_NAME,
        P.SUBPROGRAM_ID,
        A.ARGUMENT_NAME,
        A.POSITION,
        A.DATA_TYPE,
        A.TYPE_OWNER,
        A.TYPE_NAME,
        A.TYPE_SUBNAME,
        A.IN_OUT,
        A.DEFAULTED
FROM    ALL_PROCEDURES P LEFT JOIN ALL_ARGUMENTS A
        ON A.OWNER = P.OWNER AND A.SUBPROGRAM_ID = P.SUBPROGRAM_ID AND A.DATA_LEVEL = 0 AND {1}
WHERE   {2}
ORDER BY P.SUBPROGRAM_ID, A.POSITION ASC";

        /// <summary>
        /// This matches arguments of standalone procedures and functions, which have no package.
        /// </summary>
        private const string STANDALONE = "A.OBJECT_NAME = P.OBJECT_NAME AND A.PACKAGE_NAME IS NULL";

        /// <summary>
        /// This matches the arguments of one package member, named by PROCEDURE_NAME.
        /// </summary>
        private const string MEMBER = "A.PACKAGE_NAME = P.OBJECT_NAME AND A.OBJECT_NAME = P.PROCEDURE_NAME";

        /// <summary>
        /// Keys ignore case, so "procedure" finds the "PROCEDURE" query.
        /// </summary>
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
            { "PROCEDURE", string.Format(SUBPROGRAMS, "P.OBJECT_NAME", STANDALONE, "P.OBJECT_NAME = :1 AND P.OWNER = :2 AND P.PROCEDURE_NAME IS NULL AND P.OBJECT_TYPE IN ('PROCEDURE', 'FUNCTION')") },
            { "PACKAGE", string.Format(SUBPROGRAMS, "P.PROCEDURE_NAME", MEMBER, "P.OBJECT_NAME = :1 AND P.OWNER = :2 AND P.PROCEDURE_NAME IS NOT NULL") },
            { "PACKAGE_METHOD", string.Format(SUBPROGRAMS, "P.PROCEDURE_NAME", MEMBER, "P.OBJECT_NAME = :1 AND P.PROCEDURE_NAME = :2 AND P.OWNER = :3") }
        };

        /// <summary>
        /// This is one shared instance, and its map is only read after construction.
        /// </summary>
        public static DescribeSQLs Instance { get; } = new DescribeSQLs();

        /// <summary>
        /// The query for a key; the same text serves every database version the tools support.
        /// </summary>
        public string GetSQL(string key, DatabaseVersion dbVersion)
        {
            // An unknown key throws instead of returning null or an empty query.
            if (!m_sqls.TryGetValue(key, out string sql))
            {
                throw new ArgumentException("No describe query for " + key, nameof(key));
            }
            return sql;
        }
    }
}
