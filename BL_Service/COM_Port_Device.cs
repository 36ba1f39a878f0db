using System;
using System.ComponentModel;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using BENCHLAB_Core;

using Microsoft.Extensions.Logging;

namespace BL_Service
{
    /// <summary>
    /// Container for a BENCHLAB device that is kept in the device list
    /// even when the device is momentarily disconnected.
    /// </summary>
    public class DeviceEntry
    {
        /// <summary>
        /// Settable so the entry can outlive a disconnect and later point at a fresh device object
        /// for the same port.
        /// </summary>
        public Device_BENCHLAB Device { get; set; }

        /// <summary>
        /// Serializes every byte exchange (configuration write + measurement read) on
        /// this device's COM port.
        /// </summary>
        public SemaphoreSlim SerialLock { get; }

        public DeviceEntry(Device_BENCHLAB device)
        {
            Device = device;
            // One permit, one count: a second caller waits in WaitAsync until the holder releases,
            // so writes and reads on the same port never interleave.
            SerialLock = new SemaphoreSlim(1, 1);
        }
    }

    // ==========================================================================
    // COM port notifications for the ever-running server.
    //
    // Windows (ManagementEventWatcher / WMI):
    //   Watches for Win32_PnPEntity objects whose Name contains "(COM%".
    //   Instance creation  -> device arrived   -> DeviceConnected
    //   Instance deletion  -> device removed   -> DeviceDisconnected
    // ==========================================================================

    /// <summary>
    /// Detects serial devices being connected to or disconnected from COM ports.
    /// </summary>
    public sealed class ComPortMonitor : IDisposable
    {
        // ------------------------------------------------------------------ //
        // Windows: Win32_PnPEntity queries (root\CIMV2 namespace)
        // ------------------------------------------------------------------ //

        /// <summary>
        /// WQL for Windows: catch PnP entities whose Name contains "(COM"
        /// that have been created, polled every second.
        /// </summary>
        private const string ArrivalQuery =
            "SELECT * FROM __InstanceCreationEvent WITHIN 1 " +
            "WHERE TargetInstance ISA 'Win32_PnPEntity' " +
            "AND TargetInstance.Name LIKE '%(COM%'";

        /// <summary>
        /// WQL for Windows: catch Win32_PnPEntity objects that have been
        /// deleted (device removal).
        /// </summary>
        private const string RemovalQuery =
            "SELECT * FROM __InstanceDeletionEvent WITHIN 1 " +
            "WHERE TargetInstance ISA 'Win32_PnPEntity' " +
            "AND TargetInstance.Name LIKE '%(COM%'";

        private ManagementEventWatcher _arrivalWatcher;
        private ManagementEventWatcher _removalWatcher;

        // Regex to extract "COM3" from "(COM3)" in Win32_PnPEntity.Name
        // e.g. "FT230X Basic UART (COM3)"
        private static readonly Regex ComPortRegex = new Regex(
            @"\((?<port>COM\d+)\)",
            RegexOptions.Compiled);

        // Regex to parse VID/PID out of the PnP device ID
        // e.g. "USB\VID_0403&PID_6001&MI_00\7&1D6B9E92&0&0000"
        private static readonly Regex VidPidRegex = new Regex(
            @"VID_(?<vid>[0-9A-Fa-f]{4})&PID_(?<pid>[0-9A-Fa-f]{4})",
            RegexOptions.Compiled);

        // ------------------------------------------------------------------ //
        // Events
        // ------------------------------------------------------------------ //

        /// <summary>
        /// Raised when a new device appears.
        /// Arguments: port name (e.g. "COM3"), VID, PID.
        /// </summary>
        public event Action<string, ushort, ushort> DeviceConnected;

        /// <summary>
        /// Raised when a device is removed.
        /// Arguments: port name (e.g. "COM3"), VID, PID.
        /// </summary>
        public event Action<string, ushort, ushort> DeviceDisconnected;

        private readonly ILogger _logger;
        private bool _disposed;

        public ComPortMonitor(ILogger logger)
        {
            _logger = logger;
        }

        // ------------------------------------------------------------------ //
        // Public lifecycle methods (mirror IHostedService naming)
        // ------------------------------------------------------------------ //

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("ComPortMonitor: starting WMI event watchers.");

            // Arrival is created and started before removal; if CreateWatcher or Start throws, the
            // arrival watcher is already running and Dispose still stops it because it checks each
            // field for null.
            _arrivalWatcher = CreateWatcher(ArrivalQuery);
            _arrivalWatcher.EventArrived += OnArrival;
            _arrivalWatcher.Start();

            _removalWatcher = CreateWatcher(RemovalQuery);
            _removalWatcher.EventArrived += OnRemoval;
            _removalWatcher.Start();

