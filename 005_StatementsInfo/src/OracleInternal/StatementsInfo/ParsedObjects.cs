/*
 * Describes tables and columns found in parsed statement text, each tagged with its
 * ParsedObjectType and carrying a text range. Setters are internal, so only code in this assembly
 * fills the objects in. Append writes the range as a single line to a caller's StringBuilder and
 * returns that same builder, so calls can be chained.
 */
using System.Text;

namespace OracleInternal.StatementsInfo
{
    public interface IParsedObject
    {
        ParsedObjectType ParsedObjectType { get; }
    }

    public class ParsedItemRange
    {
        public int Start { get; internal set; }
        public int End { get; internal set; }
    }

    public abstract class ParsedObjectBase : IParsedObject
    {
        public abstract ParsedObjectType ParsedObjectType { get; }

        /// <summary>
        /// Each instance gets its own range object, and -1 for both ends marks a range not yet set.
        /// </summary>
        public ParsedItemRange Range { get; internal set; } = new ParsedItemRange() { Start = -1, End = -1 };

        internal virtual StringBuilder Append(StringBuilder sb, bool addChildren = true)
        {
            // For an unset range this line reads "Range: -1--1".
            sb.Append("Range: ");
            sb.Append(Range.Start);
            sb.Append('-');
            sb.Append(Range.End);
            sb.AppendLine();
            return sb;
        }
    }

    public class ParsedTable : ParsedObjectBase
    {
        public override ParsedObjectType ParsedObjectType => ParsedObjectType.Table;
        public string Schema { get; internal set; }
        public string Name { get; internal set; }
        public string DbLink { get; internal set; }
        /// <summary>The text of a table reference that is not a plain name (subquery, table function).</summary>
        public string TableReferenceExpression { get; internal set; }
    }

    public class ParsedColumn : ParsedObjectBase
    {
        public override ParsedObjectType ParsedObjectType => ParsedObjectType.Column;
        public string Schema { get; internal set; }
        public string Table { get; internal set; }
        public string Name { get; internal set; }
        /// <summary>The text of a select term that is not a plain column.</summary>
        public string ColumnExpression { get; internal set; }
    }
}
