#pragma warning disable
#nullable enable
using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;

namespace Windows.Wdk.Graphics.Direct3D
{
    /// <summary>Contains information about results from the <c>D3DKMTQueryStatistics</c> function.</summary>
    /// <remarks>
    /// <para>The operating system defines a set of statistical counters—each of which has a specific value—for most
    /// levels at which it might be useful for tools to query its collection, including the system level, the physical
    /// adapter level, the adapter level, and the node level.</para>
    /// </remarks>
    // https://learn.microsoft.com/windows/win32/api/d3dkmthk/ns-d3dkmthk-d3dkmt_querystatistics_result
    [StructLayout(LayoutKind.Explicit)]
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATISTICS_RESULT
    {
        /// <summary>Contains information about the statistical counters for a display adapter.</summary>
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_ADAPTER_INFORMATION AdapterInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_PHYSICAL_ADAPTER_INFORMATION PhysAdapterInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_SEGMENT_INFORMATION SegmentInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_NODE_INFORMATION NodeInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_VIDPNSOURCE_INFORMATION VidPnSourceInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_PROCESS_INFORMATION ProcessInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_PROCESS_ADAPTER_INFORMATION ProcessAdapterInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_INFORMATION ProcessSegmentInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_PROCESS_NODE_INFORMATION ProcessNodeInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_PROCESS_VIDPNSOURCE_INFORMATION ProcessVidPnSourceInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_GROUP_INFORMATION ProcessSegmentGroupInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_MEMORY_USAGE SegmentUsageInformation;
        [FieldOffset(0)]
        internal D3DKMT_QUERYSTATISTICS_MEMORY_USAGE SegmentGroupUsageInformation;
    }

    /// <summary>Contains data that the operating system aggregated for <c>Current</c> statistical counter query results.</summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATISTICS_SYSTEM_MEMORY
    {
        internal ulong BytesAllocated;
        internal ulong BytesReserved;
        internal uint SmallAllocationBlocks;
        internal uint LargeAllocationBlocks;
        internal ulong WriteCombinedBytesAllocated;
        internal ulong WriteCombinedBytesReserved;
        internal ulong CachedBytesAllocated;
        internal ulong CachedBytesReserved;
        internal ulong SectionBytesAllocated;
        internal ulong SectionBytesReserved;
        internal ulong BytesZeroed;
    }

    /// <summary>Contains data that the operating system aggregated for <c>Current</c> statistical counter query results.</summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATISTICS_VIDEO_MEMORY
    {
        internal uint AllocsCommitted;
        internal __D3DKMT_QUERYSTATISTICS_COUNTER_5 AllocsResidentInP;
        internal D3DKMT_QUERYSTATISTICS_COUNTER AllocsResidentInNonPreferred;
        internal ulong TotalBytesEvictedDueToPreparation;
    }

    /// <summary>Contains a structure that holds the statistics for a single video present source.</summary>
    // https://learn.microsoft.com/windows/win32/api/d3dkmthk/ns-d3dkmthk-d3dkmt_querystatistics_vidpnsource_information
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATISTICS_VIDPNSOURCE_INFORMATION
    {
        internal D3DKMT_QUERYSTATISTICS_PROCESS_VIDPNSOURCE_INFORMATION GlobalInformation;
        internal D3DKMT_QUERYSTATISTICS_PROCESS_VIDPNSOURCE_INFORMATION SystemInformation;
        internal __ulong_8 Reserved;
    }

    /// <summary>Helps tools monitor allocation lifetimes.</summary>
    // https://learn.microsoft.com/windows/win32/api/d3dkmthk/ns-d3dkmthk-d3dkmt_querystatistics_allocations
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATSTICS_ALLOCATIONS
    {
        internal D3DKMT_QUERYSTATISTICS_COUNTER Created;
        internal D3DKMT_QUERYSTATISTICS_COUNTER Destroyed;
        internal D3DKMT_QUERYSTATISTICS_COUNTER Opened;
        internal D3DKMT_QUERYSTATISTICS_COUNTER Closed;
        internal D3DKMT_QUERYSTATISTICS_COUNTER MigratedSuccess;
        internal D3DKMT_QUERYSTATISTICS_COUNTER MigratedFail;
        internal D3DKMT_QUERYSTATISTICS_COUNTER MigratedAbandoned;
    }

