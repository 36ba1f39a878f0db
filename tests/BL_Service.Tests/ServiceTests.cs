/*
 * Covers startup validation, running without the HTTP API, the service config endpoint, the log
 * endpoint and restart. Each test starts its own ServiceProcess rather than the shared one,
 * because it changes settings or ends the process.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BL_Service.Tests;

/// <summary>Jobs 1, 16, 17 and 18: the start and its settings, the service config, log and restart.</summary>
public sealed class ServiceTests
{
    [Fact]
    public async Task BadSettingsStopTheStartWithEveryMessage()
    {
        // Launch is used instead of StartAsync because the service is expected to exit before
        // /health ever answers.
        await using var service = ServiceProcess.Launch(s =>
        {
            s["ApiSettings"]!["Port"] = 70000;
            s["ApiSettings"]!["Host"] = "0.0.0.0";
        });
        Assert.NotEqual(0, await service.WaitForExitAsync());
        // Both messages must appear, so validation reports every bad setting before the process
        // exits rather than stopping at the first.
        Assert.Contains("ApiSettings:Port must be between 0 and 65535.", service.Output);
        Assert.Contains("ApiSettings:Token is required when ApiSettings:Host is not a loopback address.", service.Output);
    }

    [Fact]
    public async Task DisabledApiRunsTheDeviceSideWithoutListening()
    {
        await using var service = ServiceProcess.Launch(s => s["ApiSettings"]!["Enabled"] = false);
        // Waits for the monitor's startup line before plugging, so the new file is seen by running
        // watchers.
        await ServiceProcess.Until(() => Task.FromResult(service.Output.Contains("ComPortMonitor: WMI watchers started.")), "the monitor");
        service.Plug("COM31");
        // Built by hand in the same format as PipeName, with product id 02, since /devices cannot
        // be queried when the API is off.
        string pipe = $"BenchlabSensorPipe_02_{SensorPipeServer.StablePortHash("COM31"):D4}";
        string reply = string.Empty;
        await ServiceProcess.Until(async () =>
        {
            try { reply = await ServiceProcess.PipeAsync(pipe, "GetDeviceInfo"); return true; }
            catch (Exception e) when (e is IOException or TimeoutException or SocketException) { return false; }
        }, "the device's pipe");
        Assert.Contains("\"Port\":\"COM31\"", reply);
        // Nothing listens on the port, so the request fails to connect instead of returning a
        // status.
        await Assert.ThrowsAsync<HttpRequestException>(() => service.Http.GetAsync("/health"));
    }

    [Fact]
    public async Task ServiceConfigUpdatesArePersistedAndLive()
    {
        await using var service = await ServiceProcess.StartAsync();
        var response = await service.SendJsonAsync(HttpMethod.Put, "/service/config", """{"poll":{"intervalMs":500,"historyLength":42}}""");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);

        JsonElement config = await service.GetJsonAsync("/service/config");
        Assert.Equal(500, config.GetProperty("poll").GetProperty("intervalMs").GetInt32());
        Assert.Equal(service.Port, config.GetProperty("api").GetProperty("port").GetInt32());
        JsonNode file = JsonNode.Parse(File.ReadAllText(service.SettingsFile))!;
        // The file stores the interval in seconds: intervalMs 500 is written as PollInterval 0.5.
        Assert.Equal(0.5, file["ApiSettings"]!["PollInterval"]!.GetValue<double>());
        Assert.Equal(42, file["ApiSettings"]!["HistoryLength"]!.GetValue<int>());
        Assert.Equal("localhost;127.0.0.1;[::1]", file["AllowedHosts"]!.GetValue<string>());

        using var socket = await service.ConnectEventsAsync();
        Assert.Equal(500, (await ServiceProcess.ReceiveAsync(socket, "hello")).GetProperty("pollIntervalMs").GetInt32());

        // Covers an interval of 5 ms, a null section, a wrong-case key, a fractional interval, an
        // api port change and malformed JSON, and each must get 400.
        foreach (string bad in new[] { """{"poll":{"intervalMs":5}}""", """{"poll":null}""", """{"Poll":{}}""", """{"poll":{"intervalMs":1.5}}""", """{"api":{"port":1}}""", "[" })
            Assert.Equal(HttpStatusCode.BadRequest, (await service.SendJsonAsync(HttpMethod.Put, "/service/config", bad)).StatusCode);
        // The file still holds 0.5 afterwards, so rejected updates leave the saved settings
        // untouched.
        Assert.Equal(0.5, JsonNode.Parse(File.ReadAllText(service.SettingsFile))!["ApiSettings"]!["PollInterval"]!.GetValue<double>());
    }

    [Fact]
    public async Task ServiceLogReturnsTheNewestLinesOldestFirst()
    {
        await using var service = await ServiceProcess.StartAsync();
        JsonElement log = await service.GetJsonAsync("/service/log?tail=2");
        Assert.Equal(2, log.GetProperty("count").GetInt32());
        Assert.Equal(2000, log.GetProperty("capacity").GetInt32());
        JsonElement all = await service.GetJsonAsync("/service/log?tail=100000");
        Assert.Contains(all.GetProperty("lines").EnumerateArray(), l => l.GetProperty("message").GetString()!.Contains("ComPortMonitor"));
        // The second of the two newest lines equals the last line of the full log, which shows the
        // lines come oldest first.
        Assert.Equal(all.GetProperty("lines")[all.GetProperty("count").GetInt32() - 1].GetRawText(), log.GetProperty("lines")[1].GetRawText());
        Assert.Equal(HttpStatusCode.BadRequest, (await service.Http.GetAsync("/service/log?tail=0")).StatusCode);
    }

    [Fact]
    public async Task RestartAnswersAcceptedAndEndsTheProcessWithCode17()
    {
        await using var service = await ServiceProcess.StartAsync();
        var response = await service.SendJsonAsync(HttpMethod.Post, "/service/restart", null);
        Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
        // The 202 body announces the exit code before the process ends with that same code.
        Assert.Equal(17, (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("exitCode").GetInt32());
        Assert.Equal(17, await service.WaitForExitAsync());
    }
}
