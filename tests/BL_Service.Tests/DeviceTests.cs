/*
 * Runs the service end to end through HTTP, its event WebSocket and the per-device named pipes,
 * all reached through the ServiceProcess helper. Each test takes a device from SharedService by
 * port name, which gives its uid and the JSON record that PipeName turns into a pipe name. Tests
 * that watch events connect first and consume the "hello" frame, so later ReceiveAsync calls only
 * see what follows. After Unplug or Plug, the tests wait on both the event stream and the HTTP
 * device list.
 */
using System.Net;
using System.Net.WebSockets;
using System.Text.Json;

namespace BL_Service.Tests;

/// <summary>Jobs 2, 3 and 19: devices coming and going, the poller, and the event stream.</summary>
[Collection("service")]
public sealed class DeviceTests
{
    /// <summary>
    /// The fixture comes from the "service" collection, so every test here talks to the same
    /// running service. Each test in this class uses its own port so that one test's effects stay
    /// apart from another's.
    /// </summary>
    private readonly SharedService _shared;

    public DeviceTests(SharedService shared) => _shared = shared;

    private ServiceProcess Service => _shared.Service;

    [Fact]
    public async Task UnpluggedDeviceStaysListedAndComesBackOnTheSameEntryAndPipe()
    {
        var (uid, device) = await _shared.DeviceAsync("COM15");
        // The pipe name is taken before the unplug, so the checks below can show that the same
        // pipe still answers while the device is gone and after it returns.
        string pipe = ServiceProcess.PipeName(device);
        using var socket = await Service.ConnectEventsAsync();
        await ServiceProcess.ReceiveAsync(socket, "hello");

        Service.Unplug("COM15");
        // The predicate skips device frames for other uids, since other devices on the shared
        // service can raise events too.
        JsonElement gone = await ServiceProcess.ReceiveAsync(socket, "device", f => f.GetProperty("uid").GetString() == uid);
        Assert.Equal("disconnected", gone.GetProperty("event").GetString());
        // Waiting for the HTTP status as well as the event makes sure the device list has caught
        // up before the save is tried.
        await Service.WaitForDeviceAsync("COM15", "Disconnected");
        // A write to a device that is still listed but disconnected answers 503, not 404.
        Assert.Equal(HttpStatusCode.ServiceUnavailable,
            (await Service.SendJsonAsync(HttpMethod.Post, $"/device/{uid}/config/save", null)).StatusCode);
        // The pipe stays open while the device is away and reports the status in its sensor list
        // reply.
        Assert.Contains("\"Status\":\"Disconnected\"", await ServiceProcess.PipeAsync(pipe, "GetUpdatedSensorList"));

        Service.Plug("COM15");
        JsonElement back = await ServiceProcess.ReceiveAsync(socket, "device", f => f.GetProperty("uid").GetString() == uid);
        Assert.Equal("connected", back.GetProperty("event").GetString());
        // The re-plugged port must come back with the same uid, and only one entry for the port
        // may be listed.
        JsonElement again = await Service.WaitForDeviceAsync("COM15");
        Assert.Equal(uid, again.GetProperty("uid").GetString());
        Assert.Single((await Service.GetJsonAsync("/devices")).EnumerateArray(), d => d.GetProperty("port").GetString() == "COM15");
        Assert.Contains("\"Success\":true", await ServiceProcess.PipeAsync(pipe, "GetUpdatedSensorList"));
    }

    [Fact]
    public async Task PollerRefreshesSensorsAndKeepsHistoryUpToItsLength()
    {
        var (uid, _) = await _shared.DeviceAsync("COM16");
        // Until re-runs the check until it holds, using the label when it gives up. The history
        // has to fill to 20 and, even when asked for 100 entries, must return exactly 20, so 20 is
        // the length it is capped at.
        await ServiceProcess.Until(async () =>
            (await Service.GetJsonAsync($"/device/{uid}/history?limit=100")).GetProperty("total").GetInt32() == 20, "a full history");
        JsonElement history = await Service.GetJsonAsync($"/device/{uid}/history?limit=100");
        Assert.Equal(20, history.GetProperty("entries").GetArrayLength());

        // A changed i12 reading after the first read shows that the poller keeps refreshing
        // sensors.
        double first = (await Service.GetJsonAsync($"/device/{uid}/telemetry/i12")).GetProperty("value").GetDouble();
        await ServiceProcess.Until(async () =>
            (await Service.GetJsonAsync($"/device/{uid}/telemetry/i12")).GetProperty("value").GetDouble() != first, "a new reading");
    }

