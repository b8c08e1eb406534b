/*
 * Stores the rows of a query result behind small storage, reader, writer and factory interfaces,
 * with one in-memory implementation built on a DataTable whose columns all hold strings.
 * DataStorageFactory creates a new factory object on each call and asks it for storage.
 * MemoryStorageFactory returns a MemoryStorage whatever storage type is passed. A MemoryStorage
 * acts as its own reader and writer, and both take the table as a parameter, so callers pass in
 * the value of GetStorage. After DisposeStorage the table is gone and GetDataLen reports 0.
 */
using System.Collections.Generic;
using System.Data;

namespace ZalraNia.Services.ScriptExecutionService.ResultStorage
{
    /// <summary>
    /// Memory is the only kind of storage.
    /// </summary>
    public enum StorageType
    {
        Memory
    }

    /// <summary>
    /// Holds the rows fetched for a query result.
    /// </summary>
    public interface IDataStorage<T>
    {
        int GetDataLen();

        T GetStorage();

        IDataStorageReader<T> GetDataReader();

        IDataStorageWriter<T> GetDataWriter();

        void DisposeStorage();
    }

    public interface IDataStorageReader<T>
    {
        object[] ReadDataRow(int rowIndex, T storage);
    }

    public interface IDataStorageWriter<T>
    {
        void WriteDataRow(List<string> rowValues, T storage);
    }

    public interface IDataStorageFactory<T>
    {
        IDataStorage<T> CreateStorage(StorageType storageType, List<string> columns);
    }

    /// <summary>
    /// Gives the storage of a kind through the factory type.
    /// </summary>
    public static class DataStorageFactory<TFactory> where TFactory : IDataStorageFactory<DataTable>, new()
    {
        public static IDataStorage<DataTable> GetStorage(StorageType storageType, List<string> columns)
        {
            return new TFactory().CreateStorage(storageType, columns);
        }
    }

    public class MemoryStorageFactory<T> : IDataStorageFactory<T> where T : DataTable, new()
    {
        public IDataStorage<T> CreateStorage(StorageType storageType, List<string> columns)
        {
            // The storage type is not read, so every call gives in-memory storage.
            return new MemoryStorage<T>(columns);
        }
    }

    /// <summary>
    /// Keeps the rows in a table of string columns in memory.
    /// </summary>
    public class MemoryStorage<T> : IDataStorage<T>, IDataStorageReader<T>, IDataStorageWriter<T> where T : DataTable, new()
    {
        private T m_table = new T();

        public MemoryStorage(List<string> columns)
        {
            foreach (string column in columns)
            {
                // Every column is typed string, so written values are kept as text; a repeated
                // column name makes DataTable throw.
                m_table.Columns.Add(column, typeof(string));
            }
        }

        public int GetDataLen() => m_table == null ? 0 : m_table.Rows.Count;

        public T GetStorage() => m_table;

        public IDataStorageReader<T> GetDataReader() => this;

        public IDataStorageWriter<T> GetDataWriter() => this;

        /// <summary>
        /// Reads the table passed in, not the field, and gives the values in column order.
        /// </summary>
        public object[] ReadDataRow(int rowIndex, T storage) => storage.Rows[rowIndex].ItemArray;

        /// <summary>
        /// Values fill columns by position; with fewer values than columns, the remaining cells are
        /// left null.
        /// </summary>
        public void WriteDataRow(List<string> rowValues, T storage) => storage.Rows.Add(rowValues.ToArray());

        public void DisposeStorage()
        {
            m_table?.Dispose();
            // GetStorage returns null from here on.
            m_table = null;
        }
    }
}
