using System;
using System.Collections.Generic;

namespace OracleInternal.StatementsInfo
{
    /// <summary>
    /// A text range of a statement that owns the aliased items declared in it; scopes nest.
    /// </summary>
    public abstract class StatementScope : IComparable<StatementScope>
    {
        public int Start { get; internal set; }
        public int End { get; internal set; }
        public StatementScope ParentScope { get; internal set; }
        public List<StatementScope> ChildrenScopes { get; internal set; }
        public List<AliasedItem> AliasedItems { get; internal set; }

        internal abstract bool IsGlobal { get; }

        /// <summary>
        /// Outer scopes sort first: by start, then the longer one, then the global one.
        /// </summary>
        public int CompareTo(StatementScope other)
        {
            if (Start != other.Start)
                return Start.CompareTo(other.Start);
            if (End != other.End)
                return other.End.CompareTo(End);
            return other.IsGlobal.CompareTo(IsGlobal);
        }
    }

    public class QueryScope : StatementScope
    {
        public QueryScopeType QueryScopeType { get; internal set; }
        internal override bool IsGlobal => QueryScopeType == QueryScopeType.Global;
    }

    public class DmlScope : StatementScope
    {
        public DmlScopeType DmlScopeType { get; internal set; }
        internal override bool IsGlobal => DmlScopeType == DmlScopeType.Global;
    }
}
