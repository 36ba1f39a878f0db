/*
 * Checks the read-only HTTP endpoints of the shared service: service info, health and status,
 * per-device reads, paged history and the OpenAPI document. Device reads use the uid of the COM11
 * device from SharedService. Unknown uids and sensor names must give 404, and invalid paging
 * values give 400.
 */
using System.Net;
using System.Text.Json;

namespace BL_Service.Tests;

/// <summary>Jobs 7, 8, 9 and 21: service info, device reads, history and OpenAPI over HTTP.</summary>
[Collection("service")]
public sealed class HttpReadTests
{
    /// <summary>
    /// This is shared through the "service" collection, so these reads see the same devices and
    /// history that the other test classes act on.
    /// </summary>
    private readonly SharedService _shared;

    public HttpReadTests(SharedService shared) => _shared = shared;

    private ServiceProcess Service => _shared.Service;

    [Fact]
    public async Task ServiceInfoHealthAndStatusDescribeTheRunningService()
    {
        JsonElement info = await Service.GetJsonAsync("/");
        Assert.Equal("Benchlab Service API", info.GetProperty("name").GetString());
        Assert.Contains("/events", info.GetProperty("endpoints").EnumerateArray().Select(e => e.GetString()));

        JsonElement health = await Service.GetJsonAsync("/health");
        Assert.Equal("healthy", health.GetProperty("status").GetString());
        // deviceCount is only checked as a lower bound, so the check holds however many devices
        // the shared service has beyond nine.
        Assert.True(health.GetProperty("deviceCount").GetInt32() >= 9);

        JsonElement status = await Service.GetJsonAsync("/status");
        Assert.Contains(status.GetProperty("devices").EnumerateArray(), d => d.GetProperty("port").GetString() == "COM11");
    }

    [Fact]
    public async Task DeviceReadsReturnTheDeviceAndItsReadings()
    {
        var (uid, _) = await _shared.DeviceAsync("COM11");

        JsonElement info = await Service.GetJsonAsync($"/device/{uid}/info");
        Assert.Equal("BL2", info.GetProperty("variant").GetString());
        // The reported sensorCount must agree with the length of the sensors array that comes with
        // it.
        Assert.Equal(info.GetProperty("sensorCount").GetInt32(), info.GetProperty("sensors").GetArrayLength());

        // The uid is sent lower-cased, and the reply still gives it in its listed form, so device
        // lookup ignores case.
        JsonElement status = await Service.GetJsonAsync($"/device/{uid.ToLowerInvariant()}/status");
        Assert.Equal(uid, status.GetProperty("uid").GetString());
        Assert.Equal("Connected", status.GetProperty("status").GetString());

        JsonElement telemetry = await Service.GetJsonAsync($"/device/{uid}/telemetry");
        // First throws if no V12 sensor is present, so a missing sensor fails the test here.
        JsonElement v12 = telemetry.GetProperty("sensors").EnumerateArray().First(s => s.GetProperty("shortName").GetString() == "V12");
        Assert.InRange(v12.GetProperty("value").GetDouble(), 11, 13);
        Assert.Equal("V", v12.GetProperty("unit").GetString());

        // The sensor is asked for as "p12" and reported as "P12", so sensor names in the path also
        // ignore case.
        JsonElement sensor = await Service.GetJsonAsync($"/device/{uid}/telemetry/p12");
        Assert.Equal("P12", sensor.GetProperty("sensor").GetString());
        Assert.Equal("12V Power", sensor.GetProperty("name").GetString());
        Assert.True(sensor.GetProperty("isValid").GetBoolean());

        JsonElement sensors = await Service.GetJsonAsync($"/device/{uid}/sensors");
        Assert.Contains(sensors.GetProperty("sensors").EnumerateArray(), s => s.GetProperty("unit").GetString() == "RPM");

        Assert.Equal(HttpStatusCode.NotFound, (await Service.Http.GetAsync("/device/nope/info")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Service.Http.GetAsync($"/device/{uid}/telemetry/nope")).StatusCode);
    }

    [Fact]
    public async Task HistoryPagesTheRecordedSnapshots()
    {
        var (uid, _) = await _shared.DeviceAsync("COM11");
        // The test waits for at least six rows so that a page skipping one row and taking two is
        // sure to be full.
        await ServiceProcess.Until(async () =>
            (await Service.GetJsonAsync($"/device/{uid}/history")).GetProperty("total").GetInt32() >= 6, "six history rows");

        JsonElement all = await Service.GetJsonAsync($"/device/{uid}/history?limit=100");
        int total = all.GetProperty("total").GetInt32();
        // The total can lie anywhere from 6 up to the 20-row cap, depending on how long the poller
        // has run.
        Assert.InRange(total, 6, 20);
        // With skip 1 and limit 2, the page holds the second- and third-newest rows, so the first
        // timestamp must be later than the second.
        JsonElement page = await Service.GetJsonAsync($"/device/{uid}/history?limit=2&skip=1");
        Assert.Equal(2, page.GetProperty("entries").GetArrayLength());
        DateTime first = page.GetProperty("entries")[0].GetProperty("timestamp").GetDateTime();
        DateTime second = page.GetProperty("entries")[1].GetProperty("timestamp").GetDateTime();
        Assert.True(first > second, "a page lists its rows newest first");

        Assert.Equal(HttpStatusCode.BadRequest, (await Service.Http.GetAsync($"/device/{uid}/history?limit=0")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Service.Http.GetAsync($"/device/{uid}/history?skip=-1")).StatusCode);
        // An unknown uid gives 404 even with an invalid limit, so the device is looked up before
        // the query values are checked.
        Assert.Equal(HttpStatusCode.NotFound, (await Service.Http.GetAsync("/device/nope/history?limit=0")).StatusCode);
    }

    [Fact]
    public async Task OpenApiDocumentDescribesTheTokenSchemeAndTheEventStream()
    {
        JsonElement doc = await Service.GetJsonAsync("/openapi.json");
        // The document must declare the ApiKey scheme and list 401 for /devices but not for
        // /health, which is the endpoint that goes without a token.
        Assert.Equal("apiKey", doc.GetProperty("components").GetProperty("securitySchemes").GetProperty("ApiKey").GetProperty("type").GetString());
        JsonElement paths = doc.GetProperty("paths");
        Assert.True(paths.TryGetProperty("/events", out _));
        Assert.True(paths.GetProperty("/devices").GetProperty("get").GetProperty("responses").TryGetProperty("401", out _));
        Assert.False(paths.GetProperty("/health").GetProperty("get").GetProperty("responses").TryGetProperty("401", out _));
        // Numbers are plain numbers: no "string" alternative and no pattern.
        JsonElement port = doc.GetProperty("components").GetProperty("schemas").GetProperty("ApiInfoDto").GetProperty("properties").GetProperty("port");
        // The port schema must be a plain integer, with no pattern for a string form.
        Assert.Equal("integer", port.GetProperty("type").ToString());
        Assert.False(port.TryGetProperty("pattern", out _));
    }
}
