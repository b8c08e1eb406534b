namespace VelreNia.JDWP
{
    /// <summary>
    /// Command sets under the names the JDWP classes use (numbers in JDWPCmdSet)
    /// </summary>
    internal static class JDWPCommandSet
    {
        internal const byte VirtualMachine = JDWPCmdSet.VM;
        internal const byte Method = JDWPCmdSet.METHOD;
        internal const byte ObjectReference = JDWPCmdSet.OBJREF;
        /// <summary>
        /// Same command set number as ObjectReference, so both names resolve to one value.
        /// </summary>
        internal const byte Object_Reference = JDWPCmdSet.OBJREF;
        internal const byte String_Reference = JDWPCmdSet.STRREF;
        internal const byte ThreadReference = JDWPCmdSet.THREADREF;
        internal const byte Array_Reference = JDWPCmdSet.ARRREF;
        internal const byte EventRequest = JDWPCmdSet.EVTREQ;
        internal const byte StackFrame = JDWPCmdSet.STACKFRM;
    }

    internal static class JDWPCmdSetEnum
    {
        internal const byte REFERENCE_TYPE = JDWPCmdSet.REFTYP;
        internal const byte OBJECT_REFERENCE = JDWPCmdSet.OBJREF;
        internal const byte DATABASE_ACCESS_PLSQL_ENGINE = JDWPCmdSet.PLSEXTENSION;
    }

    internal enum JDWPCommandClassVirtualMachine : byte
    {
        Version = VMCmdSet.VERSION,
        ClassBySignature = VMCmdSet.CLASSESBYSIGNATURE,
        AllThreads = VMCmdSet.ALLTHREADS,
        IDSizes = VMCmdSet.IDSIZES,
        Suspend = VMCmdSet.SUSPEND,
        Resume = VMCmdSet.RESUME,
        /// <summary>
        /// Commands with no VMCmdSet constant are given as literal command numbers. Each is sent as
        /// the command byte, so it must agree with the protocol's numbering.
        /// </summary>
        Exit = 10,
        CreateString = 11,
        Capabilities = 12,
        CapabilitiesNew = 17
    }

    internal enum JDWPCmdRefTypeEnum : byte
    {
        SIGNATURE = ReferenceTypeCmdSet.SIGNATURE,
        FIELDS = ReferenceTypeCmdSet.FIELDS,
        METHODS = ReferenceTypeCmdSet.METHODS,
        /// <summary>
        /// Literal command number, sent as is.
        /// </summary>
        GET_VALUES = 6,
        SOURCE_FILE = ReferenceTypeCmdSet.SOURCEFILE,
        NESTED_TYPES = 8,
        STATUS = 9
    }

    internal enum JDWPCommandSetMethod : byte
    {
        LineTable = MethodCmdSet.LINETABLE,
        VariableTable = MethodCmdSet.VARIABLETABLE
    }

    internal enum JDWPCommandClassObjectReference : byte
    {
        ReferenceType = ObjRefCmdSet.REFERENCETYPE
    }

    internal enum JDWPCmdObjRefEnum : byte
    {
        GET_VALUES = ObjRefCmdSet.GETVALUES
    }

    internal static class JDWPCommandSetThreadReference
    {
        internal const byte Name = ThreadRefCmdSet.NAME;
        internal const byte Suspend = ThreadRefCmdSet.SUSPEND;
        internal const byte Resume = ThreadRefCmdSet.RESUME;
        internal const byte Status = ThreadRefCmdSet.STATUS;
        internal const byte Frames = ThreadRefCmdSet.FRAMES;
        internal const byte Stop = 10;
        internal const byte SuspendCount = 12;
    }

    internal enum JDWPCommandClassEventRequest : byte
    {
        ClearAllBreakpoints = EvtReqCmdSet.CLEARALLBREAKPOINTS
    }

    internal enum JDWPCommandSetStackFrame : byte
    {
        GetValues = StackFrmCmdSet.GETVALUES,
        SetValues = StackFrmCmdSet.SETVALUES,
        ThisObject = StackFrmCmdSet.THISOBJECT,
        PopFrame = 4
    }

    /// <summary>
    /// PL/SQL extension command set (JDWPCmdSet.PLSEXTENSION): the program info command returns the unit's source
    /// </summary>
    internal enum JDWPCmdPlsqlEngineEnum : byte
    {
        GET_SOURCE = PlsThreadRefCmdSet.PROGRAMINFO
    }

    internal enum JDWPTypeTag : byte
    {
        /// <summary>
        /// Values of the type tag byte; 0 is not a member.
        /// </summary>
        CLASS = 1,
        INTERFACE = 2,
        ARRAY = 3
    }

    internal enum JDWPTag : byte
    {
        /// <summary>
        /// Each tag is the ASCII code of its signature character, e.g. INT is 'I' = 73. The
        /// lowercase tags tell kinds of object apart.
        /// </summary>
        ARRAY = (byte)'[',
        BYTE = (byte)'B',
        CHAR = (byte)'C',
        OBJECT = (byte)'L',
        FLOAT = (byte)'F',
        DOUBLE = (byte)'D',
        INT = (byte)'I',
        LONG = (byte)'J',
        SHORT = (byte)'S',
        VOID = (byte)'V',
        BOOLEAN = (byte)'Z',
        STRING = (byte)'s',
        THREAD = (byte)'t',
        THREAD_GROUP = (byte)'g',
        CLASS_LOADER = (byte)'l',
        CLASS_OBJECT = (byte)'c'
    }

    internal enum JDWPSuspendPolicy : byte
    {
        NONE = 0,
        EVENT_THREAD = 1,
        ALL = 2
    }

    internal enum JDWPThreadStatus
    {
        ZOMBIE = 0,
        RUNNING = 1,
        SLEEPING = 2,
        MONITOR = 3,
        WAIT = 4
    }

    internal enum JDWPStepDepth
    {
        INTO = 0,
        OVER = 1,
        OUT = 2
    }

    internal enum JDWPStepSize
    {
        MIN = 0,
        LINE = 1
    }

    /// <summary>
    /// PL/SQL type of a value, from the signature of its type (L$Oracle/Builtin/TYPE;); other types are references (UDTs)
    /// </summary>
    internal enum JDWPTypeEnum
    {
        REFERENCE,
        /// <summary>
        /// UDT shares the value 0 with REFERENCE, so default(JDWPTypeEnum) reads as both. Later
        /// values are implicit: inserting a member renumbers every member after it.
        /// </summary>
        UDT = REFERENCE,
        OPAQUETYPE,
        REFCURSOR,
        NUMBER,
        PLSINTEGER,
        BINARY_FLOAT,
        BINARY_DOUBLE,
        FLOAT,
        BOOLEAN,
        DATE,
        CHAR,
        NCHAR,
        VARCHAR2,
        NVARCHAR2,
        MLSLABEL,
        RAW,
        ROWID,
        UROWID,
        LONG,
        LONGRAW,
        BLOB,
        CLOB,
        NCLOB,
        BFILE,
        TIMESTAMP,
        TIMESTAMPTZ,
        TIMESTAMPLTZ,
        INTERVALYM,
        INTERVALDS
    }

    internal enum UDT_TYPE
    {
        UDTTYP_NONE,
        UDTTYP_OBJECT,
        UDTTYP_RECORD,
        UDTTYP_VARRAY,
        UDTTYP_NESTEDTABLE,
        UDTTYP_INDEXTABLE,
        ANYDATA,
        /// <summary>
        /// Aliases given an explicit member take that member's value and do not shift the count, so
        /// ANYDATA stays 6 and ASSOCARRAYINDEXBY equals UDTTYP_INDEXTABLE (5).
        /// </summary>
        UDTOBJECT = UDTTYP_OBJECT,
        VARRAY = UDTTYP_VARRAY,
        NESTEDTABLE = UDTTYP_NESTEDTABLE,
        ASSOCARRAYINDEXBY = UDTTYP_INDEXTABLE
    }

    internal enum PLSQL_PROGRAM_TYPE
    {
        /// <summary>
        /// PLTYP_NO is 0, the value of an unset field.
        /// </summary>
        PLTYP_NO,
        PLTYP_BLT,
        PLTYP_BLK,
        PLTYP_PROC,
        PLTYP_FUNC,
        PLTYP_PACK,
        PLTYP_PACKBODY,
        PLTYP_TRIG,
        PLTYP_TYPE,
        PLTYP_TYPEBODY
    }
}

namespace VelreNia.Data
{
    internal enum JDWPCommandSetEnum : byte
    {
        /// <summary>
        /// Taken from JDWPCmdSet.OBJREF, so it cannot drift from JDWPCommandSet.ObjectReference.
        /// </summary>
        ObjectReference = VelreNia.JDWP.JDWPCmdSet.OBJREF
    }
}

namespace VelreNia.Data.JDWP
{
    internal enum JDWPObjectReferenceCommandEnum : byte
    {
        GetValues = VelreNia.JDWP.ObjRefCmdSet.GETVALUES
    }
}
