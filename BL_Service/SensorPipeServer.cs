using BENCHLAB_Core;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.Json;

namespace BL_Service;

/// <summary>
/// One named-pipe endpoint per BencLab device, serving commands for that device. The pipe
/// name is derived from the device's ProductId and its COM port so the pipe can be
/// reattached after a reconnect, even if the UID changes. The owning HardwarePoller
/// refreshes sensor data in the background; this server is purely the command/read endpoint.
/// </summary>
public class SensorPipeServer
{
    /// <summary>
    /// Default time to wait for the device's serial port to become free before giving up and
    /// reporting a busy error. Sensor polls and config reads can each hold the port for over a
    /// second, so callers must be able to wait slightly longer than that.
    /// </summary>
    public static readonly TimeSpan DefaultSerialLockTimeout = TimeSpan.FromSeconds(5);

    /// <summary>JSON options matching the struct serialization used everywhere (fields, not properties).</summary>
    private static readonly JsonSerializerOptions StructOptions = new() { IncludeFields = true, WriteIndented = false };

    /// <summary>
    /// Category logger shared by the listen loop and every per-client handler task.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// The serial timeout starts at the default. An object initializer can override it because
    /// SerialLockTimeout is init-only.
    /// </summary>
    public SensorPipeServer(DeviceEntry entry, ILogger logger)
    {
        _logger = logger;
        Entry = entry;
        SerialLockTimeout = DefaultSerialLockTimeout;
    }

    /// <summary>Shared per-device state. Serial access to this device goes through <see cref="Entry"/>.<see cref="DeviceEntry.SerialLock"/>.</summary>
    public DeviceEntry Entry { get; }

    /// <summary>
    /// Serializes all serial access to this device. Uses the <see cref="DeviceEntry"/>'s
    /// lock, so the pipe handler, the sensor refresh and the HardwarePoller never use the
    /// port at the same time. Callers wait on it with a <see cref="SerialLockTimeout"/> bound.
    /// </summary>
    private SemaphoreSlim _serialLock => Entry.SerialLock;

    /// <summary>
    /// How long a command waits for the serial port before answering "device busy".
    /// Defaults to <see cref="DefaultSerialLockTimeout"/>.
    /// </summary>
    public TimeSpan SerialLockTimeout { get; init; }

    /// <summary>
    /// Refreshes the live sensor data for this device over the serial port. Called by the
    /// HardwarePoller on each polling interval so the device stays current even when no
    /// client is polling the pipe. Returns false if the device is disconnected or the
    /// serial port could not be locked within <see cref="SerialLockTimeout"/>.
    /// </summary>
    public async Task<bool> RefreshSensorsAsync(CancellationToken cancellationToken = default)
    {
        // Read the device once so the status check and the update act on the same object.
        Device_BENCHLAB device = Entry.Device;
        // Checking status before taking the lock means a disconnected device returns at once
        // instead of queueing behind other serial users.
        if (device.Status != DeviceStatus.Connected)
        {
            return false;
        }

        // A bounded wait: if a long config read holds the port, this poll is skipped rather than
        // stacking up behind it.
        if (!await TryEnterSerialAsync(cancellationToken))
        {
            _logger.LogDebug("Sensor refresh for {Port} gave up after {Timeout} waiting for the serial port.",
                device.Port, SerialLockTimeout);
            return false;
        }
        try
        {
            // The update runs only while the lock is held, so no pipe command can interleave bytes
            // on the port.
            return device.UpdateSensorsEventDriven();
        }
        finally
        {
            // Released in finally so an exception from the device call cannot leave the port
            // locked for every later caller.
            _serialLock.Release();
        }
    }

    // The pipe name encodes the product id and a deterministic hash of the COM port, so it is
    // stable across reconnects (the hash does not vary) but still unique per physical port.
    public string PipeName => $"BenchlabSensorPipe_{Entry.Device.ProductId:X2}_{StablePortHash(Entry.Device.Port):D4}";

