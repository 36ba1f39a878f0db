/*
 * Maps four HTTP endpoints: read and edit the poll configuration, restart the process, and read
 * the in-memory log tail. GET and a successful PUT both build the same configuration view through
 * ToDto. PUT refuses work while the shared ServiceQuiesce reports draining. It validates the raw
 * JSON member by member, then merges changes inside the store's UpdateAsync so validation sees the
 * combined values. Restart starts RestartAsync once per mapping; that drains through the quiesce,
 * answers 202, and exits with RestartExitCode after a short delay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using BL_Service.Configuration;
using BL_Service.Http;
using BL_Service.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Routing;

namespace BL_Service.Api;

/// <summary>
///     Service-level endpoints (GET/PUT /service/config, POST /service/restart, GET /service/log).
/// </summary>
public static class ServiceEndpoints
{
    /// <summary>
    ///     Exit code the restart endpoint uses so a host can distinguish "deliberate restart" from other exits.
    /// </summary>
    public const int RestartExitCode = 17;

    /// <summary>
    /// Used when the tail query is omitted; it is still clamped to the ring's capacity, so a ring
    /// of 100 returns at most 100 lines.
    /// </summary>
    private const int DefaultLogTail = 200;

    /// <summary>
    ///     Request bodies: match member names case-sensitively (the /setup convention) and reject
    ///     undeclared members (read by <see cref="HttpRequestJsonExtensions.ReadFromJsonAsync{TValue}(HttpRequest,JsonSerializerOptions,CancellationToken)" />).
    /// </summary>
    private static readonly JsonSerializerOptions RequestBodyOptions =
        new(ApiJson.Options) { PropertyNameCaseInsensitive = false };

    /// <summary>
    ///     Maps the service-level endpoints onto the API app.
    /// </summary>
    /// <param name="app">The route builder.</param>
    /// <param name="configStore">The editable config store backing the poll group.</param>
    /// <param name="logRing">The in-memory log ring read by /service/log.</param>
    /// <param name="quiesce">Quiesce state; PUT while draining, and every restart call.</param>
    /// <param name="processExit">How a restart actually ends this process.</param>
    public static void Map(
        IEndpointRouteBuilder app,
        ServiceConfigStore configStore,
        LogRing logRing,
        ServiceQuiesce quiesce,
        IProcessExit processExit)
    {
        // Reads the store at request time, so each GET reflects the latest saved poll values.
        app.MapGet("/service/config", () => TypedResults.Ok(ToDto(configStore)))
            .WithName("GetServiceConfig")
            .WithSummary("The poll configuration and the informational (read-only) api bind address.");

        // The lambda only adapts the context; parsing, validation and persistence all happen in
        // HandlePutAsync, whose result union covers the 200 and every error body.
        app.MapPut("/service/config", async Task<Results<Ok<ConfigUpdateResultDto>, JsonHttpResult<ErrorDto>>> (HttpContext context) =>
                await HandlePutAsync(context, configStore, quiesce))
            .Accepts<ServiceConfigUpdateRequestSchema>("application/json")
            .ProducesInvalidArgument()
            .ProducesForbiddenOrigin()
            .ProducesBusy()
            .ProducesApiErrors(StatusCodes.Status502BadGateway)
            .WithName("SetServiceConfig")
            .WithSummary("Merges a partial poll.* body over the current configuration and persists it. " +
                         "api.* is read-only: 400.");

        // Captured by the restart closure and shared by every request to that route; once set it
        // is never cleared, so later calls await the same task and get the same result.
        Task<RestartResultDto>? restartTask = null;
        object restartSync = new();
        app.MapPost("/service/restart", async () =>
            {
                // Single-flight: a concurrent caller gets the same result instead of a second
                // quiesce.
                Task<RestartResultDto> task;
                // The lock makes the check-and-assign atomic, so two simultaneous posts cannot
                // both start RestartAsync; the await happens outside the lock.
                lock (restartSync)
                {
                    restartTask ??= RestartAsync(quiesce, processExit);
                    task = restartTask;
                }

                var result = await task.ConfigureAwait(false);
                // 202 because the process exit follows after the response is sent.
                return TypedResults.Json(result, ApiJson.Options, statusCode: StatusCodes.Status202Accepted);
            })
            .Produces<RestartResultDto>(StatusCodes.Status202Accepted)
            .ProducesForbiddenOrigin()
            .WithName("RestartService")
            .WithSummary(
                "Quiesces device writes and any config save, then exits so the SCM restarts the service.");

        app.MapGet("/service/log", Results<Ok<LogDto>, JsonHttpResult<ErrorDto>> (int? tail) =>
            {
                var effectiveTail = tail ?? DefaultLogTail;
                // Example: tail=0 or tail=-5 gives 400, an absent tail gives 200 lines, and
                // tail=5000 with a capacity of 1000 becomes 1000.
                if (effectiveTail < 1)
                    return ApiErrors.BadRequest("tail must be at least 1.");

                effectiveTail = Math.Min(effectiveTail, logRing.Capacity);
                List<LogLineDto> lines = logRing.Tail(effectiveTail)
                    .Select(l => new LogLineDto(l.TimestampUtc, l.Level, l.Category, l.Message))
                    .ToList();
                // Count is the number actually returned, which is lower than the requested tail
                // when the ring holds fewer lines.
                return TypedResults.Ok(new LogDto(lines, lines.Count, logRing.Capacity));
            })
            .ProducesInvalidArgument()
            .WithName("GetServiceLog")
            .WithSummary("Recent log lines from the in-memory ring, oldest first (newest last).");
    }

    private static ServiceConfigDto ToDto(ServiceConfigStore configStore)
    {
        // Current is read once so the interval and history length come from the same snapshot.
        var poll = configStore.Current;
        return new ServiceConfigDto(
            new ApiInfoDto(configStore.ApiHost, configStore.ApiPort),
            new PollConfigDto(poll.IntervalMs, poll.HistoryLength));
    }

    /// <summary>
    /// Steps run in order: busy check, body parse, unknown top-level keys, poll shape, per-field
    /// integers, then merged validation and save; the first failure returns.
    /// </summary>
    private static async Task<Results<Ok<ConfigUpdateResultDto>, JsonHttpResult<ErrorDto>>>
        HandlePutAsync(HttpContext context, ServiceConfigStore configStore, ServiceQuiesce quiesce)
    {
        // Checked before reading the body so a draining service does not start a config save.
        if (quiesce.IsQuiescing)
            return ApiErrors.ServiceBusy("The service is restarting; try again once it has come back.");

        ServiceConfigUpdateDto? root;
        try
        {
            // Malformed JSON throws JsonException; a body that is the literal null yields a null
            // root, handled below.
            root = await context.Request.ReadFromJsonAsync<ServiceConfigUpdateDto>(
                RequestBodyOptions, context.RequestAborted).ConfigureAwait(false);
        }
        catch (JsonException)
        {
            return ApiErrors.BadRequest("The request body is not valid JSON.");
        }

        if (root == null)
            return ApiErrors.BadRequest("A configuration body is required.");

        // Only the first unknown key is named. Because names match case-sensitively, {"api":{...}}
        // and {"Poll":{...}} both land here.
        if (root.Extra is { Count: > 0 })
        {
            var unknown = root.Extra.Keys.First();
            return ApiErrors.BadRequest($"Unknown key '{unknown}'; PUT /service/config can only change 'poll' " +
                                        "(matched case-sensitively). api.* is deployment configuration and is read-only over the API.");
        }

        int? newIntervalMs = null;
        int? newHistoryLength = null;
        // An absent poll key leaves the element at its default, Undefined; the update then still
        // runs, using the current values.
        switch (root.Poll.ValueKind)
        {
            case JsonValueKind.Undefined:
                break;
            case JsonValueKind.Object:
                PollUpdateDto? poll;
                try
                {
                    // Deserializing the element with the same case-sensitive options routes nested
                    // unknown keys into poll.Extra.
                    poll = JsonSerializer.Deserialize<PollUpdateDto>(root.Poll, RequestBodyOptions);
                }
                catch (JsonException)
                {
                    return ApiErrors.BadRequest("poll must be an object.");
                }

                if (poll == null)
                    return ApiErrors.BadRequest("poll must be an object.");

                if (poll.Extra is { Count: > 0 })
                {
                    var unknown = poll.Extra.Keys.First();
                    return ApiErrors.BadRequest(
                        $"Unknown key 'poll.{unknown}' (matched case-sensitively).");
                }

                // Members not sent stay null here and are filled from the current values during
                // the merge.
                if (!TryReadOptionalInt(poll.IntervalMs, "intervalMs", out newIntervalMs, out var intervalError))
                    return ApiErrors.BadRequest(intervalError);
                if (!TryReadOptionalInt(poll.HistoryLength, "historyLength", out newHistoryLength, out var historyError))
                    return ApiErrors.BadRequest(historyError);

                break;
            case JsonValueKind.Null:
                return ApiErrors.BadRequest("poll must not be null; omit the key entirely to leave the " +
                                            "configuration unchanged.");
            default:
                return ApiErrors.BadRequest("poll must be an object.");
        }

        try
        {
            // The merge runs against the store's current config. For example,
            // {"poll":{"intervalMs":500}} keeps the stored historyLength, and validation checks
            // the combined pair.
            await configStore.UpdateAsync(current =>
            {
                var intervalMs = newIntervalMs ?? current.IntervalMs;
                var historyLength = newHistoryLength ?? current.HistoryLength;
                var errors = ServiceConfigStore.Validate(intervalMs, historyLength);
                // Throwing aborts the update from inside the callback; the catch below turns it
                // into a 400 with all messages joined by spaces.
                if (errors.Count > 0)
                    throw new ConfigValidationException(errors);

                return new PollConfig(intervalMs, historyLength);
            }, context.RequestAborted).ConfigureAwait(false);
        }
        catch (ConfigValidationException ex)
        {
            return ApiErrors.BadRequest(string.Join(" ", ex.Errors));
        }
        catch (TimeoutException ex)
        {
            // Busy: the bounded save lock could not be taken in time. Retryable.
            return ApiErrors.ServiceBusy(ex.Message);
        }
        catch (JsonException ex)
        {
            // Raised by UpdateAsync rather than the request body, which was fully parsed above;
            // the message names the store's file.
            return ApiErrors.BadRequest(
                $"'{configStore.FilePath}' is not valid JSON, so it cannot be updated in place: {ex.Message}");
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            // IO and permission failures map to the write-failure error; any other exception
            // propagates.
            return ApiErrors.WriteFail($"Could not persist the configuration: {ex.Message}");
        }

        // The body carries the store's values after the save, built through ToDto.
        return TypedResults.Ok(new ConfigUpdateResultDto(false, ToDto(configStore)));
    }

    /// <summary>
    ///     Reads an optional integer member; absent leaves it unchanged.
    /// </summary>
    private static bool TryReadOptionalInt(JsonElement element, string fieldName, out int? value, out string error)
    {
        // Example: 1.5 or 3000000000 is a Number but fails TryGetInt32, so it falls to the default
        // case and reports "must be an integer"; a quoted "500" does too.
        switch (element.ValueKind)
        {
            case JsonValueKind.Undefined:
                value = null;
                error = string.Empty;
                return true;
            case JsonValueKind.Null:
                value = null;
                error = $"poll.{fieldName} must not be null; omit it to leave it unchanged.";
                return false;
            case JsonValueKind.Number when element.TryGetInt32(out var v):
                value = v;
                error = string.Empty;
                return true;
            default:
                value = null;
                error = $"poll.{fieldName} must be an integer.";
                return false;
        }
    }

    /// <summary>
    ///     Runs the quiesce drain, then triggers the shutdown the restart contract needs.
    /// </summary>
    private static async Task<RestartResultDto> RestartAsync(ServiceQuiesce quiesce, IProcessExit processExit)
    {
        // Awaits the drain before scheduling the exit, so the exit is not triggered until the
        // quiesce has run.
        await quiesce.RunAsync().ConfigureAwait(false);

        // Exit on a background task so THIS response – and its log line – are flushed first.
        _ = Task.Run(async () =>
        {
            // Give Kestrel a moment to flush this response before the process goes away.
            await Task.Delay(TimeSpan.FromMilliseconds(500)).ConfigureAwait(false);
            // Runs on a thread-pool task after 500 ms, while the returned DTO is sent in the
            // meantime.
            processExit.Exit(RestartExitCode);
        });

        // Built without waiting for the delayed exit, so the caller receives it before the process
        // ends.
        return new RestartResultDto(true, RestartExitCode,
            "The service process is exiting; the Service Control Manager restarts it. When run in the foreground it simply exits.");
    }
}
