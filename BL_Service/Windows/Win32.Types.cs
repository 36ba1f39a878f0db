/*
 * Declares the native types that graphics statistics and NVMe identify data are read into, plus
 * the FreeLibrary import and the BOOL, BOOLEAN and HMODULE wrappers that turn native results into
 * managed values. Each struct is a sequential value type whose field order, sizes and padding must
 * match the native layout, so inserting, removing or retyping a field shifts every offset after
 * it. Bitfields stay packed in one integer and are read by shifting and masking at the bit
 * positions their comments give.
 */
#pragma warning disable
#nullable enable
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The declarations that the interop files beside this one use, laid out as the Windows SDK headers
// define them (d3dkmthk.h, nvme.h and the Win32 foundation types), newest interface version.
// Fixed-size arrays are inline arrays of the element type.

namespace Windows.Win32
{
    internal static partial class PInvoke
    {
        /// <summary>
        /// SetLastError makes the Win32 error of a failed call available through
        /// Marshal.GetLastWin32Error; the BOOL result is false on failure.
        /// </summary>
        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern Foundation.BOOL FreeLibrary(Foundation.HMODULE hLibModule);
    }
}

namespace Windows.Win32.Foundation
{
    /// <summary>A one-byte boolean (BOOLEAN).</summary>
    internal readonly partial struct BOOLEAN
    {
        internal readonly byte Value;

        internal BOOLEAN(byte value) => Value = value;

        /// <summary>
        /// Any nonzero byte reads as true, not only 1; converting from bool writes 1 or 0.
        /// </summary>
        public static implicit operator bool(BOOLEAN value) => value.Value != 0;

        public static implicit operator BOOLEAN(bool value) => new(value ? (byte)1 : (byte)0);
    }

    /// <summary>A four-byte boolean (BOOL).</summary>
    internal readonly partial struct BOOL
    {
        /// <summary>
        /// Kept as int so the wrapper is four bytes wide, the width FreeLibrary returns.
        /// </summary>
        internal readonly int Value;

        internal BOOL(int value) => Value = value;

        /// <summary>
        /// As with BOOLEAN, any nonzero value, such as -1, reads as true.
        /// </summary>
        public static implicit operator bool(BOOL value) => value.Value != 0;

        public static implicit operator BOOL(bool value) => new(value ? 1 : 0);
    }

    /// <summary>A module handle (HMODULE).</summary>
    internal readonly partial struct HMODULE
    {
        internal readonly IntPtr Value;

        internal HMODULE(IntPtr value) => Value = value;

        /// <summary>
        /// Building a handle from an IntPtr is explicit, so a plain pointer is not taken for a
        /// module handle by accident; reading it back as IntPtr is implicit.
        /// </summary>
        public static explicit operator HMODULE(IntPtr value) => new(value);

        public static implicit operator IntPtr(HMODULE value) => value.Value;
    }
}

namespace Windows.Win32.Storage.Nvme
{
    /// <summary>
    /// Each __byte_N struct is N bytes in a row with byte alignment; __byte_9 fills the last 9
    /// bytes of a power state descriptor.
    /// </summary>
    [InlineArray(2)] internal struct __byte_2 { private byte _0; }
    [InlineArray(3)] internal struct __byte_3 { private byte _0; }
    [InlineArray(8)] internal struct __byte_8 { private byte _0; }
    [InlineArray(9)] internal struct __byte_9 { private byte _0; }
    [InlineArray(16)] internal struct __byte_16 { private byte _0; }
    [InlineArray(20)] internal struct __byte_20 { private byte _0; }
    [InlineArray(26)] internal struct __byte_26 { private byte _0; }
    [InlineArray(40)] internal struct __byte_40 { private byte _0; }
    [InlineArray(106)] internal struct __byte_106 { private byte _0; }
    [InlineArray(156)] internal struct __byte_156 { private byte _0; }
    [InlineArray(224)] internal struct __byte_224 { private byte _0; }
    [InlineArray(256)] internal struct __byte_256 { private byte _0; }
    [InlineArray(296)] internal struct __byte_296 { private byte _0; }
    [InlineArray(768)] internal struct __byte_768 { private byte _0; }
    [InlineArray(1024)] internal struct __byte_1024 { private byte _0; }
    /// <summary>
    /// 32 descriptors of 32 bytes each make a 1024-byte block.
    /// </summary>
    [InlineArray(32)] internal struct __NVME_POWER_STATE_DESC_32 { private NVME_POWER_STATE_DESC _0; }

