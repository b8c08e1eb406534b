using System;

namespace VelreNia.JDWP
{
    /// <summary>
    /// The builtin UROWID type. It initializes only when it exposes a field named _maxLength.
    /// </summary>
    internal class JDWPPlsqlURowidType : JDWPPlsqlType
    {
        private JDWPField m_maxLengthField;

        internal JDWPField MaxLengthField => m_maxLengthField;

        private JDWPPlsqlURowidType(
            JDWPVirtualMachine virtualMachine,
            JDWPTypeTag typeTag,
            byte[] id,
            JDWPClassStatus status
            )
            : base(
                  virtualMachine,
                  typeTag,
                  id,
                  "L$Oracle/Builtin/UROWID;",
                  status,
                  JDWPTypeEnum.UROWID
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
            out JDWPPlsqlURowidType type
            )
        {
            type = new JDWPPlsqlURowidType(virtualMachine, typeTag, id, status);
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
