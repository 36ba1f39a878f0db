/*
 * Launches the service as a separate process through ServiceProcess and checks, over HTTP and its
 * event WebSocket, how requests are let in: the token, the origin check on writes, CORS preflights
 * and host filtering. Each test starts its own process, which is disposed when the test ends. The
 * first test waits on /health before asking anything else.
 */
using System.Net;
using System.Net.WebSockets;
using System.Text.Json.Nodes;

namespace BL_Service.Tests;

/// <summary>Job 20: the token, OriginGuard, CORS and host filtering.</summary>
public sealed class AccessTests
{
    private const string Token = "correct-horse-battery-staple";

    [Fact]
    public async Task TokenGuardsEveryRouteButHealthAndTheStreamTakesItFromTheQuery()
    {
        await using var service = ServiceProcess.Launch(s =>
        {
            s["ApiSettings"]!["Token"] = Token;
            // The configured origin ends in a slash while the requests below send it without one,
            // so the preflight check also shows that the two count as the same origin.
            s["ApiSettings"]!["CorsOrigins"] = new JsonArray("https://dash.example/");
        });
        await ServiceProcess.Until(async () =>
        {
            try { return (await service.Http.GetAsync("/health")).IsSuccessStatusCode; }
            catch (HttpRequestException) { return false; }
        }, "the service");

        Assert.Equal(HttpStatusCode.Unauthorized, (await service.Http.GetAsync("/devices")).StatusCode);
        // A token in the query string is refused on plain HTTP routes. Only the event stream takes
        // it from there, as the connect below shows.
        Assert.Equal(HttpStatusCode.Unauthorized, (await service.Http.GetAsync($"/devices?token={Token}")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await service.SendJsonAsync(HttpMethod.Get, "/devices", null, ("X-Benchlab-Token", Token + "x"))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await service.SendJsonAsync(HttpMethod.Get, "/devices", null, ("X-Benchlab-Token", Token))).StatusCode);

        // The stream's first message is expected to be hello, which shows that the handshake got
        // through with the query token.
        using var socket = await service.ConnectEventsAsync($"?token={Token}");
        await ServiceProcess.ReceiveAsync(socket, "hello");
        // A wrong token refuses the WebSocket handshake, which the client reports as a
        // WebSocketException rather than as a status code.
        await Assert.ThrowsAsync<WebSocketException>(() => service.ConnectEventsAsync("?token=wrong"));

        // CORS answers the configured origin's preflight, token header included, without a token.
        var preflight = new HttpRequestMessage(HttpMethod.Options, "/service/config");
        preflight.Headers.Add("Origin", "https://dash.example");
        preflight.Headers.Add("Access-Control-Request-Method", "PUT");
        preflight.Headers.Add("Access-Control-Request-Headers", "x-benchlab-token,content-type");
        var answer = await service.Http.SendAsync(preflight);
        Assert.Equal("https://dash.example", answer.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Contains("X-Benchlab-Token", string.Join(",", answer.Headers.GetValues("Access-Control-Allow-Headers")));

        var allowed = await service.SendJsonAsync(HttpMethod.Post, "/device/nope/config/save", null,
            ("X-Benchlab-Token", Token), ("Origin", "https://dash.example"));
        // A 404 rather than a 401 or 403 shows that the request passed both the token and the
        // origin check and reached routing, where the device id is unknown.
        Assert.Equal(HttpStatusCode.NotFound, allowed.StatusCode);
    }

    [Fact]
    public async Task ForeignOriginsCrossSiteWritesAndUnknownHostsAreRefused()
    {
        // These requests carry no token and the allowed ones still succeed, so here only the
        // origin, fetch-site and host checks decide.
        await using var service = await ServiceProcess.StartAsync();
        string body = """{"poll":{}}""";
        Assert.Equal(HttpStatusCode.Forbidden,
            (await service.SendJsonAsync(HttpMethod.Put, "/service/config", body, ("Origin", "https://evil.example"))).StatusCode);
        // With no Origin header, a Sec-Fetch-Site of cross-site alone is enough to refuse a write.
        Assert.Equal(HttpStatusCode.Forbidden,
            (await service.SendJsonAsync(HttpMethod.Put, "/service/config", body, ("Sec-Fetch-Site", "cross-site"))).StatusCode);
        // A local origin on port 1420 is let through, even with a trailing slash.
        Assert.Equal(HttpStatusCode.OK,
            (await service.SendJsonAsync(HttpMethod.Put, "/service/config", body, ("Origin", "http://localhost:1420/"))).StatusCode);
        // Reads are not origin-checked: the foreign origin that is refused on PUT gets 200 on GET.
        Assert.Equal(HttpStatusCode.OK,
            (await service.SendJsonAsync(HttpMethod.Get, "/devices", null, ("Origin", "https://evil.example"))).StatusCode);

        var foreignHost = new HttpRequestMessage(HttpMethod.Get, "/health");
        foreignHost.Headers.Host = "evil.example";
        // A Host header that names no allowed host gets 400, even on /health, which otherwise
        // answers without a token.
        Assert.Equal(HttpStatusCode.BadRequest, (await service.Http.SendAsync(foreignHost)).StatusCode);
    }
}
