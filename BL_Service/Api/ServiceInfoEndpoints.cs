using System;
using System.Collections.Generic;
using System.Linq;
using BENCHLAB_Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Routing;

namespace BL_Service.Api;

/// <summary>
///     Service-level endpoints: GET /, /health, /status.
/// </summary>
public static class ServiceInfoEndpoints
{
    /// <summary>
    ///     Paths the host actually maps, surfaced by GET / so a client can discover the surface
    ///     without reading the host's source. Keep it in step with the Map calls.
    /// </summary>
    private static readonly IReadOnlyList<string> KnownEndpoints =
    [
        "/health",
        "/status",
        "/devices",
        "/device/{uid}/info",
        "/device/{uid}/status",
        "/device/{uid}/telemetry",
        "/device/{uid}/telemetry/{sensor}",
        "/device/{uid}/history",
        "/device/{uid}/sensors",
        "/service/config",
        "/service/restart",
        "/service/log",
        "/openapi.json",
        "/events"
    ];

    /// <summary>
    ///     Maps the service info endpoints onto the API app.
    /// </summary>
    /// <param name="app">The route builder.</param>
    /// <param name="devices">The device list (counts, /health's totals and /status's summaries).</param>
    public static void Map(IEndpointRouteBuilder app, List<Device_BENCHLAB> devices)
    {
        // The device count is read from the shared list at request time, so it follows devices
        // being added or removed without remapping.
        app.MapGet("/", () => TypedResults.Ok(new ServiceInfoDto(
                "Benchlab Service API", ServiceVersion.Informational, ServiceClock.UptimeSeconds,
                ServiceClock.StartedAtUtc, devices.Count, KnownEndpoints)))
            .WithName("GetServiceInfo")
            .WithSummary("Service name, version, uptime and endpoint index.");

        // Counts only devices currently reporting Connected; the status string is always "healthy"
        // whenever the endpoint answers.
        app.MapGet("/health", () => TypedResults.Ok(new HealthDto("healthy", DateTime.UtcNow,
                devices.Count(d => d.Status == DeviceStatus.Connected))))
            .WithName("GetHealth")
            .WithSummary("Liveness probe. The only endpoint exempt from token authentication.");

        // Each device is mapped to its summary on every request, so /status reflects current
        // device state rather than a cached snapshot.
        app.MapGet("/status", () => TypedResults.Ok(new ServiceStatusDto("Benchlab Service",
                ServiceVersion.Informational, ServiceClock.UptimeSeconds,
                devices.Select(DtoMapper.ToSummaryDto).ToList())))
            .WithName("GetStatus")
            .WithSummary("Service summary with the current device list.");
    }
}

/// <summary>
///     The body of PUT /service/config. Only <see cref="Poll" /> may be changed over the API;
///     it is read as a <see cref="System.Text.Json.JsonElement" /> so the handler can 400 an
///     absent, null, or non-object body with a precise message.
///     <see cref="Extra" /> catches undeclared members (matching is case-sensitive) so the
///     handler can reject them explicitly rather than the binder silently dropping them.
/// </summary>
public sealed class ServiceConfigUpdateDto
{
    /// <summary>
    ///     The partial poll update, kept raw for the explicit 400 checks.
    /// </summary>
    public System.Text.Json.JsonElement Poll { get; set; }

    /// <summary>
    ///     Undeclared members; any entry is a 400.
    /// </summary>
    [System.Text.Json.Serialization.JsonExtensionData]
    public Dictionary<string, System.Text.Json.JsonElement>? Extra { get; set; }
}

/// <summary>
///     The optional members of the poll update, kept raw so absence (keep current)
///     and null (400) are distinguishable.
/// </summary>
public sealed class PollUpdateDto
{
    /// <summary>
    ///     Optional. The poll interval, in milliseconds; absent keeps the current value.
    /// </summary>
    public System.Text.Json.JsonElement IntervalMs { get; set; }

    /// <summary>
    ///     Optional. The rolling history length, in rows; absent keeps the current value.
    /// </summary>
    public System.Text.Json.JsonElement HistoryLength { get; set; }

    /// <summary>
    ///     Undeclared members inside the poll object; any entry is a 400.
    /// </summary>
    [System.Text.Json.Serialization.JsonExtensionData]
    public Dictionary<string, System.Text.Json.JsonElement>? Extra { get; set; }
}

/// <summary>
///     The documented request-body shape of PUT /service/config – documentation only; the handler
///     reads the members by hand so each can be tri-valued (absent / null / typed value).
/// </summary>
public sealed class ServiceConfigUpdateRequestSchema
{
    /// <summary>
    ///     The only group the API can change. Any other key at the top level is a 400.
    /// </summary>
    public PollUpdateRequestSchema Poll { get; set; } = new();
}

/// <summary>
///     The documented request-body shape of the poll update. An update is a PATCH-style merge:
///     send only the members to change, send none to change nothing. Unknown members are a 400.
/// </summary>
public sealed class PollUpdateRequestSchema
{
    /// <summary>
    ///     Optional. The poll interval, in milliseconds; absent keeps the current value.
    /// </summary>
    public int IntervalMs { get; set; }

    /// <summary>
    ///     Optional. The rolling history length, in rows; absent keeps the current value.
    /// </summary>
    public int HistoryLength { get; set; }
}
