/*
 * Represents one node of the variables tree: either a frame variable, read lazily through the
 * frame, or a value already in hand, such as an element or a field. GetChildren decides the shape
 * of the node. Arrays and collection types give indexed children named "(1)", "(2)", …, objects
 * and records give their fields, and scalars give null. Children and the frame variable's value
 * are cached until SetValue succeeds. Each child's EvaluateName appends "(n)" or ".field" to its
 * parent's.
 */
using System.Collections.Generic;
using VelreNia.JDWP;

namespace QuaveVel.VsCodeDebuggerAdapter.Types
{
    /// <summary>
    /// A named value of the stopped program: a variable of a frame, a field of a record/object or an element of a collection
    /// </summary>
    internal class DAValue
    {
        private readonly DAStackFrame _frame;
        private readonly JDWPLocalVariable _variable;
        /// <summary>
        /// Null until first read for a frame variable; set from the constructor for other values.
        /// </summary>
        private JDWPValue _value;
        /// <summary>
        /// Null until GetChildren has computed something; also null for scalars.
        /// </summary>
        private List<DAValue> _children;

        internal string Name { get; }
        internal string EvaluateName { get; }

        internal DAValue(string name, string evaluateName, DAStackFrame frame, JDWPLocalVariable variable)
        {
            Name = name;
            EvaluateName = evaluateName;
            _frame = frame;
            _variable = variable;
        }

        internal DAValue(string name, string evaluateName, JDWPValue value)
        {
            Name = name;
            EvaluateName = evaluateName;
            _value = value;
        }

        /// <summary>
        /// The JDWP value, read from the frame on first use
        /// </summary>
        internal JDWPValue Value
        {
            get
            {
                // If the read yields null, the next access reads again.
                if (_value == null && _variable != null)
                {
                    _frame.JDWPStackFrame.GetValueOfVariable(_variable, out _value);
                }
                return _value;
            }
        }

        internal string TypeName
        {
            get
            {
                string typeName = null;
                // Falls back to the declared type of the variable when the value is missing or
                // gives no type name.
                if (Value == null || !Value.GetTypeName(out typeName))
                {
                    _variable?.GetTypeName(out typeName);
                }
                return typeName;
            }
        }

        internal string GetValue()
        {
            string strValue = null;
            Value?.GetValue(out strValue);
            // A record or object without its own string shows its type in braces, e.g. "{EMP_T}".
            if (string.IsNullOrEmpty(strValue) && GetChildren() != null && !IsCollection)
            {
                // a record or object shows its type, its fields are its children
                strValue = "{" + TypeName + "}";
            }
            // Never returns null: an unreadable scalar gives an empty string.
            return strValue ?? string.Empty;
        }

        /// <summary>
        /// Sets the value in the program; the next read gets it back from the database
        /// </summary>
        internal bool SetValue(string strValue)
        {
            // The value is changed through the JDWP value object, not the frame.
            if (Value != null && Value.SetValue(strValue))
            {
                if (_variable != null)
                {
                    // A frame variable drops its cached value so the next read gets it from the
                    // database; other values keep their object.
                    _value = null;
                }
                // Children are recomputed on next use in both cases.
                _children = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fields of a record/object, elements of a collection; null for a scalar
        /// </summary>
        internal List<DAValue> GetChildren()
        {
            if (_children == null && Value != null)
            {
                // Arrays are checked first; their elements become the children.
                if (Value is JDWPRefArrayValue array)
                {
                    _children = GetElements(array);
                }
                else if (Value is JDWPRefValue objRef && objRef.GetReferenceType(out JDWPRefType refType) &&
                         JDWPUtils.FindUDTType(refType, out UDT_TYPE udtType))
                {
                    if (udtType == UDT_TYPE.UDTTYP_OBJECT || udtType == UDT_TYPE.UDTTYP_RECORD)
                    {
                        _children = GetFields(objRef, refType);
                    }
                    else if (udtType != UDT_TYPE.UDTTYP_NONE && refType.GetFieldFromName("_values", out JDWPField valuesField) &&
                             objRef.GetValueOfField(valuesField, out JDWPValue values))
                    {
                        _children = (values as JDWPRefArrayValue) == null ? new List<DAValue>() : GetElements((JDWPRefArrayValue)values);
                    }
                }
            }
            return _children;
        }

        internal int? GetNamedChildrenCount()
        {
            // Named count only for records and objects; arrays, collections and scalars give null.
            return (Value is JDWPRefArrayValue || GetChildren() == null || IsCollection) ? (int?)null : GetChildren().Count;
        }

        internal int? GetIndexedChildrenCount()
        {
            // Indexed count only for arrays and collection types.
            return (GetChildren() != null && IsCollection) ? GetChildren().Count : (int?)null;
        }

        private bool IsCollection
        {
            get
            {
                // A collection is an array or a user-defined type that is not an object, a record
                // or none.
                return Value is JDWPRefArrayValue || (Value is JDWPRefValue objRef && objRef.GetReferenceType(out JDWPRefType refType) &&
                       JDWPUtils.FindUDTType(refType, out UDT_TYPE udtType) && udtType != UDT_TYPE.UDTTYP_OBJECT &&
                       udtType != UDT_TYPE.UDTTYP_RECORD && udtType != UDT_TYPE.UDTTYP_NONE);
            }
        }

        /// <summary>
        /// Finds a child by name (case-insensitive, as PL/SQL names are) or by its index "(n)"
        /// </summary>
        internal DAValue FindChild(string name)
        {
            List<DAValue> children = GetChildren();
            // First match wins; null for a scalar or no match, and "(2)" finds the second element.
            return children?.Find(c => string.Equals(c.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }

        private List<DAValue> GetElements(JDWPRefArrayValue array)
        {
            List<DAValue> result = new List<DAValue>();
            if (array.GetValues(false, out List<JDWPValue> values) && values != null)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    // Elements are numbered from 1: the third element of v is named "(3)" with
                    // evaluate name "v(3)".
                    string name = $"({i + 1})";
                    result.Add(new DAValue(name, EvaluateName + name, values[i]));
                }
            }
            return result;
        }

        private List<DAValue> GetFields(JDWPRefValue objRef, JDWPRefType refType)
        {
            List<DAValue> result = new List<DAValue>();
            if (refType.GetFields(out List<JDWPField> fields))
            {
                // Fields whose names start with an underscore are not shown.
                List<JDWPField> userFields = fields.FindAll(f => !f.Name.StartsWith("_"));
                // All values are read in one call and paired with fields by position; the loop
                // stops at the shorter of the two lists.
                if (userFields.Count > 0 && objRef.GetValues(userFields, out List<JDWPValue> values))
                {
                    for (int i = 0; i < userFields.Count && i < values.Count; i++)
                    {
                        result.Add(new DAValue(userFields[i].Name, EvaluateName + "." + userFields[i].Name, values[i]));
                    }
                }
            }
            return result;
        }
    }
}
