using System.Data;

namespace Oracle.Management.Omo
{
    /// <summary>
    /// A database object as the data explorer sends it to the client
    /// </summary>
    public class DatabaseObject
    {
        public string Schema { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A parameter of a procedure, function or package method, bound when the code object is run
    /// </summary>
    public class CodeObjectParameterBase : DatabaseObject
    {
        public string Parent { get; set; }
        public int Ordinal { get; set; }
        public string Direction { get; set; }
        public string DataType { get; set; }
        public string DataTypeName { get; set; }
        public string DataTypeOwner { get; set; }
        public int? Length { get; set; }
        public int? Precision { get; set; }
        public int? Scale { get; set; }
        public string TypeName { get; set; }
        public string TypeSubName { get; set; }
        public string PlsType { get; set; }
        public bool HasDefault { get; set; }
        public bool IsFunctionParameter { get; set; }
        public bool IsReturnValue { get; set; }
        public ParameterDirection DbDirection { get; set; }
    }
}
