/*
 * Mirrors the NVMe Identify Controller data block, so that a buffer filled by the storage stack
 * can be read as named fields instead of raw offsets. The outer struct lists scalar fields, fixed
 * byte arrays and small nested structs in the order and widths of the NVMe layout. Each nested
 * struct wraps one integer whose bits hold several flags or short counts. Its accessors read by
 * shifting and masking that integer, and write by clearing only their own bits and OR-ing in the
 * masked value. Nothing here computes or checks a value, so each field means only what the copied
 * bytes say.
 */
namespace Windows.Win32.Storage.Nvme
{
    /// <summary>
    /// Field order and widths must stay exactly as written, because the struct relies on default
    /// sequential layout. If each __byte_N field takes N bytes, every ushort and uint already falls
    /// on its natural boundary, so no padding is added and the fields total 4096 bytes. Reordering,
    /// removing or resizing a field shifts every later offset. For example, MDTS must sit at byte
    /// 77, after the 2+2+20+40+8+1+3+1 = 77 bytes from VID through CMIC.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
    internal unsafe struct NVME_IDENTIFY_CONTROLLER_DATA
    {
        /// <summary>
        /// PCI vendor ID; SSVID on the next line is the PCI subsystem vendor ID.
        /// </summary>
        internal ushort VID;
        internal ushort SSVID;
        /// <summary>
        /// Serial number, model number (MN) and firmware revision (FR) are ASCII text padded with
        /// spaces and not null-terminated, so trim trailing spaces rather than scanning for a zero
        /// byte.
        /// </summary>
        internal __byte_20 SN;
        internal __byte_40 MN;
        internal __byte_8 FR;
        /// <summary>
        /// Recommended arbitration burst as a power of two: 3 means 2^3 = 8 commands.
        /// </summary>
        internal byte RAB;
        /// <summary>
        /// IEEE OUI identifier, stored least significant byte first.
        /// </summary>
        internal __byte_3 IEEE;
        internal _CMIC_e__Struct CMIC;
        /// <summary>
        /// Maximum data transfer size as a power of two in units of the controller's minimum memory
        /// page size, where 0 means no limit. For example, 5 with 4 KiB pages gives 2^5 × 4 KiB =
        /// 128 KiB per command.
        /// </summary>
        internal byte MDTS;
        internal ushort CNTLID;
        /// <summary>
        /// Version packed as major in bits 31–16, minor in bits 15–8 and tertiary in bits 7–0, so
        /// 0x00010400 reads as 1.4.0.
        /// </summary>
        internal uint VER;
        /// <summary>
        /// RTD3 resume latency here and entry latency next, both in microseconds; 0 means not
        /// reported.
        /// </summary>
        internal uint RTD3R;
        internal uint RTD3E;
        internal _OAES_e__Struct OAES;
        internal _CTRATT_e__Struct CTRATT;
        internal _RRLS_e__Struct RRLS;
        /// <summary>
        /// Reserved byte runs carry no data, but their lengths are part of the layout. Shortening
        /// one moves CNTRLTYPE and everything after it.
        /// </summary>
        internal __byte_9 Reserved0;
        internal byte CNTRLTYPE;
        /// <summary>
        /// 128-bit FRU globally unique identifier, kept as raw bytes.
        /// </summary>
        internal __byte_16 FGUID;
        /// <summary>
        /// Command retry delay times 1 to 3, each in units of 100 ms: a value of 5 means 500 ms.
        /// </summary>
        internal ushort CRDT1;
        internal ushort CRDT2;
        internal ushort CRDT3;
        /// <summary>
        /// Pads the layout to byte 240; the 16 management bytes that follow end at byte 256, where
        /// OACS starts the admin command set attributes.
        /// </summary>
        internal __byte_106 Reserved0_1;
        internal __byte_16 ReservedForManagement;
        internal _OACS_e__Struct OACS;
        /// <summary>
        /// ACL and AERL are zero-based counts: an ACL of 3 allows 4 concurrent Abort commands.
        /// </summary>
        internal byte ACL;
        internal byte AERL;
        internal _FRMW_e__Struct FRMW;
        internal _LPA_e__Struct LPA;
        /// <summary>
        /// Zero-based count of error log page entries, so 63 means 64 entries.
        /// </summary>
        internal byte ELPE;
        /// <summary>
        /// Zero-based count of power states. Only PDS entries 0 through NPSS hold meaningful
        /// descriptors: NPSS = 4 means 5 states.
        /// </summary>
        internal byte NPSS;
        internal _AVSCC_e__Struct AVSCC;
        internal _APSTA_e__Struct APSTA;
        /// <summary>
        /// Warning (WCTEMP) and critical (CCTEMP) composite temperature thresholds in kelvin.
        /// Subtract 273 for rough Celsius, so 343 is about 70 °C; 0 means not reported.
        /// </summary>
        internal ushort WCTEMP;
        internal ushort CCTEMP;
        /// <summary>
        /// Maximum time for firmware activation in units of 100 ms.
        /// </summary>
        internal ushort MTFA;
        /// <summary>
        /// Preferred (HMPRE) and minimum (HMMIN) host memory buffer sizes in 4 KiB units, so 1024
        /// means 4 MiB.
        /// </summary>
        internal uint HMPRE;
        internal uint HMMIN;
        /// <summary>
        /// Total and unallocated NVM capacity as 128-bit little-endian byte counts. The low 8 bytes
        /// hold the value whenever it fits in 64 bits.
        /// </summary>
        internal __byte_16 TNVMCAP;
        internal __byte_16 UNVMCAP;
        internal _RPMBS_e__Struct RPMBS;
        /// <summary>
        /// Extended device self-test time in minutes; DSTO and FWUG follow as single bytes.
        /// </summary>
        internal ushort EDSTT;
        internal byte DSTO;
        /// <summary>
        /// Firmware update granularity in 4 KiB units; 0xFF means no restriction and 0 means no
        /// information.
        /// </summary>
        internal byte FWUG;
        /// <summary>
        /// Keep-alive timer granularity in units of 100 ms; 0 means keep-alive is not supported.
        /// </summary>
        internal ushort KAS;
        internal _HCTMA_e__Struct HCTMA;
        /// <summary>
        /// Minimum and maximum thermal management temperatures in kelvin.
        /// </summary>
        internal ushort MNTMT;
        internal ushort MXTMT;
        internal _SANICAP_e__Struct SANICAP;
        /// <summary>
        /// Host memory buffer minimum descriptor entry size in 4 KiB units; HMMAXD is the maximum
        /// descriptor count.
        /// </summary>
        internal uint HMMINDS;
        internal ushort HMMAXD;
        internal ushort NSETIDMAX;
        internal ushort ENDGIDMAX;
        /// <summary>
        /// ANA transition time in seconds.
        /// </summary>
        internal byte ANATT;
        internal _ANACAP_e__Struct ANACAP;
        internal uint ANAGRPMAX;
        internal uint NANAGRPID;
        /// <summary>
        /// Persistent event log size in 64 KiB units.
        /// </summary>
        internal uint PELS;
        /// <summary>
        /// Pads the layout to byte 512, where SQES starts the NVM command set attributes.
        /// </summary>
        internal __byte_156 Reserved1;
        internal _SQES_e__Struct SQES;
        internal _CQES_e__Struct CQES;
        /// <summary>
        /// Maximum outstanding commands; NN on the next line is the number of namespaces the
        /// controller supports.
        /// </summary>
        internal ushort MAXCMD;
        internal uint NN;
        internal _ONCS_e__Struct ONCS;
        internal _FUSES_e__Struct FUSES;
        internal _FNA_e__Struct FNA;
        internal _VWC_e__Struct VWC;
        /// <summary>
        /// Atomic write unit sizes in logical blocks, zero-based: 7 means 8 blocks. ACWU below
        /// follows the same rule.
        /// </summary>
        internal ushort AWUN;
        internal ushort AWUPF;
        internal _NVSCC_e__Struct NVSCC;
        internal _NWPC_e__Struct NWPC;
        internal ushort ACWU;
        internal __byte_2 Reserved4;
        internal _SGLS_e__Struct SGLS;
        internal uint MNAN;
        internal __byte_224 Reserved6;
        /// <summary>
        /// NVM subsystem qualified name, stored as UTF-8 text ended by a null byte within the 256
        /// bytes.
        /// </summary>
        internal __byte_256 SUBNQN;
        /// <summary>
        /// These two reserved runs carry the offset from 1024 to 2048, where the power state
        /// descriptors begin.
        /// </summary>
        internal __byte_768 Reserved7;
        internal __byte_256 Reserved8;
        /// <summary>
        /// Thirty-two power state descriptors indexed by power state number, of which only the
        /// first NPSS + 1 are meaningful.
        /// </summary>
        internal __NVME_POWER_STATE_DESC_32 PDS;
        /// <summary>
        /// Vendor-specific bytes whose meaning the drive vendor defines; they end the block at byte
        /// 4096.
        /// </summary>
        internal __byte_1024 VS;

