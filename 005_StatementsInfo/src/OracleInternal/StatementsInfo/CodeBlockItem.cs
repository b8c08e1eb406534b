/*
 * Represents the items declared in a parsed code block (constants, variables, cursors, exceptions,
 * parameters, subprograms, types and subtypes) as a tree, and renders any node as labelled text
 * lines. Subprogram nodes own two lists, Parameters and BlockItems. A child joins or leaves these
 * lists only through its Parent setter, which keeps the list and the back reference in step.
 * Rendering runs through the virtual Append chain: each override calls its base first, so the
 * shared item type and identifier lines come first and subclass lines follow.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace OracleInternal.StatementsInfo
{
    public abstract class CodeBlockItem : ParsedObjectBase
    {
        /// <summary>
        /// Each concrete subclass returns a fixed value here, which Append and AppendTypeAndName
        /// print.
        /// </summary>
        public abstract CodeBlockItemType ItemType { get; }

        /// <summary>
        /// Shared with the overriding Parent setter in CodeBlockParameter, which redirects the item
        /// into a different list of the parent.
        /// </summary>
        protected CodeBlockSubprogram _parent;

        public override ParsedObjectType ParsedObjectType => ParsedObjectType.CodeBlockItem;

        public DeclarationIdentifier Identifier { get; internal set; }

        /// <summary>
        /// Reassigning moves the item out of the old parent's BlockItems and appends it to the new
        /// parent's list. Setting the same parent again moves the item to the end of that list, and
        /// setting null detaches it.
        /// </summary>
        public virtual CodeBlockSubprogram Parent 
        {
            get => _parent;
            internal set {
                _parent?.BlockItems.Remove(this);
                _parent = value;
                _parent?.BlockItems.Add(this);
            }
        }

        /// <summary>
        /// Renders with children, so for a subprogram the whole nested tree is written.
        /// </summary>
        public override string ToString()
        {
            return Append(new StringBuilder(256), true).ToString();
        }

        public string ToString(bool addChildren)
        {
            return Append(new StringBuilder(256), addChildren).ToString();
        }

        /// <summary>
        /// Writes the base lines, then "ItemType: &lt;type&gt;", then the identifier line only when
        /// Identifier is set.
        /// </summary>
        internal override StringBuilder Append(StringBuilder sb, bool addChildren = true)
        {
            base.Append(sb, addChildren);
            sb.Append("ItemType: ");
            sb.Append(ItemType);
            sb.AppendLine();
            Identifier?.Append(sb);
            return sb;
        }

    }

    /// <summary>
    /// Unnamed block; it adds no fields and renders like any other subprogram.
    /// </summary>
    public class CodeBlockAnonymous : CodeBlockSubprogram
    {
        public override CodeBlockItemType ItemType => CodeBlockItemType.Anonymous;

        public CodeBlockAnonymous() 
        {
            BlockItems = new List<CodeBlockItem>();
        }

        internal override StringBuilder Append(StringBuilder sb, bool addChildren = true)
        {
            return base.Append(sb, addChildren);
        }
    }

    public abstract class CodeBlockObject : CodeBlockItem
    {

        public string DataType { get; internal set; }

        public string Default { get; internal set; }

        /// <summary>
        /// The data type line is always written, with nothing after the label when DataType is
        /// null. The Default line is written only when a default is set.
        /// </summary>
        internal override StringBuilder Append(StringBuilder sb, bool addChildren = true)
        {
            base.Append(sb, addChildren);
            sb.Append("Data type: ");
            sb.AppendLine(DataType);
            if (Default != null)
            {
                sb.Append("Default: ");
                sb.AppendLine(Default);
            }
            return sb;
        }
    }

    public class CodeBlockConstant : CodeBlockObject
    {
        public override CodeBlockItemType ItemType => CodeBlockItemType.Constant;
    }

    public class CodeBlockVariable : CodeBlockObject
    {
        public override CodeBlockItemType ItemType => CodeBlockItemType.Variable;
    }

    public class CodeBlockCursor : CodeBlockSubprogram
    {
        public override CodeBlockItemType ItemType => CodeBlockItemType.Cursor;

        public string ReturnDataType { get; internal set; }

        public string SelectStatement { get; internal set; }

        /// <summary>
        /// These lines follow the children listing written by the subprogram base, so in nested
        /// output they appear below the child items.
        /// </summary>
        internal override StringBuilder Append(StringBuilder sb, bool addChildren = true)
        {
            base.Append(sb, addChildren);
            sb.Append("Return data type: ");
            sb.AppendLine(ReturnDataType);
            sb.Append("Select statement: ");
            sb.AppendLine(SelectStatement);

            return sb;
        }
    }

    public class CodeBlockException : CodeBlockItem
    {
        public override CodeBlockItemType ItemType => CodeBlockItemType.Exception;
    }

    public class CodeBlockParameter : CodeBlockObject
    {
        public override CodeBlockItemType ItemType => CodeBlockItemType.Parameter;

        public ParmeterMode Mode { get; internal set; }

        public bool NoCopy { get; internal set; }

        /// <summary>
        /// Parameters are kept in the parent's Parameters list rather than BlockItems, so this
        /// setter replaces the base one but keeps the same move-on-reassign behaviour.
        /// </summary>
        public override CodeBlockSubprogram Parent 
        { 
            get => _parent; 
            internal set {
                _parent?.Parameters.Remove(this);
                _parent = value;
                _parent?.Parameters.Add(this);
            }
        }

        internal override StringBuilder Append(StringBuilder sb, bool addChildren = true)
        {
            base.Append(sb, addChildren);
            sb.Append("Mode: ");
            sb.Append(Mode);
            sb.AppendLine();
            sb.Append("NoCopy: ");
            sb.Append(NoCopy);
            sb.AppendLine();
            // Only the parent's type and name are written, because a full Parent.Append would list
            // this parameter again and recurse without end.
            if (Parent != null)
            {
                sb.Append("Parent: ");
                Parent.AppendTypeAndName(sb);
            }

            return sb;
        }
    }

    public abstract class CodeBlockSubprogram : CodeBlockItem
    {
        public CodeBlockSubprogram() 
        {
            Parameters = new List<CodeBlockParameter>();
            BlockItems = new List<CodeBlockItem>();
        }

        public List<CodeBlockParameter> Parameters { get; internal set; }

        public List<CodeBlockItem> BlockItems { get; internal set; }

        /// <summary>
        /// addChildren only controls this level: each child is rendered with its default of true,
        /// so a call with true writes the whole subtree. Parameters come before child items, each
        /// block is framed by "++++++++++++" lines, and a block is left out when its list is empty.
        /// </summary>
        internal override StringBuilder Append(StringBuilder sb, bool addChildren = true)
        {
            base.Append(sb, addChildren);
            if (addChildren)
            {
                if (Parameters?.Count > 0)
                {
                    sb.AppendLine("Parameters:");
                    sb.AppendLine("++++++++++++");
                    foreach (var item in Parameters)
                    {
                        item.Append(sb);
                    }
                    sb.AppendLine("++++++++++++");
                }
            }
            if (addChildren)
            {
                if (BlockItems?.Count > 0)
                {
                    sb.AppendLine("Child items:");
                    sb.AppendLine("++++++++++++");
                    foreach (var item in BlockItems)
                    {
                        item.Append(sb);
                    }
                    sb.AppendLine("++++++++++++");
                }
            }


            return sb;
        }

        /// <summary>
        /// Writes one line such as "Procedure: OWNER.NAME", or "Procedure: NAME" when the
        /// identifier has no owner.
        /// </summary>
        internal virtual StringBuilder AppendTypeAndName(StringBuilder sb)
        {
            sb.Append(ItemType);
            sb.Append(": ");
            if (Identifier.Owner != null)
            {
                sb.Append(Identifier.Owner);
                sb.Append('.');
            }
            sb.AppendLine(Identifier.Name);
            return sb;
        }
    }

    public class CodeBlockFunction : CodeBlockSubprogram
    {
        public override CodeBlockItemType ItemType => CodeBlockItemType.Function;

        public string ReturnDataType { get; internal set; }

        /// <summary>
        /// As with cursors, the return type line comes after any nested children.
        /// </summary>
        internal override StringBuilder Append(StringBuilder sb, bool addChildren = true)
        {
            base.Append(sb, addChildren);
            sb.Append("Return data type: ");
            sb.AppendLine(ReturnDataType);


            return sb;
        }
    }

    public class CodeBlockProcedure : CodeBlockSubprogram
    {
        public override CodeBlockItemType ItemType => CodeBlockItemType.Procedure;
    }

    public class CodeBlockType : CodeBlockItem
    {
        public override CodeBlockItemType ItemType => CodeBlockItemType.Type;

        /// <summary>
        /// Holds the definition text, which Append writes after the item type and identifier lines.
        /// </summary>
        public string TypeDefintion { get; internal set; }

        internal override StringBuilder Append(StringBuilder sb, bool addChildren = true)
        {
            base.Append(sb, addChildren);
            sb.Append("Type definition: ");
            sb.AppendLine(TypeDefintion);


            return sb;
        }
    }

    public class CodeBlockSubtype : CodeBlockItem
    {
        public override CodeBlockItemType ItemType => CodeBlockItemType.Subtype;

        /// <summary>
        /// Holds the type this subtype refers to, printed as "Referring data type".
        /// </summary>
        public string DataType { get; internal set; }

        internal override StringBuilder Append(StringBuilder sb, bool addChildren = true)
        {
            base.Append(sb, addChildren);
            sb.Append("Referring data type: ");
            sb.AppendLine(DataType);


            return sb;
        }
    }
}