    /// <summary>Helps tools analyze lock usage.</summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATSTICS_LOCKS
    {
        internal uint NbLocks;
        internal uint NbLocksWaitFlag;
        internal uint NbLocksDiscardFlag;
        internal uint NbLocksNoOverwrite;
        internal uint NbLocksNoReadSync;
        internal uint NbLocksLinearization;
        internal uint NbComplexLocks;
    }

    /// <summary>Contains paging fault and eviction statistics.</summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATSTICS_PAGING_FAULT
    {
        internal D3DKMT_QUERYSTATISTICS_COUNTER Faults;
        internal D3DKMT_QUERYSTATISTICS_COUNTER FaultsFirstTimeAccess;
        internal D3DKMT_QUERYSTATISTICS_COUNTER FaultsReclaimed;
        internal D3DKMT_QUERYSTATISTICS_COUNTER FaultsMigration;
        internal D3DKMT_QUERYSTATISTICS_COUNTER FaultsIncorrectResource;
        internal D3DKMT_QUERYSTATISTICS_COUNTER FaultsLostContent;
        internal D3DKMT_QUERYSTATISTICS_COUNTER FaultsEvicted;
        internal D3DKMT_QUERYSTATISTICS_COUNTER AllocationsMEM_RESET;
        internal D3DKMT_QUERYSTATISTICS_COUNTER AllocationsUnresetSuccess;
        internal D3DKMT_QUERYSTATISTICS_COUNTER AllocationsUnresetFail;
        internal uint AllocationsUnresetSuccessRead;
        internal uint AllocationsUnresetFailRead;
        internal D3DKMT_QUERYSTATISTICS_COUNTER Evictions;
        internal D3DKMT_QUERYSTATISTICS_COUNTER EvictionsDueToPreparation;
        internal D3DKMT_QUERYSTATISTICS_COUNTER EvictionsDueToLock;
        internal D3DKMT_QUERYSTATISTICS_COUNTER EvictionsDueToClose;
        internal D3DKMT_QUERYSTATISTICS_COUNTER EvictionsDueToPurge;
        internal D3DKMT_QUERYSTATISTICS_COUNTER EvictionsDueToSuspendCPUAccess;
    }

    /// <summary>Helps tools analyze paging traffic.</summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATSTICS_PAGING_TRANSFER
    {
        internal ulong BytesFilled;
        internal ulong BytesDiscarded;
        internal ulong BytesMappedIntoAperture;
        internal ulong BytesUnmappedFromAperture;
        internal ulong BytesTransferredFromMdlToMemory;
        internal ulong BytesTransferredFromMemoryToMdl;
        internal ulong BytesTransferredFromApertureToMemory;
        internal ulong BytesTransferredFromMemoryToAperture;
    }

    /// <summary>Helps tools analyze rendering preparation work.</summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATSTICS_PREPRATION
    {
        internal uint BroadcastStall;
        internal uint NbDMAPrepared;
        internal uint NbDMAPreparedLongPath;
        internal uint ImmediateHighestPreparationPass;
        internal D3DKMT_QUERYSTATISTICS_COUNTER AllocationsTrimmed;
    }

    /// <summary>Contains statistics about DMA buffer references.</summary>
    // https://learn.microsoft.com/windows/win32/api/d3dkmthk/ns-d3dkmthk-d3dkmt_querystatistics_referencedmabuffer
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATSTICS_REFERENCE_DMA_BUFFER
    {
        internal uint NbCall;
        internal uint NbAllocationsReferenced;
        internal uint MaxNbAllocationsReferenced;
        internal uint NbNULLReference;
        internal uint NbWriteReference;
        internal uint NbRenamedAllocationsReferenced;
        internal uint NbIterationSearchingRenamedAllocation;
        internal uint NbLockedAllocationReferenced;
        internal uint NbAllocationWithValidPrepatchingInfoReferenced;
        internal uint NbAllocationWithInvalidPrepatchingInfoReferenced;
        internal uint NbDMABufferSuccessfullyPrePatched;
        internal uint NbPrimariesReferencesOverflow;
        internal uint NbAllocationWithNonPreferredResources;
        internal uint NbAllocationInsertedInMigrationTable;
    }

