/*
 * Pairs an alias string with a parsed object and its range, all settable only within this
 * assembly.
 */
using System;

namespace OracleInternal.StatementsInfo
{
    public class AliasedItem
    {
        public string Alias { get; internal set; }

        public ParsedItemRange Range { get; internal set; }

        public IParsedObject ParsedObject { get; internal set; }
        public AliasedItem()
        {
            // Both bounds start at -1 rather than 0 until something assigns the range.
            Range = new ParsedItemRange() { Start = -1, End = -1 };
        }
    }
}
