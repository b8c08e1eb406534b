using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Oracle.Management.Omo;

namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// Lists the database objects of a connection for the explorer, from the ALL_* dictionary views
    /// </summary>
    public partial class DataModelConnection
    {
        /// <summary>
        /// Marks an object as debug when compiled with PLSQL_DEBUG or below optimize level 2. It
        /// uses alias S, so it works only together with SETTINGS_JOIN. With no settings row both
        /// tests are unknown and the result is 'FALSE'.
        /// </summary>
        private const string DEBUG_CASE = "CASE WHEN S.PLSQL_DEBUG = 'TRUE' OR S.PLSQL_OPTIMIZE_LEVEL < 2 THEN 'TRUE' ELSE 'FALSE' END";
        /// <summary>
        /// {0} is the listed view's alias, {1} its name column, {2} a SQL type expression (a quoted
        /// literal or a column). LEFT JOIN keeps objects that have no settings row. For example,
        /// ("G", "TRIGGER_NAME", "'TRIGGER'") gives S.NAME = G.TRIGGER_NAME AND S.TYPE = 'TRIGGER'.
        /// </summary>
        private const string SETTINGS_JOIN = " LEFT JOIN ALL_PLSQL_OBJECT_SETTINGS S ON S.OWNER = {0}.OWNER AND S.NAME = {0}.{1} AND S.TYPE = {2}";
        /// <summary>
        /// WHERE 1 = 1 lets every filter be appended as " AND ...". EXTERNAL_TABLE rewrites the
        /// text "ALL_TABLES T" by Replace, so it must stay exactly as written.
        /// </summary>
        private const string TABLES = "SELECT T.OWNER, T.TABLE_NAME, 'RELATIONAL' TABLE_KIND, NULL TABLE_TYPE_OWNER, NULL TABLE_TYPE, T.TEMPORARY FROM ALL_TABLES T WHERE 1 = 1";
        private const string VIEWS = "SELECT V.OWNER, V.VIEW_NAME, 'RELATIONAL' VIEW_KIND, V.VIEW_TYPE_OWNER, V.VIEW_TYPE FROM ALL_VIEWS V WHERE 1 = 1";
        private const string COLUMNS = "SELECT C.OWNER, C.TABLE_NAME, C.COLUMN_ID, C.COLUMN_NAME, C.DATA_TYPE, C.DATA_TYPE_MOD, C.DATA_TYPE_OWNER, C.DATA_LENGTH, C.DATA_PRECISION, C.DATA_SCALE, C.NULLABLE, C.DATA_DEFAULT, C.IDENTITY_COLUMN FROM ALL_TAB_COLUMNS C WHERE 1 = 1";
        private const string INDEXES = "SELECT I.TABLE_OWNER, I.TABLE_NAME, I.OWNER, I.INDEX_NAME, IC.COLUMN_NAME, IC.COLUMN_POSITION FROM ALL_INDEXES I JOIN ALL_IND_COLUMNS IC ON IC.INDEX_OWNER = I.OWNER AND IC.INDEX_NAME = I.INDEX_NAME WHERE 1 = 1";
        /// <summary>
        /// Returns one row per constraint column. Referenced columns are paired by equal POSITION.
        /// R_* columns are null for constraints that reference nothing.
        /// </summary>
        private const string CONSTRAINTS = "SELECT C.OWNER TABLE_OWNER, C.TABLE_NAME, C.OWNER, C.CONSTRAINT_NAME, C.CONSTRAINT_TYPE, C.STATUS, CC.POSITION, CC.COLUMN_NAME, R.OWNER R_OWNER, R.TABLE_NAME R_TABLE_NAME, RC.COLUMN_NAME R_COLUMN_NAME " +
            "FROM ALL_CONSTRAINTS C LEFT JOIN ALL_CONS_COLUMNS CC ON CC.OWNER = C.OWNER AND CC.CONSTRAINT_NAME = C.CONSTRAINT_NAME " +
            "LEFT JOIN ALL_CONSTRAINTS R ON R.OWNER = C.R_OWNER AND R.CONSTRAINT_NAME = C.R_CONSTRAINT_NAME " +
            "LEFT JOIN ALL_CONS_COLUMNS RC ON RC.OWNER = R.OWNER AND RC.CONSTRAINT_NAME = R.CONSTRAINT_NAME AND RC.POSITION = CC.POSITION WHERE 1 = 1";
        /// <summary>
        /// There is no WHERE here because the settings join must come first; callers append the
        /// join, then their own WHERE.
        /// </summary>
        private const string TRIGGERS = "SELECT G.TABLE_OWNER, G.TABLE_NAME, G.OWNER, G.TRIGGER_NAME, G.STATUS, " + DEBUG_CASE + " PLSQL_DEBUG, G.BASE_OBJECT_TYPE FROM ALL_TRIGGERS G";
        /// <summary>
        /// Like TRIGGERS, callers append SETTINGS_JOIN and then the WHERE clause.
        /// </summary>
        private const string CODE_OBJECTS = "SELECT O.OWNER, O.OBJECT_NAME NAME, O.STATUS, " + DEBUG_CASE + " ISDEBUG FROM ALL_OBJECTS O";
        /// <summary>
        /// A subprogram is a function when ALL_ARGUMENTS holds a position 0 (return value) row.
        /// ISPROCEDURE is the text 'TRUE' or 'FALSE', which is read back as bool. QUALIFIEDNAME has
        /// the form "OWNER"."PACKAGE"."NAME".
        /// </summary>
        private const string METHODS = "SELECT P.OWNER, P.OBJECT_NAME PACKNAME, P.PROCEDURE_NAME NAME, P.OVERLOAD, " +
            "CASE WHEN EXISTS (SELECT 1 FROM ALL_ARGUMENTS A WHERE A.OWNER = P.OWNER AND A.PACKAGE_NAME = P.OBJECT_NAME AND A.OBJECT_NAME = P.PROCEDURE_NAME AND A.SUBPROGRAM_ID = P.SUBPROGRAM_ID AND A.POSITION = 0) THEN 'FALSE' ELSE 'TRUE' END ISPROCEDURE, " +
            "'\"' || P.OWNER || '\".\"' || P.OBJECT_NAME || '\".\"' || P.PROCEDURE_NAME || '\"' QUALIFIEDNAME FROM ALL_PROCEDURES P WHERE P.OBJECT_TYPE = 'PACKAGE' AND P.PROCEDURE_NAME IS NOT NULL";
        /// <summary>
        /// DATA_LEVEL = 0 keeps top-level arguments only. The unnamed position 0 row is the return
        /// value, labelled "ReturnValue". DATA_TYPE_NAME for owner APP, type PKG, subname REC is
        /// APP.PKG.REC.
        /// </summary>
        private const string PARAMETERS = "SELECT A.OWNER, A.OBJECT_NAME, CASE WHEN A.ARGUMENT_NAME IS NULL THEN '\"ReturnValue\"' ELSE A.ARGUMENT_NAME END ARGUMENT_NAME, A.POSITION, A.IN_OUT, A.DATA_TYPE, " +
            "CASE WHEN A.TYPE_NAME IS NULL THEN COALESCE(A.PLS_TYPE, A.DATA_TYPE) WHEN A.TYPE_SUBNAME IS NULL THEN A.TYPE_OWNER || '.' || A.TYPE_NAME ELSE A.TYPE_OWNER || '.' || A.TYPE_NAME || '.' || A.TYPE_SUBNAME END DATA_TYPE_NAME, " +
            "A.TYPE_OWNER, A.DATA_LENGTH, A.DATA_PRECISION, A.DATA_SCALE, A.TYPE_NAME, A.TYPE_SUBNAME, A.PLS_TYPE, A.DEFAULTED, A.PACKAGE_NAME PACKNAME, A.OVERLOAD, " +
            "'\"' || A.OWNER || '\".\"' || CASE WHEN A.PACKAGE_NAME IS NULL THEN A.OBJECT_NAME ELSE A.PACKAGE_NAME || '\".\"' || A.OBJECT_NAME END || '\"' QUALIFIEDNAME " +
            "FROM ALL_ARGUMENTS A WHERE A.DATA_LEVEL = 0 AND (A.ARGUMENT_NAME IS NOT NULL OR A.POSITION = 0)";

        // columns the explorer reads as numbers or flags rather than text
        private static readonly Dictionary<string, Type> s_columnTypes = new Dictionary<string, Type>
        {
            { "COLUMN_ID", typeof(int) }, { "DATA_LENGTH", typeof(int) }, { "DATA_PRECISION", typeof(int) }, { "DATA_SCALE", typeof(int) },
            { "POSITION", typeof(int) }, { "COLUMN_POSITION", typeof(int) }, { "OVERLOAD", typeof(uint) },
            { "ISDEBUG", typeof(bool) }, { "PLSQL_DEBUG", typeof(bool) }, { "ISPROCEDURE", typeof(bool) }
        };

        /// <summary>
        /// Lists the objects of a type that meet the restrictions (owner, name, parent name, overload).
        /// For child kinds (columns, indexes, constraints, triggers of a table, parameters) the name
        /// restriction, or the parent name when given, names the parent object.
        /// </summary>
        /// <param name="sort">ORDER BY column list, or empty for the natural order</param>
        /// <param name="ascending">direction of the given sort</param>
        /// <param name="result">the rows</param>
        /// <param name="retCode">0 when the listing ran</param>
        /// <returns>number of rows</returns>
        public int GetObjects(OracleDDEXObjectTypes type, OracleDDEXRestriction[] restrictions, string sort, bool ascending, out QueryResult result, out int retCode)
        {
            // Only the last restriction of each kind is kept.
            string owner = null, name = null, parent = null, overload = null;
            // A null array lists with no restrictions.
            foreach (OracleDDEXRestriction r in restrictions ?? new OracleDDEXRestriction[0])
            {
                // Values are read as text, and null or empty values are ignored.
                string value = r?.m_vRestriction?.ToString();
                if (string.IsNullOrEmpty(value))
                    continue;
                // Restriction kinds other than these four are ignored.
                switch (r.m_vRestrictionType)
                {
                    case OracleDDEXRestrictionType.Owner: owner = value; break;
                    case OracleDDEXRestrictionType.Name: name = value; break;
                    case OracleDDEXRestrictionType.ParentName: parent = value; break;
                    // The overload number stays text and is bound as a string.
                    case OracleDDEXRestrictionType.Integer: overload = value; break;
                }
            }
            ArrayList binds = new ArrayList();
            // Parent falls back to name, so a child listing given only a Name lists that object's
            // children.
            string sql = BuildListingSql(type, owner, name, parent ?? name, overload, binds, out string order);
            // A caller sort replaces the default order and goes into the SQL unchanged, so it must
            // use the listing's aliases.
            if (!string.IsNullOrEmpty(sort))
                order = sort + (ascending ? " ASC" : " DESC");
            // CURRENT_USER has no default order, so no ORDER BY is added.
            if (!string.IsNullOrEmpty(order))
                sql += " ORDER BY " + order;

            // The table is named after the requested type, before folder kinds are mapped.
            DataTable table = new DataTable(type.ToString());
            ConnectionAdapterBase adapter = new ConnectionAdapterBase(Connection, Provider);
            using (DbDataReader reader = adapter.ExecuteQueryAdapter(sql, binds))
            {
                // Names are upper-cased to match s_columnTypes. Columns not listed there become
                // strings.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string column = reader.GetName(i).ToUpperInvariant();
                    table.Columns.Add(column, s_columnTypes.TryGetValue(column, out Type t) ? t : typeof(string));
                }
                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[i] = ConvertValue(reader.IsDBNull(i) ? null : reader.GetValue(i), table.Columns[i].DataType);
                    table.Rows.Add(row);
                }
            }
            result = new QueryResult(table);
            // This is always 0 when the method returns; failures surface only as exceptions.
            retCode = 0;
            return table.Rows.Count;
        }

        /// <summary>
        /// Null becomes DBNull. A bool is true only for trimmed, case-insensitive TRUE, Y, YES or
        /// 1. Text and numbers convert with the invariant culture.
        /// </summary>
        private static object ConvertValue(object value, Type type)
        {
            if (value == null)
                return DBNull.Value;
            if (type == typeof(bool))
            {
                string text = value.ToString().Trim().ToUpperInvariant();
                return text == "TRUE" || text == "Y" || text == "YES" || text == "1";
            }
            if (type == typeof(string))
                return value is string s ? s : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Adds a string input parameter and returns its placeholder ":NAME". Each bind name is
        /// used at most once per query.
        /// </summary>
        private static string Bind(ArrayList binds, string bindName, string value)
        {
            binds.Add(new AdapterParameter(bindName, DbType.String, value, ParameterDirection.Input));
            return ":" + bindName;
        }

        /// <summary>
        /// A null value adds no clause and no bind.
        /// </summary>
        private static string Filter(ArrayList binds, string column, string bindName, string value)
        {
            return value == null ? string.Empty : " AND " + column + " = " + Bind(binds, bindName, value);
        }

        /// <summary>
        /// Returns the listing SQL and sets order to the default ORDER BY list in the query's own
        /// aliases. Unhandled types throw NotSupportedException.
        /// </summary>
        private static string BuildListingSql(OracleDDEXObjectTypes type, string owner, string name, string parent, string overload, ArrayList binds, out string order)
        {
            // Aliases share values with their targets, so OraDDEX_Table is already TABLE and needs
            // no case here.
            switch (type)
            {
                // folder and trigger kinds list as the kinds they hold
                case OracleDDEXObjectTypes.ORACLE_SCHEMA_TABLES: type = OracleDDEXObjectTypes.TABLE; break;
                case OracleDDEXObjectTypes.ORACLE_SCHEMA_VIEWS: type = OracleDDEXObjectTypes.VIEW; break;
                case OracleDDEXObjectTypes.ORACLE_SCHEMA_MVIEWS: type = OracleDDEXObjectTypes.MATERIALIZED_VIEW; break;
                case OracleDDEXObjectTypes.ORACLE_USERS: type = OracleDDEXObjectTypes.USER; break;
                case OracleDDEXObjectTypes.OraDDEX_RelationalTableTrigger:
                case OracleDDEXObjectTypes.OraDDEX_XMLTableTrigger:
                case OracleDDEXObjectTypes.OraDDEX_ObjectTableTrigger: type = OracleDDEXObjectTypes.TRIGGER; break;
                case OracleDDEXObjectTypes.OraDDEX_RelationalViewTrigger:
                case OracleDDEXObjectTypes.OraDDEX_XMLViewTrigger:
                case OracleDDEXObjectTypes.OraDDEX_ObjectViewTrigger: type = OracleDDEXObjectTypes.VIEW_TRIGGER; break;
            }
            switch (type)
            {
                case OracleDDEXObjectTypes.TABLE:
                case OracleDDEXObjectTypes.GLOBAL_TEMPORARY_TABLE:
                    order = "T.TABLE_NAME";
                    // TABLE lists only non-temporary tables and GLOBAL_TEMPORARY_TABLE only
                    // temporary ones. The literal comes from the type, not the caller.
                    return TABLES + " AND T.TEMPORARY = '" + (type == OracleDDEXObjectTypes.TABLE ? "N" : "Y") + "'"
                        + Filter(binds, "T.OWNER", "OWNER", owner) + Filter(binds, "T.TABLE_NAME", "NAME", name);
                case OracleDDEXObjectTypes.EXTERNAL_TABLE:
                    order = "T.TABLE_NAME";
                    // The join keeps only tables that also appear in ALL_EXTERNAL_TABLES.
                    return TABLES.Replace("ALL_TABLES T", "ALL_EXTERNAL_TABLES X JOIN ALL_TABLES T ON T.OWNER = X.OWNER AND T.TABLE_NAME = X.TABLE_NAME")
                        + Filter(binds, "T.OWNER", "OWNER", owner) + Filter(binds, "T.TABLE_NAME", "NAME", name);
                case OracleDDEXObjectTypes.VIEW:
                case OracleDDEXObjectTypes.EXTERNAL_VIEW:
                case OracleDDEXObjectTypes.EDITIONING_VIEW:
                    order = "V.VIEW_NAME";
                    return VIEWS + (type == OracleDDEXObjectTypes.EDITIONING_VIEW ? " AND V.EDITIONING_VIEW = 'Y'" : string.Empty)
                        + Filter(binds, "V.OWNER", "OWNER", owner) + Filter(binds, "V.VIEW_NAME", "NAME", name);
                case OracleDDEXObjectTypes.MATERIALIZED_VIEW:
                    order = "M.MVIEW_NAME";
                    return "SELECT M.OWNER, M.MVIEW_NAME FROM ALL_MVIEWS M WHERE 1 = 1"
                        + Filter(binds, "M.OWNER", "OWNER", owner) + Filter(binds, "M.MVIEW_NAME", "NAME", name);
                case OracleDDEXObjectTypes.TABLE_COLUMN:
                case OracleDDEXObjectTypes.EXTERNAL_TABLE_COLUMN:
                case OracleDDEXObjectTypes.GLOBAL_TEMPORARY_TABLE_COLUMN:
                case OracleDDEXObjectTypes.VIEW_COLUMN:
                case OracleDDEXObjectTypes.EDITIONING_VIEW_COLUMN:
                case OracleDDEXObjectTypes.EXTERNAL_VIEW_COLUMN:
                case OracleDDEXObjectTypes.MATERIALIZED_VIEW_COLUMN:
                    order = "C.COLUMN_ID";
                    // Columns are filtered by parent only. ALL_TAB_COLUMNS.TABLE_NAME also holds
                    // view names.
                    return COLUMNS + Filter(binds, "C.OWNER", "OWNER", owner) + Filter(binds, "C.TABLE_NAME", "NAME", parent);
                case OracleDDEXObjectTypes.INDEX:
                case OracleDDEXObjectTypes.NONUNIQUE_INDEX:
                case OracleDDEXObjectTypes.UNIQUE_INDEX:
                case OracleDDEXObjectTypes.PRIMARY_KEY_INDEX:
                case OracleDDEXObjectTypes.DOMAIN_INDEX:
                case OracleDDEXObjectTypes.DOMAIN_VALIDATE_INDEX:
                    // Returns one row per index column, each index's columns adjacent and in
                    // position order.
                    order = "I.INDEX_NAME, IC.COLUMN_POSITION";
                    string indexKind = type == OracleDDEXObjectTypes.NONUNIQUE_INDEX ? " AND I.UNIQUENESS = 'NONUNIQUE'"
                        : type == OracleDDEXObjectTypes.UNIQUE_INDEX ? " AND I.UNIQUENESS = 'UNIQUE'"
                        : type == OracleDDEXObjectTypes.PRIMARY_KEY_INDEX ? " AND EXISTS (SELECT 1 FROM ALL_CONSTRAINTS K WHERE K.CONSTRAINT_TYPE = 'P' AND K.OWNER = I.TABLE_OWNER AND K.TABLE_NAME = I.TABLE_NAME AND K.INDEX_NAME = I.INDEX_NAME)"
                        : type == OracleDDEXObjectTypes.DOMAIN_INDEX ? " AND I.INDEX_TYPE = 'DOMAIN'"
                        : type == OracleDDEXObjectTypes.DOMAIN_VALIDATE_INDEX ? " AND I.INDEX_TYPE = 'DOMAIN' AND I.DOMIDX_STATUS = 'VALID'" : string.Empty;
                    // Filters by the table's owner, not the index owner.
                    return INDEXES + indexKind + Filter(binds, "I.TABLE_OWNER", "OWNER", owner) + Filter(binds, "I.TABLE_NAME", "NAME", parent);
                case OracleDDEXObjectTypes.TABLE_CONSTRAINT:
                case OracleDDEXObjectTypes.MATERIALIZED_VIEW_CONSTRAINT:
                case OracleDDEXObjectTypes.CHECK_CONSTRAINT:
                case OracleDDEXObjectTypes.PRIMARY_KEY_CONSTRAINT:
                case OracleDDEXObjectTypes.REF_CONSTRAINT:
                case OracleDDEXObjectTypes.UNIQUE_CONSTRAINT:
                    order = "C.CONSTRAINT_NAME, CC.POSITION";
                    // TABLE_CONSTRAINT and MATERIALIZED_VIEW_CONSTRAINT get null and list every
                    // constraint type.
                    string constraintKind = type == OracleDDEXObjectTypes.CHECK_CONSTRAINT ? "C" : type == OracleDDEXObjectTypes.PRIMARY_KEY_CONSTRAINT ? "P"
                        : type == OracleDDEXObjectTypes.REF_CONSTRAINT ? "R" : type == OracleDDEXObjectTypes.UNIQUE_CONSTRAINT ? "U" : null;
                    return CONSTRAINTS + (constraintKind == null ? string.Empty : " AND C.CONSTRAINT_TYPE = '" + constraintKind + "'")
                        + Filter(binds, "C.OWNER", "OWNER", owner) + Filter(binds, "C.TABLE_NAME", "NAME", parent);
                case OracleDDEXObjectTypes.TRIGGER:
                case OracleDDEXObjectTypes.MATERIALIZED_VIEW_TRIGGER:
                case OracleDDEXObjectTypes.VIEW_TRIGGER:
                case OracleDDEXObjectTypes.EDITIONING_VIEW_TRIGGER:
                case OracleDDEXObjectTypes.EXTERNAL_VIEW_TRIGGER:
                    order = "G.TRIGGER_NAME";
                    // TRIGGER and MATERIALIZED_VIEW_TRIGGER list triggers on tables; every view
                    // trigger kind lists triggers on views.
                    string baseType = type == OracleDDEXObjectTypes.TRIGGER || type == OracleDDEXObjectTypes.MATERIALIZED_VIEW_TRIGGER ? "TABLE" : "VIEW";
                    // Filters by the base object's owner and name, not the trigger's.
                    return TRIGGERS + string.Format(SETTINGS_JOIN, "G", "TRIGGER_NAME", "'TRIGGER'") + " WHERE G.BASE_OBJECT_TYPE = '" + baseType + "'"
                        + Filter(binds, "G.TABLE_OWNER", "OWNER", owner) + Filter(binds, "G.TABLE_NAME", "NAME", parent);
                case OracleDDEXObjectTypes.SYSTEM_TRIGGER:
                case OracleDDEXObjectTypes.DATABASE_LOGON_TRIGGER:
                case OracleDDEXObjectTypes.PACKAGE_TRIGGER:
                case OracleDDEXObjectTypes.ANY_TRIGGER:
                case OracleDDEXObjectTypes.DML_TRIGGER:
                case OracleDDEXObjectTypes.DDL_TRIGGER:
                    order = "G.TRIGGER_NAME";
                    // PACKAGE_TRIGGER and ANY_TRIGGER get no condition, so they list every
                    // trigger.
                    string triggerKind = type == OracleDDEXObjectTypes.DML_TRIGGER ? " AND G.BASE_OBJECT_TYPE IN ('TABLE', 'VIEW')"
                        : type == OracleDDEXObjectTypes.DDL_TRIGGER || type == OracleDDEXObjectTypes.SYSTEM_TRIGGER ? " AND G.BASE_OBJECT_TYPE IN ('SCHEMA', 'DATABASE')"
                        : type == OracleDDEXObjectTypes.DATABASE_LOGON_TRIGGER ? " AND G.BASE_OBJECT_TYPE = 'DATABASE' AND G.TRIGGERING_EVENT LIKE 'LOGON%'" : string.Empty;
                    // Filters by the trigger's own owner and name.
                    return TRIGGERS + string.Format(SETTINGS_JOIN, "G", "TRIGGER_NAME", "'TRIGGER'") + " WHERE 1 = 1" + triggerKind
                        + Filter(binds, "G.OWNER", "OWNER", owner) + Filter(binds, "G.TRIGGER_NAME", "NAME", name);
                case OracleDDEXObjectTypes.PROCEDURE:
                case OracleDDEXObjectTypes.FUNCTION:
                case OracleDDEXObjectTypes.PACKAGE:
                case OracleDDEXObjectTypes.PACKAGE_BODY:
                case OracleDDEXObjectTypes.OraDDEX_UserDataType:
                case OracleDDEXObjectTypes.OraDDEX_UDTTypeBody:
                    order = "O.OBJECT_NAME";
                    // Joining on O.OBJECT_TYPE matches a package and its body to their own
                    // settings rows.
                    return CODE_OBJECTS + string.Format(SETTINGS_JOIN, "O", "OBJECT_NAME", "O.OBJECT_TYPE") + " WHERE O.OBJECT_TYPE = "
                        + Bind(binds, "TYPE", CommonMethods.GetSchemaObjectTypeFromDDEXType(type))
                        + Filter(binds, "O.OWNER", "OWNER", owner) + Filter(binds, "O.OBJECT_NAME", "NAME", name);
                case OracleDDEXObjectTypes.PACKAGE_PROCEDURE:
                case OracleDDEXObjectTypes.PACKAGE_FUNCTION:
                    order = "M.NAME, M.OVERLOAD";
                    // The subquery exposes the ISPROCEDURE alias to the outer filter, and the
                    // default order uses the outer alias M.
                    return "SELECT * FROM (" + METHODS + Filter(binds, "P.OWNER", "OWNER", owner) + Filter(binds, "P.OBJECT_NAME", "PARENT", parent)
                        + ") M WHERE M.ISPROCEDURE = '" + (type == OracleDDEXObjectTypes.PACKAGE_PROCEDURE ? "TRUE" : "FALSE") + "'";
                case OracleDDEXObjectTypes.PROCEDURE_PARAMETER:
                case OracleDDEXObjectTypes.FUNCTION_PARAMETER:
                    order = "A.POSITION";
                    // PACKAGE_NAME IS NULL keeps standalone subprograms only.
                    return PARAMETERS + " AND A.PACKAGE_NAME IS NULL" + Filter(binds, "A.OWNER", "OWNER", owner) + Filter(binds, "A.OBJECT_NAME", "NAME", parent);
                case OracleDDEXObjectTypes.PACKAGE_PROCEDURE_PARAMETER:
                    order = "A.POSITION";
                    // parent == name means no ParentName was given, so the package filter is
                    // dropped. Name=GET_X alone lists every GET_X, packaged or standalone. A
                    // package named like its subprogram loses the filter too.
                    return PARAMETERS + Filter(binds, "A.OWNER", "OWNER", owner) + Filter(binds, "A.PACKAGE_NAME", "PARENT", parent == name ? null : parent)
                        + Filter(binds, "A.OBJECT_NAME", "NAME", name) + Filter(binds, "A.OVERLOAD", "OVERLOAD", overload);
                case OracleDDEXObjectTypes.SEQUENCE:
                    order = "Q.SEQUENCE_NAME";
                    return "SELECT Q.SEQUENCE_OWNER OWNER, Q.SEQUENCE_NAME NAME FROM ALL_SEQUENCES Q WHERE 1 = 1"
                        + Filter(binds, "Q.SEQUENCE_OWNER", "OWNER", owner) + Filter(binds, "Q.SEQUENCE_NAME", "NAME", name);
                case OracleDDEXObjectTypes.SYNONYM:
                    order = "Y.SYNONYM_NAME";
                    // MIN picks one type when several objects share the name; PACKAGE sorts before
                    // PACKAGE BODY. REFTYPE is null when no such object is visible.
                    return "SELECT Y.OWNER, Y.SYNONYM_NAME NAME, Y.TABLE_OWNER REFOWNER, Y.TABLE_NAME REFNAME, Y.DB_LINK REFDBLINK, " +
                        "(SELECT MIN(O.OBJECT_TYPE) FROM ALL_OBJECTS O WHERE O.OWNER = Y.TABLE_OWNER AND O.OBJECT_NAME = Y.TABLE_NAME) REFTYPE FROM ALL_SYNONYMS Y WHERE 1 = 1"
                        + Filter(binds, "Y.OWNER", "OWNER", owner) + Filter(binds, "Y.SYNONYM_NAME", "NAME", name);
                case OracleDDEXObjectTypes.USER:
                    order = "U.USERNAME";
                    // The owner restriction is ignored here.
                    return "SELECT U.USERNAME FROM ALL_USERS U WHERE 1 = 1" + Filter(binds, "U.USERNAME", "NAME", name);
                case OracleDDEXObjectTypes.CURRENT_USER:
                    order = null;
                    // Returns a single row.
                    return "SELECT SYS_CONTEXT('USERENV', 'SESSION_USER') USERNAME FROM DUAL";
            }
            throw new NotSupportedException(type.ToString());
        }
    }
}