    /// <summary>One power state descriptor of the identify controller data (32 bytes).</summary>
    internal struct NVME_POWER_STATE_DESC
    {
        /// <summary>Maximum power, in centiwatts (or 0.0001 W units when MPS is set).</summary>
        internal ushort MP;
        /// <summary>
        /// MPS is _bitfield1 &amp; 1 and NOPS is (_bitfield1 &gt;&gt; 1) &amp; 1; an MP of 2500 is
        /// 25.00 W with MPS clear and 0.25 W with it set.
        /// </summary>
        internal byte Reserved0;
        /// <summary>MPS (bit 0), NOPS (bit 1).</summary>
        internal byte _bitfield1;
        /// <summary>
        /// Offsets total 32 bytes: MP, Reserved0 and _bitfield1 take 0-3, ENLAT 4, EXLAT 8, the
        /// four RR/RW bytes 12-15, IDLP 16, _bitfield6 and Reserved7 18-19, ACTP 20, _bitfield7 22
        /// and Reserved9 23-31.
        /// </summary>
        internal uint ENLAT;
        internal uint EXLAT;
        /// <summary>RRT (bits 0-4).</summary>
        internal byte _bitfield2;
        /// <summary>RRL (bits 0-4).</summary>
        internal byte _bitfield3;
        /// <summary>RWT (bits 0-4).</summary>
        internal byte _bitfield4;
        /// <summary>RWL (bits 0-4).</summary>
        internal byte _bitfield5;
        /// <summary>
        /// RRT, RRL, RWT and RWL keep only bits 0-4, so each is its byte &amp; 0x1F: 0xE3 gives 3.
        /// </summary>
        internal ushort IDLP;
        /// <summary>IPS (bits 6-7).</summary>
        internal byte _bitfield6;
        internal byte Reserved7;
        /// <summary>
        /// IPS is (_bitfield6 &gt;&gt; 6) &amp; 3; in _bitfield7, 0xC5 gives APW 5 (low three bits)
        /// and APS 3 (top two).
        /// </summary>
        internal ushort ACTP;
        /// <summary>APW (bits 0-2), APS (bits 6-7).</summary>
        internal byte _bitfield7;
        /// <summary>
        /// Pads the descriptor to 32 bytes, the stride the 32-element array relies on.
        /// </summary>
        internal __byte_9 Reserved9;
    }
}

namespace Windows.Wdk.Graphics.Direct3D
{
    /// <summary>
    /// 32 UTF-16 chars, 64 bytes; ToString passes the span through SliceAtNull before making a
    /// string.
    /// </summary>
    [InlineArray(32)]
    internal struct __char_32
    {
        private char _0;

        public override readonly string ToString() => global::Windows.Win32.InlineArrayIndexerExtensions.SliceAtNull((ReadOnlySpan<char>)this).ToString();
    }