    /// <summary>Contains information about renamed allocations.</summary>
    // https://learn.microsoft.com/windows/win32/api/d3dkmthk/ns-d3dkmthk-d3dkmt_querystatistics_renaming
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATSTICS_RENAMING
    {
        internal uint NbAllocationsRenamed;
        internal uint NbAllocationsShrinked;
        internal uint NbRenamedBuffer;
        internal uint MaxRenamingListLength;
        internal uint NbFailuresDueToRenamingLimit;
        internal uint NbFailuresDueToCreateAllocation;
        internal uint NbFailuresDueToOpenAllocation;
        internal uint NbFailuresDueToLowResource;
        internal uint NbFailuresDueToNonRetiredLimit;
    }

    /// <summary>Contains information for a swizzling range.</summary>
    // https://learn.microsoft.com/windows/win32/api/d3dkmthk/ns-d3dkmthk-d3dkmt_querystatistics_swizzling_range
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATSTICS_SWIZZLING_RANGE
    {
        internal uint NbRangesAcquired;
        internal uint NbRangesReleased;
    }

    /// <summary>Contains information about terminated and destroyed allocations.</summary>
    // https://learn.microsoft.com/windows/win32/api/d3dkmthk/ns-d3dkmthk-d3dkmt_querystatistics_terminations
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_QUERYSTATSTICS_TERMINATIONS
    {
        internal D3DKMT_QUERYSTATISTICS_COUNTER TerminatedShared;
        internal D3DKMT_QUERYSTATISTICS_COUNTER TerminatedNonShared;
        internal D3DKMT_QUERYSTATISTICS_COUNTER DestroyedShared;
        internal D3DKMT_QUERYSTATISTICS_COUNTER DestroyedNonShared;
    }

