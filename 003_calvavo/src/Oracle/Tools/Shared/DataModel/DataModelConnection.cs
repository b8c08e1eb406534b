using System.Data.Common;
using Oracle.Management.Omo;

namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// The data explorer's view of a document's connection (its object listings come with the data explorer).
    /// </summary>
    public partial class DataModelConnection
    {
        /// <summary>
        /// Both values are stored as given, with no null check.
        /// </summary>
        public DataModelConnection(DbConnection connection, DbProvider provider)
        {
            Connection = connection;
            Provider = provider;
        }

        public DbConnection Connection { get; }

        public DbProvider Provider { get; }
    }
}