    /// <summary>
    /// Each __T_N struct holds N elements of T back to back and converts to a span for indexing.
    /// </summary>
    [InlineArray(3)] internal struct __uint_3 { private uint _0; }
    [InlineArray(5)] internal struct __uint_5 { private uint _0; }
    [InlineArray(5)] internal struct __ulong_5 { private ulong _0; }
    [InlineArray(7)] internal struct __ulong_7 { private ulong _0; }
    [InlineArray(8)] internal struct __ulong_8 { private ulong _0; }
    [InlineArray(9)] internal struct __ulong_9 { private ulong _0; }
    /// <summary>
    /// Five 16-byte counters make 80 bytes; the 8 queue and 4 DMA packet entries take 64 bytes
    /// each.
    /// </summary>
    [InlineArray(5)] internal struct __D3DKMT_QUERYSTATISTICS_COUNTER_5 { private D3DKMT_QUERYSTATISTICS_COUNTER _0; }
    [InlineArray(8)] internal struct __D3DKMT_QUERYSTATISTICS_QUEUE_PACKET_TYPE_INFORMATION_8 { private D3DKMT_QUERYSTATISTICS_QUEUE_PACKET_TYPE_INFORMATION _0; }
    [InlineArray(4)] internal struct __D3DKMT_QUERYSTATISTICS_DMA_PACKET_TYPE_INFORMATION_4 { private D3DKMT_QUERYSTATISTICS_DMA_PACKET_TYPE_INFORMATION _0; }

    internal partial struct D3DKMT_QUERYSTATISTICS_COUNTER
    {
        /// <summary>
        /// Count is followed by 4 bytes of padding so Bytes starts on an 8-byte boundary; the
        /// struct is 16 bytes.
        /// </summary>
        internal uint Count;
        internal ulong Bytes;
    }

    /// <summary>
    /// Engine types run 0 to 8; DXGK_ENGINE_TYPE_MAX is 9, their count, usable as an exclusive
    /// bound.
    /// </summary>
    internal enum DXGK_ENGINE_TYPE
    {
        DXGK_ENGINE_TYPE_OTHER = 0,
        DXGK_ENGINE_TYPE_3D = 1,
        DXGK_ENGINE_TYPE_VIDEO_DECODE = 2,
        DXGK_ENGINE_TYPE_VIDEO_ENCODE = 3,
        DXGK_ENGINE_TYPE_VIDEO_PROCESSING = 4,
        DXGK_ENGINE_TYPE_SCENE_ASSEMBLY = 5,
        DXGK_ENGINE_TYPE_COPY = 6,
        DXGK_ENGINE_TYPE_OVERLAY = 7,
        DXGK_ENGINE_TYPE_CRYPTO = 8,
        DXGK_ENGINE_TYPE_MAX = 9,
    }

    /// <summary>The node's capability bits (ContextSchedulingSupported, RingBufferFenceRelease, ...).</summary>
    internal partial struct DXGK_NODEMETADATA_FLAGS
    {
        internal uint Value;
    }

