/*
 * Serves read-only HTTP GET routes that look up a device in a shared list by uid and return DTO
 * snapshots of its identity, status, sensors, readings or stored history. Map registers every
 * route once at startup. Each handler closes over the same device list and history dictionary, so
 * it reads whatever state those hold at request time. Every per-device route first goes through
 * Find and answers a JSON not-found error when no device matches, before building its own DTO.
 */
using BENCHLAB_Core;
using BL_Service;
using Microsoft.AspNetCore.Http.HttpResults;
using System.Collections.Concurrent;

namespace BL_Service.Api
{
    /// <summary>
    /// Read-only endpoints for the device API.
    /// This file never writes to a device, changes its state, or alters a sensor reading.
    /// </summary>
    public static class DeviceReadEndpoints
    {
        /// <summary>Cap for history result sets.</summary>
        public const int MaxHistoryLimit = 100;
        /// <summary>
        /// Page size used when the history request gives no limit.
        /// </summary>
        private const int DefaultHistoryLimit = 10;

        /// <summary>
        /// Takes the device list and the per-uid history queues by reference, so devices or entries
        /// added later are visible to the routes without mapping them again.
        /// </summary>
        public static void Map(
            IEndpointRouteBuilder app,
            List<Device_BENCHLAB> devices,
            ConcurrentDictionary<string, ConcurrentQueue<HistoryEntryDto>> history)
        {
            // Lists every device in the list with no uid filter, so this route never returns the
            // not-found error.
            app.MapGet("/devices", () => TypedResults.Ok(devices.Select(DtoMapper.ToSummaryDto).ToList()))
               .WithName("GetDevices")
               .WithSummary("All known devices, connected or not.");

            // The error helper wraps the built route before the summary is attached.
            OpenApiErrors.ProducesDeviceReadErrors(
                app.MapGet("/device/{uid}/info", Results<Ok<DeviceInfoDto>, JsonHttpResult<ErrorDto>> (string uid) =>
                {
                    var device = Find(devices, uid);
                    return device is null
                        ? NotFound(uid)
                        : TypedResults.Ok(DtoMapper.ToInfoDto(device));
                })
                .WithName("GetDeviceInfo"))
                .WithSummary("Vendor, product, firmware and sensor inventory for one device.");

            OpenApiErrors.ProducesDeviceReadErrors(
                app.MapGet("/device/{uid}/status", Results<Ok<DeviceStatusDto>, JsonHttpResult<ErrorDto>> (string uid) =>
                {
                    // LastUpdate is the server's UTC clock when the response is built, not a time
                    // read from the device.
                    var device = Find(devices, uid);
                    return device is null
                        ? NotFound(uid)
                        : TypedResults.Ok(new DeviceStatusDto(
                            Uid: device.UidString,
                            Name: device.Name,
                            Status: device.Status.ToString(),
                            Port: device.Port,
                            LastUpdate: DateTime.UtcNow,
                            SensorCount: device.SensorList.Count));
                })
                .WithName("GetDeviceStatus"))
                .WithSummary("Connection state of one device.");

            OpenApiErrors.ProducesDeviceReadErrors(
                app.MapGet("/device/{uid}/telemetry", Results<Ok<TelemetryDto>, JsonHttpResult<ErrorDto>> (string uid) =>
                {
                    // Timestamp is set per request, so two calls with unchanged sensors still
                    // differ here.
                    var device = Find(devices, uid);
                    return device is null
                        ? NotFound(uid)
                        : TypedResults.Ok(new TelemetryDto(
                            Uid: device.UidString,
                            Sensors: device.SensorList.Select(DtoMapper.ToReadingDto).ToList(),
                            Status: device.Status.ToString(),
                            Timestamp: DateTime.UtcNow));
                })
                .WithName("GetTelemetry"))
                .WithSummary("Latest reading of every sensor on one device.");

            OpenApiErrors.ProducesDeviceReadErrors(
                app.MapGet("/device/{uid}/telemetry/{sensor}", Results<Ok<SingleSensorDto>, JsonHttpResult<ErrorDto>> (string uid, string sensor) =>
                {
                    var device = Find(devices, uid);
                    if (device is null) return NotFound(uid);

                    // Matches ShortName ignoring case and takes the first hit, so "cpu" finds
                    // "CPU" and the response echoes the stored spelling in both Sensor and
                    // ShortName.
                    var s = device.SensorList.FirstOrDefault(
                        x => x.ShortName.Equals(sensor, StringComparison.OrdinalIgnoreCase));
                    // Uses its own message so a caller can tell a missing sensor from a missing
                    // device.
                    if (s is null)
                        return ApiErrors.NotFound($"Device '{uid}' has no sensor '{sensor}'.");

                    return TypedResults.Ok(new SingleSensorDto(
                        Uid: device.UidString,
                        Sensor: s.ShortName,
                        ShortName: s.ShortName,
                        Name: s.Name,
                        Value: DtoMapper.CleanValue(s),
                        Type: s.Type.ToString(),
                        Unit: DtoMapper.UnitFor(s.Type),
                        IsValid: s.IsValid,
                        Status: device.Status.ToString(),
                        Timestamp: DateTime.UtcNow));
                })
                .WithName("GetSensor"))
                .WithSummary("Latest reading of one sensor, by ShortName.");

            OpenApiErrors.ProducesDeviceReadErrors(
                app.MapGet("/device/{uid}/sensors", Results<Ok<SensorListDto>, JsonHttpResult<ErrorDto>> (string uid) =>
                {
                    // Same sensor order as the device's list, mapped without readings.
                    var device = Find(devices, uid);
                    return device is null
                        ? NotFound(uid)
                        : TypedResults.Ok(new SensorListDto(
                            device.UidString,
                            device.SensorList.Select(DtoMapper.ToUnitDto).ToList()));
                })
                .WithName("GetSensors"))
                .WithSummary("Sensor inventory without readings.");

            OpenApiErrors.ProducesDeviceQueryErrors(
                app.MapGet("/device/{uid}/history", Results<Ok<HistoryDto>, JsonHttpResult<ErrorDto>> (string uid, int? limit, int? skip) =>
                {
                    var device = Find(devices, uid);
                    if (device is null) return NotFound(uid);

                    // Missing query values fall back to 10 entries from offset 0; validation runs
                    // on these defaults too, so only explicit bad values are rejected.
                    var take = limit ?? DefaultHistoryLimit;
                    var offset = skip ?? 0;
                    if (take < 1) return ApiErrors.BadRequest("limit must be at least 1.");
                    if (offset < 0) return ApiErrors.BadRequest("skip must not be negative.");

                    // Clamps only after validation: limit=500 becomes 100, while limit=0 or
                    // skip=-1 already returned 400.
                    take = Math.Min(take, MaxHistoryLimit);

                    // A known device with no queue yet gets an empty page and a total of 0 rather
                    // than an error.
                    if (!history.TryGetValue(device.UidString, out var queue))
                        return TypedResults.Ok(new HistoryDto(device.UidString, Array.Empty<HistoryEntryDto>(), 0));

                    // A ConcurrentQueue enumerates oldest first, so skip counts from the oldest
                    // entry; Reverse then orders only this page newest first, e.g. entries 1..5
                    // with skip=1, limit=2 give [3, 2].
                    var page = queue.Skip(offset).Take(take).Reverse().ToList();
                    return TypedResults.Ok(new HistoryDto(device.UidString, page, queue.Count));
                })
                .WithName("GetHistory"))
                .WithSummary("Recent telemetry snapshots.");
        }

        /// <summary>
        /// Case-insensitive uid match returning the first device; null when none matches, which
        /// each route turns into a not-found error.
        /// </summary>
        private static Device_BENCHLAB? Find(List<Device_BENCHLAB> devices, string uid) =>
            devices.FirstOrDefault(d => d.UidString.Equals(uid, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Shared not-found result for every per-device route, quoting the uid exactly as the
        /// caller sent it.
        /// </summary>
        private static JsonHttpResult<ErrorDto> NotFound(string uid) =>
            ApiErrors.NotFound($"No device with uid '{uid}'.");
    }
}
