/*
 * Immutable sealed records that define the shapes of sensor data: current readings, a device's
 * sensor list, and timestamped history with a total count.
 */
using System;
using System.Collections.Generic;

namespace BL_Service.Api
{
    /// <summary>
    /// Value is nullable, so a reading may carry no number; IsValid is set independently and is not
    /// derived from Value.
    /// </summary>
    public sealed record SensorReadingDto(int Id, string ShortName, string Name, string Type, double? Value, string Unit, bool IsValid);
    public sealed record SingleSensorDto(string Uid, string Sensor, string ShortName, string Name, double? Value, string Type, string Unit, bool IsValid, string Status, DateTime Timestamp);

    public sealed record SensorUnitDto(int Id, string ShortName, string Name, string Type, string Unit);
    public sealed record SensorListDto(string Uid, IReadOnlyList<SensorUnitDto> Sensors);

    /// <summary>
    /// Total is its own field, not computed from Entries.Count.
    /// </summary>
    public sealed record HistoryDto(string Uid, IReadOnlyList<HistoryEntryDto> Entries, int Total);
    public sealed record HistoryEntryDto(DateTime Timestamp, IReadOnlyList<SensorValueDto> Sensors);
}