    /// <summary>
    /// Hints run 0 to 20; D3DKMT_CLIENTHINT_MAX is 21, one past the last.
    /// </summary>
    internal enum D3DKMT_CLIENTHINT
    {
        D3DKMT_CLIENTHINT_UNKNOWN = 0,
        D3DKMT_CLIENTHINT_OPENGL = 1,
        D3DKMT_CLIENTHINT_CDD = 2,
        D3DKMT_CLIENTHINT_OPENCL = 3,
        D3DKMT_CLIENTHINT_VULKAN = 4,
        D3DKMT_CLIENTHINT_CUDA = 5,
        D3DKMT_CLIENTHINT_RESERVED = 6,
        D3DKMT_CLIENTHINT_DX7 = 7,
        D3DKMT_CLIENTHINT_DX8 = 8,
        D3DKMT_CLIENTHINT_DX9 = 9,
        D3DKMT_CLIENTHINT_DX10 = 10,
        D3DKMT_CLIENTHINT_DX11 = 11,
        D3DKMT_CLIENTHINT_DX12 = 12,
        D3DKMT_CLIENTHINT_9ON12 = 13,
        D3DKMT_CLIENTHINT_11ON12 = 14,
        D3DKMT_CLIENTHINT_MFT_ENCODE = 15,
        D3DKMT_CLIENTHINT_GLON12 = 16,
        D3DKMT_CLIENTHINT_CLON12 = 17,
        D3DKMT_CLIENTHINT_DML_TENSORFLOW = 18,
        D3DKMT_CLIENTHINT_ONEAPI_LEVEL0 = 19,
        D3DKMT_CLIENTHINT_DML_PYTORCH = 20,
        D3DKMT_CLIENTHINT_MAX = 21,
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_ADAPTER_INFORMATION
    {
        /// <summary>
        /// Five uints fill offsets 0-19, then 4 bytes of padding put ZeroLengthDmaBuffers at 24 so
        /// it and RestartedPeriod are 8-byte aligned.
        /// </summary>
        internal uint NbSegments;
        internal uint NodeCount;
        internal uint VidPnSourceCount;
        internal uint VSyncEnabled;
        internal uint TdrDetectedCount;
        internal long ZeroLengthDmaBuffers;
        internal ulong RestartedPeriod;
        internal D3DKMT_QUERYSTATSTICS_REFERENCE_DMA_BUFFER ReferenceDmaBuffer;
        internal D3DKMT_QUERYSTATSTICS_RENAMING Renaming;
        internal D3DKMT_QUERYSTATSTICS_PREPRATION Preparation;
        internal D3DKMT_QUERYSTATSTICS_PAGING_FAULT PagingFault;
        internal D3DKMT_QUERYSTATSTICS_PAGING_TRANSFER PagingTransfer;
        internal D3DKMT_QUERYSTATSTICS_SWIZZLING_RANGE SwizzlingRange;
        internal D3DKMT_QUERYSTATSTICS_LOCKS Locks;
        internal D3DKMT_QUERYSTATSTICS_ALLOCATIONS Allocations;
        internal D3DKMT_QUERYSTATSTICS_TERMINATIONS Terminations;
        /// <summary>NumberOfMemoryGroups (bits 0-1), SupportsDemotion (bit 2).</summary>
        internal ulong Flags;
        /// <summary>
        /// Flags reads as NumberOfMemoryGroups = Flags &amp; 3 and SupportsDemotion = (Flags
        /// &gt;&gt; 2) &amp; 1.
        /// </summary>
        internal __ulong_7 Reserved;
    }

    internal partial struct D3DKMT_ADAPTER_PERFDATA
    {
        /// <summary>
        /// Index at 0, padding to 8, five ulongs at 8-47, FanRPM 48, Power 52, Temperature 56,
        /// PowerStateOverride 60, then tail padding to 64 bytes.
        /// </summary>
        internal uint PhysicalAdapterIndex;
        internal ulong MemoryFrequency;
        internal ulong MaxMemoryFrequency;
        internal ulong MaxMemoryFrequencyOC;
        internal ulong MemoryBandwidth;
        internal ulong PCIEBandwidth;
        internal uint FanRPM;
        internal uint Power;
        internal uint Temperature;
        internal byte PowerStateOverride;
    }

    internal partial struct D3DKMT_ADAPTER_PERFDATACAPS
    {
        /// <summary>
        /// Index at 0, padding, ulongs at 8 and 16, three uints at 24-35, tail padding to 40 bytes.
        /// </summary>
        internal uint PhysicalAdapterIndex;
        internal ulong MaxMemoryBandwidth;
        internal ulong MaxPCIEBandwidth;
        internal uint MaxFanRPM;
        internal uint TemperatureMax;
        internal uint TemperatureWarning;
    }

