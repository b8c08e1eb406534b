/*
 * Wraps one query's output for a client that pages through it, copies it or saves it: either plain
 * text built up with Append, or a live DbDataReader whose rows are read into an in-memory
 * DataTable store. The result-set constructor reads column names and schema once. GetDataAsync
 * then fills the store from the reader the first time a page reaches past the cached rows, and
 * serves pages from the store. SaveOrCopyData writes a range, a set of indexes or every row to
 * JSON, CSV or text. Both public entry points share one semaphore, so reads from the reader and
 * the store never overlap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oracle.Management.Omo;
using Oracle.Tools.Shared.Stackparser;
using ZalraNia.Utilities;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Services.ScriptExecutionService.Contracts;
using ZalraNia.Services.ScriptExecutionService.ResultStorage;
using ZalraNia.Services.ConnectionManager;

namespace ZalraNia.Services.ScriptExecutionService
{

    /// <summary>
    /// Holds a name, a schema and a result string as plain settable properties; none of them is
    /// read in this class.
    /// </summary>
    internal class DescribeData
    {
        public string Name { get; set; }
        public string Schema { get; set; }
        public string Result { get; set; }
    }

    public class QueryResult : IDisposable
    {
        /// <summary>
        /// Display strings used instead of the driver's text for BINARY_FLOAT and BINARY_DOUBLE
        /// values that are infinite or NaN.
        /// </summary>
        private const string PositiveInfinity = "Inf";
        private const string NegativeInfinity = "-Inf";
        private const string NaN = "Nan";
        private IDataStorage<DataTable> m_dataStorage;
        /// <summary>
        /// Starts true and becomes false once GetMoreRowsToMemoryStorageAsync has closed the
        /// reader, so the store is filled from the reader at most once.
        /// </summary>
        public bool HasRows { get; private set; } = true;
        /// <summary>
        /// Stays true unless a capped fetch stops exactly at its limit and one more ReadAsync still
        /// finds a row.
        /// </summary>
        private bool AllRowsFetched { get; set; } = true;

        public string Name { get; set; } = string.Empty;
        public string TextOutput { get; set; } = string.Empty;

        public string RowNumColumnName { get { return m_RowNumColumnName; } }

        private QueryResultType Type { get; set; } = QueryResultType.ResultSet;
        
        private CancellationTokenSource SaveToFileCancellationTokenSrc;
        private DbDataReader m_dataReader;
        private int BatchId = 0;
        private CancellationToken QueryExecutionCancellationToken = default;
        private CancellationToken DataReadCancellationToken = default;
        public QueryInfo QueryInfo;
        public DbProvider Provider {
            get;
        } 

        private List<string> m_columns;
        private List<ColumnInfo> m_columnInfos;

        public string RowFormat { get; internal set; }
        public string Header { get; internal set; }

        public string NULL_REPLACEMENT_TEXT { get; private set; } = "<NULL>";

        private string m_RowNumColumnName = string.Empty;

        /// <summary>
        /// Passed to the provider's string conversions as the initial LOB fetch size; it stays -1
        /// unless the result-set constructor supplies a value.
        /// </summary>
        private int m_initialLOBFetchSize = -1;
        
        /// <summary>
        /// One-slot lock, created on first use, that serializes GetQueryResultAsync and
        /// SaveOrCopyData over the shared reader, store and save token source.
        /// </summary>
        private Lazy<SemaphoreSlim> readDataSemaphoreObj =
        new Lazy<SemaphoreSlim>(() => new SemaphoreSlim(1, 1));
        private SemaphoreSlim ReadDataSemaphore { get => readDataSemaphoreObj.Value; }
        private bool disposed = false;

        /// <summary>
        /// Text-only result: no reader or data store is set up, so only TextOutput, Append and
        /// Dispose apply to it.
        /// </summary>
        public QueryResult(QueryInfo queryInfo, string output = "")
        {
            Type = QueryResultType.Text;
            TextOutput = output;
            QueryInfo = queryInfo;
        }
        /// <summary>
        /// Null or empty content leaves TextOutput unchanged.
        /// </summary>
        public void Append(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                this.TextOutput += content;
            }
        }
        /// <summary>
        /// Column names are encoded in reader order and used as the store's column keys;
        /// GetColumnInfos must run while the reader is still open, because it reads the schema from
        /// it.
        /// </summary>
        public QueryResult(DbDataReader dataReader, CancellationToken queryCancellationToken, CancellationToken dataCancellationToken, QueryInfo queryInfo, int initialLOBFetchSize, string queryResultName, DbProvider dbProvider, string NULL_REPLACEMENT)
        {
            Type = QueryResultType.ResultSet;
            m_dataReader = dataReader;
            Provider = dbProvider;
            QueryExecutionCancellationToken = queryCancellationToken;
            DataReadCancellationToken = dataCancellationToken;
            QueryInfo = queryInfo;
            m_initialLOBFetchSize = initialLOBFetchSize;
            m_columns = Enumerable.Range(0, dataReader.FieldCount)
                                                        .Select(dataReader.GetName)
                                                        .Select(p => Utils.EncodeColumn(p))
                                                        .ToList();
            m_columnInfos = GetColumnInfos(out m_RowNumColumnName);
            m_dataStorage = DataStorageFactory<MemoryStorageFactory<DataTable>>.GetStorage(StorageType.Memory, m_columns);
            Name = queryResultName;
            NULL_REPLACEMENT_TEXT = NULL_REPLACEMENT;
        }

        /// <summary>
        /// startRow and endRow are 1-based and inclusive; the store is filled first when endRow is
        /// past the cached row count and the reader can still be read.
        /// </summary>
        private async Task<QueryResultData> GetDataAsync(int startRow, int endRow)
        {
            if ((endRow > m_dataStorage.GetDataLen()) && HasRows && !m_dataReader.IsClosed)
            {
                // The fetch is capped at the configured MaxRows rather than at endRow, and it
                // closes the reader afterwards, so a later page past the cap returns only the rows
                // already cached.
                await GetMoreRowsToMemoryStorageAsync(ServerConfig.Instance.QueryExecutionSettings.ResultSetSettings.MaxRows,
                    DataReadCancellationToken, CancellationToken.None);
            }
            List<Dictionary<string, string>> resultRows = new List<Dictionary<string, string>>();
            try
            {
                var reader = m_dataStorage.GetDataReader();
                
                // Converts 1-based bounds to 0-based indexes and stops at the cached row count;
                // for example startRow 1 and endRow 50 with 30 cached rows reads indexes 0 to 29.
                for (int dataRowNo = startRow - 1; dataRowNo < endRow && dataRowNo < m_dataStorage.GetDataLen(); dataRowNo++)
                {
                    Dictionary<string, string> dataRow = new Dictionary<string, string>();

                    for (int i = 0; i < m_columns.Count; i++)
                    {
                        // Keys are "name:ordinal", which keeps duplicate column names apart in the
                        // dictionary.
                        dataRow.Add($"{m_columns[i]}:{i}", Convert.ToString(reader.ReadDataRow(dataRowNo, m_dataStorage.GetStorage())[i]));
                    }

                    if (m_columns.Count > 0)
                    {
                        // Adds the 1-based row number under the RowNum key that GetColumnInfos
                        // appended after the real columns, for example "RowNum:3" for a
                        // three-column result.
                        dataRow.Add($"{m_columnInfos[m_columns.Count].Name}:{m_columns.Count}", (dataRowNo + 1).ToString());
                    }

                    resultRows.Add(dataRow);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                // Errors are rethrown only when neither cancellation token is signalled; on
                // cancellation the rows gathered so far are returned.
                if (!DataReadCancellationToken.IsCancellationRequested &&
                    !QueryExecutionCancellationToken.IsCancellationRequested)
                    throw;
            }

            // An empty page reports -1 for both bounds; otherwise EndRow counts the rows actually
            // returned, so 1 to 50 with 30 cached rows gives StartRow 1 and EndRow 30.
            QueryResultData resultData = new QueryResultData
            {
                StartRow = resultRows.Count > 0 ? startRow : -1,
                EndRow = resultRows.Count > 0 ? startRow + resultRows.Count - 1 : -1,
                HasMoreRows = HasRows || (endRow < m_dataStorage.GetDataLen()),
                Columns = m_columnInfos,
                Rows = resultRows,
                BatchId = ++BatchId
            };

            resultData.MaxRowsCount = m_dataStorage.GetDataLen();
            resultData.AllRowsFetched = AllRowsFetched;

            return resultData;
        }

        /// <summary>
        /// Builds one display string per column, in column order, for the reader's current row.
        /// </summary>
        private List<string> GetRowValues(DbDataReader reader, Oracle.Management.Omo.DbProvider dbProvider, DataTable schema)
        {
            var rowValues = new List<string>();

            for (int i = 0; i < m_columns.Count; i++)
            {
                rowValues.Add(GetDisplayValueFromDataReader(i, dbProvider, schema));
            }
            return rowValues;
        }

        /// <summary>
        /// endRow -1 reads to the end of the reader; any other value stops once the store holds
        /// that many rows, and an endRow already covered by the cache does nothing.
        /// </summary>
        internal async Task GetMoreRowsToMemoryStorageAsync(int endRow, CancellationToken DataReadCancellationToken, CancellationToken SaveToFileCancellationToken)
        {
            try
            {
                if (HasRows)
                {
                    // if requested rows are already present in the cache then return cached data
                    if (endRow == -1 || endRow > m_dataStorage.GetDataLen())
                    {
                        var writer = m_dataStorage.GetDataWriter();
                        var storage = m_dataStorage.GetStorage();
                        Oracle.Management.Omo.DbProvider dbProvider = null;
                        DataTable schema = null;
                        // Provider and schema table are needed only to format non-raw queries; for
                        // raw queries both stay null and values are taken directly from the
                        // reader.
                        if (this.QueryInfo.QueryType != QueryType.Raw)
                        {
                            dbProvider = ConnectionServiceProvider.GetProvider(OracleDBProviderType.ManagedCore);
                            schema = dbProvider.GetSchemaTable(m_dataReader, (bool usingFallBack) =>
                            {
                                Logger.Log($"Using fallback schema table = {usingFallBack}");
                            });
                        }
                        while (await m_dataReader.ReadAsync(DataReadCancellationToken))
                        {
                            var rowValues = GetRowValues(m_dataReader, dbProvider, schema);
                            writer.WriteDataRow(rowValues, storage);

                            // Stops as soon as the store reaches the requested count, for example
                            // after the 500th row when endRow is 500.
                            if (endRow == m_dataStorage.GetDataLen())
                                break;

                            // Only the save path passes a cancellable token, so a page fetch with
                            // CancellationToken.None cannot be stopped here.
                            if (SaveToFileCancellationToken.CanBeCanceled)
                            {
                                SaveToFileCancellationToken.ThrowIfCancellationRequested();
                            }
                        }
                        // After a capped fetch, one more read tells whether rows were left behind;
                        // that probed row is not stored.
                        if (endRow != -1 && endRow == m_dataStorage.GetDataLen())
                        {
                            var result = await m_dataReader.ReadAsync(DataReadCancellationToken);
                            AllRowsFetched = result ? false : true;
                        }
                        // The reader is closed even after a capped fetch, and HasRows is cleared,
                        // so no later call reads from it again.
                        m_dataReader.Close();
                        HasRows = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                throw;
            }
        }
        /// <summary>
        /// Get display values using DbProvider
        /// </summary>
        /// <param name="index"></param>
        /// <param name="dbProvider"></param>
        /// <returns></returns>
        public string GetDisplayValueFromDataReader(int index, DbProvider dbProvider, DataTable schema)
        {
            object displayValue = null;

            if (QueryInfo.QueryType == QueryType.Raw)
            {
                displayValue = m_dataReader.GetValue(index);
            }
            else
            {
                // The schema table has one row per column in ordinal order, so index picks that
                // column's ProviderType.
                var providerType = schema.Rows[index]["ProviderType"];

                string providerDbTypeName = dbProvider.GetProviderDbTypeName(providerType);

                // Object, REF and array columns are rendered by the provider's GetString with the
                // initial LOB fetch size.
                if (providerDbTypeName.Equals("OBJECT", StringComparison.OrdinalIgnoreCase) ||
                    providerDbTypeName.Equals("REF", StringComparison.OrdinalIgnoreCase) ||
                    providerDbTypeName.Equals("ARRAY", StringComparison.OrdinalIgnoreCase))
                {
                    displayValue = dbProvider.GetString(m_dataReader, index, m_initialLOBFetchSize);
                }
                else if (providerDbTypeName.Equals("BINARYFLOAT", StringComparison.OrdinalIgnoreCase))
                {
                    // Floats are read as numbers first so that infinity and NaN can be shown as
                    // fixed strings; a null leaves displayValue null, and it is replaced below.
                    if (!m_dataReader.IsDBNull(index))
                    {
                        float snum = m_dataReader.GetFloat(index);
                        displayValue = convertFloatValue(snum, m_dataReader, index);
                    }
                }
                else if (providerDbTypeName.Equals("BINARYDOUBLE", StringComparison.OrdinalIgnoreCase))
                {
                    if (!m_dataReader.IsDBNull(index))
                    {
                        double snum = m_dataReader.GetDouble(index);
                        displayValue = convertDoubleValue(snum, m_dataReader, index);
                    }
                }
                else
                {
                    displayValue = dbProvider.GetStringValue(m_dataReader, index, m_initialLOBFetchSize);
                }

                // Covers both DBNull and a null returned by the provider or left by the float
                // branches.
                if (displayValue is DBNull || displayValue == null)
                {
                    displayValue = NULL_REPLACEMENT_TEXT;
                }
            }
            return displayValue.ToString();
        }        

        /// <summary>
        /// Maps negative infinity to "-Inf", positive infinity to "Inf" and NaN to "Nan"; any other
        /// value is taken from the reader as a string instead of formatting the double locally.
        /// </summary>
        private String convertDoubleValue(double doubleVal, DbDataReader reader, int index)
        {
            var retVal = string.Empty;
            if (doubleVal == Double.NegativeInfinity)
            {
                retVal = QueryResult.NegativeInfinity;
            }
            else if (doubleVal == Double.PositiveInfinity)
            {
                retVal = QueryResult.PositiveInfinity;

            }
            else if (Double.IsNaN(doubleVal))
            {
                retVal = QueryResult.NaN;
            }
            else
            {//get raw string value
                retVal = reader.GetString(index);
            }

            return retVal;
        }

        /// <summary>
        /// Same mapping as convertDoubleValue, for single-precision values.
        /// </summary>
        private String convertFloatValue(float floatVal, DbDataReader reader, int index)
        {
            var retVal = string.Empty;
            if (floatVal == Single.NegativeInfinity)
            {
                retVal = QueryResult.NegativeInfinity;
            }
            else if (floatVal == Single.PositiveInfinity)
            {
                retVal = QueryResult.PositiveInfinity;

            }
            else if (Single.IsNaN(floatVal))
            {
                retVal = QueryResult.NaN;
            }
            else
            {//get raw string value
                retVal = reader.GetString(index);
            }

            return retVal;
        }

        /// <summary>
        /// Waits for the shared lock so that a page read cannot overlap a save or another page
        /// read; only the start and end indexes of dataParams are used.
        /// </summary>
        public async Task<QueryResultData> GetQueryResultAsync(Func<EventStronglyTyped<ScriptExecutionDataEventParams>, ScriptExecutionDataEventParams, Task> sendEventToChannel, ScriptExecutionDataEventParams dataParams)
        {
            await ReadDataSemaphore.WaitAsync();
            try
            {
                return await GetDataAsync(dataParams.StartIndex, dataParams.EndIndex);
            }
            finally
            {
                ReadDataSemaphore.Release();
            }
        }

        /// <summary>
        /// This first checks if query type is script then it checks if only few rows are requested or all rows are requested
        /// If only few rows are requested then it add those rows in a DataTable(writeTable) and pass it to SaveDataAsync for save to file or handle user gesture
        /// If all rows are requested (currently happening for script execution only) in that case it calls GetMoreRowsToMemoryStorageAsync and write fetched rows in to file 
        /// If SaveType is not for script execution then the rows which are already present in cache are passed to SaveDataAsync for save to file or handle user gesture
        /// </summary>
        /// returns null or formatted data as stream if not saved to file
        public async Task<string> SaveOrCopyData(SaveQueryResultRequestParams requestParams)
        {
            // The lock is taken before the try block, so the finally block releases it only once
            // it is held.
            await ReadDataSemaphore.WaitAsync();
            // Clone copies the store's columns without its rows, giving an empty table for the
            // selected rows.
            DataTable writeTable = m_dataStorage.GetStorage().Clone();

            Utils.DecodeColumns(writeTable, this.m_columnInfos);

            // A new token source for each save lets CancelSaveOperation stop the save that is
            // running now.
            SaveToFileCancellationTokenSrc = new CancellationTokenSource();

            try
            {

                int totalDatarowsInMem = m_dataStorage.GetStorage().Rows.Count;

                switch (requestParams.SaveType)
                {
                    case SaveType.Range:
                        // Same 1-based inclusive bounds as paging: StartRow 3 and EndRow 5 copy
                        // indexes 2, 3 and 4, and only cached rows are copied.
                        for (int i = requestParams.StartRow - 1; i < requestParams.EndRow && i < m_dataStorage.GetDataLen(); i++)
                        {
                            writeTable.Rows.Add(m_dataStorage.GetStorage().Rows[i].ItemArray);

                            if (SaveToFileCancellationTokenSrc.Token.CanBeCanceled)
                            {
                                SaveToFileCancellationTokenSrc.Token.ThrowIfCancellationRequested();
                            }
                        }
                        break;
                    case SaveType.Indexes:
                        foreach (int rowIndex in requestParams.Indexes)
                        {
                            // Indexes are 1-based; any index above the number of rows in memory is
                            // skipped rather than fetched.
                            if (totalDatarowsInMem >= rowIndex)
                            {
                                writeTable.Rows.Add(m_dataStorage.GetStorage().Rows[rowIndex - 1].ItemArray);

                                if (SaveToFileCancellationTokenSrc.Token.CanBeCanceled)
                                {
                                    SaveToFileCancellationTokenSrc.Token.ThrowIfCancellationRequested();
                                }
                            }
                        }
                        break;
                    case SaveType.All:
                        // Reads the rest of the reader into the store with no row cap; if the
                        // reader was already drained this does nothing and only the cached rows
                        // are saved.
                        await GetMoreRowsToMemoryStorageAsync(-1, DataReadCancellationToken, SaveToFileCancellationTokenSrc.Token);
                        break;
                }
                string formattedText = null;
                // For SaveType.All the store table itself is written, so its rows are not copied
                // into writeTable.
                var table = (requestParams.SaveType != SaveType.All) ? writeTable : m_dataStorage.GetStorage();
                switch (requestParams.FileFormat)
                {
                    case FileFormat.Json:
                        var saveAsJsonWriter = new SaveAsJsonWriter();
                        // Each format either writes to FileName, appending when AppendResultToFile
                        // is set, or returns the formatted text; writing to a file returns null.
                        if (requestParams.SaveDataToFile)
                        {
                            await saveAsJsonWriter.WriteToFileFromTable(table, requestParams.FileName, requestParams.AppendResultToFile);
                        }
                        else
                        {
                            formattedText = saveAsJsonWriter.GetFormattedText(table);
                        }
                        break;
                    case FileFormat.Csv:
                        var saveAsCsvWriter = new SaveAsCsvWriter();
                        if (requestParams.SaveDataToFile)
                        {
                            await saveAsCsvWriter.WriteToFileFromTable(table, requestParams.FileName, requestParams.AppendResultToFile, requestParams.CSVOptions);
                        }
                        else
                        {
                            formattedText = saveAsCsvWriter.GetFormattedText(table, requestParams.CSVOptions);
                        }
                        break;
                    case FileFormat.Text:
                        // Text output uses the Header and RowFormat that were set on this result.
                        var saveAsTextWriter = new SaveAsTextWriter(Header, RowFormat);
                        if (requestParams.SaveDataToFile)
                        {
                            await saveAsTextWriter.WriteToFileFromTable(table, requestParams.FileName, requestParams.AppendResultToFile);
                        }
                        else
                        {
                            formattedText = saveAsTextWriter.GetFormattedText(table);
                        }
                        break;
                }
                return formattedText;
            }
            finally
            {
                // Only the cloned table is cleared and disposed; the store keeps its rows for
                // later pages and saves.
                writeTable.Clear();
                writeTable.Dispose();
                ReadDataSemaphore.Release();
            }
        }

        /// <summary>
        /// Has no effect when no save has started; otherwise it signals the token checked in the
        /// row loops and in the full fetch.
        /// </summary>
        internal void CancelSaveOperation()
        {
            SaveToFileCancellationTokenSrc?.Cancel();
        }

        /// <summary>
        /// Builds one ColumnInfo per schema row, keeping the encoded and original names, then
        /// appends a RowNum entry with the next ordinal and returns its "RowNum:ordinal" key
        /// through rowNumColumnName.
        /// </summary>
        private List<ColumnInfo> GetColumnInfos(out string rowNumColumnName)
        {
            rowNumColumnName = string.Empty;
            var columnInfoList = new List<ColumnInfo>();

            // A null or closed reader yields an empty list and an empty row-number name.
            if (m_dataReader != null && !m_dataReader.IsClosed)
            {
                var schemaTable = Provider.GetSchemaTable(m_dataReader, (bool usingFallBack) =>
                {
                    Logger.Log($"Using fallback schema table = {usingFallBack}");
                });

                foreach (DataRow schemaRow in schemaTable.Rows)
                {
                    columnInfoList.Add(
                        new ColumnInfo
                        {
                            Name = Utils.EncodeColumn(schemaRow["ColumnName"].ToString()),
                            Ordinal = (int)schemaRow["ColumnOrdinal"],
                            OriginalName = schemaRow["ColumnName"].ToString()
                        }
                    );
                }

                // With three columns the extra entry gets ordinal 3 and the key "RowNum:3", the
                // same key GetDataAsync builds for each row number.
                if (columnInfoList.Count > 0)
                {
                    var newColInfo = new ColumnInfo { Name = "RowNum", Ordinal = columnInfoList.Count };
                    columnInfoList.Add(newColInfo);
                    rowNumColumnName = $"{newColInfo.Name}:{newColInfo.Ordinal}";
                }
            }
            return columnInfoList;
        }

        /// <summary>
        /// Standard dispose pattern; the finalizer call is suppressed because everything is
        /// released here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing; the reader is closed only if still
        /// open, and the storage is released and dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

            if (!disposed)
            {
                if (disposing)
                {
                    Logger.Log("Disposing query result object");
                    if (m_dataReader != null && !m_dataReader.IsClosed)
                    {
                        m_dataReader.Close();
                    }
                    m_dataStorage?.DisposeStorage();
                    m_dataStorage = null;
                    m_dataReader = null;
                    Logger.Log("Disposed query result object");
                }
                disposed = true;
            }
        }

    }
}
