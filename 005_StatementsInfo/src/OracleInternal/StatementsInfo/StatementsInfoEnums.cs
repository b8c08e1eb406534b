/*
 * Holds the enumerations shared by the statement-information code. They cover statement contexts,
 * kinds of parsed objects, query and DML scope kinds, and PL/SQL code-block item kinds. They also
 * cover parameter modes, declaration identifier kinds, parse error kinds, and the categories of
 * statement elements and terminal tokens.
 */
namespace OracleInternal.StatementsInfo
{
    /// <summary>
    /// Statement contexts; each name other than unknown and ALL is a grammar symbol.
    /// </summary>
    public enum StatementContext
    {
        unknown,
        ALL,
        select_clause,
        select_list,
        into_list,
        from_clause,
        where_clause,
        group_by_clause,
        having_clause,
        order_by_clause,
        for_update_clause
    }

    public enum ParsedObjectType
    {
        Unknown,
        Column,
        Table,
        LocalObject,
        CodeBlockItem,
        /// <summary>
        /// The POT_ names are aliases that share the values of Unknown, Column and Table (POT_ALIAS
        /// equals Unknown, 0). Comparisons treat each alias and its twin as the same value, and
        /// turning such a value into text may give either name.
        /// </summary>
        POT_ALIAS = Unknown,
        POT_COLUMN = Column,
        POT_TABLE = Table
    }

    public enum QueryScopeType
    {
        Global,
        Select,
        QueryTableExpression,
        ScalarSubqueryExpression,
        TableReferenceOrJoinClause
    }

    public enum DmlScopeType
    {
        Global,
        Insert,
        Update,
        Delete,
        InsertIntoClause,
        /// <summary>
        /// DMLST_OTHERS_CLAUSE has the value of Global, so a DmlScope set to it counts as global
        /// wherever IsGlobal compares against Global.
        /// </summary>
        DMLST_OTHERS_CLAUSE = Global
    }

    public enum CodeBlockItemType
    {
        Anonymous,
        Procedure,
        Function,
        Cursor,
        Parameter,
        Variable,
        Constant,
        Exception,
        Type,
        Subtype
    }

    public enum ParmeterMode
    {
        In,
        Out,
        In_Out
    }

    public enum DeclarationIdentifierType
    {
        Identifier,
        Current,
        Delete,
        Exists,
        Prior
    }

    public enum ParseErrorType
    {
        None,
        /// <summary>A token cannot follow the text before it.</summary>
        Scan,
        /// <summary>The text ends before the statement does.</summary>
        EndOfText
    }

    public enum StatementElementType
    {
        Terminal,
        NonTerminal
    }

    public enum TerminalType
    {
        Unknown,
        Identifier,
        String,
        Number,
        Operation
    }
}