    internal partial struct D3DKMT_GPUVERSION
    {
        /// <summary>
        /// A uint then two 64-byte char arrays: 132 bytes, with nothing needing 8-byte alignment.
        /// </summary>
        internal uint PhysicalAdapterIndex;
        internal __char_32 BiosVersion;
        internal __char_32 GpuArchitecture;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_PHYSICAL_ADAPTER_INFORMATION
    {
        /// <summary>
        /// Perf data at 0, caps at 64, GPU version at 104, padded to 240 bytes in all.
        /// </summary>
        internal D3DKMT_ADAPTER_PERFDATA AdapterPerfData;
        internal D3DKMT_ADAPTER_PERFDATACAPS AdapterPerfDataCaps;
        internal D3DKMT_GPUVERSION GpuVersion;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_MEMORY
    {
        internal ulong TotalBytesEvicted;
        internal uint AllocsCommitted;
        internal uint AllocsResident;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_SEGMENT_INFORMATION
    {
        internal ulong CommitLimit;
        internal ulong BytesCommitted;
        internal ulong BytesResident;
        internal D3DKMT_QUERYSTATISTICS_MEMORY Memory;
        internal uint Aperture;
        internal __ulong_5 TotalBytesEvictedByPriority;
        internal ulong SystemMemoryEndAddress;
        /// <summary>PreservedDuringStandby (bit 0), PreservedDuringHibernate (bit 1), PartiallyPreservedDuringHibernate (bit 2).</summary>
        internal ulong PowerFlags;
        /// <summary>SystemMemory (bit 0), PopulatedByReservedDDRByFirmware (bit 1), SegmentType (bits 2-5), SegmentGroup (bits 6-7), FullyCPUVisible (bit 8).</summary>
        internal ulong SegmentProperties;
        /// <summary>
        /// SegmentProperties 0x146 reads as SystemMemory 0, PopulatedByReservedDDRByFirmware 1,
        /// SegmentType (v &gt;&gt; 2) &amp; 0xF = 1, SegmentGroup (v &gt;&gt; 6) &amp; 3 = 1,
        /// FullyCPUVisible (v &gt;&gt; 8) &amp; 1 = 1.
        /// </summary>
        internal __ulong_5 Reserved;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_QUEUE_PACKET_TYPE_INFORMATION
    {
        internal uint PacketSubmited;
        internal uint PacketCompleted;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_DMA_PACKET_TYPE_INFORMATION
    {
        internal uint PacketSubmited;
        internal uint PacketCompleted;
        internal uint PacketPreempted;
        internal uint PacketFaulted;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_PACKET_INFORMATION
    {
        /// <summary>
        /// Eight queue entries then four DMA entries, 64 bytes each, 128 bytes in all.
        /// </summary>
        internal __D3DKMT_QUERYSTATISTICS_QUEUE_PACKET_TYPE_INFORMATION_8 QueuePacket;
        internal __D3DKMT_QUERYSTATISTICS_DMA_PACKET_TYPE_INFORMATION_4 DmaPacket;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_PREEMPTION_INFORMATION
    {
        internal __uint_5 PreemptionCounter;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_NODE_INFORMATION
    {
        /// <summary>
        /// RunningTime 0, ContextSwitch 8, the 20-byte preemption counters 12-31, packet statistics
        /// 32-159 and Reserved 160-223: 224 bytes.
        /// </summary>
        internal long RunningTime;
        internal uint ContextSwitch;
        internal D3DKMT_QUERYSTATISTICS_PREEMPTION_INFORMATION PreemptionStatistics;
        internal D3DKMT_QUERYSTATISTICS_PACKET_INFORMATION PacketStatistics;
        internal __ulong_8 Reserved;
    }

    internal partial struct D3DKMT_NODE_PERFDATA
    {
        /// <summary>
        /// Two uints at 0-7, three ulongs at 8-31, three uints at 32-43, padding to 48 for
        /// MaxTransitionLatency, 56 bytes in all.
        /// </summary>
        internal uint NodeOrdinal;
        internal uint PhysicalAdapterIndex;
        internal ulong Frequency;
        internal ulong MaxFrequency;
        internal ulong MaxFrequencyOC;
        internal uint Voltage;
        internal uint VoltageMax;
        internal uint VoltageMaxOC;
        internal ulong MaxTransitionLatency;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_NODE_INFORMATION
    {
        /// <summary>
        /// Global and system information (224 bytes each) come first, node perf data at 448,
        /// Reserved at 504, tail padding from 516 to 520.
        /// </summary>
        internal D3DKMT_QUERYSTATISTICS_PROCESS_NODE_INFORMATION GlobalInformation;
        internal D3DKMT_QUERYSTATISTICS_PROCESS_NODE_INFORMATION SystemInformation;
        internal D3DKMT_NODE_PERFDATA NodePerfData;
        internal __uint_3 Reserved;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_VIDPNSOURCE_INFORMATION
    {
        /// <summary>
        /// Three uint counters, then 4 bytes of padding so Reserved starts at 16.
        /// </summary>
        internal uint Frame;
        internal uint CancelledFrame;
        internal uint QueuedPresent;
        internal __ulong_8 Reserved;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_INFORMATION
    {
        internal uint NodeCount;
        internal uint VidPnSourceCount;
        internal D3DKMT_QUERYSTATISTICS_SYSTEM_MEMORY SystemMemory;
        internal __ulong_7 Reserved;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_DMA_BUFFER
    {
        /// <summary>
        /// A 16-byte counter, then two uint byte counts: 24 bytes.
        /// </summary>
        internal D3DKMT_QUERYSTATISTICS_COUNTER Size;
        internal uint AllocationListBytes;
        internal uint PatchLocationListBytes;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_COMMITMENT_DATA
    {
        internal ulong TotalBytesEvictedFromProcess;
        internal __ulong_5 BytesBySegmentPreference;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_POLICY
    {
        /// <summary>
        /// Two five-element ulong arrays (40 bytes each), then three ulongs: 104 bytes.
        /// </summary>
        internal __ulong_5 PreferApertureForRead;
        internal __ulong_5 PreferAperture;
        internal ulong MemResetOnPaging;
        internal ulong RemovePagesFromWorkingSetOnPaging;
        internal ulong MigrationEnabled;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_INTERFERENCE_COUNTERS
    {
        internal __ulong_9 InterferenceCount;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_ADAPTER_INFORMATION
    {
        /// <summary>
        /// Offsets: four uints 0-15, DmaBuffer 16, CommitmentData 40, _Policy 88, interference
        /// counters 192, Reserved 264, ClientHint 336 and Reserve 340, for 344 bytes.
        /// </summary>
        internal uint NbSegments;
        internal uint NodeCount;
        internal uint VidPnSourceCount;
        internal uint VirtualMemoryUsage;
        internal D3DKMT_QUERYSTATISTICS_DMA_BUFFER DmaBuffer;
        internal D3DKMT_QUERYSTATISTICS_COMMITMENT_DATA CommitmentData;
        internal D3DKMT_QUERYSTATISTICS_POLICY _Policy;
        internal D3DKMT_QUERYSTATISTICS_PROCESS_INTERFERENCE_COUNTERS ProcessInterferenceCounters;
        internal __ulong_9 Reserved;
        /// <summary>
        /// An int-sized enum; a raw value outside 0-21 still loads as that number.
        /// </summary>
        internal D3DKMT_CLIENTHINT ClientHint;
        internal uint Reserve;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_POLICY
    {
        /// <summary>UseMRU (bit 0).</summary>
        internal ulong Value;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_INFORMATION
    {
        /// <summary>
        /// Three ulongs at 0-23, the uint count at 24 and Padding at 28, so VideoMemory starts on
        /// an 8-byte boundary at 32.
        /// </summary>
        internal ulong BytesCommitted;
        internal ulong MaximumWorkingSet;
        internal ulong MinimumWorkingSet;
        internal uint NbReferencedAllocationEvictedInPeriod;
        internal uint Padding;
        internal D3DKMT_QUERYSTATISTICS_VIDEO_MEMORY VideoMemory;
        /// <summary>
        /// UseMRU is _Policy.Value &amp; 1.
        /// </summary>
        internal D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_POLICY _Policy;
        internal __ulong_8 Reserved;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_GROUP_INFORMATION
    {
        /// <summary>
        /// Budget, Requested and Usage at 0-23, then the five Demoted entries: 64 bytes.
        /// </summary>
        internal ulong Budget;
        internal ulong Requested;
        internal ulong Usage;
        internal __ulong_5 Demoted;
    }

    internal partial struct D3DKMT_QUERYSTATISTICS_MEMORY_USAGE
    {
        internal ulong AllocatedBytes;
        internal ulong FreeBytes;
        internal ulong ZeroBytes;
        internal ulong ModifiedBytes;
        internal ulong StandbyBytes;
    }
}
