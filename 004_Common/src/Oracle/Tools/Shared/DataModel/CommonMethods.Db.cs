using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.DataTypes;

namespace Oracle.Tools.Shared.DataModel
{
    public static partial class CommonMethods
    {
        /// <summary>
        /// Runs a dictionary query bound by :NAME, :SCHEMA and :TYPE (the dictionary name of objType)
        /// </summary>
        public static DbDataReader ExecuteQueryForSrcTypes(string query, string objectName, string objectSchema, OracleDDEXObjectTypes objType,
            DbConnection conn, DbProvider provider)
        {
            // All three binds are always sent, and each query passed in references :NAME, :SCHEMA
            // and :TYPE. That is why the view queries below carry a :TYPE test. The caller owns
            // the returned reader and must dispose it.
            ArrayList binds = new ArrayList
            {
                new AdapterParameter("NAME", DbType.String, objectName, ParameterDirection.Input),
                new AdapterParameter("SCHEMA", DbType.String, objectSchema, ParameterDirection.Input),
                new AdapterParameter("TYPE", DbType.String, GetSchemaObjectTypeFromDDEXType(objType), ParameterDirection.Input)
            };
            return new ConnectionAdapterBase(conn, provider).ExecuteQueryAdapter(query, binds);
        }

        /// <summary>
        /// The CREATE statement of a table, view or materialized view, built from the dictionary;
        /// empty when the object does not exist
        /// </summary>
        public static string ExecuteNonQueryForSrcTypes(string objectName, string objectSchema, OracleDDEXObjectTypes objType,
            DbConnection conn, DbProvider provider)
        {
            // Built once and used as the name in every CREATE header below.
            string qualified = UtilsBase.AddQuotes(objectSchema) + "." + UtilsBase.AddQuotes(objectName);
            string typeName = GetSchemaObjectTypeFromDDEXType(objType);
            if (typeName == "VIEW" || typeName == "MATERIALIZED VIEW")
            {
                bool isView = typeName == "VIEW";
                string sql = isView ? "SELECT V.TEXT FROM ALL_VIEWS V WHERE V.OWNER = :SCHEMA AND V.VIEW_NAME = :NAME AND :TYPE = 'VIEW'"
                    : "SELECT M.QUERY FROM ALL_MVIEWS M WHERE M.OWNER = :SCHEMA AND M.MVIEW_NAME = :NAME AND :TYPE = 'MATERIALIZED VIEW'";
                using (DbDataReader reader = ExecuteQueryForSrcTypes(sql, objectName, objectSchema, objType, conn, provider))
                {
                    // No row, or a null text, means the view is absent or not visible. That gives
                    // "", the same as a table with no columns.
                    if (!reader.Read() || reader.IsDBNull(0))
                        return string.Empty;
                    // Materialized views get a plain CREATE because Oracle has no OR REPLACE form
                    // for them. The query text is trimmed so the ";" sits right after it.
                    return (isView ? "CREATE OR REPLACE VIEW " : "CREATE MATERIALIZED VIEW ") + qualified + Environment.NewLine
                        + "AS" + Environment.NewLine + reader.GetValue(0).ToString().Trim() + ";";
                }
            }

            DataModelConnection model = new DataModelConnection(conn, provider);
            OracleDDEXRestriction[] restrictions = { new OracleDDEXRestriction(OracleDDEXRestrictionType.Owner, objectSchema), new OracleDDEXRestriction(OracleDDEXRestrictionType.Name, objectName) };
            // Zero columns means the table is absent or not visible, so "" is returned before any
            // constraint lookup.
            model.GetObjects(OracleDDEXObjectTypes.TABLE_COLUMN, restrictions, string.Empty, true, out QueryResult columns, out _);
            if (columns.Count == 0)
                return string.Empty;
            DatabaseVersion version = conn.DBVersion();
            TypeUtilsBase typeUtils = TypeUtilsFactory.GetTypeUtils(version);
            List<string> lines = new List<string>();
            foreach (DataRowView column in columns)
            {
                DataRow row = column.Row;
                OracleDataType dataType = new OracleDataType(isVariableArrayRef: true, isUDT: true);
                dataType.SetDataTypeAttributes(row[DataColumnMapping.TableColumnDATA_TYPE], row[DataColumnMapping.TableColumnDATA_TYPE_MOD]);
                dataType.TypeSchema = row.IsNull(DataColumnMapping.TableColumnDATA_TYPE_OWNER) ? string.Empty : (string)row[DataColumnMapping.TableColumnDATA_TYPE_OWNER];
                // Null length, precision or scale become 0. The IsDefault flags record whether
                // precision and scale were absent. Non-null values must unbox as int.
                dataType.Size = row.IsNull(DataColumnMapping.TableColumnDATA_LENGTH) ? 0 : (int)row[DataColumnMapping.TableColumnDATA_LENGTH];
                dataType.IsDefaultPrecision = row.IsNull(DataColumnMapping.TableColumnDATA_PRECISION);
                dataType.Precision = dataType.IsDefaultPrecision ? 0 : (int)row[DataColumnMapping.TableColumnDATA_PRECISION];
                dataType.IsDefaultScale = row.IsNull(DataColumnMapping.TableColumnDATA_SCALE);
                dataType.Scale = dataType.IsDefaultScale ? 0 : (int)row[DataColumnMapping.TableColumnDATA_SCALE];
                StringBuilder line = new StringBuilder("    " + UtilsBase.FormatIdentifier((string)row[DataColumnMapping.TableColumnCOLUMN_NAME]) + " "
                    + DataTypeSQLGenerator.GetDataTypeStatement(dataType, typeUtils, false, version, objectSchema).Trim());
                // A blank default is skipped; otherwise the dictionary text is copied trimmed, as
                // written.
                if (!row.IsNull(DataColumnMapping.TableColumnDATA_DEFAULT) && ((string)row[DataColumnMapping.TableColumnDATA_DEFAULT]).Trim().Length > 0)
                    line.Append(" DEFAULT " + ((string)row[DataColumnMapping.TableColumnDATA_DEFAULT]).Trim());
                if (!row.IsNull(DataColumnMapping.TableColumnNULLABLE) && (string)row[DataColumnMapping.TableColumnNULLABLE] == "N")
                    line.Append(" NOT NULL");
                lines.Add(line.ToString());
            }

            model.GetObjects(OracleDDEXObjectTypes.TABLE_CONSTRAINT, restrictions, string.Empty, true, out QueryResult constraints, out _);
            // Keeps primary, unique and foreign keys that name a column, one row per column.
            // Grouping by name turns a multi-column key into one line, e.g. rows ID and DEPT of
            // PK_EMP give "PRIMARY KEY (ID, DEPT)".
            foreach (IGrouping<string, DataRow> constraint in constraints.Cast<DataRowView>().Select(v => v.Row)
                .Where(r => !r.IsNull(DataColumnMapping.TableConstraintCOLUMN_NAME) && "PUR".Contains((string)r[DataColumnMapping.TableConstraintCONSTRAINT_TYPE]))
                .GroupBy(r => (string)r[DataColumnMapping.TableConstraintCONSTRAINT_NAME]))
            {
                DataRow first = constraint.First();
                string kind = (string)first[DataColumnMapping.TableConstraintCONSTRAINT_TYPE];
                string cols = string.Join(", ", constraint.Select(r => UtilsBase.FormatIdentifier((string)r[DataColumnMapping.TableConstraintCOLUMN_NAME])));
                // Anything that is neither P nor U is written as FOREIGN KEY; after the filter
                // only R reaches that branch.
                string line = "    CONSTRAINT " + UtilsBase.FormatIdentifier(constraint.Key) + (kind == "P" ? " PRIMARY KEY (" : kind == "U" ? " UNIQUE (" : " FOREIGN KEY (") + cols + ")";
                // The referenced owner and table come from the first row. Referenced columns pair
                // with local columns by row order.
                if (kind == "R")
                    line += " REFERENCES " + UtilsBase.AddQuotes((string)first[DataColumnMapping.TableConstraintR_OWNER]) + "." + UtilsBase.AddQuotes((string)first[DataColumnMapping.TableConstraintR_TABLE_NAME])
                        + " (" + string.Join(", ", constraint.Select(r => UtilsBase.FormatIdentifier((string)r[DataColumnMapping.TableConstraintR_COLUMN_NAME]))) + ")";
                lines.Add(line);
            }
            // Columns come first, then constraints, joined by ",\n". Indexes, storage and comments
            // are not included.
            return "CREATE TABLE " + qualified + Environment.NewLine + "(" + Environment.NewLine
                + string.Join("," + Environment.NewLine, lines) + Environment.NewLine + ");";
        }
    }
}
