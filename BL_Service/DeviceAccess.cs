using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BENCHLAB_Core;

using BL_Service.Api;

namespace BL_Service
{
    /// <summary>
    /// Serialised device access shared by the Named Pipe and Http/WebSocket transports.
    ///
    /// Every call made through an instance:
    ///  1. Runs its serial I/O on a thread-pool thread (<see cref="RunAsync{T}"/>) while
    ///     the caller awaits.
    ///  2. Holds one <see cref="SemaphoreSlim"/> per device, acquired with a bounded wait;
    ///     when the wait runs out the call is rejected as busy instead of waiting longer.
    /// </summary>
    public sealed class DeviceAccess
    {
        private readonly List<Device_BENCHLAB> _devices;
        private readonly object _devicesLock;

        /// <summary>
        /// How long a caller waits for a device's serial port before the operation is
        /// rejected as busy.
        /// </summary>
        public TimeSpan SerialLockTimeout { get; set; } = SensorPipeServer.DefaultSerialLockTimeout;

        public DeviceAccess(List<Device_BENCHLAB> devices,
            object devicesLock,
            Func<Device_BENCHLAB, SemaphoreSlim> serialLockFor)
        {
            _devices = devices;
            _devicesLock = devicesLock;
            // May return null for a device that was just unplugged; RunAsync turns that into
            // Disconnected.
            SerialLockFor = serialLockFor;
        }

        /// <summary>
        /// Returns the per-device COM-port gate, or null when the device has no registered
        /// port (just unplugged); callers map that to a disconnected error.
        /// </summary>
        public Func<Device_BENCHLAB, SemaphoreSlim> SerialLockFor { get; set; }

        /// <summary>
        /// The device with the given UID string (as reported by <c>UidString</c>),
        /// matched case-insensitively, or null when unknown or unplugged.
        /// </summary>
        public Device_BENCHLAB FindDevice(string uid)
        {
            lock (_devicesLock)
            {
                // Held under the shared list lock because the list is changed from other threads
                // as ports come and go; the first match wins if two UIDs differ only in case.
                return _devices.FirstOrDefault(d =>
                    d.UidString.Equals(uid, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Runs an operation against a device while holding its COM-port gate and
        /// off the caller's thread.
        /// </summary>
        /// <exception cref="ApiStatusException">
        /// Disconnected when the device has no registered serial port; Busy when the
        /// gate does not free up within <see cref="SerialLockTimeout"/>; WriteFailed
        /// when the operation throws.
        /// </exception>
        public async Task<T> RunAsync<T>(Device_BENCHLAB device, Func<T> operation,
            CancellationToken cancellationToken = default)
        {
            // Looked up per call, not cached, so an unplugged device fails fast instead of waiting
            // on a stale gate.
            SemaphoreSlim gate = SerialLockFor(device)
                ?? throw ApiStatusException.Disconnected(
                    $"Device '{device.UidString}' has no registered serial port; it may have been unplugged.");

            // Cancellation while waiting throws OperationCanceledException and leaves the gate
            // untouched; only a timeout returns false.
            bool acquired = await gate.WaitAsync(SerialLockTimeout, cancellationToken).ConfigureAwait(false);
            if (!acquired)
            {
                throw ApiStatusException.Busy(
                    $"The serial port for device '{device.UidString}' did not become free within {SerialLockTimeout.TotalSeconds:0} s; try again.");
            }

            try
            {
                // Task.Run keeps blocking serial I/O off the caller's thread; a token cancelled
                // before the task starts cancels it, but a running operation is not interrupted.
                return await Task.Run(operation, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                throw ApiStatusException.WriteFailed(
                    $"The operation on device '{device.UidString}' failed: {ex.Message}");
            }
            finally
            {
                // Released only after acquiring succeeded, so the count never exceeds one.
                gate.Release();
            }
        }
    }
}
