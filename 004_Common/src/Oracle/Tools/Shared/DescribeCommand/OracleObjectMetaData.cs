using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.DataModel;
using Oracle.Tools.Shared.DataTypes;
using DataColumnMapping = Oracle.Tools.Shared.DataModel.DataColumnMapping;

namespace Oracle.Tools.Shared.DescribeCommand
{
    public enum DescribeOutput
    {
        Text,
        HTML
    }

    /// <summary>
    /// The text of a DESCRIBE
    /// </summary>
    public class DescribeResult
    {
        private readonly string m_text;

        internal DescribeResult(string text)
        {
            m_text = text;
        }

        public string GetResult()
        {
            return m_text;
        }
    }

    /// <summary>
    /// The describe engine: the columns of a table or view, the arguments of a procedure or function,
    /// the methods of a package, following synonyms, as SQL*Plus DESCRIBE prints them
    /// </summary>
    public partial class OracleObjectMetaData
    {
        private static readonly Regex s_describeCommand = new Regex(
            "^\\s*DESC(R|RI|RIB|RIBE)?\\s+((\"[^\"]+\"|[^\\s.@\"]+)\\s*\\.\\s*)?(\"[^\"]+\"|[^\\s.@\"]+)(@(\\S+))?\\s*;?\\s*$",
            RegexOptions.IgnoreCase);

        private readonly DbProvider m_provider;
        private readonly DatabaseVersion m_dbVersion;
        private readonly string m_schema;
        private readonly int m_maxRows;
        /// <summary>
        /// This is volatile so that a Cancel from another thread is seen at the next
        /// CheckCancelled.
        /// </summary>
        private volatile bool m_cancelled;

        /// <param name="maxRows">the most columns or arguments listed, -1 for all</param>
        public OracleObjectMetaData(DbProvider provider, DatabaseVersion dbVersion, string schema, bool sourcePaging, int sourcePageSize, int sourcePageCount,
            bool showSource, bool includeHidden, int maxRows, bool replaceSlash, string objectType)
        {
            m_provider = provider;
            m_dbVersion = dbVersion;
            m_schema = schema;
            // Any negative value lists every row, and 0 lists none.
            m_maxRows = maxRows;
        }

        /// <summary>
        /// Stops the describe between its dictionary queries
        /// </summary>
        public void Cancel()
        {
            m_cancelled = true;
        }

        /// <summary>
        /// Checks a DESCRIBE command and takes its schema, object and database link apart
        /// </summary>
        public static bool CheckValidityOfDescCommand(string statement, out string schema, out string objectName, out string dbLink, out string outputText)
        {
            // A null statement is matched as empty text, so it fails with the usage message.
            Match match = s_describeCommand.Match(statement ?? string.Empty);
            schema = match.Success && match.Groups[3].Success ? UtilsBase.DBFormattedString(match.Groups[3].Value, false, true) : string.Empty;
            objectName = match.Success ? UtilsBase.DBFormattedString(match.Groups[4].Value, false, true) : string.Empty;
            // On success, a missing link yields null rather than empty, and outputText is null.
            dbLink = match.Success && match.Groups[6].Success ? match.Groups[6].Value : null;
            outputText = match.Success ? null : "Usage: DESCRIBE [schema.]object[@db_link]";
            return match.Success;
        }

        /// <summary>
        /// Describes an object of a known dictionary type (the explorer's form)
        /// </summary>
        public (bool, string) GetObjectMetaData(DbConnection connection, string objectName, string schema, string objectType, bool html)
        {
            string status = null, detail = null;
            bool cyclic = false, databaseError = false;
            // Each call starts with its own visited set, so synonym loops are only detected within
            // one describe.
            string text = Describe(connection, objectName, schema, objectType, true, false, ref status, ref detail, ref cyclic, ref databaseError,
                html ? DescribeOutput.HTML : DescribeOutput.Text, new HashSet<string>());
            // Success needs a found object with a non-null status, with no error and no synonym
            // loop.
            return (!databaseError && !cyclic && status != null, text);
        }