    /// <summary>Describes the sizes of the video and system memory segments of an adapter.</summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct D3DKMT_SEGMENTSIZEINFO
    {
        internal ulong DedicatedVideoMemorySize;
        internal ulong DedicatedSystemMemorySize;
        internal ulong SharedSystemMemorySize;
    }
}
namespace Windows.Win32.Devices.DeviceAndDriverInstallation
{
    /// <summary>
    /// <para>The <c>CM_GET_DEVICE_INTERFACE_LIST_FLAGS</c> constants are used to specify any optional flags supplied to the <c>CM_Get_Device_Interface_List</c> or <c>CM_Get_Device_Interface_List_Ex</c> functions.</para>
    /// </summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal enum CM_GET_DEVICE_INTERFACE_LIST_FLAGS : uint
    {
        /// <summary>
        /// <para>Specifies that only currently present device interfaces of the specified type should be retrieved.</para>
        /// </summary>
        CM_GET_DEVICE_INTERFACE_LIST_PRESENT = 0x00000000u,
        /// <summary>Specifies that all device interfaces for the specified type should be retrieved, including devices that are not present.</summary>
        CM_GET_DEVICE_INTERFACE_LIST_ALL_DEVICES = 0x00000001u,
        /// <summary>
        /// <para><c>CM_GET_DEVICE_INTERFACE_LIST_BITS</c> value is <c>(CM_GET_DEVICE_INTERFACE_LIST_PRESENT | CM_GET_DEVICE_INTERFACE_LIST_ALL_DEVICES)</c>.</para>
        /// </summary>
        CM_GET_DEVICE_INTERFACE_LIST_BITS = 0x00000001u,
    }
    /// <summary>
    /// <para>The <c>CONFIGRET</c> constants are returned by functions in the configuration management (CM) library used by Windows driver installation to configure devices, enumerate devices, and query and modify device properties.</para>
    /// </summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal enum CONFIGRET : uint
    {
        /// <summary>
        /// <para>The function completed successfully; no errors were detected.</para>
        /// </summary>
        CR_SUCCESS = 0x00000000u,
        CR_DEFAULT = 0x00000001u,
        /// <summary>
        /// <para>The function failed because it ran out of memory.</para>
        /// </summary>
        CR_OUT_OF_MEMORY = 0x00000002u,
        CR_INVALID_POINTER = 0x00000003u,
        CR_INVALID_FLAG = 0x00000004u,
        CR_INVALID_DEVNODE = 0x00000005u,
        CR_INVALID_DEVINST = 0x00000005u,
        CR_INVALID_RES_DES = 0x00000006u,
        CR_INVALID_LOG_CONF = 0x00000007u,
        CR_INVALID_ARBITRATOR = 0x00000008u,
        CR_INVALID_NODELIST = 0x00000009u,
        CR_DEVNODE_HAS_REQS = 0x0000000Au,
        CR_DEVINST_HAS_REQS = 0x0000000Au,
        CR_INVALID_RESOURCEID = 0x0000000Bu,
        CR_DLVXD_NOT_FOUND = 0x0000000Cu,
        CR_NO_SUCH_DEVNODE = 0x0000000Du,
        CR_NO_SUCH_DEVINST = 0x0000000Du,
        CR_NO_MORE_LOG_CONF = 0x0000000Eu,
        CR_NO_MORE_RES_DES = 0x0000000Fu,
        CR_ALREADY_SUCH_DEVNODE = 0x00000010u,
        CR_ALREADY_SUCH_DEVINST = 0x00000010u,
        CR_INVALID_RANGE_LIST = 0x00000011u,
        CR_INVALID_RANGE = 0x00000012u,
        CR_FAILURE = 0x00000013u,
        CR_NO_SUCH_LOGICAL_DEV = 0x00000014u,
        CR_CREATE_BLOCKED = 0x00000015u,
        CR_NOT_SYSTEM_VM = 0x00000016u,
        CR_REMOVE_VETOED = 0x00000017u,
        CR_APM_VETOED = 0x00000018u,
        CR_INVALID_LOAD_TYPE = 0x00000019u,
        CR_BUFFER_SMALL = 0x0000001Au,
        CR_NO_ARBITRATOR = 0x0000001Bu,
        CR_NO_REGISTRY_HANDLE = 0x0000001Cu,
        CR_REGISTRY_ERROR = 0x0000001Du,
        CR_INVALID_DEVICE_ID = 0x0000001Eu,
        CR_INVALID_DATA = 0x0000001Fu,
        CR_INVALID_API = 0x00000020u,
        CR_DEVLOADER_NOT_READY = 0x00000021u,
        CR_NEED_RESTART = 0x00000022u,
        CR_NO_MORE_HW_PROFILES = 0x00000023u,
        CR_DEVICE_NOT_THERE = 0x00000024u,
        CR_NO_SUCH_VALUE = 0x00000025u,
        CR_WRONG_TYPE = 0x00000026u,
        CR_INVALID_PRIORITY = 0x00000027u,
        CR_NOT_DISABLEABLE = 0x00000028u,
        CR_FREE_RESOURCES = 0x00000029u,
        CR_QUERY_VETOED = 0x0000002Au,
        CR_CANT_SHARE_IRQ = 0x0000002Bu,
        CR_NO_DEPENDENT = 0x0000002Cu,
        CR_SAME_RESOURCES = 0x0000002Du,
        CR_NO_SUCH_REGISTRY_KEY = 0x0000002Eu,
        CR_INVALID_MACHINENAME = 0x0000002Fu,
        CR_REMOTE_COMM_FAILURE = 0x00000030u,
        CR_MACHINE_UNAVAILABLE = 0x00000031u,
        CR_NO_CM_SERVICES = 0x00000032u,
        CR_ACCESS_DENIED = 0x00000033u,
        CR_CALL_NOT_IMPLEMENTED = 0x00000034u,
        CR_INVALID_PROPERTY = 0x00000035u,
        CR_DEVICE_INTERFACE_ACTIVE = 0x00000036u,
        CR_NO_SUCH_DEVICE_INTERFACE = 0x00000037u,
        CR_INVALID_REFERENCE_STRING = 0x00000038u,
        CR_INVALID_CONFLICT_LIST = 0x00000039u,
        CR_INVALID_INDEX = 0x0000003Au,
        CR_INVALID_STRUCTURE_SIZE = 0x0000003Bu,
        NUM_CR_RESULTS = 0x0000003Cu,
    }
    /// <summary>
    /// <para>The <c>SETUP_DI_GET_CLASS_DEVS_FLAGS</c> constants indicate options supplied with a <c>SetupDiGetClassDevs</c> call.</para>
    /// </summary>
    [Flags]
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal enum SETUP_DI_GET_CLASS_DEVS_FLAGS : uint
    {
        /// <summary>
        /// <para>Return only the device that is associated with the system default device interface, if one is set, for the specified device interface classes.</para>
        /// </summary>
        DIGCF_DEFAULT = 0x00000001u,
        /// <summary>
        /// <para>Return only devices that are currently present in a system.</para>
        /// </summary>
        DIGCF_PRESENT = 0x00000002u,
        /// <summary>
        /// <para>Return a list of installed devices for all device setup classes or all device interface classes.</para>
        /// </summary>
        DIGCF_ALLCLASSES = 0x00000004u,
        /// <summary>
        /// <para>Return only devices that are a part of the current hardware profile.</para>
        /// </summary>
        DIGCF_PROFILE = 0x00000008u,
        /// <summary>Return devices that support device interfaces for the specified device interface classes. <c>This flag must be set in the <i>Flags</i> parameter if the <i>Enumerator</i> parameter specifies a device instance ID.</c></summary>
        DIGCF_DEVICEINTERFACE = 0x00000010u,
        DIGCF_INTERFACEDEVICE = 0x00000010u,
    }
    /// <summary>
    /// <para>The <c>SP_DEVICE_INTERFACE_DATA</c> structure defines a device interface in a device information set.</para>
    /// <para>To retrieve detailed information about an enumerated device interface, call <c>SetupDiGetDeviceInterfaceDetail</c>.</para>
    /// </summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct SP_DEVICE_INTERFACE_DATA
    {
        /// <summary>
        /// <para>Size, in bytes, of the <c>SP_DEVICE_INTERFACE_DATA</c> structure.</para>
        /// </summary>
        internal uint cbSize;
        /// <summary>
        /// <para>GUID of the device interface class. For more information, see Overview of Device Interface Classes.</para>
        /// </summary>
        internal Guid InterfaceClassGuid;
        /// <summary>
        /// <para>Flags indicating the state of the device interface.</para>
        /// </summary>
        internal uint Flags;
        internal nuint Reserved;
    }