    /// <summary>
    /// A process-independent string hash. <see cref="string.GetHashCode()"/> is randomized per
    /// process in .NET, so it cannot be used for a name that must survive restarts.
    /// </summary>
    internal static int StablePortHash(string port)
    {
        // FNV-1a over the UTF-8 bytes. The uint multiply wraps silently in the default unchecked
        // context, which the algorithm relies on. A null port hashes like the empty string, giving
        // 2166136261 % 10000 = 6261.
        uint hash = 2166136261; // FNV-1a 32-bit offset basis
        foreach (byte b in Encoding.UTF8.GetBytes(port ?? string.Empty))
        {
            hash = (hash ^ b) * 16777619;
        }
        // The result is always in 0..9999, and ":D4" pads it to four digits (42 becomes "0042").
        // Two different ports can therefore collide on the same pipe name.
        return (int)(hash % 10000);
    }

    /// <summary>
    /// Creates a named pipe for this device and handles clients until cancelled.
    /// Multiple clients are supported: after handling each request the pipe instance is closed
    /// and a fresh one is created for the next connection, so concurrent clients never block
    /// each other waiting for the single server slot.
    /// Maintains <see cref="PipeName"/> exposed to the service so clients can discover it.
    /// </summary>
    /// <param name="cancellationToken">Token to stop accepting connections.</param>
    public async Task ListenAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Pipe server starting: {PipeName}", PipeName);

