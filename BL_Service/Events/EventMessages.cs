/*
 * Builds UTF-8 JSON frames: each static method wraps its arguments in a record whose first field
 * is a fixed type tag such as "hello" or "telemetry", then serializes it with
 * ApiJson.SerializeUtf8. Nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using BL_Service.Api;
using BENCHLAB_Core;

namespace BL_Service.Events;

public static class EventMessages
{
    public static ReadOnlyMemory<byte> Hello(string serviceVersion, int pollIntervalMs, IReadOnlyList<DeviceSummaryDto> devices)
        => ApiJson.SerializeUtf8(new HelloFrame("hello", serviceVersion, pollIntervalMs, devices));

    public static ReadOnlyMemory<byte> Telemetry(string uid, DateTime tsUtc, IEnumerable<Sensor> sensors)
    {
        // Ordinal keys, so if two sensors share a ShortName, the later one overwrites the earlier.
        var dict = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var s in sensors)
        {
            // A sensor whose CleanValue is null is left out of V, so an empty or all-null sensor
            // list gives an empty V.
            var v = DtoMapper.CleanValue(s);
            if (v != null) dict[s.ShortName] = v.Value;
        }
        return ApiJson.SerializeUtf8(new TelemetryFrame("telemetry", uid, tsUtc, dict));
    }

    public static ReadOnlyMemory<byte> Device(string @event, DeviceSummaryDto device)
        => ApiJson.SerializeUtf8(new DeviceFrame("device", device.Uid, @event, device));

    public static ReadOnlyMemory<byte> Pong()
        => ApiJson.SerializeUtf8(new PongFrame("pong", DateTime.UtcNow));

    public static ReadOnlyMemory<byte> Subscribed(IEnumerable<string>? uids)
    {
        // A null uids means all: All is true and Uids is an empty list. An empty but non-null uids
        // gives All false with an empty list.
        bool all = uids == null;
        var echo = uids != null ? [.. uids] : new List<string>();
        return ApiJson.SerializeUtf8(new SubscribedFrame("subscribed", all, echo));
    }

    public static ReadOnlyMemory<byte> Error(string error, string message)
        => ApiJson.SerializeUtf8(new ErrorFrame("error", error, message));

    public sealed record HelloFrame(string Type, string ServiceVersion, int PollIntervalMs, IReadOnlyList<DeviceSummaryDto> Devices);
    /// <summary>Telemetry frame; V is keyed by sensor ShortName.</summary>
    public sealed record TelemetryFrame(string Type, string Uid, DateTime Ts, IReadOnlyDictionary<string, double> V);
    public sealed record DeviceFrame(string Type, string Uid, string Event, DeviceSummaryDto Device);
    public sealed record PongFrame(string Type, DateTime Ts);
    public sealed record SubscribedFrame(string Type, bool All, IReadOnlyList<string> Uids);
    public sealed record ErrorFrame(string Type, string Error, string Message);
}
