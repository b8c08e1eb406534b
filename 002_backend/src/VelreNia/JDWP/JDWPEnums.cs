namespace VelreNia.JDWP
{

    /// <summary>
    /// JDWP Class status ENUM - These are used as arguments as part of various commands and in replies.
    /// </summary>
    internal enum JDWPClassStatus
    {
        /// <summary>
        /// Status values are bit flags, so a reply can combine them, e.g. 1|2|4 = 7 for verified,
        /// prepared and initialized.
        /// </summary>
        VERIFIED = 1,
        PREPARED = 2,
        INITIALIZED = 4,
        CLASS_STATUS_ERROR = 8,
    };

    /// <summary>
    /// JDWP Event Kind ENUM - to be specified as part of Event Request
    /// </summary>
    internal enum JDWPEventKind : byte
    {
        SINGLE_STEP = 1,
        BREAKPOINT = 2,
        FRAME_POP = 3,
        EXCEPTION = 4,
        USER_DEFINED = 5,
        THREAD_START = 6,
        // Start
        THREAD_END = 7,
        // End
        THREAD_DEATH = 7,
        CLASS_PREPARE = 8,
        CLASS_UNLOAD = 9,
        CLASS_LOAD = 10,
        FIELD_ACCESS = 20,
        FIELD_MODIFICATION = 21,
        EXCEPTION_CATCH = 30,
        METHOD_ENTRY = 40,
        METHOD_EXIT = 41,
        VM_INIT = 90,
        VM_START = 90,
        VM_DEATH = 99,
        VM_DISCONNECTED = 100  /* Never sent across JDWP */
    }

    /// <summary>
    /// JDWP Event Modifier Kind ENUM
    /// </summary>
    internal enum EvtModifierKind : byte
    {
        Count = 1,
        Conditional = 2,
        ThreadOnly = 3,
        ClassOnly = 4,
        ClassMatch = 5,
        ClassExclude = 6,
        LocationOnly = 7,
        ExceptionOnly = 8,
        FieldOnly = 9,
        Step = 10,
        InstanceOnly = 11
    }
}
