/*
 * Drives the write endpoints against the COM14 device of the shared service: renames, fan curves,
 * RGB profiles, calibration, stored config and button presses. A successful write answers 204 and
 * is read back over GET within the same test. Bad input gives 400 and an unknown uid gives 404.
 * Since every test here writes to the same device, each one checks only the values it has just
 * written.
 */
using System.Net;
using System.Text.Json;

namespace BL_Service.Tests;

/// <summary>Jobs 10 to 15: renames, fan curves, RGB, calibration, device config and buttons over HTTP.</summary>
[Collection("service")]
public sealed class HttpWriteTests
{
    /// <summary>
    /// This is shared through the "service" collection, so all the writes land on the one running
    /// service.
    /// </summary>
    private readonly SharedService _shared;

    public HttpWriteTests(SharedService shared) => _shared = shared;

    private ServiceProcess Service => _shared.Service;

    /// <summary>
    /// Keeps only the status code. A null json is the default for POSTs that send no body.
    /// </summary>
    private async Task<HttpStatusCode> SendAsync(HttpMethod method, string path, string? json = null) =>
        (await Service.SendJsonAsync(method, path, json)).StatusCode;

    [Fact]
    public async Task RenameStoresTheNameAndPublishesARenamedEvent()
    {
        var (uid, _) = await _shared.DeviceAsync("COM14");
        using var socket = await Service.ConnectEventsAsync();
        await ServiceProcess.ReceiveAsync(socket, "hello");

        // A rename answers 204, raises a "renamed" device event carrying the new name, and shows
        // up in the status read.
        Assert.Equal(HttpStatusCode.NoContent, await SendAsync(HttpMethod.Put, $"/device/{uid}/name", """{"name":"Bench West"}"""));
        JsonElement renamed = await ServiceProcess.ReceiveAsync(socket, "device", f => f.GetProperty("uid").GetString() == uid);
        Assert.Equal("renamed", renamed.GetProperty("event").GetString());
        Assert.Equal("Bench West", renamed.GetProperty("device").GetProperty("name").GetString());
        Assert.Equal("Bench West", (await Service.GetJsonAsync($"/device/{uid}/status")).GetProperty("name").GetString());

        // A whitespace-only name, a non-ASCII name and a 32-character name are all refused.
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Put, $"/device/{uid}/name", """{"name":"  "}"""));
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Put, $"/device/{uid}/name", """{"name":"Bänch"}"""));
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Put, $"/device/{uid}/name", $$"""{"name":"{{new string('x', 32)}}"}"""));
    }

    [Fact]
    public async Task FanCurvesWriteAndReadBack()
    {
        var (uid, _) = await _shared.DeviceAsync("COM14");
        // Temperatures go out in degrees with decimals. RuleTests shows they are kept in tenths,
        // so 27.5 is stored as 275 and 61 as 610, and both must read back in the same form.
        string curve = """{"fanMode":0,"tempSource":2,"temp":[27.5,61],"duty":[25,95],"rampStep":4,"fixedDuty":50,"minDuty":15,"maxDuty":95,"fanStop":true}""";
        Assert.Equal(HttpStatusCode.NoContent, await SendAsync(HttpMethod.Put, $"/device/{uid}/fan/1/4", curve));
        JsonElement read = await Service.GetJsonAsync($"/device/{uid}/fan/1/4");
        // The raw texts are compared, so field order and number form (61, not 61.0) must come back
        // exactly as written.
        Assert.Equal(JsonDocument.Parse(curve).RootElement.GetRawText(), read.GetRawText());

        JsonElement all = await Service.GetJsonAsync($"/device/{uid}/fan");
        // 27 entries fits profiles 0 to 2 and fans 0 to 8, since profile 3 and fan 9 are refused
        // below: 3 × 9 = 27.
        Assert.Equal(27, all.GetProperty("configs").GetArrayLength());
        Assert.Contains(all.GetProperty("configs").EnumerateArray(), c =>
            c.GetProperty("profile").GetInt32() == 1 && c.GetProperty("fan").GetInt32() == 4
            && c.GetProperty("config").GetProperty("fanStop").GetBoolean());

        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Get, $"/device/{uid}/fan/3/0"));
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Put, $"/device/{uid}/fan/0/9", curve));
        // Three duty points against two temperature points is refused.
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Put, $"/device/{uid}/fan/0/0", curve.Replace("[25,95]", "[25,95,100]")));
    }

    [Fact]
    public async Task RgbProfilesWriteAndReadBack()
    {
        var (uid, _) = await _shared.DeviceAsync("COM14");
        string profile = """{"mode":7,"red":10,"green":20,"blue":30,"direction":1,"speed":200}""";
        Assert.Equal(HttpStatusCode.NoContent, await SendAsync(HttpMethod.Put, $"/device/{uid}/rgb/1", profile));
        // The read-back must match the written JSON text exactly. Slot 2 is refused even for a
        // read, and a direction of 2 is refused.
        Assert.Equal(profile, (await Service.GetJsonAsync($"/device/{uid}/rgb/1")).GetRawText());
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Get, $"/device/{uid}/rgb/2"));
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Put, $"/device/{uid}/rgb/0", profile.Replace("\"direction\":1", "\"direction\":2")));
    }

    [Fact]
    public async Task CalibrationWritesWithAFreshChecksumAndMovesBetweenSlots()
    {
        var (uid, _) = await _shared.DeviceAsync("COM14");
        // The current table is first stored in the factory slot, so the load further down can
        // bring it back.
        JsonElement original = await Service.GetJsonAsync($"/device/{uid}/calibration");
        Assert.Equal(HttpStatusCode.NoContent, await SendAsync(HttpMethod.Post, $"/device/{uid}/calibration/store", """{"slotName":"factory"}"""));

        // The text replace only works if the humidity offset starts at 0, and the check after the
        // load expects 0 again.
        string changed = original.GetRawText().Replace("\"hum\":{\"offset\":0", "\"hum\":{\"offset\":120");
        Assert.Equal(HttpStatusCode.NoContent, await SendAsync(HttpMethod.Put, $"/device/{uid}/calibration", changed));
        JsonElement written = await Service.GetJsonAsync($"/device/{uid}/calibration");
        Assert.Equal(120, written.GetProperty("hum").GetProperty("offset").GetInt32());
        // The service works out a new crc for the changed table, so the crc must differ from the
        // original's.
        Assert.NotEqual(original.GetProperty("crc").GetInt32(), written.GetProperty("crc").GetInt32());

        // The BENCHLAB 2 firmware keeps the factory table in raw slot 1.
        Assert.Equal(HttpStatusCode.NoContent, await SendAsync(HttpMethod.Post, $"/device/{uid}/calibration/load", """{"slot":1}"""));
        Assert.Equal(0, (await Service.GetJsonAsync($"/device/{uid}/calibration")).GetProperty("hum").GetProperty("offset").GetInt32());

        // Slot 2, the unknown slot name "spare", the unknown action "wipe" and a tsB value of 7
        // are all refused.
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Post, $"/device/{uid}/calibration/load", """{"slot":2}"""));
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Post, $"/device/{uid}/calibration/load", """{"slotName":"spare"}"""));
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Post, $"/device/{uid}/calibration/wipe", null));
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Put, $"/device/{uid}/calibration", changed.Replace("\"tsB\":[2,2,2,2]", "\"tsB\":[2,2,2,7]")));
    }

    [Fact]
    public async Task DeviceConfigSavesLoadsAndResets()
    {
        var (uid, _) = await _shared.DeviceAsync("COM14");
        string profile = """{"mode":1,"red":5,"green":5,"blue":5,"direction":0,"speed":5}""";
        // The RGB write is not checked here. The steps only pass if save stored this profile,
        // reset changed it, and load brought it back.
        await SendAsync(HttpMethod.Put, $"/device/{uid}/rgb/0", profile);
        Assert.Equal(HttpStatusCode.NoContent, await SendAsync(HttpMethod.Post, $"/device/{uid}/config/save"));
        // "RESET" is sent in upper case and still accepted.
        Assert.Equal(HttpStatusCode.NoContent, await SendAsync(HttpMethod.Post, $"/device/{uid}/config/RESET"));
        Assert.NotEqual(profile, (await Service.GetJsonAsync($"/device/{uid}/rgb/0")).GetRawText());
        Assert.Equal(HttpStatusCode.NoContent, await SendAsync(HttpMethod.Post, $"/device/{uid}/config/load"));
        Assert.Equal(profile, (await Service.GetJsonAsync($"/device/{uid}/rgb/0")).GetRawText());
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Post, $"/device/{uid}/config/erase"));
    }

    [Fact]
    public async Task ButtonsArePressedByName()
    {
        var (uid, _) = await _shared.DeviceAsync("COM14");
        // All four button names are accepted. "eject" gives 400 and an unknown uid gives 404.
        foreach (string button in new[] { "power", "reset", "other", "5vsb" })
            Assert.Equal(HttpStatusCode.NoContent, await SendAsync(HttpMethod.Post, $"/device/{uid}/button/{button}"));
        Assert.Equal(HttpStatusCode.BadRequest, await SendAsync(HttpMethod.Post, $"/device/{uid}/button/eject"));
        Assert.Equal(HttpStatusCode.NotFound, await SendAsync(HttpMethod.Post, "/device/nope/button/power"));
    }
}