            _logger.LogInformation("ComPortMonitor: WMI watchers started.");

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("ComPortMonitor: stopping WMI event watchers.");
            // Stop goes through Dispose, so after one stop the monitor cannot be started again;
            // the _disposed flag makes any later Dispose a no-op.
            Dispose();
            return Task.CompletedTask;
        }

        // ------------------------------------------------------------------ //
        // WMI event handlers
        // ------------------------------------------------------------------ //

        /// <summary>
        /// WMI fired an arrival event - parse the PnP entity and surface the
        /// COM port if it represents a serial adapter.
        /// </summary>
        private void OnArrival(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // TargetInstance holds the PnP entity as it was when created; for removal events
                // it is the last state before deletion, so Name and DeviceID are still readable.
                var targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                if (!TryParseDevice(targetInstance, out string portName, out ushort vid, out ushort pid))
                    return;

                _logger.LogInformation(
                    "ComPortMonitor: arrived – Port={Port} VID=0x{VID:X4} PID=0x{PID:X4}",
                    portName, vid, pid);
                // Handlers run on a WMI thread, not the caller of StartAsync; subscribers must do
                // their own locking.
                DeviceConnected?.Invoke(portName, vid, pid);
            }
            catch (Exception ex)
            {
                // An exception escaping here would surface on the WMI delivery thread, so each
                // event is logged and dropped instead.
                _logger.LogError(ex, "ComPortMonitor: error in arrival handler.");
            }
        }

        /// <summary>
        /// WMI fired a removal event - parse the PnP entity and surface the
        /// COM port if it represents a serial adapter.
        /// </summary>
        private void OnRemoval(object sender, EventArrivedEventArgs e)
        {
            try
            {
                var targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                if (!TryParseDevice(targetInstance, out string portName, out ushort vid, out ushort pid))
                    return;

                _logger.LogInformation(
                    "ComPortMonitor: removed – Port={Port} VID=0x{VID:X4} PID=0x{PID:X4}",
                    portName, vid, pid);
                // Removal reports the same port, VID and PID that arrival parsed from the same
                // entity, so subscribers can match the pair by port name.
                DeviceDisconnected?.Invoke(portName, vid, pid);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ComPortMonitor: error in removal handler.");
            }
        }

        // ------------------------------------------------------------------ //
        // Helpers
        // ------------------------------------------------------------------ //

        private static ManagementEventWatcher CreateWatcher(string query)
        {
            // The local machine's root\CIMV2 namespace, where Win32_PnPEntity lives.
            ManagementScope scope = new ManagementScope(@"\\.\root\CIMV2");
            EventQuery eventQuery = new WqlEventQuery(query);

            return new ManagementEventWatcher(scope, eventQuery);
        }

        /// <summary>
        /// Reads the PnP entity name and device ID strings.
        /// Returns true and sets the out params when the entity looks like
        /// a serial COM port; returns false otherwise.
        /// </summary>
        private bool TryParseDevice(ManagementBaseObject obj,
            out string port, out ushort vid, out ushort pid)
        {
            port = string.Empty;
            vid = 0;
            pid = 0;

            // A missing Name becomes an empty string, which fails the port match and yields false
            // rather than throwing.
            string name = obj["Name"]?.ToString() ?? string.Empty;
            Match portMatch = ComPortRegex.Match(name);
            if (!portMatch.Success)
                return false;

            // Only the first "(COMn)" in the name is used; "FT230X Basic UART (COM3)" gives
            // "COM3".
            port = portMatch.Groups["port"].Value;

            string deviceId = obj["DeviceID"]?.ToString() ?? string.Empty;
            Match vidPidMatch = VidPidRegex.Match(deviceId);
            if (vidPidMatch.Success)
            {
                // Exactly four hex digits always fit in a ushort: "0403" gives 0x0403 = 1027.
                vid = Convert.ToUInt16(vidPidMatch.Groups["vid"].Value, 16);
                pid = Convert.ToUInt16(vidPidMatch.Groups["pid"].Value, 16);
            }
            else
            {
                _logger.LogDebug(
                    "ComPortMonitor: no VID/PID in DeviceID '{DeviceId}' – using 0/0.",
                    deviceId);
            }

            // A port without VID/PID is still reported, with 0/0, so non-USB serial ports also
            // raise events.
            return true;
        }

        // ------------------------------------------------------------------ //
        // IDisposable
        // ------------------------------------------------------------------ //

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            if (_arrivalWatcher != null)
            {
                // Stop before unsubscribing so no event arrives after the handler is detached and
                // the watcher is disposed.
                _arrivalWatcher.Stop();
                _arrivalWatcher.EventArrived -= OnArrival;
                _arrivalWatcher.Dispose();
            }

            if (_removalWatcher != null)
            {
                _removalWatcher.Stop();
                _removalWatcher.EventArrived -= OnRemoval;
                _removalWatcher.Dispose();
            }
        }
    }
}
