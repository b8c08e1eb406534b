using System;
using System.Collections.Generic;

namespace Oracle.Tools.Shared.Intellisense
{
    /// <summary>
    /// Kinds of schema objects and sub objects the intellisense lists.
    /// </summary>
    public enum SchemaObjectType
    {
        Table,
        View,
        Sequence,
        Procedure,
        Package,
        Synonym,
        Function,
        Column,
        PublicSynonym,
        Parameter
    }

    /// <summary>
    /// What one intellisense fetch request brings from the database.
    /// </summary>
    [Flags]
    public enum DataToFetch
    {
        /// <summary>
        /// Powers of two, so the flags combine, and All is 3, both bits. FetchObjectsAsync compares
        /// the whole value with ==, so a step runs only for the exact values it lists.
        /// </summary>
        All_Table_Columns = 1,
        Public_Synonyms = 2,
        All = All_Table_Columns | Public_Synonyms
    }

    /// <summary>
    /// One intellisense fetch queued for a schema.
    /// </summary>
    public class IntelliSenseRequest
    {
        public string Schema { get; set; }

        public bool ConnectedUser { get; set; }

        public DataToFetch DataToFetch { get; set; }
    }

    /// <summary>
    /// A schema object of ALL_OBJECTS.
    /// </summary>
    public class AllObjectsData
    {
        /// <summary>
        /// PrepareAllObjectsListAsync fills this from the requested schema, not from the row.
        /// </summary>
        public string Owner { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// True when UtilsBase.IdentifierNeedsQuotes holds for Name, so the name has to be quoted
        /// in SQL.
        /// </summary>
        public bool QuoteNeeded { get; set; }

        /// <summary>
        /// PrepareAllObjectsListAsync only sets Table through Function, the members listed in its
        /// OBJECT_TYPE filter.
        /// </summary>
        public SchemaObjectType Type { get; set; }
    }

    /// <summary>
    /// A column of ALL_TAB_COLUMNS.
    /// </summary>
    public class AllColumnData
    {
        public string Name { get; set; }

        public string TableName { get; set; }

        /// <summary>
        /// Wrapped in double quotes when UtilsBase.IdentifierNeedsQuotes says the type name needs
        /// them.
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// "NOT NULL" when ALL_TAB_COLUMNS.NULLABLE is "N", otherwise null.
        /// </summary>
        public string Nullable { get; set; }

        public bool QuoteNeeded { get; set; }

        public string Owner { get; set; }
    }

    /// <summary>
    /// A public synonym and the object it stands for.
    /// </summary>
    public class SynonymData
    {
        public string Name { get; set; }

        public string TableName { get; set; }

        public string TableOwner { get; set; }

        public bool QuoteNeeded { get; set; }
    }

    /// <summary>
    /// A sub object (column, subprogram or parameter) of a schema object.
    /// </summary>
    public class CompletionItem
    {
        public string Name { get; set; }

        public bool QuoteNeeded { get; set; }

        public SchemaObjectType ObjectType { get; set; }

        public string Owner { get; set; }

        /// <summary>
        /// The object (table, view, package or subprogram) the item belongs to.
        /// </summary>
        public string ParentName { get; set; }

        /// <summary>
        /// Column or parameter type; return type of a function.
        /// </summary>
        public string DataType { get; set; }

        public string Nullable { get; set; }

        /// <summary>
        /// IN, OUT or IN OUT for a parameter.
        /// </summary>
        public string Direction { get; set; }

        /// <summary>
        /// True for a parameter with a default value.
        /// </summary>
        public bool Defaulted { get; set; }

        /// <summary>
        /// The parameters of a procedure or function, in order.
        /// </summary>
        public List<CompletionItem> Parameters { get; set; }
    }

    /// <summary>
    /// The objects a synonym's sub objects come from.
    /// </summary>
    public class OracleSubObjectInfo
    {
        public SchemaObjectType ObjectType { get; set; }

        /// <summary>
        /// Starts empty, so it is not null unless a caller assigns null.
        /// </summary>
        public List<string> ObjectList { get; set; } = new List<string>();
    }

    /// <summary>
    /// Parameter of intelliSense/fetchMultipleobjects: the sub objects of several objects at once.
    /// </summary>
    public class FetchMultipleObjectsRequestParameter
    {
        public string URI { get; set; }

        /// <summary>
        /// The objects (as the intelliSenseAllObjectsData events listed them) whose sub objects are fetched.
        /// </summary>
        public List<AllObjectsData> ObjectList { get; set; }
    }
}
