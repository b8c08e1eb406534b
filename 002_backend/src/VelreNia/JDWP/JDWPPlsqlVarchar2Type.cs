using System;

namespace VelreNia.JDWP
{
    /// <summary>
    /// The builtin VARCHAR2 type. It initializes only when it exposes a field named _maxLength.
    /// </summary>
    internal class JDWPPlsqlVarchar2Type : JDWPPlsqlType
    {
        private JDWPField m_maxLengthField;

        internal JDWPField MaxLengthField => m_maxLengthField;

        private JDWPPlsqlVarchar2Type(
            JDWPVirtualMachine virtualMachine,
            JDWPTypeTag typeTag,
            byte[] id,
            JDWPClassStatus status
            )
            : base(
                  virtualMachine,
                  typeTag,
                  id,
                  "L$Oracle/Builtin/VARCHAR2;",
                  status,
                  JDWPTypeEnum.VARCHAR2
                  )
        {

        }

        /// <summary>
        /// The instance is assigned even when initialization fails, so callers must check the
        /// return value.
        /// </summary>
        internal static bool Create(
            JDWPVirtualMachine virtualMachine,
            JDWPTypeTag typeTag,
            byte[] id,
            JDWPClassStatus status,
            out JDWPPlsqlVarchar2Type type
            )
        {
            type = new JDWPPlsqlVarchar2Type(virtualMachine, typeTag, id, status);
            return type.Initialize();
        }

        protected override bool InitializeType()
        {
            bool bRet = false;

            if (base.InitializeType())
            {
                // Names match without regard to case, and the first match wins. Without the field,
                // InitializeType fails and the next Initialize call retries.
                foreach (JDWPField field in m_lstFields)
                {
                    if (field.Name.Equals("_maxLength", StringComparison.OrdinalIgnoreCase))
                    {
                        m_maxLengthField = field;
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }
    }
}