        /// <summary>
        /// Each nested struct has the width of the integer it wraps, so embedding it keeps the
        /// outer offsets, and its properties only view slices of _bitfield. Because these are value
        /// types, assign through the field path, as in data.CMIC.SRIOV = true. Setting a property
        /// on a copied struct changes only the copy. CMIC uses bits 0–3 for flags and bits 4–7 as
        /// Reserved.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _CMIC_e__Struct
        {
            /// <summary>
            /// Raw byte holding all the flags. Writing it directly bypasses the per-field masks.
            /// </summary>
            internal byte _bitfield;

            /// <summary>
            /// The getter tests one bit. The setter ORs the bit in or ANDs with its complement, and
            /// casting the int result back to byte drops the high bits that ~ sets.
            /// </summary>
            internal bool MultiPCIePorts { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal bool MultiControllers { readonly get => (this._bitfield & 0x2) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x2) : (this._bitfield & ~0x2)); }

            internal bool SRIOV { readonly get => (this._bitfield & 0x4) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x4) : (this._bitfield & ~0x4)); }

            internal bool ANAR { readonly get => (this._bitfield & 0x8) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x8) : (this._bitfield & ~0x8)); }

            /// <summary>
            /// Shifts the high nibble down on read. On write, 0x1F is masked to 0xF and shifted to
            /// 0xF0, while bits 0–3 are kept by the ~0xF0 clear.
            /// </summary>
            internal global::System.Byte Reserved { readonly get => (byte)((this._bitfield >> 4) & 0xF); set => this._bitfield = (byte)((this._bitfield & ~0xF0) | ((value & 0xF) << 4)); }
        }

        /// <summary>
        /// Uses all 32 bits: bits 0–7 are Reserved0, bits 8–14 are event flags, bits 15–26 are
        /// Reserved2, bit 27 is ZoneInformation and bits 28–31 are Reserved3.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _OAES_e__Struct
        {
            internal uint _bitfield;

            internal byte Reserved0 { readonly get => (byte)(_bitfield & 0xFF); set => _bitfield = (_bitfield & ~0xFFu) | (value & 0xFFu); }

            internal bool NamespaceAttributeChanged { readonly get => (this._bitfield & 0x100) != 0; set => this._bitfield = (value ? (this._bitfield | 0x100) : (this._bitfield & ~0x100u)); }

            internal bool FirmwareActivation { readonly get => (this._bitfield & 0x200) != 0; set => this._bitfield = (value ? (this._bitfield | 0x200) : (this._bitfield & ~0x200u)); }

            internal bool Reserved1 { readonly get => (this._bitfield & 0x400) != 0; set => this._bitfield = (value ? (this._bitfield | 0x400) : (this._bitfield & ~0x400u)); }

            internal bool AsymmetricAccessChanged { readonly get => (this._bitfield & 0x800) != 0; set => this._bitfield = (value ? (this._bitfield | 0x800) : (this._bitfield & ~0x800u)); }

            internal bool PredictableLatencyAggregateLogChanged { readonly get => (this._bitfield & 0x1000) != 0; set => this._bitfield = (value ? (this._bitfield | 0x1000) : (this._bitfield & ~0x1000u)); }

            internal bool LbaStatusChanged { readonly get => (this._bitfield & 0x2000) != 0; set => this._bitfield = (value ? (this._bitfield | 0x2000) : (this._bitfield & ~0x2000u)); }

            internal bool EnduranceGroupAggregateLogChanged { readonly get => (this._bitfield & 0x4000) != 0; set => this._bitfield = (value ? (this._bitfield | 0x4000) : (this._bitfield & ~0x4000u)); }

            /// <summary>
            /// The clear mask 0x7FF8000 is exactly 0xFFF &lt;&lt; 15, so the getter and setter
            /// cover the same bits, 15–26. Writing 0x1000 is masked to 0 and cannot reach
            /// ZoneInformation in bit 27.
            /// </summary>
            internal ushort Reserved2 { readonly get => (ushort)((this._bitfield >> 15) & 0xFFF); set => this._bitfield = (this._bitfield & ~0x7FF8000u) | ((uint)(value & 0xFFF) << 15); }

            internal bool ZoneInformation { readonly get => (this._bitfield & 0x8000000) != 0; set => this._bitfield = (value ? (this._bitfield | 0x8000000) : (this._bitfield & ~0x8000000u)); }

            /// <summary>
            /// The value is cast to uint before the shift, so a result in bits 28–31 stays an
            /// unsigned value that can be ORed with _bitfield.
            /// </summary>
            internal byte Reserved3 { readonly get => (byte)((this._bitfield >> 28) & 0xF); set => this._bitfield = (this._bitfield & ~0xF0000000u) | ((uint)(value & 0xF) << 28); }
        }
        /// <summary>
        /// Bits 0–9 are single flags and bits 10–31 form Reserved0.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _CTRATT_e__Struct
        {
            internal uint _bitfield;

            internal bool HostIdentifier128Bit { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1u)); }

            internal bool NOPSPMode { readonly get => (this._bitfield & 0x2) != 0; set => this._bitfield = (value ? (this._bitfield | 0x2) : (this._bitfield & ~0x2u)); }

            internal bool NVMSets { readonly get => (this._bitfield & 0x4) != 0; set => this._bitfield = (value ? (this._bitfield | 0x4) : (this._bitfield & ~0x4u)); }

            internal bool ReadRecoveryLevels { readonly get => (this._bitfield & 0x8) != 0; set => this._bitfield = (value ? (this._bitfield | 0x8) : (this._bitfield & ~0x8u)); }

            internal bool EnduranceGroups { readonly get => (this._bitfield & 0x10) != 0; set => this._bitfield = (value ? (this._bitfield | 0x10) : (this._bitfield & ~0x10u)); }

            internal bool PredictableLatencyMode { readonly get => (this._bitfield & 0x20) != 0; set => this._bitfield = (value ? (this._bitfield | 0x20) : (this._bitfield & ~0x20u)); }

            internal bool TBKAS { readonly get => (this._bitfield & 0x40) != 0; set => this._bitfield = (value ? (this._bitfield | 0x40) : (this._bitfield & ~0x40u)); }

            internal bool NamespaceGranularity { readonly get => (this._bitfield & 0x80) != 0; set => this._bitfield = (value ? (this._bitfield | 0x80) : (this._bitfield & ~0x80u)); }

            internal bool SQAssociations { readonly get => (this._bitfield & 0x100) != 0; set => this._bitfield = (value ? (this._bitfield | 0x100) : (this._bitfield & ~0x100u)); }

            internal bool UUIDList { readonly get => (this._bitfield & 0x200) != 0; set => this._bitfield = (value ? (this._bitfield | 0x200) : (this._bitfield & ~0x200u)); }

            /// <summary>
            /// A 22-bit field. ~0xFFFFFC00u leaves only bits 0–9, so the ten flags survive a write.
            /// </summary>
            internal uint Reserved0 { readonly get => (this._bitfield >> 10) & 0x3FFFFF; set => this._bitfield = (this._bitfield & ~0xFFFFFC00u) | ((value & 0x3FFFFF) << 10); }
        }
        /// <summary>
        /// One flag per read recovery level, where bit n stands for level n. The whole ushort is
        /// used and has no reserved bits.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _RRLS_e__Struct
        {
            internal ushort _bitfield;

            /// <summary>
            /// Example: a raw value of 0x0011 makes levels 0 and 4 read true and all others false.
            /// </summary>
            internal bool ReadRecoveryLevel0 { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal bool ReadRecoveryLevel1 { readonly get => (this._bitfield & 0x2) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x2) : (this._bitfield & ~0x2)); }

            internal bool ReadRecoveryLevel2 { readonly get => (this._bitfield & 0x4) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x4) : (this._bitfield & ~0x4)); }

            internal bool ReadRecoveryLevel3 { readonly get => (this._bitfield & 0x8) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x8) : (this._bitfield & ~0x8)); }

            internal bool ReadRecoveryLevel4 { readonly get => (this._bitfield & 0x10) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x10) : (this._bitfield & ~0x10)); }

            internal bool ReadRecoveryLevel5 { readonly get => (this._bitfield & 0x20) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x20) : (this._bitfield & ~0x20)); }

            internal bool ReadRecoveryLevel6 { readonly get => (this._bitfield & 0x40) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x40) : (this._bitfield & ~0x40)); }

            internal bool ReadRecoveryLevel7 { readonly get => (this._bitfield & 0x80) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x80) : (this._bitfield & ~0x80)); }

            internal bool ReadRecoveryLevel8 { readonly get => (this._bitfield & 0x100) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x100) : (this._bitfield & ~0x100)); }

            internal bool ReadRecoveryLevel9 { readonly get => (this._bitfield & 0x200) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x200) : (this._bitfield & ~0x200)); }

            internal bool ReadRecoveryLevel10 { readonly get => (this._bitfield & 0x400) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x400) : (this._bitfield & ~0x400)); }

            internal bool ReadRecoveryLevel11 { readonly get => (this._bitfield & 0x800) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x800) : (this._bitfield & ~0x800)); }

            internal bool ReadRecoveryLevel12 { readonly get => (this._bitfield & 0x1000) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x1000) : (this._bitfield & ~0x1000)); }

            internal bool ReadRecoveryLevel13 { readonly get => (this._bitfield & 0x2000) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x2000) : (this._bitfield & ~0x2000)); }

            internal bool ReadRecoveryLevel14 { readonly get => (this._bitfield & 0x4000) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x4000) : (this._bitfield & ~0x4000)); }

            internal bool ReadRecoveryLevel15 { readonly get => (this._bitfield & 0x8000) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x8000) : (this._bitfield & ~0x8000)); }
        }
        /// <summary>
        /// Bits 0–9 flag optional admin commands and bits 10–15 are Reserved.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _OACS_e__Struct
        {
            internal ushort _bitfield;

            internal bool SecurityCommands { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal bool FormatNVM { readonly get => (this._bitfield & 0x2) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x2) : (this._bitfield & ~0x2)); }

            internal bool FirmwareCommands { readonly get => (this._bitfield & 0x4) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x4) : (this._bitfield & ~0x4)); }

            internal bool NamespaceCommands { readonly get => (this._bitfield & 0x8) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x8) : (this._bitfield & ~0x8)); }

            internal bool DeviceSelfTest { readonly get => (this._bitfield & 0x10) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x10) : (this._bitfield & ~0x10)); }

            internal bool Directives { readonly get => (this._bitfield & 0x20) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x20) : (this._bitfield & ~0x20)); }

            internal bool NVMeMICommands { readonly get => (this._bitfield & 0x40) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x40) : (this._bitfield & ~0x40)); }

            internal bool VirtualizationMgmt { readonly get => (this._bitfield & 0x80) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x80) : (this._bitfield & ~0x80)); }

            internal bool DoorBellBufferConfig { readonly get => (this._bitfield & 0x100) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x100) : (this._bitfield & ~0x100)); }

            internal bool GetLBAStatus { readonly get => (this._bitfield & 0x200) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x200) : (this._bitfield & ~0x200)); }

            /// <summary>
            /// A 6-bit slice; the ~0xFC00 clear keeps the ten flag bits below it.
            /// </summary>
            internal byte Reserved { readonly get => (byte)((this._bitfield >> 10) & 0x3F); set => this._bitfield = (ushort)((this._bitfield & ~0xFC00) | ((value & 0x3F) << 10)); }
        }
        /// <summary>
        /// Bit 0 flags slot 1 as read-only, bits 1–3 hold the slot count, bit 4 is a flag and bits
        /// 5–7 are reserved.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _FRMW_e__Struct
        {
            internal byte _bitfield;

            internal bool Slot1ReadOnly { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            /// <summary>
            /// Example: a byte of 0x0E reads as (0x0E &gt;&gt; 1) &amp; 7 = 7 slots. Setting 9
            /// stores 9 &amp; 7 = 1, because extra bits are dropped without error.
            /// </summary>
            internal byte SlotCount { readonly get => (byte)((this._bitfield >> 1) & 0x7); set => this._bitfield = (byte)((this._bitfield & ~0xE) | ((value & 0x7) << 1)); }

            internal bool ActivationWithoutReset { readonly get => (this._bitfield & 0x10) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x10) : (this._bitfield & ~0x10)); }

            internal byte Reserved { readonly get => (byte)((this._bitfield >> 5) & 0x7); set => this._bitfield = (byte)((this._bitfield & ~0xE0) | ((value & 0x7) << 5)); }
        }
        /// <summary>
        /// Eight single-bit log page attributes, two of them reserved.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _LPA_e__Struct
        {
            internal byte _bitfield;

            internal bool SmartPagePerNamespace { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal bool CommandEffectsLog { readonly get => (this._bitfield & 0x2) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x2) : (this._bitfield & ~0x2)); }

            internal bool LogPageExtendedData { readonly get => (this._bitfield & 0x4) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x4) : (this._bitfield & ~0x4)); }

            internal bool TelemetrySupport { readonly get => (this._bitfield & 0x8) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x8) : (this._bitfield & ~0x8)); }

            internal bool PersistentEventLog { readonly get => (this._bitfield & 0x10) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x10) : (this._bitfield & ~0x10)); }

            internal bool Reserved0 { readonly get => (this._bitfield & 0x20) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x20) : (this._bitfield & ~0x20)); }

            internal bool TelemetryDataArea4 { readonly get => (this._bitfield & 0x40) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x40) : (this._bitfield & ~0x40)); }

            internal bool Reserved1 { readonly get => (this._bitfield & 0x80) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x80) : (this._bitfield & ~0x80)); }
        }
        /// <summary>
        /// Bit 0 is the flag and bits 1–7 are Reserved. APSTA, NVSCC and HCTMA follow the same
        /// pattern at their own widths.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _AVSCC_e__Struct
        {
            internal byte _bitfield;

            internal bool CommandFormatInSpec { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal byte Reserved { readonly get => (byte)((this._bitfield >> 1) & 0x7F); set => this._bitfield = (byte)((this._bitfield & ~0xFE) | ((value & 0x7F) << 1)); }
        }
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _APSTA_e__Struct
        {
            internal byte _bitfield;

            internal bool Supported { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal byte Reserved { readonly get => (byte)((this._bitfield >> 1) & 0x7F); set => this._bitfield = (byte)((this._bitfield & ~0xFE) | ((value & 0x7F) << 1)); }
        }
        /// <summary>
        /// Bits 0–2 hold the RPMB unit count, bits 3–5 the authentication method, bits 6–15 are
        /// reserved, bits 16–23 hold the total size and bits 24–31 the access size.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _RPMBS_e__Struct
        {
            internal uint _bitfield;

            internal byte RPMBUnitCount { readonly get => (byte)(_bitfield & 0x7u); set => _bitfield = (_bitfield & ~0x7u) | (value & 0x7u); }

            internal byte AuthenticationMethod { readonly get => (byte)((_bitfield >> 3) & 0x7u); set => _bitfield = (_bitfield & ~0x38u) | ((value & 0x7u) << 3); }

            internal ushort Reserved0 { readonly get => (ushort)((_bitfield >> 6) & 0x3FFu); set => _bitfield = (_bitfield & ~0xFFC0u) | ((value & 0x3FFu) << 6); }

            /// <summary>
            /// Zero-based size of each RPMB unit in 128 KiB units, so 0 means 128 KiB. AccessSize
            /// is zero-based in 512-byte units.
            /// </summary>
            internal byte TotalSize { readonly get => (byte)((_bitfield >> 16) & 0xFFu); set => _bitfield = (_bitfield & ~0xFF0000u) | ((value & 0xFFu) << 16); }

            internal byte AccessSize { readonly get => (byte)((_bitfield >> 24) & 0xFFu); set => _bitfield = (_bitfield & ~0xFF000000u) | ((value & 0xFFu) << 24); }
        }
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _HCTMA_e__Struct
        {
            internal ushort _bitfield;

            internal bool Supported { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal ushort Reserved { readonly get => (ushort)((this._bitfield >> 1) & 0x7FFF); set => this._bitfield = (ushort)((this._bitfield & ~0xFFFE) | ((value & 0x7FFF) << 1)); }
        }
        /// <summary>
        /// Bits 0–2 flag sanitize methods, bits 3–28 are Reserved, bit 29 is NDI and bits 30–31
        /// form NODMMAS.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _SANICAP_e__Struct
        {
            internal uint _bitfield;

            internal bool CryptoErase { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1u)); }

            internal bool BlockErase { readonly get => (this._bitfield & 0x2) != 0; set => this._bitfield = (value ? (this._bitfield | 0x2) : (this._bitfield & ~0x2u)); }

            internal bool Overwrite { readonly get => (this._bitfield & 0x4) != 0; set => this._bitfield = (value ? (this._bitfield | 0x4) : (this._bitfield & ~0x4u)); }

            /// <summary>
            /// A 26-bit field; the clear mask 0x1FFFFFF8 equals 0x3FFFFFF &lt;&lt; 3, so NDI and
            /// NODMMAS are never touched.
            /// </summary>
            internal uint Reserved { readonly get => (this._bitfield >> 3) & 0x3FFFFFF; set => this._bitfield = (this._bitfield & ~0x1FFFFFF8u) | ((value & 0x3FFFFFF) << 3); }

            internal bool NDI { readonly get => (this._bitfield & 0x20000000) != 0; set => this._bitfield = (value ? (this._bitfield | 0x20000000) : (this._bitfield & ~0x20000000u)); }

            /// <summary>
            /// The value is cast to uint before shifting by 30, because shifting the int 3 that far
            /// would produce a negative int.
            /// </summary>
            internal byte NODMMAS { readonly get => (byte)((this._bitfield >> 30) & 0x3); set => this._bitfield = (this._bitfield & ~0xC0000000u) | ((uint)(value & 0x3) << 30); }
        }
        /// <summary>
        /// Eight ANA state flags, with bit 5 reserved.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _ANACAP_e__Struct
        {
            internal byte _bitfield;

            internal bool OptimizedState { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal bool NonOptimizedState { readonly get => (this._bitfield & 0x2) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x2) : (this._bitfield & ~0x2)); }

            internal bool InaccessibleState { readonly get => (this._bitfield & 0x4) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x4) : (this._bitfield & ~0x4)); }

            internal bool PersistentLossState { readonly get => (this._bitfield & 0x8) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x8) : (this._bitfield & ~0x8)); }

            internal bool ChangeState { readonly get => (this._bitfield & 0x10) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x10) : (this._bitfield & ~0x10)); }

            internal bool Reserved { readonly get => (this._bitfield & 0x20) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x20) : (this._bitfield & ~0x20)); }

            internal bool StaticANAGRPID { readonly get => (this._bitfield & 0x40) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x40) : (this._bitfield & ~0x40)); }

            internal bool SupportNonZeroANAGRPID { readonly get => (this._bitfield & 0x80) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x80) : (this._bitfield & ~0x80)); }
        }
        /// <summary>
        /// The low nibble is the required entry size and the high nibble the maximum, each a power
        /// of two in bytes. A byte of 0x66 means 2^6 = 64-byte submission queue entries.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _SQES_e__Struct
        {
            internal byte _bitfield;

            internal byte RequiredEntrySize { readonly get => (byte)(_bitfield & 0xF); set => _bitfield = (byte)((_bitfield & ~0xF) | (value & 0xF)); }

            internal byte MaxEntrySize { readonly get => (byte)((_bitfield >> 4) & 0xF); set => _bitfield = (byte)((_bitfield & ~0xF0) | ((value & 0xF) << 4)); }
        }
        /// <summary>
        /// Same split as SQES. A byte of 0x44 means 2^4 = 16-byte completion queue entries.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _CQES_e__Struct
        {
            internal byte _bitfield;

            internal byte RequiredEntrySize { readonly get => (byte)(_bitfield & 0xF); set => _bitfield = (byte)((_bitfield & ~0xF) | (value & 0xF)); }

            internal byte MaxEntrySize { readonly get => (byte)((_bitfield >> 4) & 0xF); set => _bitfield = (byte)((_bitfield & ~0xF0) | ((value & 0xF) << 4)); }
        }
        /// <summary>
        /// The low byte flags optional NVM commands and the high byte is Reserved.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _ONCS_e__Struct
        {
            internal ushort _bitfield;

            internal bool Compare { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal bool WriteUncorrectable { readonly get => (this._bitfield & 0x2) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x2) : (this._bitfield & ~0x2)); }

            internal bool DatasetManagement { readonly get => (this._bitfield & 0x4) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x4) : (this._bitfield & ~0x4)); }

            internal bool WriteZeroes { readonly get => (this._bitfield & 0x8) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x8) : (this._bitfield & ~0x8)); }

            internal bool FeatureField { readonly get => (this._bitfield & 0x10) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x10) : (this._bitfield & ~0x10)); }

            internal bool Reservations { readonly get => (this._bitfield & 0x20) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x20) : (this._bitfield & ~0x20)); }

            internal bool Timestamp { readonly get => (this._bitfield & 0x40) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x40) : (this._bitfield & ~0x40)); }

            internal bool Verify { readonly get => (this._bitfield & 0x80) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x80) : (this._bitfield & ~0x80)); }

            /// <summary>
            /// Shifts the high byte down on read; the ~0xFF00 clear keeps all eight command flags
            /// on write.
            /// </summary>
            internal byte Reserved { readonly get => (byte)((this._bitfield >> 8) & 0xFF); set => this._bitfield = (ushort)((this._bitfield & ~0xFF00) | ((value & 0xFF) << 8)); }
        }
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _FUSES_e__Struct
        {
            internal ushort _bitfield;

            internal bool CompareAndWrite { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (ushort)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal ushort Reserved { readonly get => (ushort)((this._bitfield >> 1) & 0x7FFF); set => this._bitfield = (ushort)((this._bitfield & ~0xFFFE) | ((value & 0x7FFF) << 1)); }
        }
        /// <summary>
        /// Bits 0–3 are format and erase flags and bits 4–7 are Reserved.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _FNA_e__Struct
        {
            internal byte _bitfield;

            internal bool FormatApplyToAll { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal bool SecureEraseApplyToAll { readonly get => (this._bitfield & 0x2) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x2) : (this._bitfield & ~0x2)); }

            internal bool CryptographicEraseSupported { readonly get => (this._bitfield & 0x4) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x4) : (this._bitfield & ~0x4)); }

            internal bool FormatSupportNSIDAllF { readonly get => (this._bitfield & 0x8) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x8) : (this._bitfield & ~0x8)); }

            internal byte Reserved { readonly get => (byte)((this._bitfield >> 4) & 0xF); set => this._bitfield = (byte)((this._bitfield & ~0xF0) | ((value & 0xF) << 4)); }
        }
        /// <summary>
        /// Bit 0 says a volatile write cache is present, bits 1–2 hold the flush behavior code and
        /// bits 3–7 are reserved.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _VWC_e__Struct
        {
            internal byte _bitfield;

            internal bool Present { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            /// <summary>
            /// Example: a byte of 0x05 reads Present as true and FlushBehavior as (0x05 &gt;&gt; 1)
            /// &amp; 3 = 2.
            /// </summary>
            internal byte FlushBehavior { readonly get => (byte)((this._bitfield >> 1) & 0x3); set => this._bitfield = (byte)((this._bitfield & ~0x6) | ((value & 0x3) << 1)); }

            internal byte Reserved { readonly get => (byte)((this._bitfield >> 3) & 0x1F); set => this._bitfield = (byte)((this._bitfield & ~0xF8) | ((value & 0x1F) << 3)); }
        }
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _NVSCC_e__Struct
        {
            internal byte _bitfield;

            internal bool CommandFormatInSpec { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal byte Reserved { readonly get => (byte)((this._bitfield >> 1) & 0x7F); set => this._bitfield = (byte)((this._bitfield & ~0xFE) | ((value & 0x7F) << 1)); }
        }
        /// <summary>
        /// Bits 0–2 flag write protection modes and bits 3–7 are Reserved.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _NWPC_e__Struct
        {
            internal byte _bitfield;

            internal bool WriteProtect { readonly get => (this._bitfield & 0x1) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x1) : (this._bitfield & ~0x1)); }

            internal bool UntilPowerCycle { readonly get => (this._bitfield & 0x2) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x2) : (this._bitfield & ~0x2)); }

            internal bool Permanent { readonly get => (this._bitfield & 0x4) != 0; set => this._bitfield = (byte)(value ? (this._bitfield | 0x4) : (this._bitfield & ~0x4)); }

            internal byte Reserved { readonly get => (byte)((this._bitfield >> 3) & 0x1F); set => this._bitfield = (byte)((this._bitfield & ~0xF8) | ((value & 0x1F) << 3)); }
        }
        /// <summary>
        /// Bits 0–1 are the SGL support code, bit 2 is a flag, bits 3–15 are Reserved0, bits 16–21
        /// are flags and bits 22–31 are Reserved1.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.205+c676a8cdc6.RR")]
        internal struct _SGLS_e__Struct
        {
            internal uint _bitfield;

            /// <summary>
            /// A 2-bit code rather than a flag: 0 means SGLs are not supported, 1 means supported
            /// with no alignment rule, and 2 means supported with dword alignment.
            /// </summary>
            internal byte SGLSupported { readonly get => (byte)(_bitfield & 0x3u); set => _bitfield = (_bitfield & ~0x3u) | (value & 0x3u); }

            internal bool KeyedSGLData { readonly get => (this._bitfield & 0x4) != 0; set => this._bitfield = (value ? (this._bitfield | 0x4) : (this._bitfield & ~0x4u)); }

            /// <summary>
            /// A 13-bit field in bits 3–15. The clear mask 0xFFF8 leaves the code and KeyedSGLData
            /// untouched.
            /// </summary>
            internal ushort Reserved0 { readonly get => (ushort)((_bitfield >> 3) & 0x1FFF); set => _bitfield = (_bitfield & ~0xFFF8u) | ((uint)(value & 0x1FFF) << 3); }

            internal bool BitBucketDescrSupported { readonly get => (this._bitfield & 0x10000) != 0; set => this._bitfield = (value ? (this._bitfield | 0x10000) : (this._bitfield & ~0x10000u)); }

            internal bool ByteAlignedContiguousPhysicalBuffer { readonly get => (this._bitfield & 0x20000) != 0; set => this._bitfield = (value ? (this._bitfield | 0x20000) : (this._bitfield & ~0x20000u)); }

            internal bool SGLLengthLargerThanDataLength { readonly get => (this._bitfield & 0x40000) != 0; set => this._bitfield = (value ? (this._bitfield | 0x40000) : (this._bitfield & ~0x40000u)); }

            internal bool MPTRSGLDescriptor { readonly get => (this._bitfield & 0x80000) != 0; set => this._bitfield = (value ? (this._bitfield | 0x80000) : (this._bitfield & ~0x80000u)); }

            internal bool AddressFieldSGLDataBlock { readonly get => (this._bitfield & 0x100000) != 0; set => this._bitfield = (value ? (this._bitfield | 0x100000) : (this._bitfield & ~0x100000u)); }

            internal bool TransportSGLData { readonly get => (this._bitfield & 0x200000) != 0; set => this._bitfield = (value ? (this._bitfield | 0x200000) : (this._bitfield & ~0x200000u)); }

            /// <summary>
            /// A 10-bit field in bits 22–31, cast to uint before the shift so the top bit does not
            /// make the value negative.
            /// </summary>
            internal ushort Reserved1 { readonly get => (ushort)((_bitfield >> 22) & 0x3FF); set => _bitfield = (_bitfield & ~0xFFC00000u) | ((uint)(value & 0x3FF) << 22); }
        }
    }
}
