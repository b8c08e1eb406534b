/*
 * Lists the JDWP command numbers this debugger uses, with one static class per command set, and
 * JDWPCmdSet holding the set numbers themselves. A packet names a command by two bytes, the set
 * and the command within it, so each command constant means something only together with its set.
 * For example, VMCmdSet.SUSPEND is 8 while ThreadRefCmdSet.SUSPEND is 2, and GETVALUES is 2 under
 * ObjRefCmdSet but 1 under StackFrmCmdSet. Values are bytes because each of the two fields takes
 * one byte in the packet header.
 */
namespace VelreNia.JDWP
{
    /// <summary>
    /// CmdSet = 1
    /// </summary>
    internal static class VMCmdSet
    {
        /// <summary>
        /// Sent with JDWPCmdSet.VM (1). In JDWP, IDSIZES (7) is the command that reports the byte
        /// sizes of object, method and other IDs.
        /// </summary>
        internal const byte VERSION = 1;
        internal const byte CLASSESBYSIGNATURE = 2;
        internal const byte ALLCLASSES = 3;
        internal const byte ALLTHREADS = 4;
        internal const byte TOPLEVELTHREADGROUPS = 5;
        internal const byte DISPOSE = 6;
        internal const byte IDSIZES = 7;
        internal const byte SUSPEND = 8;
        internal const byte RESUME = 9;
        internal const byte DISPOSEOBJECTS = 14;
    }  

    /// <summary>
    /// RefTypeCmdSet = 2
    /// </summary>
    internal static class ReferenceTypeCmdSet
    {
        internal const byte SIGNATURE = 1;
        internal const byte FIELDS = 4;
        internal const byte METHODS = 5;
        internal const byte SOURCEFILE = 7;
        internal const byte SOURCEDEBUGEXTENSION = 12;
    }

    /// <summary>
    /// CLASSTYPE=3
    /// </summary>
    internal static class ClassTypeCmdSet
    {
        internal const byte SUPERCLASS = 1;
    }

    /// <summary>
    /// ArrayTypeCmdSet=4 - initClassType
    /// Not used
    /// </summary>
    internal static class ArrayTypeCmdSet
    {
        internal const byte NEWINSTANCE = 1;
    }

    /// <summary>
    /// MethodCmdSet = 6
    /// </summary>
    internal static class MethodCmdSet
    {
        internal const byte LINETABLE = 1;
        internal const byte VARIABLETABLE = 2;
        internal const byte VARIABLETABLEWITHGENERIC = 5;
    }

    /// <summary>
    /// OBJREF=9
    /// </summary>
    internal static class ObjRefCmdSet
    {
        internal const byte REFERENCETYPE = 1;
        internal const byte GETVALUES = 2;
        internal const byte SETVALUES = 3;
        internal const byte MONITORINFO = 5;
        internal const byte ABRUPTINVOKE = 6;
    }  

    /// <summary>
    /// STRREF=10
    /// </summary>
    internal static class StringRefCmdSet
    {
        internal const byte VALUE = 1;
    }  

    /// <summary>
    /// THREADREF=11
    /// </summary>
    internal static class ThreadRefCmdSet
    {
        internal const byte NAME = 1;
        internal const byte SUSPEND = 2;
        internal const byte RESUME = 3;
        internal const byte STATUS = 4;
        internal const byte THREADGROUP = 5;
        internal const byte FRAMES = 6;
        internal const byte FRAMECOUNT = 7;
    }  

    /// <summary>
    /// THREADGRPREF=12
    /// </summary>
    internal static class ThreadGrpCmdSet
    {
        internal const byte NAME = 1;
        internal const byte PARENT = 2;
    }  

    /// <summary>
    /// ARRREF=13
    /// </summary>
    internal static class ArrRefCmdSet
    {
        /// <summary>
        /// Sent with JDWPCmdSet.ARRREF (13); GETVALUES and SETVALUES here address array elements.
        /// </summary>
        internal const byte LENGTH = 1;
        internal const byte GETVALUES = 2;
        internal const byte SETVALUES = 3;
    }  