    /// <summary>
    /// <para>The <c>SP_DEVINFO_DATA</c> structure defines a device instance that is a member of a device information set.
    /// </para>
    /// </summary>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct SP_DEVINFO_DATA
    {
        /// <summary>
        /// <para>Specifies the size, in bytes, of this structure.</para>
        /// </summary>
        internal uint cbSize;
        /// <summary>
        /// <para>Specifies the <c>GUID</c> of the device's setup class. For more information about device setup classes, see Overview of device setup classes.</para>
        /// </summary>
        internal Guid ClassGuid;
        /// <summary>
        /// <para>Device instance handle. This value should not be passed directly in any device installation function.</para>
        /// </summary>
        internal uint DevInst;
        internal nuint Reserved;
    }
}
namespace Windows.Win32.Foundation
{
    /// <summary>Contains a value that is used as a local identifier for an object that is valid only on a single computer.</summary>
    /// <remarks>
    /// <para>If an application requires an identifier that can be used on any computer in a network (including the
    /// local computer), use a globally unique identifier (<c>GUID</c>) instead.</para>
    /// </remarks>
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct LUID
    {
        /// <summary>Specifies the low-order 32 bits of the <c>LUID</c>.</summary>
        internal uint LowPart;
        /// <summary>Specifies the high-order 32 bits of the <c>LUID</c>.</summary>
        internal int HighPart;
    }
}
namespace Windows.Wdk.Graphics.Direct3D
{
    /// <summary>
    /// <para>Undocumented.</para>
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal partial struct DXGK_NODEMETADATA
    {
        /// <summary>
        /// <para>Type of the engine on this GPU node.</para>
        /// </summary>
        internal DXGK_ENGINE_TYPE EngineType;
        /// <summary>
        /// <para>Type: <c>WCHAR[32]</c></para>
        /// <para>User friendly name for this HW node.</para>
        /// </summary>
        internal __char_32 FriendlyName;
        /// <summary>
        /// <para>Bitfield for various types of information.</para>
        /// </summary>
        internal DXGK_NODEMETADATA_FLAGS Flags;
        /// <summary>
        /// <para>Type: <c>BOOLEAN</c></para>
        /// <para>Indicates whether this engine node has a GPU MMU.</para>
        /// </summary>
        internal global::Windows.Win32.Foundation.BOOLEAN GpuMmuSupported;
        /// <summary>
        /// <para>Type: <c>BOOLEAN</c></para>
        /// <para>Indicates whether this engine node has an IOMMU.</para>
        /// </summary>
        internal global::Windows.Win32.Foundation.BOOLEAN IoMmuSupported;
    }
}
