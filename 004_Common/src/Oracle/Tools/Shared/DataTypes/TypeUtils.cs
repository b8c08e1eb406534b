using System.Collections.Generic;
using Oracle.Management.Omo;

namespace Oracle.Tools.Shared.DataTypes
{
    /// <summary>
    /// Which type clauses a database release takes: sizes, precisions and the column types it knows
    /// </summary>
    public class TypeUtilsBase
    {
        /// <summary>
        /// The sets use the default case-sensitive comparer, so names must arrive in upper case.
        /// </summary>
        private static readonly HashSet<string> s_sizeTypes = new HashSet<string> { "CHAR", "NCHAR", "VARCHAR", "VARCHAR2", "NVARCHAR2", "RAW", "UROWID" };
        private static readonly HashSet<string> s_precisionTypes = new HashSet<string> { "NUMBER", "FLOAT", "DECIMAL" };

        public TypeUtilsBase(DatabaseVersion version)
        {
            Version = version;
        }

        public DatabaseVersion Version { get; }

        /// <summary>True when the type takes a size clause, as VARCHAR2(20)</summary>
        public virtual bool HasSize(string typeName)
        {
            return s_sizeTypes.Contains(typeName);
        }

        /// <summary>True when the type takes a precision (and scale) clause, as NUMBER(8,2)</summary>
        public virtual bool HasPrecision(string typeName)
        {
            return s_precisionTypes.Contains(typeName);
        }
    }

    public static class TypeUtilsFactory
    {
        /// <summary>
        /// The type rules of a database release
        /// </summary>
        public static TypeUtilsBase GetTypeUtils(DatabaseVersion version)
        {
            // Every release currently gets the base rules.
            return new TypeUtilsBase(version);
        }
    }
}