    [Fact]
    public async Task EventStreamGreetsSubscribesAndStreamsTelemetry()
    {
        var (uid, _) = await _shared.DeviceAsync("COM17");
        using var socket = await Service.ConnectEventsAsync();
        JsonElement hello = await ServiceProcess.ReceiveAsync(socket, "hello");
        // The hello frame carries the poll interval and lists the known devices, including this
        // one.
        Assert.Equal(200, hello.GetProperty("pollIntervalMs").GetInt32());
        Assert.Contains(hello.GetProperty("devices").EnumerateArray(), d => d.GetProperty("uid").GetString() == uid);

        // Subscribing to one uid makes the reply report all as false and echo that uid.
        await ServiceProcess.SendAsync(socket, $$"""{"type":"subscribe","uids":["{{uid}}"]}""");
        JsonElement subscribed = await ServiceProcess.ReceiveAsync(socket, "subscribed");
        Assert.False(subscribed.GetProperty("all").GetBoolean());
        Assert.Equal(uid, subscribed.GetProperty("uids")[0].GetString());

        // With the subscription narrowed, each of five telemetry frames must belong to the
        // subscribed device, with V33 between 3.0 and 3.6.
        for (int i = 0; i < 5; i++)
        {
            JsonElement telemetry = await ServiceProcess.ReceiveAsync(socket, "telemetry");
            Assert.Equal(uid, telemetry.GetProperty("uid").GetString());
            Assert.InRange(telemetry.GetProperty("v").GetProperty("V33").GetDouble(), 3.0, 3.6);
        }

        // Ping still gets a pong after telemetry has been flowing.
        await ServiceProcess.SendAsync(socket, """{"type":"ping"}""");
        await ServiceProcess.ReceiveAsync(socket, "pong");
    }

    [Fact]
    public async Task EventStreamAnswersBadMessagesWithErrorFrames()
    {
        using var socket = await Service.ConnectEventsAsync();
        await ServiceProcess.ReceiveAsync(socket, "hello");
        // An empty uid list is accepted and confirmed with a subscribed frame.
        await ServiceProcess.SendAsync(socket, """{"type":"subscribe","uids":[]}""");
        await ServiceProcess.ReceiveAsync(socket, "subscribed");

        // Broken JSON, a missing type, an unknown type, a uids field that is not an array, and a
        // 5000-space message must each get an invalid-argument error frame, with the socket left
        // open for the next message.
        foreach (string bad in new[] { "{oops", """{"kind":"ping"}""", """{"type":"dance"}""", """{"type":"subscribe","uids":7}""", new string(' ', 5000) })
        {
            await ServiceProcess.SendAsync(socket, bad);
            JsonElement error = await ServiceProcess.ReceiveAsync(socket, "error");
            Assert.Equal("invalid-argument", error.GetProperty("error").GetString());
        }

        // One message past a mebibyte closes the connection.
        var chunk = new byte[64 * 1024];
        // Seventeen 64 KiB fragments with endOfMessage false form one message of 1,114,112 bytes,
        // over 1,048,576. The loop stops early if the service closes the socket partway through.
        for (int i = 0; i < 17 && socket.State == WebSocketState.Open; i++)
            await socket.SendAsync(chunk, WebSocketMessageType.Text, false, CancellationToken.None);
        var buffer = new byte[4096];
        try
        {
            // The ten-second token limits how long the test waits for the close.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            while (true)
            {
                var result = await socket.ReceiveAsync(buffer, timeout.Token);
                // Data frames that were already queued before the close frame are skipped.
                if (result.MessageType != WebSocketMessageType.Close) continue;
                Assert.Equal(WebSocketCloseStatus.MessageTooBig, result.CloseStatus);
                break;
            }
        }
        catch (WebSocketException)
        {
            // The service aborts the connection right after its close frame.
        }
        // Whether the close frame was read or the socket was aborted, the connection must end up
        // not open.
        Assert.NotEqual(WebSocketState.Open, socket.State);
    }

    [Fact]
    public async Task EventStreamRefusesPlainRequestsAndForeignOrigins()
    {
        // A plain GET without a WebSocket upgrade is refused with 400.
        var plain = await Service.Http.GetAsync("/events");
        Assert.Equal(HttpStatusCode.BadRequest, plain.StatusCode);

        var socket = new ClientWebSocket();
        // An Origin header that is not allowed makes the handshake fail, which ClientWebSocket
        // reports as a WebSocketException.
        socket.Options.SetRequestHeader("Origin", "https://evil.example");
        await Assert.ThrowsAsync<WebSocketException>(() =>
            socket.ConnectAsync(new Uri($"ws://127.0.0.1:{Service.Port}/events"), CancellationToken.None));
    }
}
