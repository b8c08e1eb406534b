/*
 * Resolves a debugger expression against one stack frame. The first dot-separated segment names a
 * visible local, each later segment names a child of the previous value, and parenthesised indexes
 * step into elements through children named like "(3)". A blank expression gives null, and any
 * segment that finds nothing throws with the whole expression in the message.
 */
using System;
using System.Text.RegularExpressions;
using QuaveVel.Common;
using VelreNia.JDWP;

namespace QuaveVel.VsCodeDebuggerAdapter.Types.Expressions
{
    /// <summary>
    /// Resolves a PL/SQL variable reference of a frame: name, record.field, collection(index), and combinations
    /// </summary>
    internal static class DAExpressionResolver
    {
        internal static DAValue ParseExpression(string expression, DAStackFrame frame)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return null;
            }
            string[] parts = expression.Trim().Split('.');
            DAValue current = null;
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                string name = part;
                CaptureCollection indexes = null;
                // For "items(2)(1)", the pattern's first group gives the name items and each
                // capture of its second group gives one index.
                Match match = Utilities.s_ArrayPattern.Match(part);
                if (match.Success)
                {
                    name = match.Groups[1].Value.Trim();
                    indexes = match.Groups[2].Captures;
                }
                current = i == 0 ? ResolveVariable(name, frame) : current.FindChild(name);
                if (current != null && indexes != null)
                {
                    foreach (Capture index in indexes)
                    {
                        // The null-conditional lets a missing level fall through to the single
                        // check below instead of throwing here.
                        current = current?.FindChild("(" + index.Value.Trim() + ")");
                    }
                }
                if (current == null)
                {
                    throw new Exception($"'{expression}' is not a visible variable, field or element");
                }
            }
            return current;
        }

        private static DAValue ResolveVariable(string name, DAStackFrame frame)
        {
            JDWPLocalVariable variable;
            // Tries the name as typed, then upper-cased, so an unquoted name typed in lower case
            // still matches.
            if (frame.JDWPStackFrame.VisibleVariableByName(name, out variable) ||
                frame.JDWPStackFrame.VisibleVariableByName(name.ToUpperInvariant(), out variable))
            {
                return new DAValue(variable.Name, variable.Name, frame, variable);
            }
            return null;
        }
    }
}
