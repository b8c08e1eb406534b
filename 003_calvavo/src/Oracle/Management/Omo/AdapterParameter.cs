using System.Data;

namespace Oracle.Management.Omo
{
    /// <summary>
    /// A bind value for a statement run through a connection adapter; bound by name when it has one, else by position.
    /// </summary>
    public class AdapterParameter
    {
        /// <summary>
        /// A positional bind.
        /// </summary>
        public AdapterParameter(object value, DbType dbType) : this(null, dbType, value, ParameterDirection.Input)
        {
        }

        public AdapterParameter(string name, DbType dbType, object value, ParameterDirection direction)
        {
            Name = name;
            DbType = dbType;
            Value = value;
            Direction = direction;
        }

        public string Name { get; set; }
        public DbType DbType { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; }
        public string SourceColumn { get; set; }
    }
}
