using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Net;
using ZalraNia.Services.ConnectionManager.Contracts;

namespace ZalraNia.Services.ConnectionManager.Contracts
{
    /// <summary>
    /// The connections opened for one document, by connection type, with the attributes they were opened with.
    /// </summary>
    public class OracleConnectionInfoStorage
    {
        /// <summary>
        /// Type keys compare ordinally, so "Query" and "query" are two different entries.
        /// </summary>
        private readonly Dictionary<string, DbConnection> m_connections = new Dictionary<string, DbConnection>(StringComparer.Ordinal);

        public OracleConnectionInfoStorage(string ownerUri, string windowUri, ConnectionProperties connectionProperties)
        {
            OwnerUri = ownerUri;
            WindowUri = windowUri;
            // Null properties become an empty set, so UseConnectionString and DBCredential can
            // read them without a null check.
            ConnectionProperties = connectionProperties ?? new ConnectionProperties();
            // Each storage gets its own id, even for the same owner and window.
            ConnectionId = Guid.NewGuid();
        }

        public string OwnerUri { get; }

        public string WindowUri { get; }

        public Guid ConnectionId { get; }

        public ConnectionProperties ConnectionProperties { get; }

        /// <summary>
        /// True when the client gave a full connection string, else user and password travel apart in DBCredential.
        /// </summary>
        public bool UseConnectionString => !string.IsNullOrWhiteSpace(ConnectionProperties.ConnectionString);

        /// <summary>
        /// A new credential is built on every read from the current properties.
        /// </summary>
        public NetworkCredential DBCredential => new NetworkCredential(ConnectionProperties.UserID, ConnectionProperties.Password);

        public int CountDBConnections
        {
            get { lock (m_connections) return m_connections.Count; }
        }

        public ICollection<DbConnection> AllConnections
        {
            // The copy is taken under the lock, so callers can enumerate it while connections are
            // added or removed.
            get { lock (m_connections) return new List<DbConnection>(m_connections.Values); }
        }

        /// <summary>
        /// The connection string of the properties (without user and password when they are given apart),
        /// with the pooling, security and timeout settings of the properties.
        /// </summary>
        public string BuildConnectionString(ConnectionProperties properties)
        {
            // A full connection string replaces DATA SOURCE and DBA PRIVILEGE. The settings
            // written after it override the same keys in that string, because the builder's keys
            // ignore case.
            var builder = new DbConnectionStringBuilder();
            if (!string.IsNullOrWhiteSpace(properties.ConnectionString))
                builder.ConnectionString = properties.ConnectionString;
            else
            {
                builder["DATA SOURCE"] = properties.DataSource;
                if (!string.IsNullOrEmpty(properties.DBAPrivilege))
                    builder["DBA PRIVILEGE"] = properties.DBAPrivilege;
            }
            if (properties.Pooling.HasValue)
                builder["POOLING"] = properties.Pooling.Value.ToString();
            if (properties.MetadataPooling.HasValue)
                builder["METADATA POOLING"] = properties.MetadataPooling.Value.ToString();
            if (properties.PersistSecurityInfo.HasValue)
                builder["PERSIST SECURITY INFO"] = properties.PersistSecurityInfo.Value.ToString();
            if (properties.ConnectionTimeout.HasValue)
                builder["CONNECTION TIMEOUT"] = properties.ConnectionTimeout.Value.ToString();
            return builder.ConnectionString;
        }

        public void AddDBConnection(string type, DbConnection connection)
        {
            // A second connection of the same type replaces the first in the map.
            lock (m_connections) m_connections[type] = connection;
        }

        public bool GetAConnectionBasedOnType(string type, out DbConnection connection)
        {
            lock (m_connections) return m_connections.TryGetValue(type, out connection);
        }

        public bool ConnectionExists(string type)
        {
            lock (m_connections) return m_connections.ContainsKey(type);
        }

        public void RemoveDBConnection(string type)
        {
            // Removing a type that is not stored does nothing.
            lock (m_connections) m_connections.Remove(type);
        }

        public void RemoveAllDBConnections()
        {
            // This only drops the entries from the map.
            lock (m_connections) m_connections.Clear();
        }
    }
}
