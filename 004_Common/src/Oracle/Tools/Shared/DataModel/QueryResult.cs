using System.Data;

namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// The rows DataModelConnection.GetObjects hands back, viewed in the order the query gave them
    /// </summary>
    public class QueryResult : DataView
    {
        /// <summary>
        /// Wraps the table with no sort or filter, so rows keep the order the table holds them in.
        /// </summary>
        public QueryResult(DataTable table) : base(table)
        {
        }
    }
}
