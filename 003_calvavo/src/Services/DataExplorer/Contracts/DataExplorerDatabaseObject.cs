/*
 * Data shapes for the database objects listed in the data explorer, all built on DatabaseObject.
 * Tables and views share TableViewBase, while procedures, functions, packages and package bodies
 * share CodeObjectBase. The remaining classes cover columns, constraints, indexes, triggers,
 * sequences, synonyms, users and package methods, each adding the fields for its own kind.
 */
using Oracle.Management.Omo;
using ZalraNia.Services.CodeNavigation.Contracts;
using System.Collections.Generic;

namespace ZalraNia.Services.DataExplorer.Contracts
{
    /// <summary>
    /// Kind, TypeOwner and TypeName are common to tables and views, so both inherit them here.
    /// </summary>
    public class TableViewBase : DatabaseObject
    {
        public string Kind { get; set; }
        public string TypeOwner { get; set; }
        public string TypeName { get; set; }
    }

    public class Table : TableViewBase
    {
        public string Temporary { get; set; }
    }

    public class View : TableViewBase
    {

    }

    public class MaterializedView : DatabaseObject
    {
    }

    /// <summary>
    /// Common base for compiled code objects, which adds a Status text.
    /// </summary>
    public class CodeObjectBase : DatabaseObject
    {
        public string Status { get; set; }

        /// <summary>
        /// Nullable so that "not known" can be told apart from false.
        /// </summary>
        public bool? IsCompiledWithDebug { get; set; }
    }

    public class StoredProcedure : CodeObjectBase
    {
    }

    public class Function : CodeObjectBase
    {
    }

    public class Package : CodeObjectBase
    {
    }

    public class PackageBody : CodeObjectBase
    {
    }

    public class FunctionProcedureParameter : CodeObjectParameterBase
    {
    }

    /// <summary>
    /// Besides the parameter fields it inherits, this records the owning package, a numeric Id and
    /// a QualifiedName.
    /// </summary>
    public class PackageMethodParameter : CodeObjectParameterBase
    {
        public string Package { get; set; }
        public uint Id { get; set; }

        public string QualifiedName { get; set; }
    }

    /// <summary>
    /// Id and IsProcedure are nullable, so either may be absent when the method is built.
    /// </summary>
    public class PackageMethod : DatabaseObject
    {
        public string Parent { get; set; }
        public uint? Id { get; set; }
        public bool? IsProcedure { get; set; }
        public string QualifiedName { get; set; }
    }

    /// <summary>
    /// Adds the parameters as parsed from source text, using the code-navigation MethodParam type.
    /// </summary>
    public class PackageBodyPrivateMethod : PackageMethod
    {
        public List<ZalraNia.Services.CodeNavigation.Contracts.MethodParam> ParsedParams { get; set; }
    }

    /// <summary>
    /// Size fields are nullable because Length, Precision and Scale do not each apply to every data
    /// type.
    /// </summary>
    public class TableViewColumn : DatabaseObject
    {
        public string Parent { get; set; }
        public int? Ordinal { get; set; }
        public string DataTypeName { get; set; }
        public string DataTypeModifier { get; set; }
        public string DataTypeOwner { get; set; }
        public int? Length { get; set; }
        public int? Precision { get; set; }
        public int? Scale { get; set; }
        public string Nullable { get; set; }
        public string DataDefault { get; set; }
        public string IdentityCol { get; set; }
    }

    /// <summary>
    /// Holds one ColumnName with its Ordinal, so a constraint over several columns needs one
    /// instance per column; the Referenced fields name the target of a reference.
    /// </summary>
    public class TableConstraint : DatabaseObject
    {
        public string TableOwner { get; set; }
        public string Parent { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string ColumnName { get; set; }
        public int? Ordinal { get; set; }
        public string ReferencedTableOwner { get; set; }
        public string ReferencedTable { get; set; }
        public string ReferencedColumnName { get; set; }
    }

    /// <summary>
    /// Like TableConstraint, each instance holds one ColumnName and Ordinal of the index.
    /// </summary>
    public class TableIndex : DatabaseObject
    {
        public string Parent { get; set; }
        public string IndexOwner { get; set; }
        public string ColumnName { get; set; }
        public int? Ordinal { get; set; }
        public string Generated { get; set; }
    }

    /// <summary>
    /// Shares the Status and nullable debug flag of CodeObjectBase, but declares them itself
    /// because it derives straight from DatabaseObject.
    /// </summary>
    public class TableViewTrigger : DatabaseObject
    {
        public string Parent { get; set; }
        public string TriggerOwner { get; set; }
        public string Status { get; set; }
        public bool? IsCompiledWithDebug { get; set; }
        public string BaseObjectType { get; set; }
    }

    public class Sequence : DatabaseObject
    {
    }

    /// <summary>
    /// Describes the synonym's target by owner, name, database link and type.
    /// </summary>
    public class Synonym : DatabaseObject
    {
        public string ReferencedOwner { get; set; }
        public string ReferencedName { get; set; }
        public string ReferencedDBLink { get; set; }
        public string ReferencedType { get; set; }
    }

    public class User : DatabaseObject
    {

    }
}
