/*
 * Formats the rows of a DataTable as JSON, CSV or SQL*Plus-style text. Each writer builds the
 * whole text in memory with GetFormattedText, then WriteToFileFromTable passes it to the shared
 * WriteText in a single write. The append flag chooses between adding to the file and replacing
 * it. Only the JSON writer ends its output with an extra line break. The CSV and text writers rely
 * on each row's AppendLine for their line endings.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ZalraNia.Services.ScriptExecutionService.Contracts;

namespace ZalraNia.Services.ScriptExecutionService.ResultStorage
{
    /// <summary>
    /// Writes the rows of a result table as a file or as text.
    /// </summary>
    public abstract class SaveAsWriterBase
    {
        protected static async Task WriteText(string fileName, string text, bool append)
        {
            // UTF-8 without a byte order mark, so appended chunks add no mark partway through the
            // file; with append false the file is created or overwritten.
            using (var writer = new StreamWriter(fileName, append, new UTF8Encoding(false)))
            {
                await writer.WriteAsync(text);
            }
        }
    }

    /// <summary>
    /// A JSON array with one object per row, the columns as properties.
    /// </summary>
    public class SaveAsJsonWriter : SaveAsWriterBase
    {
        public string GetFormattedText(DataTable table)
        {
            var rows = new JArray();
            foreach (DataRow row in table.Rows)
            {
                var item = new JObject();
                foreach (DataColumn column in table.Columns)
                {
                    // A null cell becomes a JSON null; any other value is converted by its runtime
                    // type, so string columns give JSON strings.
                    item[column.ColumnName] = row.IsNull(column) ? null : JToken.FromObject(row[column]);
                }
                rows.Add(item);
            }
            // JArray.ToString indents its output, one property per line.
            return rows.ToString();
        }

        public Task WriteToFileFromTable(DataTable table, string fileName, bool append)
        {
            // The added line break keeps arrays written by later appends on their own lines.
            return WriteText(fileName, GetFormattedText(table) + Environment.NewLine, append);
        }
    }

    /// <summary>
    /// Comma separated values, a field quoted when it holds the delimiter, a quote or a line break.
    /// </summary>
    public class SaveAsCsvWriter : SaveAsWriterBase
    {
        public string GetFormattedText(DataTable table, CSVOptions options)
        {
            // A null options object means the defaults are used.
            options = options ?? new CSVOptions();
            var text = new StringBuilder();
            if (options.IncludeHeaders)
            {
                // Column names go through the same quoting as values.
                text.AppendLine(string.Join(options.Delimiter, table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName, options))));
            }
            foreach (DataRow row in table.Rows)
            {
                // Each value is turned into a string first; a DBNull becomes an empty field.
                text.AppendLine(string.Join(options.Delimiter, row.ItemArray.Select(v => Quote(Convert.ToString(v), options))));
            }
            return text.ToString();
        }

        private static string Quote(string value, CSVOptions options)
        {
            string quote = options.QuoteCharacter;
            // With delimiter "," and quote "\"", the value a"b,c contains both, so it is written
            // as "a""b,c": quotes inside are doubled and the whole value is wrapped.
            if (value.Contains(options.Delimiter) || value.Contains(quote) || value.Contains('\n') || value.Contains('\r'))
            {
                return quote + value.Replace(quote, quote + quote) + quote;
            }
            return value;
        }

        public Task WriteToFileFromTable(DataTable table, string fileName, bool append, CSVOptions options)
        {
            return WriteText(fileName, GetFormattedText(table, options), append);
        }
    }

    /// <summary>
    /// The SQL*Plus text layout: the header, then each row through the column format of the result.
    /// </summary>
    public class SaveAsTextWriter : SaveAsWriterBase
    {
        private readonly string m_header;
        private readonly string m_rowFormat;

        public SaveAsTextWriter(string header, string rowFormat)
        {
            m_header = header;
            m_rowFormat = rowFormat;
        }

        public string GetFormattedText(DataTable table)
        {
            // The header is copied as it is, with no line break added, so it must end with its
            // own.
            var text = new StringBuilder(m_header ?? string.Empty);
            foreach (DataRow row in table.Rows)
            {
                // With no row format, the values are joined by single spaces; otherwise {0}, {1}
                // and so on refer to columns by index, and a placeholder beyond the last column
                // makes string.Format throw.
                text.AppendLine(string.IsNullOrEmpty(m_rowFormat)
                    ? string.Join(" ", row.ItemArray)
                    : string.Format(m_rowFormat, row.ItemArray));
            }
            return text.ToString();
        }

        public Task WriteToFileFromTable(DataTable table, string fileName, bool append)
        {
            return WriteText(fileName, GetFormattedText(table), append);
        }
    }
}
