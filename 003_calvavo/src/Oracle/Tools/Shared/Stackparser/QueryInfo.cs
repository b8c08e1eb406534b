using System.Collections.Generic;
using System.Linq;
using Oracle.Management.Omo;

namespace Oracle.Tools.Shared.Stackparser
{
    /// <summary>
    /// Kind of a query run by the script execution service.
    /// </summary>
    public enum QueryType
    {
        Normal,
        Select,
        Insert,
        Update,
        Delete,
        Merge,
        DDL,
        DCL,
        DBMS,
        Declarative,
        PLSQLFunction,
        PLSQLOther,
        PLSQLDebug,
        Desc,
        Describe,
        Browse,
        CodeObject,
        RunCommand,
        Raw,
        Error,

        // the data explorer runs a code object as CodeObject, or as PLSQLDebug to debug it (after the others: no value shifts)
        ObjectData = CodeObject,
        ObjectDebug = PLSQLDebug
    }

    /// <summary>
    /// A bind variable of a query.
    /// </summary>
    public partial class BindVariable
    {
        public BindVariable()
        {
        }

        /// <summary>
        /// The bind of a code object parameter (or its return value).
        /// </summary>
        public BindVariable(CodeObjectParameterBase parameter)
        {
            // parameter must not be null. Its name, direction, type and default flag are copied
            // once and not kept in step.
            Parameter = parameter;
            Name = parameter.Name;
            Direction = parameter.Direction;
            DataType = parameter.DataType;
            HasDefault = parameter.HasDefault;
        }

        public CodeObjectParameterBase Parameter { get; set; }

        /// <summary>
        /// A null or empty DataType gives PLSQLNONE without calling GetPLSQLType.
        /// </summary>
        public PLSQLType PLSQLDataType => string.IsNullOrEmpty(DataType) ? PLSQLType.PLSQLNONE : UtilsBase.GetPLSQLType(DataType);

        public string Name { get; set; }

        /// <summary>IN, OUT or IN/OUT</summary>
        public string Direction { get; set; }

        public string DataType { get; set; }

        public object Value { get; set; }

        public bool HasDefault { get; set; }

        public bool UseDefaultValueForBinding { get; set; }

        public bool UseNullValueForBinding { get; set; }

        /// <summary>true for a result set returned through DBMS_SQL.RETURN_RESULT; Value holds its result id</summary>
        public bool IsImplicitRefCursor { get; set; }
    }

    /// <summary>
    /// A query of a script execution with its kind and bind variables.
    /// </summary>
    public partial class QueryInfo
    {
        public string Id { get; set; }

        public string QueryString { get; set; }

        public QueryType QueryType { get; set; }

        /// <summary>
        /// Keyed by bind name. Starts empty, so it is null only if a caller sets it so.
        /// </summary>
        public Dictionary<string, BindVariable> BindVariables { get; set; } = new Dictionary<string, BindVariable>();

        public string DebugHostIP { get; set; }

        public int DebugPort { get; set; }

        /// <summary>a function run: one bind is its return value</summary>
        public bool HasReturnValue => GetReturnValueParameter() != null;

        public BindVariable GetReturnValueParameter()
        {
            // Binds made with the parameterless constructor have no Parameter and never count. If
            // several match, dictionary order decides.
            return BindVariables.Values.FirstOrDefault(b => b.Parameter != null && b.Parameter.IsReturnValue);
        }
    }
}
