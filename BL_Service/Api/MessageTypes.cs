/*
 * Sealed positional records hold service details, health state and per-device summaries as
 * immutable data compared by value.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BL_Service.Api;

public sealed record ServiceInfoDto(string Name, string Version, int Uptime, DateTime StartedAt, int Devices, IReadOnlyList<string> Endpoints);

public sealed record HealthDto(string Status, DateTime Timestamp, int DeviceCount);

/// <summary>
/// Variant alone may be null; ProductId is a byte, so it ranges from 0 to 255.
/// </summary>
public sealed record DeviceSummaryDto(string Uid, string Name, byte ProductId, string Port, string Status, int SensorCount, string? Variant, int FirmwareVersion);