        /// <summary>
        /// Describes an object found by name in the schema or as a public synonym (the SQL*Plus DESCRIBE form)
        /// </summary>
        public DescribeResult GetObjectMetaData(DbConnection connection, string objectName, string schema, bool followSynonyms, bool showHeader, bool showSchema,
            ref string status, ref string detail, ref bool cyclicSynonymDetected, ref bool databaseError, DescribeOutput output)
        {
            // Passing no object type lets the lookup also take a public synonym of that name.
            return new DescribeResult(Describe(connection, objectName, schema, null, followSynonyms, showHeader || showSchema, ref status, ref detail,
                ref cyclicSynonymDetected, ref databaseError, output, new HashSet<string>(), showSchema));
        }

        private string Describe(DbConnection connection, string name, string schema, string objectType, bool followSynonyms, bool showTitle,
            ref string status, ref string detail, ref bool cyclic, ref bool databaseError, DescribeOutput output, HashSet<string> visited, bool showSchema = false)
        {
            // An empty schema falls back to the schema given at construction.
            schema = string.IsNullOrEmpty(schema) ? m_schema : schema;
            try
            {
                // The key is the schema asked for plus the name. Reaching the same pair again
                // means the synonyms loop back on themselves.
                if (!visited.Add(schema + "." + name))
                {
                    cyclic = true;
                    return "ERROR:" + Environment.NewLine + "ORA-01775: looping chain of synonyms";
                }
                (string owner, string type, string objStatus) = FindObject(connection, name, schema, objectType);
                if (type == null)
                    return "ERROR:" + Environment.NewLine + "ORA-04043: object " + (objectType == null ? name : schema + "." + name) + " does not exist";
                // Status and detail are overwritten on each synonym hop, so they end up describing
                // the last object reached.
                status = objStatus;
                detail = owner + "." + name + " (" + type + ")";
                if (type == "SYNONYM" && followSynonyms)
                {
                    (string refOwner, string refName) = ReadSynonym(connection, owner, name);
                    // The target is looked up untyped, so it may itself be a public synonym that
                    // is followed in turn.
                    return Describe(connection, refName, refOwner, null, true, showTitle, ref status, ref detail, ref cyclic, ref databaseError, output, visited, showSchema);
                }
                // A title is built only for column listings, because DescribeMethods writes its
                // own PROCEDURE or FUNCTION headers.
                string title = showTitle ? type + " " + (showSchema ? owner + "." : string.Empty) + name + Environment.NewLine : string.Empty;
                switch (type)
                {
                    case "TABLE":
                    case "VIEW":
                    case "MATERIALIZED VIEW":
                        return title + DescribeColumns(connection, owner, name, output);
                    case "PROCEDURE":
                    case "FUNCTION":
                        return DescribeMethods(connection, owner, null, name, output, showSchema);
                    case "PACKAGE":
                        return DescribeMethods(connection, owner, name, null, output, showSchema);
                }
                // Types such as TYPE, or a synonym that is not followed, end here.
                return "SP2-0381: DESCRIBE of " + type + " " + owner + "." + name + " is not available";
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Cancellation is excluded by the filter and reaches the caller. Any other failure
                // becomes the returned text with databaseError set.
                databaseError = true;
                return ex.Message;
            }
        }

        /// <summary>
        /// This is called before each dictionary query, so a cancel only takes effect between
        /// queries.
        /// </summary>
        private void CheckCancelled()
        {
            if (m_cancelled)
                throw new OperationCanceledException();
        }

        private (string, string, string) FindObject(DbConnection connection, string name, string schema, string objectType)
        {
            CheckCancelled();
            // The untyped form also takes public synonyms and only the listed types. The ORDER BY
            // puts the schema's own object ahead of a public synonym, and only the first row is
            // read.
            string sql = "SELECT O.OWNER, O.OBJECT_TYPE, O.STATUS FROM ALL_OBJECTS O WHERE O.OBJECT_NAME = :NAME AND (O.OWNER = :SCHEMA"
                + (objectType == null ? " OR (O.OWNER = 'PUBLIC' AND O.OBJECT_TYPE = 'SYNONYM')) AND O.OBJECT_TYPE IN ('TABLE', 'VIEW', 'MATERIALIZED VIEW', 'SYNONYM', 'PROCEDURE', 'FUNCTION', 'PACKAGE', 'TYPE')"
                : ") AND O.OBJECT_TYPE = :TYPE") + " ORDER BY CASE WHEN O.OWNER = 'PUBLIC' THEN 1 ELSE 0 END";
            System.Collections.ArrayList binds = new System.Collections.ArrayList
            {
                new AdapterParameter("NAME", DbType.String, name, ParameterDirection.Input),
                new AdapterParameter("SCHEMA", DbType.String, schema, ParameterDirection.Input)
            };
            if (objectType != null)
                binds.Add(new AdapterParameter("TYPE", DbType.String, objectType, ParameterDirection.Input));
            using (DbDataReader reader = new ConnectionAdapterBase(connection, m_provider).ExecuteQueryAdapter(sql, binds))
            {
                // STATUS may be null, in which case the returned status is null too.
                return reader.Read() ? ((string)reader[0], (string)reader[1], reader.IsDBNull(2) ? null : (string)reader[2]) : (null, null, null);
            }
        }

