/*
 * Turns the values under one variables reference into protocol Variable entries for a variables
 * request, applying paging and optional hex display. A child with children of its own is wrapped
 * in a new container that shares the same frame. That container is registered with the reference
 * container, and the number it returns lets the client expand the child later.
 */
using System;
using System.Collections.Generic;
using DAT = QuaveVel.DebugAdapterProtocol.Types;
using DAR = QuaveVel.DebugAdapterProtocol.Requests;

namespace QuaveVel.VsCodeDebuggerAdapter.Types
{
    /// <summary>
    /// The values behind one variables reference (a scope, a record, a collection)
    /// </summary>
    internal class DAVariablesContainer : DAReferencedObject
    {
        private readonly List<DAValue> _children;

        internal DAStackFrame Frame { get; }

        internal DAVariablesContainer(List<DAValue> children, DAStackFrame frame)
        {
            // A null list becomes empty, so lookups and paging need no null checks.
            _children = children ?? new List<DAValue>();
            Frame = frame;
        }

        internal DAValue FindChild(string name)
        {
            // Returns the first case-insensitive match, or null when none matches.
            return _children.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal DAT.Variable[] GetVariables(DAR.VariablesRequestArguments args, DAObjectReferenceContainer<DAVariablesContainer> container, bool hexFormatting)
        {
            // The request's own format overrides the session setting; a null format or null hex
            // falls back to it.
            bool hex = args.format?.hex ?? hexFormatting;
            int start = Math.Max(0, args.start ?? 0);
            // A missing or non-positive count means all remaining children. Example: with 10
            // children, start 8 and count 5 yield children 8 and 9; start 12 yields an empty
            // array.
            int count = (args.count.HasValue && args.count.Value > 0) ? args.count.Value : _children.Count;
            List<DAT.Variable> variables = new List<DAT.Variable>();
            for (int i = start; i < _children.Count && variables.Count < count; i++)
            {
                variables.Add(CreateVariable(_children[i], container, hex));
            }
            return variables.ToArray();
        }

        internal DAT.Variable CreateVariable(DAValue child, DAObjectReferenceContainer<DAVariablesContainer> container, bool hex)
        {
            // Null grandchildren mark a leaf, which gets variablesReference 0 so the client offers
            // nothing to expand.
            List<DAValue> grandChildren = child.GetChildren();
            return new DAT.Variable()
            {
                name = child.Name,
                value = hex ? FormatHex(child.GetValue()) : child.GetValue(),
                type = child.TypeName,
                evaluateName = child.EvaluateName,
                variablesReference = grandChildren != null ? container.AddReferencedObject(new DAVariablesContainer(grandChildren, Frame)) : 0,
                namedVariables = child.GetNamedChildrenCount(),
                indexedVariables = child.GetIndexedChildrenCount()
            };
        }

        /// <summary>
        /// Integral numbers in hex (0x..), anything else unchanged
        /// </summary>
        internal static string FormatHex(string value)
        {
            // Example: "255" gives 0xFF and "-1" gives 0xFFFFFFFFFFFFFFFF. Values above
            // Int64.MaxValue need the unsigned parse, and "1.5" comes back unchanged.
            if (Int64.TryParse(value, out long val64))
            {
                return String.Format("0x{0:X}", val64);
            }
            if (UInt64.TryParse(value, out ulong uval64))
            {
                return String.Format("0x{0:X}", uval64);
            }
            return value;
        }
    }
}
