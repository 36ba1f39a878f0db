/*
 * Describes the NVMe health information log as a struct whose fields are laid out one after
 * another in the order they are declared, so that native memory can be read straight into it. The
 * first byte, the critical warning, is a union: it can be read or written whole as a raw byte, or
 * one flag at a time through bit properties. The struct itself performs no I/O, and reordering or
 * resizing any field would shift every field declared after it.
 */
namespace Windows.Win32.Storage.Nvme;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
internal unsafe struct NVME_HEALTH_INFO_LOG
{
    /// <summary>
    /// Occupies the first byte of the record, with the raw value and the flag view sharing that
    /// storage.
    /// </summary>
    internal _CriticalWarning_e__Union CriticalWarning;

    internal __byte_2 Temperature;

    internal byte AvailableSpare;

    internal byte AvailableSpareThreshold;

    internal byte PercentageUsed;

    /// <summary>
    /// Keeps the following fields at their expected offsets, so it must stay in place even though
    /// nothing reads it.
    /// </summary>
    internal __byte_26 Reserved0;

    internal __byte_16 DataUnitRead;

    internal __byte_16 DataUnitWritten;

    internal __byte_16 HostReadCommands;

    internal __byte_16 HostWrittenCommands;

    internal __byte_16 ControllerBusyTime;

    internal __byte_16 PowerCycle;

    internal __byte_16 PowerOnHours;

    internal __byte_16 UnsafeShutdowns;

    internal __byte_16 MediaErrors;

    internal __byte_16 ErrorInfoLogEntryCount;

    /// <summary>
    /// Plain 32-bit counters, unlike the multi-byte block fields above them, so callers can read
    /// them directly.
    /// </summary>
    internal uint WarningCompositeTemperatureTime;

    internal uint CriticalCompositeTemperatureTime;

    internal ushort TemperatureSensor1;

    internal ushort TemperatureSensor2;

    internal ushort TemperatureSensor3;

    internal ushort TemperatureSensor4;

    internal ushort TemperatureSensor5;

    internal ushort TemperatureSensor6;

    internal ushort TemperatureSensor7;

    internal ushort TemperatureSensor8;

    /// <summary>
    /// Pads the record after the eight sensor values and must keep its declared size for the layout
    /// to hold.
    /// </summary>
    internal __byte_296 Reserved1;

    /// <summary>
    /// Explicit layout puts both members at offset 0, so writing AsUchar replaces every flag at
    /// once.
    /// </summary>
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal unsafe struct _CriticalWarning_e__Union
    {
        [global::System.Runtime.InteropServices.FieldOffset(0)]
        internal _Anonymous_e__Struct Anonymous;

        /// <summary>
        /// Setting this to 0 clears every warning flag and the Reserved bits in a single write.
        /// </summary>
        [global::System.Runtime.InteropServices.FieldOffset(0)]
        internal byte AsUchar;

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal unsafe struct _Anonymous_e__Struct
        {
            /// <summary>
            /// Backing byte for all flag properties. For example, 0x0A has bits 1 and 3 set, so
            /// TemperatureThreshold and ReadOnly read true and the others read false.
            /// </summary>
            internal byte _bitfield;

            internal bool AvailableSpaceLow
            {
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                readonly get => (_bitfield & (1 << 0)) != 0;
                // Each setter ORs in or masks out only its own bit and leaves the rest untouched,
                // so setting this flag on 0x0A gives 0x0B.
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                set => _bitfield = (byte)(value ? (_bitfield | (1 << 0)) : (_bitfield & ~(1 << 0)));
            }

            internal bool TemperatureThreshold
            {
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                readonly get => (_bitfield & (1 << 1)) != 0;
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                set => _bitfield = (byte)(value ? (_bitfield | (1 << 1)) : (_bitfield & ~(1 << 1)));
            }

            internal bool ReliabilityDegraded
            {
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                readonly get => (_bitfield & (1 << 2)) != 0;
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                set => _bitfield = (byte)(value ? (_bitfield | (1 << 2)) : (_bitfield & ~(1 << 2)));
            }

            internal bool ReadOnly
            {
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                readonly get => (_bitfield & (1 << 3)) != 0;
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                set => _bitfield = (byte)(value ? (_bitfield | (1 << 3)) : (_bitfield & ~(1 << 3)));
            }

            internal bool VolatileMemoryBackupDeviceFailed
            {
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                readonly get => (_bitfield & (1 << 4)) != 0;
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                set => _bitfield = (byte)(value ? (_bitfield | (1 << 4)) : (_bitfield & ~(1 << 4)));
            }

            /// <summary>
            /// Covers bits 5 to 7 as a single three-bit value ranging from 0 to 7.
            /// </summary>
            internal byte Reserved
            {
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                readonly get => (byte)((_bitfield >> 5) & 7);
                // The value is masked with 7 before shifting, so 9 is stored as 1. With _bitfield
                // at 0xFF, setting 0 yields 0x1F while the flag bits are kept.
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
                set => _bitfield = (byte)((_bitfield & ~(7 << 5)) | ((value & 7) << 5));
            }
        }
    }
}
