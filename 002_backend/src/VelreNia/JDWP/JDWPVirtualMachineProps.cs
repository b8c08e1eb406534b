namespace VelreNia.JDWP
{
    /// <summary>
    /// Oracle Virtual machine properity defines in JDWP, this class is inhertied by different version of java VM
    /// </summary>
    internal class JDWPVirtualMachineProps
    {
        /// <summary>
        /// Sizes in bytes that the VM reports for each ID kind. Readers rely on them (GetFrames
        /// uses FrameIDSize), so they must be set before any reply holding IDs is parsed.
        /// </summary>
        internal int FieldIDSize;
        internal int MethodIDSize;
        internal int ObjectIDSize;
        internal int RefTypIDSize;
        internal int FrameIDSize;

        /// <summary>
        /// JDWP protocol version of the target, separate from the VM's own Version string.
        /// </summary>
        internal int MajorJDWPversion;
        internal int MinorJDWPversion;
        internal string Description;
        internal string Version; // virtual machine version
        internal string Name;	 // virtual machine Name

        internal bool CanWatchFieldModification;
        internal bool CanWatchFieldAccess;
        internal bool CanGetBytecodes;
        internal bool CanGetSyntheticAttribute;
        internal bool CanGetOwnedMonitorInfo;
        internal bool CanGetCurrentContendedMonitor;
        internal bool CanGetMonitorInfo;
    }

    /// <summary>
    /// Oracle Virtual machine properity defines in higher version of JDWP
    /// </summary>
    internal class JDWPVirtualMachinePropsNew : JDWPVirtualMachineProps
    {
        /// <summary>
        /// These capabilities exist only on this subclass, so code must check the runtime type
        /// before reading them.
        /// </summary>
        internal bool CanRedefineClasses;
        internal bool CanAddMethod;
        internal bool CanUnrestrictedlyRedefineClasses;
        internal bool CanPopFrames;
        internal bool CanUseInstanceFilters;
        internal bool CanGetSourceDebugExtension;
        internal bool CanRequestVMDeathEvent;
        internal bool CanSetDefaultStratum;
        internal bool CanGetInstanceInfo;
        internal bool CanRequestMonitorEvents;
        internal bool CanGetMonitorFrameInfo;
        internal bool CanUseSourceNameFilters;
        internal bool CanGetConstantPool;
        internal bool CanForceEarlyReturn;       
    }
}
