/*
 * Turns database result metadata and rows into formatted text or HTML shaped by session settings.
 * Column metadata comes from one of two sources: a provider schema table, where each row describes
 * one column, or a DataTable's own column definitions. PrepareHeader turns that list into wrapped
 * header lines plus a composite format string for data rows. ProcessDataSet ties these together
 * for a DataSet: it picks the metadata and data tables and can hide columns by name. It then
 * writes the header, each row through the column formats and separators, and a row-count footer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Oracle.Management.Omo;
using Oracle.VsDevTools.ManagedSqlPlus;
using ZalraNia.Infrastructure;
using ZalraNia.ManagedSqlPlus.Support;

namespace Oracle.VsDevTools
{
    /// <summary>
    /// Base class for handling output results for our UIL implementation
    /// </summary>
    class OracleUILTextQueryResult
    {
        #region member variables

        /// <summary>
        /// dbProvider of the sql command
        /// </summary>
        protected DbProvider m_dbProvider = null;
        /// <summary>
        /// string builder to hold the final result
        /// </summary>
        protected StringBuilder m_textResult = null;
        // record reader
        /// <summary>
        /// reader of the result
        /// </summary>
        protected DbDataReader m_dr = null;

        /// <summary>
        /// Column list built by the last ProcessDataSet call; data column j is formatted with entry
        /// j, or j+1 when a row-number entry was prepended.
        /// </summary>
        private List<ColumnMetadata> m_columnsMetadata = null;
        #endregion

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dbProvider"></param>
        public OracleUILTextQueryResult(DbProvider dbProvider)
        {
            m_textResult = new StringBuilder();
            m_dbProvider = dbProvider;
        }

        #endregion

        /// <summary>
        /// Dispose the reader
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes all resources
        /// </summary>
        /// <param name="disposing">Are we disposing?</param>
        void Dispose(bool disposing)
        {
            // The reader and schema table are disposed and these three fields are nulled, so a
            // repeated call finds nothing left to dispose.
            if (disposing)
            {
                if (m_textResult != null)
                {
                    m_textResult = null;
                }

                if (m_dr != null)
                {
                    m_dr.Dispose();
                    m_dr = null;
                }

                if (m_tblSchema != null)
                {
                    m_tblSchema.Dispose();
                    m_tblSchema = null;
                }
            }
        }

        /// <summary>
        /// Returns Item1 as the header text and Item2 as the format string for data rows. Visible
        /// columns are laid out left to right. When the next column would push the current line
        /// past lineSize, the line and its underline line are flushed and a new line starts. The
        /// format string gets a matching newline, so rows wrap at the same points. Example:
        /// lineSize 20, separator ' ', formatted headers of 10, 8 and 5 characters. 10+8+1=19 fits,
        /// giving a 19-character line; 19+5+1=25 does not, so the third column starts line two.
        /// </summary>
        private static Tuple<string, string> PrepareHeader(List<ColumnMetadata> columnsMetadata, string colseparator = " ", string characterToPutUnderColumn = "-", int lineSize = Int32.MaxValue, bool isHtml = false)
        {
            string finalHeader = string.Empty;

            // dummy header has encapsulated sql plus format, e.g. {0,25} ...
            string dummyHeader = string.Empty;

            StringBuilder sbFormatString = new StringBuilder();
            // An empty or null underline character turns off both the underline line and its
            // per-column format.
            bool bUnderline = (!string.IsNullOrEmpty(characterToPutUnderColumn));
            int count = 0;

            StringBuilder columnHeadersOfMultipleLines = new StringBuilder();

            foreach (var column in columnsMetadata)
            {
                if (column.Visible)
                {
                    StringBuilder subHeaderStr = new StringBuilder();
                    string sTempFormatString = string.Empty;
                    // formatted column subheader
                    if (bUnderline)    // if there is character to duplicate under each column then we only need format string of it.
                    {
                        // Insert with a count puts the underline string in Width times, e.g. '-'
                        // and Width 6 give '------', which the column's own format then aligns.
                        subHeaderStr = subHeaderStr.Insert(0, characterToPutUnderColumn, column.Width);
                        sTempFormatString = string.Format(column.Format, subHeaderStr.ToString());
                    }

                    // formatted column header
                    string sToAddInHeader = string.Format(column.Format, column.Name);

                    if (finalHeader.Length > 0)// not first column
                    {
                        // The fit test counts one character between columns.
                        if (finalHeader.Length + sToAddInHeader.Length + 1 <= lineSize)
                        {
                            // column will fit on line
                            finalHeader = finalHeader + colseparator + sToAddInHeader;
                            // HTML output leaves the separator out of the row format but still
                            // uses it in the header text.
                            if (!isHtml)
                            {
                                // for HTML format there is no need to add field separator
                                sbFormatString.Append(colseparator);
                            }

                            // count is the index among visible columns only, so placeholder {n}
                            // takes the n-th visible value passed to string.Format, not the column
                            // ordinal.
                            sbFormatString.Append(column.GetFormatWithIndex(count, isHtml));

                            if (bUnderline)
                            {
                                dummyHeader = dummyHeader + colseparator + sTempFormatString;
                            }
                        }
                        else
                        {
                            // start a new header
                            columnHeadersOfMultipleLines.Append(finalHeader).AppendLine();
                            // This newline mirrors the header line break, so rows formatted with
                            // this string wrap at the same column.
                            sbFormatString.AppendLine();
                            if (bUnderline)
                            {
                                columnHeadersOfMultipleLines.Append(dummyHeader).AppendLine();
                            }

                            // A single column wider than lineSize is cut to lineSize characters in
                            // the header. Its data placeholder becomes a plain slot of width
                            // lineSize from GetFormat instead of the column's own format.
                            if (sToAddInHeader.Length <= lineSize)
                            {
                                finalHeader = sToAddInHeader;
                                if (bUnderline)
                                {
                                    dummyHeader = sTempFormatString;
                                }

                                sbFormatString.Append(column.GetFormatWithIndex(count, isHtml));
                            }
                            else
                            {
                                // we have to truncate the header, it won't fit on any line
                                finalHeader = sToAddInHeader.Substring(0, lineSize);
                                sbFormatString.Append(GetFormat(lineSize, count, isHtml));

                                if (bUnderline)
                                {
                                    dummyHeader = sTempFormatString.Substring(0, lineSize);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The test is emptiness of finalHeader, so a column also takes this path
                        // when earlier columns produced empty formatted names.
                        if (sToAddInHeader.Length <= lineSize)
                        {
                            // first column
                            finalHeader = sToAddInHeader;
                            sbFormatString.Append(column.GetFormatWithIndex(count, isHtml));
                            if (bUnderline)
                            {
                                dummyHeader = sTempFormatString;
                            }
                        }
                        else
                        {
                            // we have to truncate the header, it won't fit on any line
                            finalHeader = sToAddInHeader.Substring(0, lineSize);
                            sbFormatString.Append(GetFormat(lineSize, count, isHtml));

                            if (bUnderline)
                            {
                                dummyHeader = sTempFormatString.Substring(0, lineSize);
                            }
                        }
                    }

                    count++;
                }
            }

            // Flushes the last open line; with no visible columns both returned strings are empty.
            if (finalHeader.Length > 0)
            {
                columnHeadersOfMultipleLines.Append(finalHeader).AppendLine();
                if (bUnderline)
                {
                    columnHeadersOfMultipleLines.Append(dummyHeader).AppendLine();
                }
            }

            // columnHeadersOfMultipleLines = will contain header for multiple line split (with underline character if required)
            // The below value will be the final format, which will be used for formatting column headers and also formatting 
            // data records
            string columnFormat = sbFormatString.ToString();

            return new Tuple<string, string>(columnHeadersOfMultipleLines.ToString(), columnFormat);
        }

        /// <summary>
        /// Builds a right-aligned placeholder of width lineSize for value index count, e.g. count 2
        /// and lineSize 80 give {2, 80}; HTML mode wraps it in a td element.
        /// </summary>
        private static string GetFormat(int lineSize, int count, bool isHtml)
        {
            string s = "{" + count.ToString() + ", " + lineSize.ToString() + "}";

            if (isHtml)
                s = string.Format("<td>\r\n{0}\r\n</td>\r\n", s);

            return s;
        }

        /// <summary>
        /// Supplies this object's provider to the static schema-row reader.
        /// </summary>
        private List<ColumnMetadata> GetSchemaTable(DataTable tableMetadata, bool bShowRowNum, OracleSQLPlusSession session = null)
        {
            DbProvider dbProvider = this.m_dbProvider;
            return PopulateSchemaTableData(tableMetadata, bShowRowNum, session, dbProvider);
        }

        /// <summary>
        /// Expects one row per result column with the fields ColumnOrdinal, ColumnName, DataType,
        /// ProviderType, ColumnSize, NumericPrecision, NumericScale, IsUnique, IsKey, IsRowID,
        /// IsByteSemantic and AllowDBNull. A null table gives an empty list with no row-number
        /// entry.
        /// </summary>
        internal static List<ColumnMetadata> PopulateSchemaTableData(DataTable tableMetadata, bool bShowRowNum, OracleSQLPlusSession session, DbProvider provider)
        {
            List<ColumnMetadata> schemaColumnCollection = new List<ColumnMetadata>();
            if (tableMetadata == null)
                return schemaColumnCollection;

            int count;
            // count is one higher when row numbers are shown, and the loop stops one early, so
            // each schema row is read exactly once. With 3 rows and row numbers on, count is 4 and
            // i runs 0 to 2 before the break at 3.
            if (bShowRowNum)
                count = tableMetadata.Rows.Count + 1;// count including 'Rownum' column
            else
                count = tableMetadata.Rows.Count;

            if (bShowRowNum)
            {
                // The synthetic row-number entry goes first with ordinal 0; real columns keep
                // their reported ordinals, so two entries can share ordinal 0.
                ColumnMetadata newColumn = new ColumnMetadata(provider);
                newColumn.Name = "ROW NO.";
                newColumn.Type = typeof(Int32);
                newColumn.Ordinal = 0;
                newColumn.ProviderType = provider.GetProviderDbType(nameof(Int32));
                schemaColumnCollection.Add(newColumn);
            }

            for (int i = 0; i < count; i++)
            {
                if (bShowRowNum && (i == count - 1))
                    // skip this, we assume last column will be "rownum"
                    break;
                ColumnMetadata column = new ColumnMetadata(provider);
                int ordinal = (int)tableMetadata.Rows[i]["ColumnOrdinal"];
                column.Ordinal = ordinal;
                column.Name = tableMetadata.Rows[i]["ColumnName"] as string;
                column.Type = tableMetadata.Rows[i]["DataType"] as Type;
                column.ProviderType = tableMetadata.Rows[i]["ProviderType"];
                if (session == null)
                {
                    column.MaxLength = (int)tableMetadata.Rows[i]["ColumnSize"];
                }
                else
                {
                    // Widens the display length to fit the SET NULL text, e.g. ColumnSize 2 with
                    // null text of length 4 gives MaxLength 4; Size below keeps the raw
                    // ColumnSize.
                    column.MaxLength = Math.Max((int)tableMetadata.Rows[i]["ColumnSize"], session.SET_NULL.NullText.Length);
                }

                column.Size = (int)tableMetadata.Rows[i]["ColumnSize"];
                // DBNull precision or scale becomes 0, and DBNull flags below become false.
                column.NumericPrecision = (tableMetadata.Rows[i]["NumericPrecision"] == DBNull.Value) ? 0 : (short)tableMetadata.Rows[i]["NumericPrecision"];
                column.NumericScale = (tableMetadata.Rows[i]["NumericScale"] == DBNull.Value) ? 0 : (short)tableMetadata.Rows[i]["NumericScale"];
                column.IsUnique = (tableMetadata.Rows[i]["IsUnique"] != DBNull.Value) ? (bool)tableMetadata.Rows[i]["IsUnique"] : false;
                column.IsKey = (tableMetadata.Rows[i]["IsKey"] != DBNull.Value) ? (bool)tableMetadata.Rows[i]["IsKey"] : false;
                column.IsRowID = (tableMetadata.Rows[i]["IsRowID"] != DBNull.Value) ? (bool)tableMetadata.Rows[i]["IsRowID"] : false;
                column.IsByteSemantic = (tableMetadata.Rows[i]["IsByteSemantic"] != DBNull.Value) ? (bool)tableMetadata.Rows[i]["IsByteSemantic"] : false;
                // AllowDBNull has no DBNull check, so the schema row must hold a bool there or the
                // unboxing cast throws.
                column.AllowDBNull = (bool)tableMetadata.Rows[i]["AllowDBNull"];

                // The logged ordinal is the loop index, not the schema's ColumnOrdinal.
                Logger.Log(String.Format("Column: ordinal={0}, size={1}, type={2}, ptype={3}", i, column.MaxLength, column.Type.ToString(),
                    provider.GetProviderDbTypeName(column.ProviderType)));
                schemaColumnCollection.Add(column);
            }

            return schemaColumnCollection;
        }

        internal List<ColumnMetadata> GetColumnsFromReader(DbDataReader dataReader, DbProvider dbProvider, bool showRowNumber, OracleSQLPlusSession session)
        {
            // The provider builds a schema table from the reader, and the callback only logs
            // whether a fallback path was used. The rows then go through the same schema-row
            // parsing as ProcessDataSet's schema-table branch.
            DataTable tableMetadata = dbProvider.GetSchemaTable(dataReader, (bool usingFallBack) =>
            {
                Logger.Log(String.Format("Using fallback schema table = {0}", usingFallBack));
            });

            return GetSchemaTable(tableMetadata, showRowNumber, session);
        }

        /// <summary>
        /// With headings on, returns either the HTML header or PrepareHeader's wrapped text header,
        /// using the session's separator, underline and line size. With headings off, HTML mode
        /// still needs the opening table tag, and text mode gets an empty string. session must not
        /// be null.
        /// </summary>
        internal static string GetHeader(List<ColumnMetadata> columns, OracleSQLPlusSession session)
        {
            string columnHeadersOfMultipleLines = String.Empty;
            if (session.SET_COL_HEADING.IsOn)
            {
                if (session.SET_MARKUP.PrintInHTMLFormat)
                {
                    columnHeadersOfMultipleLines = GetHTMLHeader(columns, session);
                }
                else
                {
                    columnHeadersOfMultipleLines = PrepareHeader(columns, session.SET_COLSEP.Seprator, session.SET_UNDERLINE.SpecialCharacter, session.SET_LINE_SIZE.LINE_SIZE, false).Item1;
                }
            }
            else if (session.SET_MARKUP.PrintInHTMLFormat)
            {
                // An empty SET MARKUP table option falls back to a fixed attribute set, the same
                // one GetHTMLHeader uses.
                string tableOptions = String.IsNullOrEmpty(session.SET_MARKUP.Table) ? " border='1' width='90%' align='center' summary='Script output'" : session.SET_MARKUP.Table;
                columnHeadersOfMultipleLines = string.Format("<table {0}>\r\n", tableOptions);
            }

            return columnHeadersOfMultipleLines;
        }

        /// <summary>
        /// Discards the header text and returns only the row format.
        /// </summary>
        internal static string GetDataRecordFormat(List<ColumnMetadata> columns, int lineSize, string colseparator = " ", string characterToPutUnderColumn = "-", bool isHtml = false)
        {
            return PrepareHeader(columns, colseparator, characterToPutUnderColumn, lineSize, isHtml).Item2;
        }

        /// <summary>
        /// Format field according to the metadata in Oracle world
        /// </summary>
        /// <param name="column"></param>
        /// <param name="data"></param>
        /// <param name="initialFetchSize"></param>
        /// <param name="lobOffset"></param>
        /// <param name="NullStr"></param>
        /// <returns></returns>
        private string FormatFieldExt(ColumnMetadata column, object data, int initialFetchSize, int lobOffset, string NullStr)
        {
            // Converts the value with GetFieldValue and aligns it with the column's format; any
            // exception is logged and rethrown unchanged.
            string output = string.Empty;
            try
            {
                string strFieldValue = GetFieldValue(data, initialFetchSize, lobOffset, NullStr);
                output = string.Format(column.Format, strFieldValue);
            }
            catch (InvalidCastException ex)
            {
                Logger.Log(ex);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                throw;
            }

            return output;
        }

        /// <summary>
        /// Get value of field as a string value
        /// </summary>
        /// <param name="data"></param>
        /// <param name="initialFetchSize"></param>
        /// <param name="lobOffset"></param>
        /// <param name="NullStr"></param>
        /// <returns></returns>
        private string GetFieldValue(object data, int initialFetchSize, int lobOffset, string NullStr)
        {
            // initialFetchSize and lobOffset come from SET LONG and SET LOBOFFSET in
            // ProcessDataSet, and BFILE fetching is passed as disabled.
            object fieldValue = OracleUILQueryCommand.ConvertToValueFromOracleType(data, m_dbProvider, initialFetchSize, lobOffset, OracleBFileFetchMode.Disable, false);

            // Both null and DBNull show as the session's NULL text.
            if (!(fieldValue is DBNull || fieldValue == null))
            {
                return fieldValue.ToString();
            }

            return NullStr;
        }

        /// <summary>
        /// Builds the opening table tag with the session's table options or the default set. It
        /// adds one th cell per visible column and wraps all of it in a single tr element.
        /// </summary>
        static string GetHTMLHeader(List<ColumnMetadata> columnsMetadata, OracleSQLPlusSession session)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder sbInnerHTML = new StringBuilder();

            string tableOptions = String.IsNullOrEmpty(session.SET_MARKUP.Table) ? " border='1' width='90%' align='center' summary='Script output'" : session.SET_MARKUP.Table;
            sbInnerHTML.Append(string.Format("<table {0}>\r\n", tableOptions));

            foreach (var column in columnsMetadata)
            {
                if (column.Visible)
                {
                    sbInnerHTML.Append(string.Format("<th scope=\"col\">\r\n{0}\r\n</th>\r\n", column.Name));
                }
            }

            sb.Append(string.Format("<tr>\r\n{0}</tr>\r\n", sbInnerHTML.ToString()));
            return sb.ToString();
        }

        /// <summary>
        /// Zero rows always prints the no-rows message. Otherwise a message appears only when
        /// FEEDBACK is on and the count reaches its threshold. Example: with threshold 6, 5 rows
        /// give an empty footer and 6 rows give the plural message with 6 as its argument.
        /// </summary>
        private static string GetSelectStatementFooter(OracleSQLPlusSession session, int rowCount)
        {
            string footerOutput = string.Empty;
            if (rowCount > 0)
            {
                if (session.SET_FEEDBACK.IsOn && rowCount >= session.SET_FEEDBACK.RecordCount)
                {
                    string message = string.Empty;

                    if (rowCount > 1)
                        message = OracleSQLPlusConstants.NO_OF_ROWS_SELECTED;
                    else
                        message = OracleSQLPlusConstants.ONE_ROW_SELECTED;

                    // The row count is passed as the format argument of the chosen message.
                    footerOutput = string.Format(message + Environment.NewLine, rowCount);
                }
            }
            else
            {
                footerOutput = OracleSQLPlusConstants.NO_ROWS_SELECTED + Environment.NewLine;
            }

            return footerOutput;
        }

        /// <summary>
        /// An empty visible-column list means no column is hidden.
        /// </summary>
        internal string ProcessDataSet(OracleSQLPlusSession session, DataSet dataSet, bool showRowNumers, bool includeHeader = true)
        {
            var visibleColumnsOnly = new List<string>();
            return ProcessDataSet(session, dataSet, showRowNumers, visibleColumnsOnly, includeHeader).ToString();
        }

        internal StringBuilder ProcessDataSet(OracleSQLPlusSession session, DataSet dataSet, bool showRowNumber, List<string> visibleColumns
            , bool includeHeader)
        {
            var resultsBuilder = new StringBuilder();
            int totalRows = 0;
            var colSeparator = session.SET_COLSEP.Seprator;

            // Output starts with a line break before the header.
            resultsBuilder.Append("\r\n");
            // Ref-cursor results keep their rows in a table under this name; when it exists it is
            // used for data instead of Tables[0].
            const string refcursor_data = OracleRefCursorsDataTableName;   //use of tables["tabledata"] when there are more than 1 tables["Table"] available.
            const string implicit_result = "Table";

            // Tables[0] is read first, so the data set must hold at least one table.
            if (dataSet.Tables != null && (dataSet.Tables[0] != null || dataSet.Tables[refcursor_data] != null))
            {
                // Data rows come from the ref-cursor table if present, else the first table.
                // Metadata comes from the table named 'Table' if present, else the first table.
                var tableToUse = dataSet.Tables[refcursor_data] ?? dataSet.Tables[0];
                DataTable tableMetadata = dataSet.Tables[implicit_result] ?? dataSet.Tables[0];

                // A separate metadata table with rows is read as schema rows, one per column;
                // otherwise the columns come from the DataTable's own definitions. A lone
                // Tables[0] is both data and metadata, so the second branch runs; 'Table' plus
                // 'Tabledata' takes the first.
                if (tableMetadata != tableToUse && tableMetadata.Rows.Count > 0)
                {
                    m_columnsMetadata = GetSchemaTable(tableMetadata, showRowNumber, session);
                }
                else
                {
                    m_columnsMetadata = GetMetadata(tableMetadata, showRowNumber, session);
                }

                // Columns whose names are missing from the list are marked hidden, which drops
                // them from the header; names are compared exactly by List.Contains.
                if (visibleColumns != null && visibleColumns.Count > 0)
                {
                    foreach (var row in m_columnsMetadata)
                    {
                        if (!visibleColumns.Contains(row.Name))
                            row.Visible = false;
                    }
                }

                if (includeHeader)
                {
                    // Int32.MaxValue as line size keeps the whole header on one line, and HTML is
                    // forced off here.
                    string header = PrepareHeader(m_columnsMetadata, colSeparator, session.SET_UNDERLINE.SpecialCharacter, Int32.MaxValue, false).Item1;
                    resultsBuilder.Append(header);
                }

                for (int i = 0; i < tableToUse.Rows.Count; i++)
                {
                    var row = new StringBuilder();
                    int index = 0;
                    if (showRowNumber)
                    {
                        // The row number is 1-based and formatted with the synthetic first entry's
                        // format.
                        row.Append(string.Format(m_columnsMetadata[0].Format, (i + 1).ToString()));
                        if (tableToUse.Columns.Count > 0)
                        {
                            row.Append(colSeparator);
                        }
                    }
                    for (int j = 0; j < tableToUse.Columns.Count; j++)
                    {
                        // Change the index access with calculated one instead of j. 
                        // As header info contains the Rownum column and data does not contain.
                        index = j + (showRowNumber ? 1 : 0);
                        // Each value is converted with the session's LONG size and LOB offset, and
                        // null or DBNull shows as the NULL text.
                        row.Append(FormatFieldExt(m_columnsMetadata[index],
                                                 tableToUse.Rows[i][j],
                                                 session.SET_LONG.Value,
                                                 session.SET_LOBOFFSET.Value,
                                                 session.SET_NULL.NullText));

                        // Separators go only between columns, never after the last one.
                        if (j < tableToUse.Columns.Count - 1)
                        {
                            row.Append(colSeparator);
                        }
                    }

                    // The finished row passes through the session's record-separator setting
                    // before it is appended.
                    resultsBuilder.Append(session.SET_RECSEP.AppendRecordSeprator(row.ToString(), session));
                    resultsBuilder.AppendLine();
                }
                // totalRows stays 0 when the table check above fails, so the footer then reports
                // no rows.
                totalRows = tableToUse.Rows.Count;
            }

            resultsBuilder.Append(GetSelectStatementFooter(session, totalRows));
            return resultsBuilder;
        }

        /// <summary>
        /// Reads the reader's schema, builds column metadata and returns only the data-row format
        /// from the session's line size, separator, underline and HTML mode. In text mode its line
        /// breaks match GetHeader's wrapped header for the same columns and session.
        /// </summary>
        internal string GetDataRecordFormat(OracleSQLPlusISQLCommand sqlCommand, DbDataReader dataReader, DbProvider provider, bool showRowNumber, OracleSQLPlusSession session)
        {
            DataTable tableMetadata = provider.GetSchemaTable(dataReader, (bool usingFallBack) =>
            {
                Logger.Log(String.Format("Using fallback schema table = {0}", usingFallBack));
            });

            bool isHtml = session.SET_MARKUP.PrintInHTMLFormat;
            return GetDataRecordFormat(GetSchemaTable(tableMetadata, showRowNumber, session),
                session.SET_LINE_SIZE.LINE_SIZE, session.SET_COLSEP.Seprator,
                session.SET_UNDERLINE.SpecialCharacter, isHtml);
        }

        #region get metadata, PrepareHeader, etc.
        /// <param name="dataTable"></param>
        /// <param name="bShowRowNum"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        private List<ColumnMetadata> GetMetadata(DataTable dataTable, bool bShowRowNum, OracleSQLPlusSession session = null)
        {
            // Builds metadata from DataColumn definitions instead of schema rows. Like the schema
            // version it prepends a 'ROW NO.' entry when asked, but it sets no ordinal on that
            // entry. It reads only name, type, provider type and MaxLength.
            List<ColumnMetadata> metadata = new List<ColumnMetadata>();
            if (dataTable == null)
                return metadata;

            int count;
            // Same counting as in PopulateSchemaTableData: count is raised by one and the loop
            // breaks one early, so each DataColumn is read once.
            if (bShowRowNum)
                count = dataTable.Columns.Count + 1;// count including 'Rownum' column
            else
                count = dataTable.Columns.Count;

            if (bShowRowNum)
            {
                ColumnMetadata newColumn = new ColumnMetadata(m_dbProvider);
                newColumn.Name = "ROW NO.";
                newColumn.Type = typeof(Int32);
                newColumn.ProviderType = m_dbProvider.GetProviderDbType(nameof(Int32));
                metadata.Add(newColumn);
            }

            for (int i = 0; i < count; i++)
            {
                if (bShowRowNum && (i == count - 1))
                    // skip this, we assume last column will be "rownum"
                    break;
                ColumnMetadata column = new ColumnMetadata(m_dbProvider);

                int columnOrdinal = dataTable.Columns[i].Ordinal;
                column.Name = dataTable.Columns[i].ColumnName;
                column.Type = dataTable.Columns[i].DataType;
                // The provider type comes from the CLR type name in upper case passed to
                // UtilsBase.GetPLSQLType, e.g. a System.String column passes 'STRING'.
                PLSQLType type = UtilsBase.GetPLSQLType(column.Type.Name.ToUpperInvariant());
                var oColumn = m_dbProvider.GetProviderDbType(type);
                column.ProviderType = oColumn;
                // DataColumn.MaxLength is -1 unless a limit was set on the column.
                column.MaxLength = dataTable.Columns[i].MaxLength;
                Logger.Log(String.Format("Column: ordinal={0}, size={1}, type={2}, ptype={3}", i, column.MaxLength, column.Type.ToString(),
                    m_dbProvider.GetProviderDbTypeName(column.ProviderType)));
                metadata.Add(column);
            }

            return metadata;
        }
        #endregion
        #region REFCursor support
        internal const string OracleRefCursorsSchemaTableName = "TableSchema";
        /// <summary>
        /// Name looked up by ProcessDataSet to find ref-cursor rows.
        /// </summary>
        internal const string OracleRefCursorsDataTableName = "Tabledata";
        /// <summary>
        /// Disposed and cleared by Dispose.
        /// </summary>
        private DataTable m_tblSchema = null;
        protected readonly int m_batchUpdateSize = 3000;
        #endregion
    }
}
