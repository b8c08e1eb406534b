/*
 * Holds a declared name with an optional owner, or a non-identifier kind, and renders it as one
 * labelled line.
 */
using System;
using System.Text;

namespace OracleInternal.StatementsInfo
{
    public class DeclarationIdentifier
    {
        public string Name { get; internal set; }

        public string Owner { get; internal set; }

        public DeclarationIdentifierType Type { get; internal set; } = DeclarationIdentifierType.Identifier;

        public override string ToString()
        {
            return Append(new StringBuilder(128)).ToString();
        }

        /// <summary>
        /// When Type is Identifier, writes "Identifier: OWNER.NAME", leaving out the owner when it
        /// is null and writing nothing after the label when Name is null. For any other Type,
        /// writes the type's name instead.
        /// </summary>
        internal StringBuilder Append(StringBuilder sb) 
        {
            sb.Append("Identifier: ");
            if (Type == DeclarationIdentifierType.Identifier)
            {
                if (Name != null)
                {
                    if (Owner != null)
                    {
                        sb.Append(Owner);
                        sb.Append('.');
                    }
                    sb.Append(Name);
                }
            }
            else
            {
                sb.Append(Type);
            }
            sb.AppendLine();
            return sb;
        }
    }
}