        private (string, string) ReadSynonym(DbConnection connection, string owner, string name)
        {
            QueryResult rows = List(connection, OracleDDEXObjectTypes.SYNONYM, owner, name, null);
            DataRow row = rows[0].Row;
            return ((string)row[DataColumnMapping.SynonymREFOWNER], (string)row[DataColumnMapping.SynonymREFNAME]);
        }

        private QueryResult List(DbConnection connection, OracleDDEXObjectTypes type, string owner, string name, string parent)
        {
            CheckCancelled();
            // The owner always restricts the list. Name and parent restrict it only when given.
            List<OracleDDEXRestriction> restrictions = new List<OracleDDEXRestriction> { new OracleDDEXRestriction(OracleDDEXRestrictionType.Owner, owner) };
            if (name != null)
                restrictions.Add(new OracleDDEXRestriction(OracleDDEXRestrictionType.Name, name));
            if (parent != null)
                restrictions.Add(new OracleDDEXRestriction(OracleDDEXRestrictionType.ParentName, parent));
            new DataModelConnection(connection, m_provider).GetObjects(type, restrictions.ToArray(), string.Empty, true, out QueryResult result, out _);
            return result;
        }

        private string DescribeColumns(DbConnection connection, string owner, string name, DescribeOutput output)
        {
            TypeUtilsBase typeUtils = TypeUtilsFactory.GetTypeUtils(m_dbVersion);
            List<string[]> rows = new List<string[]>();
            foreach (DataRowView view in List(connection, OracleDDEXObjectTypes.TABLE_COLUMN, owner, name, null))
            {
                // Stops once m_maxRows columns are collected.
                if (m_maxRows >= 0 && rows.Count >= m_maxRows)
                    break;
                DataRow row = view.Row;
                // Both flags are set so that object, collection and REF columns all count as
                // user-defined.
                OracleDataType dataType = new OracleDataType(isVariableArrayRef: true, isUDT: true);
                dataType.SetDataTypeAttributes(row[DataColumnMapping.TableColumnDATA_TYPE], row[DataColumnMapping.TableColumnDATA_TYPE_MOD]);
                dataType.TypeSchema = row.IsNull(DataColumnMapping.TableColumnDATA_TYPE_OWNER) ? string.Empty : (string)row[DataColumnMapping.TableColumnDATA_TYPE_OWNER];
                // A null length becomes 0, which prints no size clause.
                dataType.Size = row.IsNull(DataColumnMapping.TableColumnDATA_LENGTH) ? 0 : (int)row[DataColumnMapping.TableColumnDATA_LENGTH];
                dataType.IsDefaultPrecision = row.IsNull(DataColumnMapping.TableColumnDATA_PRECISION);
                // A null precision or scale marks the default. That flag, not the 0 stored here,
                // decides whether a clause is printed.
                dataType.Precision = dataType.IsDefaultPrecision ? 0 : (int)row[DataColumnMapping.TableColumnDATA_PRECISION];
                dataType.IsDefaultScale = row.IsNull(DataColumnMapping.TableColumnDATA_SCALE);
                dataType.Scale = dataType.IsDefaultScale ? 0 : (int)row[DataColumnMapping.TableColumnDATA_SCALE];
                // Only NULLABLE = 'N' shows NOT NULL, and null or any other value shows blank.
                // User types are always printed with their owner.
                rows.Add(new[] { (string)row[DataColumnMapping.TableColumnCOLUMN_NAME],
                    !row.IsNull(DataColumnMapping.TableColumnNULLABLE) && (string)row[DataColumnMapping.TableColumnNULLABLE] == "N" ? "NOT NULL" : string.Empty,
                    DataTypeSQLGenerator.GetDataTypeStatement(dataType, typeUtils, true, m_dbVersion, owner) });
            }
            // The widths are those of the Name, Null? and Type columns. Longer values are not cut
            // and push the later columns right.
            return Format(new[] { "Name", "Null?", "Type" }, new[] { 41, 8, 28 }, rows, output);
        }