    /// <summary>
    /// CLASSLDRREF = 14
    /// </summary>
    internal static class ClassLdrRefCmdSet
    {
        internal const byte VISIBLECLASSES = 1;
    }  

    /// <summary>
    /// EVTREQ=15
    /// </summary>
    internal static class EvtReqCmdSet
    {
        /// <summary>
        /// Sent with JDWPCmdSet.EVTREQ (15). In JDWP, SET takes an event kind and modifiers like
        /// those in JDWPEventKind and EvtModifierKind, and CLEAR removes a request.
        /// </summary>
        internal const byte SET = 1;
        internal const byte CLEAR = 2;
        internal const byte CLEARALLBREAKPOINTS = 3;
    }  

    /// <summary>
    /// STACKFRM=16
    /// </summary>
    internal static class StackFrmCmdSet
    {
        /// <summary>
        /// Sent with JDWPCmdSet.STACKFRM (16); these read and write a frame's local variables,
        /// while the ObjRefCmdSet pair reads and writes an object's fields.
        /// </summary>
        internal const byte GETVALUES = 1;
        internal const byte SETVALUES = 2;
        internal const byte THISOBJECT = 3;
    }  

    /// <summary>
    /// CLASSOBJREF=17
    /// </summary>
    internal static class ClassObjRefCmdSet
    {
        internal const byte REFLECTEDTYPE = 1;
    }

    /// <summary>
    /// EVT Command Set
    /// </summary>
    internal static class EvtCmdSet
    {
        /// <summary>
        /// COMPOSITE is 100 inside set EVT (64), the set for event packets the target sends rather
        /// than requests sent to it.
        /// </summary>
        internal const byte COMPOSITE = 100;
    }

    /// <summary>
    /// PLSTHREADREF=128
    /// </summary>
    internal static class PlsThreadRefCmdSet
    {
        /// <summary>
        /// Sent with JDWPCmdSet.PLSEXTENSION. Its value, 128, lies in the range JDWP leaves for
        /// vendor-defined command sets.
        /// </summary>
        internal const byte TYPE = 1;
        internal const byte SIGNATURE = 2;
        internal const byte DO = 3;
        internal const byte BREAKPOINTS = 4;
        internal const byte SETBREAKPOINT = 5;
        internal const byte CLEARBREAKPOINT = 6;
        internal const byte SETTINGSBREAKPOINT = 7;
        internal const byte UPDATEINSTRUMENTATION = 8;
        internal const byte BLOCK = 9;
        internal const byte PROPERTIES = 10;
        internal const byte RESUMENOTIFY = 11;
        internal const byte CHILDDONOTIFY = 12;
        /// <summary>
        /// Numbering jumps from 12 to 20 and then to 27, so each constant must keep its exact value
        /// rather than follow order.
        /// </summary>
        internal const byte FORCETERM = 20;
        internal const byte PROGRAMINFO = 27;
    }
    
    /// <summary>
    /// JDWPCmdSet=64
    /// </summary>
    internal static class JDWPCmdSet
    {
        /// <summary>
        /// Set numbers placed in the command-set byte; each command class above pairs with one of
        /// these, e.g. ThreadRefCmdSet with THREADREF (11).
        /// </summary>
        internal const byte VM = 1;
        internal const byte REFTYP = 2;
        internal const byte CLASSTYP = 3;
        internal const byte ARRTYP = 4;
        internal const byte ITFTYP = 5;
        internal const byte METHOD = 6;
        internal const byte FIELD = 8;
        internal const byte OBJREF = 9;
        internal const byte STRREF = 10;
        internal const byte THREADREF = 11;
        internal const byte THREADGRPREF = 12;
        internal const byte ARRREF = 13;
        internal const byte CLASSLDRREF = 14;
        internal const byte EVTREQ = 15;
        internal const byte STACKFRM = 16;
        internal const byte CLASSOBJREF = 17;
        internal const byte EVT = 64;
        internal const byte PLSEXTENSION = 128;
    }
}
