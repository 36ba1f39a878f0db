/*
 * Immutable records that carry the service's API data: overall service status with per-device
 * summaries, detailed device info with its sensor list, a device's connection status, and a
 * telemetry snapshot of sensor readings.
 */
using System;
using System.Collections.Generic;

namespace BL_Service.Api;


public sealed record ServiceStatusDto(
    string Service,
    string Version,
    int Uptime,
    IReadOnlyList<DeviceSummaryDto> Devices
);

/// <summary>
/// SensorCount is stored apart from Sensors, and this record does not check that the two agree.
/// </summary>
public sealed record DeviceInfoDto(
    string Uid,
    string DeviceName,
    byte ProductId,
    byte VendorId,
    string Port,
    string Status,
    string Variant,
    int FirmwareVersion,
    int SensorCount,
    IReadOnlyList<SensorInfoDto> Sensors
);

public sealed record SensorInfoDto(
    int Id,
    string ShortName,
    string Name,
    string Type
);

public sealed record DeviceStatusDto(
    string Uid,
    string Name,
    string Status,
    string Port,
    DateTime LastUpdate,
    int SensorCount
);

/// <summary>
/// Status and Timestamp describe the whole snapshot, not each reading in Sensors.
/// </summary>
public sealed record TelemetryDto(
    string Uid,
    IReadOnlyList<SensorReadingDto> Sensors,
    string Status,
    DateTime Timestamp
);