        // The first instance is created before the loop so a client can connect as soon as the
        // server starts.
        NamedPipeServerStream next = CreatePipeInstance();
        Task waitTask = next.WaitForConnectionAsync(cancellationToken);

        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Cancellation surfaces here. The pending, never-connected instance is disposed
                // because no handler task owns it.
                await waitTask;
            }
            catch (OperationCanceledException)
            {
                next.Dispose();
                break;
            }

            // Captured in a local because `next` is reassigned below while the handler task still
            // uses this instance.
            NamedPipeServerStream connectedPipe = next;

            // Fire-and-forget: each client runs independently and all its exceptions are logged
            // inside. It takes no token, so a connected instance always reaches the finally below.
            _ = Task.Run(async () =>
            {
                try
                {
                    using StreamReader reader = new(connectedPipe, new UTF8Encoding(false));
                    using StreamWriter writer = new(connectedPipe, new UTF8Encoding(false)) { AutoFlush = true };

                    // Exactly one command per connection. A client that closes without sending
                    // yields null, which reaches the default branch.
                    string? command = await reader.ReadLineAsync();
                    await HandleCommandAsync(command, reader, writer);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Pipe error on {PipeName}", PipeName);
                }
                finally
                {
                    // Disposing closes this client's connection. The handler owns the instance
                    // from this point on.
                    connectedPipe.Dispose();
                }
            });

            try
            {
                // The next instance is created right after hand-off so another client can connect
                // while the previous one is still being served.
                next = CreatePipeInstance();
                waitTask = next.WaitForConnectionAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating next pipe instance for {PipeName}", PipeName);
                // A failure here ends listening for this device entirely; the loop does not retry.
                break;
            }
        }

        _logger.LogInformation("Pipe server stopped: {PipeName}", PipeName);
    }

    /// <summary>
    /// Dispatches incoming client commands and reads from the device.
    /// Sensor data is always read from the <see cref="Entry"/>'s device and refreshed in the
    /// background by the HardwarePoller.
    /// All commands return JSON responses.
    /// </summary>
    /// <param name="command">The command string received from client, or null on EOF.</param>
    /// <param name="reader">The StreamReader for the pipe (for multi-line payload reads).</param>
    /// <param name="writer">The StreamWriter for the pipe (for JSON responses).</param>
    private async Task HandleCommandAsync(string? command, StreamReader reader, StreamWriter writer)
    {
        // Every branch uses this one device reference for the whole command.
        Device_BENCHLAB device = Entry.Device;
        switch (command)
        {
            case "GetUpdatedSensorList":
            {
                // Device disconnected → return empty list.
                if (device.Status != DeviceStatus.Connected)
                {
                    // The disconnected reply keeps the same shape as the connected one, with an
                    // empty sensor list, so clients parse a single format.
                    await WriteResponseAsync(writer, new
                    {
                        DeviceName = device.Name,
                        VendorId = device.VendorId,
                        ProductId = device.ProductId,
                        Port = device.Port,
                        Uid = device.UidString,
                        Status = DeviceStatus.Disconnected.ToString(),
                        Success = false,
                        Sensors = Array.Empty<object>()
                    });
                    return;
                }

                // The HardwarePoller normally keeps the device current, but a command that needs
                // the serial port waits on the same lock; bound that wait rather than block forever.
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                // Declared outside the try so the result is still available after the lock is
                // released in finally.
                bool success;
                try
                {
                    success = device.UpdateSensorsEventDriven();
                }
                finally
                {
                    _serialLock.Release();
                }
                // The response is written after the lock is released, so a slow pipe reader never
                // holds the serial port.
                await WriteResponseAsync(writer, new
                {
                    DeviceName = device.Name,
                    VendorId = device.VendorId,
                    ProductId = device.ProductId,
                    Port = device.Port,
                    Uid = device.UidString,
                    Status = device.Status.ToString(),
                    Success = success,
                    Sensors = device.SensorList.Select(s => new
                    {
                        s.Id,
                        s.ShortName,
                        s.Name,
                        s.Type,
                        V = BL_Service.Api.DtoMapper.CleanValue(s),
                        Valid = s.IsValid
                    })
                });
                break;
            }

            case "GetDeviceInfo":
            {
                // Touches no serial port and takes no lock; it reports the device fields as they
                // currently stand.
                await WriteResponseAsync(writer, new
                {
                    DeviceName = device.Name,
                    VendorId = device.VendorId,
                    ProductId = device.ProductId,
                    Port = device.Port,
                    Uid = device.UidString,
                    Status = device.Status.ToString(),
                    Version = device.Version,
                    Revision = device.Version,  // Same as Version - firmware revision number
                    SensorCount = device.SensorList.Count
                });
                break;
            }

            // ── Hardware Config: Fan ──────────────────────────────────────────
            case string s when s.StartsWith("ReadFanConfig:"):
            {
                // Format: ReadFanConfig:{profileId}:{fanId}  (profileId: 1-4, fanId: 1-10)
                string[] parts = s.Split(':');
                // Requires exactly three colon-separated parts. Numeric ranges are not checked
                // here and are passed straight to the device call.
                if (parts.Length != 3 || !int.TryParse(parts[1], out int profileId) || !int.TryParse(parts[2], out int fanId))
                {
                    await WriteErrorAsync(writer, "Invalid ReadFanConfig format. Expected: ReadFanConfig:{profileId}:{fanId}");
                    return;
                }
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                bool success;
                Device_BENCHLAB.FanConfigStruct fanCfg;
                try
                {
                    success = device.ReadFanConfig(profileId, fanId, out fanCfg);
                }
                finally
                {
                    _serialLock.Release();
                }
                if (!success)
                {
                    await WriteErrorAsync(writer, "ReadFanConfig failed.");
                    return;
                }
                // Serialized with StructOptions so the struct's public fields appear, matching the
                // payload format the write commands accept.
                await WriteStructAsync(writer, fanCfg);
                break;
            }

            case string s when s.StartsWith("WriteFanConfig:"):
            {
                // Format: WriteFanConfig:{profileId}:{fanId}  followed by a JSON line with FanConfigStruct fields
                string[] parts = s.Split(':');
                if (parts.Length != 3 || !int.TryParse(parts[1], out int profileId) || !int.TryParse(parts[2], out int fanId))
                {
                    await WriteErrorAsync(writer, "Invalid WriteFanConfig format. Expected: WriteFanConfig:{profileId}:{fanId}");
                    return;
                }
                // The payload is the next line on the same connection. The client must send it
                // before waiting for a reply.
                string? payload = await reader.ReadLineAsync();
                if (string.IsNullOrWhiteSpace(payload))
                {
                    await WriteErrorAsync(writer, "Missing FanConfigStruct payload.");
                    return;
                }
                Device_BENCHLAB.FanConfigStruct fanCfg;
                try
                {
                    // Deserialization happens before the lock is taken, so a malformed payload is
                    // rejected without waiting on the port.
                    fanCfg = JsonSerializer.Deserialize<Device_BENCHLAB.FanConfigStruct>(payload, StructOptions)!;
                }
                catch (Exception ex)
                {
                    await WriteErrorAsync(writer, $"Failed to deserialize FanConfigStruct: {ex.Message}");
                    return;
                }
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                bool success;
                try
                {
                    success = device.WriteFanConfig(profileId, fanId, fanCfg);
                }
                finally
                {
                    _serialLock.Release();
                }
                await WriteAckAsync(writer, success, "WriteFanConfig");
                break;
            }

            // ── Hardware Config: RGB ──────────────────────────────────────────
            case string s when s.StartsWith("ReadRgbConfig:"):
            {
                // Format: ReadRgbConfig:{profileId}  (profileId: 1-4)
                string[] parts = s.Split(':');
                // Exactly "ReadRgbConfig:{n}"; a profile outside the range in the comment above
                // still reaches the device.
                if (parts.Length != 2 || !int.TryParse(parts[1], out int profileId))
                {
                    await WriteErrorAsync(writer, "Invalid ReadRgbConfig format. Expected: ReadRgbConfig:{profileId}");
                    return;
                }
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                bool success;
                Device_BENCHLAB.RGBConfigStruct rgbCfg;
                try
                {
                    success = device.ReadRgbConfig(profileId, out rgbCfg);
                }
                finally
                {
                    _serialLock.Release();
                }
                if (!success)
                {
                    await WriteErrorAsync(writer, "ReadRgbConfig failed.");
                    return;
                }
                await WriteStructAsync(writer, rgbCfg);
                break;
            }

            case string s when s.StartsWith("WriteRgbConfig:"):
            {
                // Format: WriteRgbConfig:{profileId}  followed by a JSON line with RGBConfigStruct fields
                string[] parts = s.Split(':');
                if (parts.Length != 2 || !int.TryParse(parts[1], out int profileId))
                {
                    await WriteErrorAsync(writer, "Invalid WriteRgbConfig format. Expected: WriteRgbConfig:{profileId}");
                    return;
                }
                // Same two-line protocol as WriteFanConfig: a command line, then one JSON line.
                string? payload = await reader.ReadLineAsync();
                if (string.IsNullOrWhiteSpace(payload))
                {
                    await WriteErrorAsync(writer, "Missing RGBConfigStruct payload.");
                    return;
                }
                Device_BENCHLAB.RGBConfigStruct rgbCfg;
                try
                {
                    rgbCfg = JsonSerializer.Deserialize<Device_BENCHLAB.RGBConfigStruct>(payload, StructOptions)!;
                }
                catch (Exception ex)
                {
                    await WriteErrorAsync(writer, $"Failed to deserialize RGBConfigStruct: {ex.Message}");
                    return;
                }
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                bool success;
                try
                {
                    success = device.WriteRgbConfig(profileId, rgbCfg);
                }
                finally
                {
                    _serialLock.Release();
                }
                await WriteAckAsync(writer, success, "WriteRgbConfig");
                break;
            }

            // ── Hardware Config: Calibration ──────────────────────────────────
            case "ReadCalibration":
            {
                // Calibration takes no arguments, so only the bounded lock wait can fail before
                // the device call.
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                bool success;
                Device_BENCHLAB.CalibrationStruct calCfg;
                try
                {
                    success = device.ReadCalConfig(out calCfg);
                }
                finally
                {
                    _serialLock.Release();
                }
                if (!success)
                {
                    await WriteErrorAsync(writer, "ReadCalibration failed.");
                    return;
                }
                await WriteStructAsync(writer, calCfg);
                break;
            }

            case "WriteCalibration":
            {
                // Format: WriteCalibration  followed by a JSON line with CalibrationStruct fields
                string? payload = await reader.ReadLineAsync();
                if (string.IsNullOrWhiteSpace(payload))
                {
                    await WriteErrorAsync(writer, "Missing CalibrationStruct payload.");
                    return;
                }
                Device_BENCHLAB.CalibrationStruct calCfg;
                try
                {
                    calCfg = JsonSerializer.Deserialize<Device_BENCHLAB.CalibrationStruct>(payload, StructOptions)!;
                }
                catch (Exception ex)
                {
                    await WriteErrorAsync(writer, $"Failed to deserialize CalibrationStruct: {ex.Message}");
                    return;
                }
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                bool success;
                try
                {
                    success = device.WriteCalConfig(calCfg);
                }
                finally
                {
                    _serialLock.Release();
                }
                await WriteAckAsync(writer, success, "WriteCalibration");
                break;
            }

            // ── Hardware Config: Device Management ────────────────────────────
            case "SetDeviceName":
            {
                // Format: SetDeviceName  followed by a raw string line (max 32 chars)
                string? name = await reader.ReadLineAsync();
                // Whitespace-only names are rejected along with empty ones.
                if (string.IsNullOrWhiteSpace(name))
                {
                    await WriteErrorAsync(writer, "Missing device name payload.");
                    return;
                }
                // Length counts UTF-16 code units, so characters outside the BMP count as two
                // toward the 32 limit.
                if (name.Length > 32)
                {
                    await WriteErrorAsync(writer, "Device name exceeds 32 character limit.");
                    return;
                }
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                bool success;
                try
                {
                    success = device.SetFriendlyName(name);
                }
                finally
                {
                    _serialLock.Release();
                }
                await WriteAckAsync(writer, success, "SetDeviceName");
                break;
            }

            // SaveConfig, LoadConfig and ResetConfig take no payload and reply only with an ack
            // carrying the device's success flag.
            case "SaveConfig":
            {
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                bool success;
                try
                {
                    success = device.SaveConfig();
                }
                finally
                {
                    _serialLock.Release();
                }
                await WriteAckAsync(writer, success, "SaveConfig");
                break;
            }

            case "LoadConfig":
            {
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                bool success;
                try
                {
                    success = device.LoadConfig();
                }
                finally
                {
                    _serialLock.Release();
                }
                await WriteAckAsync(writer, success, "LoadConfig");
                break;
            }

            case "ResetConfig":
            {
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                bool success;
                try
                {
                    success = device.ResetConfig();
                }
                finally
                {
                    _serialLock.Release();
                }
                await WriteAckAsync(writer, success, "ResetConfig");
                break;
            }

            // SendButtonPress:{button} - simulates a short press of a hardware button.
            // The {button} argument is one of POWER | RESET | OTHER | 5VSB.
            case string s when s.StartsWith("SendButtonPress:"):
            {
                string[] parts = s.Split(':');
                // A button name containing ':' yields more than two parts and is rejected here.
                if (parts.Length != 2)
                {
                    await WriteErrorAsync(writer, "Invalid SendButtonPress format. Expected: SendButtonPress:{button}");
                    return;
                }
                // ToUpper makes the argument case-insensitive: "5vsb" maps to BUTTON_5VSB and
                // "power" to BUTTON_POWER.
                if (!Enum.TryParse("BUTTON_" + parts[1].ToUpper(), out Device_BENCHLAB.BUTTON button))
                {
                    await WriteErrorAsync(writer, $"Unknown button '{parts[1]}'. Valid values: Power, Reset, Other, 5VSB");
                    return;
                }
                // The 5VSB button only exists on a BENCHLAB 2, so it is refused for other variants.
                if (button == Device_BENCHLAB.BUTTON.BUTTON_5VSB && device.Variant != "BL2")
                {
                    await WriteErrorAsync(writer, "The 5vsb button exists only on BENCHLAB 2 devices.");
                    return;
                }
                if (!await TryEnterSerialAsync())
                {
                    await WriteBusyAsync(writer);
                    return;
                }
                bool success;
                try
                {
                    success = device.SendButtonPress(button);
                }
                finally
                {
                    _serialLock.Release();
                }
                await WriteAckAsync(writer, success, "SendButtonPress");
                break;
            }

            default:
                // Unlike every other reply, this one is plain text, not JSON.
                await writer.WriteLineAsync("UnknownCommand");
                break;
        }
    }

    /// <summary>
    /// Tries to take the serial port lock, waiting up to <see cref="SerialLockTimeout"/>.
    /// Returns false when the port is still busy.
    /// </summary>
    private Task<bool> TryEnterSerialAsync(CancellationToken cancellationToken = default) =>
        _serialLock.WaitAsync(SerialLockTimeout, cancellationToken);

    /// <summary>
    /// Creates a fresh NamedPipeServerStream instance for this device, using the access
    /// rules from <see cref="PipeAcl"/>.
    /// </summary>
    private NamedPipeServerStream CreatePipeInstance()
    {
        // MaxAllowedServerInstances lets a new instance exist while earlier instances are still
        // serving their clients. PipeAcl.Create() sets who may connect.
        return NamedPipeServerStreamAcl.Create(
            PipeName,
            PipeDirection.InOut,
            NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous,
            inBufferSize: 4096,
            outBufferSize: 4096,
            pipeSecurity: PipeAcl.Create());
    }

    /// <summary>
    /// Writes a JSON response for sensor data. Default serializer config (no custom options).
    /// </summary>
    private static async Task WriteResponseAsync(StreamWriter writer, object response)
    {
        // Anonymous-type property names are kept as declared (PascalCase) because no naming policy
        // is set.
        var json = JsonSerializer.Serialize(response, new JsonSerializerOptions { WriteIndented = false });
        await writer.WriteLineAsync(json);
    }

    /// <summary>
    /// Writes a config struct as a single-line JSON response.
    /// </summary>
    private static async Task WriteStructAsync<T>(StreamWriter writer, T value)
    {
        var json = JsonSerializer.Serialize(value, StructOptions);
        await writer.WriteLineAsync(json);
    }

    /// <summary>
    /// Writes a success acknowledgement for config write commands.
    /// </summary>
    private static async Task WriteAckAsync(StreamWriter writer, bool success, string operation)
    {
        // Serialized keys are lowercase ("success", "operation") because the anonymous members are
        // lowercase, unlike the PascalCase sensor responses.
        var ack = new { success, operation };
        var json = JsonSerializer.Serialize(ack, new JsonSerializerOptions { WriteIndented = false });
        await writer.WriteLineAsync(json);
    }

    /// <summary>
    /// Writes a JSON error response with a descriptive message.
    /// </summary>
    private static async Task WriteErrorAsync(StreamWriter writer, string message)
    {
        // Shares the lowercase "success" key with acks, so clients can test one field for both
        // kinds of reply.
        var error = new { success = false, message };
        var json = JsonSerializer.Serialize(error, new JsonSerializerOptions { WriteIndented = false });
        await writer.WriteLineAsync(json);
    }

    /// <summary>
    /// Writes the busy response for a command that could not get the serial port in time.
    /// </summary>
    private Task WriteBusyAsync(StreamWriter writer) =>
        WriteErrorAsync(writer, $"Device busy: the serial port did not become free within {SerialLockTimeout.TotalSeconds:0} s.");
}