        private string DescribeMethods(DbConnection connection, string owner, string package, string name, DescribeOutput output, bool showSchema)
        {
            // A standalone unit is listed by its own name. A package lists the parameters of all
            // its members, found by parent name.
            QueryResult arguments = package == null ? List(connection, OracleDDEXObjectTypes.PROCEDURE_PARAMETER, owner, name, null)
                : List(connection, OracleDDEXObjectTypes.PACKAGE_PROCEDURE_PARAMETER, owner, null, package);
            StringBuilder text = new StringBuilder();
            // One group is one method or overload: the parent name plus the overload number, with
            // null as 0. The \0 keeps the two parts from running together. Groups keep the order
            // in which each first appears.
            foreach (var method in arguments.Cast<DataRowView>().Select(v => v.Row)
                .GroupBy(r => (string)r[DataColumnMapping.ParameterParent] + "\0" + (r.IsNull(DataColumnMapping.PackageProcParamOVERLOAD) ? 0u : (uint)r[DataColumnMapping.PackageProcParamOVERLOAD])))
            {
                // An argument at position 0 is the return value, and its presence makes the method
                // a FUNCTION.
                DataRow returnValue = method.FirstOrDefault(r => (int)r[DataColumnMapping.ParameterPostion] == 0);
                // The owner prefix appears only for a standalone unit when the schema is to be
                // shown.
                string methodName = (package == null && showSchema ? owner + "." : string.Empty) + (string)method.First()[DataColumnMapping.ParameterParent];
                text.Append(returnValue == null ? "PROCEDURE " + methodName : "FUNCTION " + methodName + " RETURNS " + TypeOf(returnValue)).Append(Environment.NewLine);
                // The return value is left out of the argument rows. A direction such as IN/OUT
                // prints as IN OUT. A Defaulted value that is null or not a string prints blank.
                List<string[]> rows = method.Where(r => r != returnValue)
                    .Select(r => new[] { (string)r[DataColumnMapping.ParameterName], TypeOf(r), ((string)r[DataColumnMapping.ParameterDirection]).Replace("/", " "),
                        r[DataColumnMapping.ParameterDefaulted] as string == "Y" ? "DEFAULT" : string.Empty })
                    .ToList();
                // A method without arguments gets only its header line.
                if (rows.Count > 0)
                    text.Append(Format(new[] { "Argument Name", "Type", "In/Out", "Default?" }, new[] { 30, 23, 6, 8 }, rows, output));
                text.Append(Environment.NewLine);
            }
            // Drops the blank line that follows the last method.
            return text.ToString().TrimEnd();
        }

        private static string TypeOf(DataRow argument)
        {
            // A null type name prints blank.
            return argument.IsNull(DataColumnMapping.ParameterDataTypeName) ? string.Empty : (string)argument[DataColumnMapping.ParameterDataTypeName];
        }

        private static string Format(string[] headers, int[] widths, List<string[]> rows, DescribeOutput output)
        {
            StringBuilder text = new StringBuilder();
            // The HTML form encodes every cell and ignores the widths.
            if (output == DescribeOutput.HTML)
            {
                text.Append("<table><tr>").Append(string.Concat(headers.Select(h => "<th>" + WebUtility.HtmlEncode(h) + "</th>"))).Append("</tr>");
                foreach (string[] row in rows)
                    text.Append("<tr>").Append(string.Concat(row.Select(c => "<td>" + WebUtility.HtmlEncode(c) + "</td>"))).Append("</tr>");
                return text.Append("</table>").ToString();
            }
            // Each line starts with a space. The header and rows are padded to the widths and
            // trimmed at the end, and the dash line spans every width.
            text.Append(' ').Append(string.Join(" ", headers.Select((h, i) => h.PadRight(widths[i]))).TrimEnd()).Append(Environment.NewLine);
            text.Append(' ').Append(string.Join(" ", widths.Select(w => new string('-', w)))).Append(Environment.NewLine);
            foreach (string[] row in rows)
                text.Append(' ').Append(string.Join(" ", row.Select((c, i) => c.PadRight(widths[i]))).TrimEnd()).Append(Environment.NewLine);
            // Removes the newline after the last row.
            return text.ToString().TrimEnd();
        }
    }
}
