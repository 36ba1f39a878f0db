/*
 * Maps GET /events, which upgrades a request to a WebSocket and hands the socket to the EventHub
 * for streaming. The handler rejects in a fixed order: a disallowed Origin gives 403, a
 * non-WebSocket request gives 400, and a full hub gives 503. Only after a slot is reserved does it
 * accept the socket and run the client loop. The finally block gives the slot back however that
 * loop ends.
 */
using System.Net.WebSockets;
using System.Text.Json;
using BL_Service.Events;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace BL_Service.Api;

/// <summary>
/// The WebSocket telemetry and device-event stream.
/// </summary>
public static class EventsEndpoints
{
    /// <summary>WebSocket keep-alive interval and timeout for accepted event stream sockets.</summary>
    private static readonly TimeSpan Heartbeat = TimeSpan.FromSeconds(15);

    public static void Map(IEndpointRouteBuilder app, EventHub hub, string[] allowedOrigins,
        Func<ReadOnlyMemory<byte>> buildHelloFrame)
    {
        app.MapGet("/events", async (HttpContext context, CancellationToken ct) =>
        {
            var origin = context.Request.Headers.Origin.ToString();
            // A missing or empty Origin header skips the allow-list check, so clients that send no
            // Origin can connect without being listed.
            if (!string.IsNullOrEmpty(origin) && !OriginGuard.IsAllowed(allowedOrigins, origin))
            {
                await ApiErrors.WriteAsync(context, StatusCodes.Status403Forbidden, "forbidden-origin",
                    $"Origin '{origin}' is not allowed to open the event stream. Add it to " +
                    "ApiSettings:CorsOrigins if this is intentional.");
                return;
            }

            if (!context.WebSockets.IsWebSocketRequest)
            {
                await ApiErrors.WriteAsync(context, StatusCodes.Status400BadRequest, "invalid-argument",
                    "GET /events is a WebSocket endpoint; connect with ws:// and an Upgrade header.");
                return;
            }

            // The slot check comes after both rejections so a refused request never holds a slot;
            // the cap is the hub's EventHub.MaxClients.
            if (!hub.TryReserveClientSlot())
            {
                await ApiErrors.WriteAsync(context, StatusCodes.Status503ServiceUnavailable,
                    "busy", $"The service already has the maximum of {EventHub.MaxClients} event stream clients. Retry later.");
                return;
            }

            try
            {
                // The same 15-second Heartbeat value serves as both the keep-alive ping interval
                // and the timeout for a reply.
                using var socket = await context.WebSockets.AcceptWebSocketAsync(new WebSocketAcceptContext
                {
                    KeepAliveInterval = Heartbeat,
                    KeepAliveTimeout = Heartbeat,
                });
                // The hello frame is built anew for each connection by calling the delegate here.
                // The request's cancellation token ends the client loop when the connection is
                // aborted.
                await hub.RunClientAsync(socket, buildHelloFrame(), ct);
            }
            finally
            {
                // Releasing in finally frees the slot even if the accept or RunClientAsync throws.
                // Without it, each failure would leak a slot until every new client got 503.
                hub.ReleaseClientSlot();
            }
        })
        .WithName("Events")
        .ExcludeFromDescription() // a WebSocket upgrade has no OpenAPI representation
        .WithSummary("WebSocket stream of telemetry and device events. See docs/events.md.");
    }
}
