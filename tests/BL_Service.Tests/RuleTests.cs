/*
 * Calls the service's rule classes directly, without a running service. It covers DTO mapping and
 * range checks for fans, RGB and calibration, calibration slot lookup by firmware, options
 * validation and allowed hosts, token and origin matching, how device access failures become
 * status codes, config file updates, event client queueing, and the log ring. Each case builds its
 * own objects, using Device_BENCHLAB instances on their own port names where a device is needed.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using BENCHLAB_Core;
using BL_Service.Api;
using BL_Service.Configuration;
using BL_Service.Events;
using BL_Service.Logging;

namespace BL_Service.Tests;

/// <summary>The rules that the jobs rest on, called directly.</summary>
public sealed class RuleTests
{
    /// <summary>
    /// This is a valid baseline. Each bad case below changes just one field with a with-expression,
    /// so each rejection comes from that one field.
    /// </summary>
    private static readonly FanConfigDto Fan = new(0, 0, [30, 60], [30, 100], 5, 50, 20, 100, false);

    [Fact]
    public void FanConfigValidationRejectsEachOutOfRangeField()
    {
        // Temperatures are stored in tenths: 25.35 becomes 254 and 60 becomes 600. fanStop false
        // maps to OFF.
        Device_BENCHLAB.FanConfigStruct wire = DtoMapper.FromDto(Fan with { Temp = [25.35, 60] }, 2);
        Assert.Equal(new short[] { 254, 600 }, wire.Temp);
        Assert.Equal(Device_BENCHLAB.FAN_STOP.OFF, wire.FanStop);

        // 4000 degrees would be 40000 tenths, more than the 32767 a short can hold. NaN, a minimum
        // duty above the maximum, and wrong point counts are refused as well.
        FanConfigDto[] bad =
        [
            Fan with { FanMode = 3 }, Fan with { TempSource = 6 }, Fan with { Temp = [30] }, Fan with { Duty = [1, 2, 3] },
            Fan with { RampStep = 256 }, Fan with { FixedDuty = 101 }, Fan with { MinDuty = -1 }, Fan with { MinDuty = 60, MaxDuty = 50 },
            Fan with { Temp = [4000, 60] }, Fan with { Temp = [double.NaN, 60] }, Fan with { Duty = [30, 101] },
        ];
        foreach (FanConfigDto dto in bad)
            Assert.Throws<ArgumentException>(() => DtoMapper.FromDto(dto, 2));
    }

    [Fact]
    public void RgbConfigValidationRejectsEachOutOfRangeField()
    {
        var rgb = new RgbConfigDto(9, 255, 0, 128, 1, 255);
        // A valid profile at the edges of its ranges must survive a round trip through the device
        // form unchanged.
        Assert.Equal(rgb, DtoMapper.ToDto(DtoMapper.FromDto(rgb)));
        foreach (RgbConfigDto dto in new[] { rgb with { Mode = 10 }, rgb with { Red = 256 }, rgb with { Green = -1 }, rgb with { Blue = 300 }, rgb with { Direction = 2 }, rgb with { Speed = -5 } })
            Assert.Throws<ArgumentException>(() => DtoMapper.FromDto(dto));
    }

    [Fact]
    public void CalibrationFollowsTheDevicesLayoutAndCarriesAFreshChecksum()
    {
        // A connected device supplies a calibration template, and the mapper checks the list
        // lengths against its layout.
        var device = new Device_BENCHLAB("COM90");
        device.Connect();
        device.ReadCalConfig(out var template);
        CalibrationDto dto = DtoMapper.ToDto(template);

        // The Crc of 1234 given in the input is ignored. The result carries a checksum worked out
        // from the written data, which differs from the template's because the humidity changed,
        // and equals the one produced with no Crc override.
        var written = DtoMapper.FromDto(dto with { Crc = 1234, Hum = new CalibrationValueDto(5, -7) }, template);
        Assert.Equal(DtoMapper.ChecksumOf(written), written.Crc);
        Assert.NotEqual(DtoMapper.ChecksumOf(template), written.Crc);
        Assert.Equal(DtoMapper.FromDto(dto with { Hum = new CalibrationValueDto(5, -7) }, template).Crc, written.Crc);

        // The bad cases are: wrong list lengths, a tsB value of 9 or 256, a null Vdd, and offsets
        // or gains of ±40000, which are beyond a short.
        CalibrationDto[] bad =
        [
            dto with { Vin = dto.Vin.Skip(1).ToList() }, dto with { Ts = [] }, dto with { TsB = dto.TsB.Append(1).ToList() },
            dto with { TsB = [.. dto.TsB.Skip(1), 9] }, dto with { TsB = [.. dto.TsB.Skip(1), 256] }, dto with { Vdd = null! },
            dto with { Tamb = new CalibrationValueDto(40000, 0) }, dto with { Vref = new CalibrationValueDto(0, -40000) },
        ];
        foreach (CalibrationDto each in bad)
            Assert.Throws<ArgumentException>(() => DtoMapper.FromDto(each, template));
    }

    [Fact]
    public void CalibrationSlotNamesResolvePerFirmware()
    {
        // The same slot name maps to different raw slots by firmware: Factory is 0 on 0x01 and 1
        // on 0x02. A third argument of 3 with 0x02 throws UnknownFirmwareException.
        Assert.Equal(0, Contract.ResolveCalSlot(CalSlot.Factory, 0x01, 1));
        Assert.Equal(1, Contract.ResolveCalSlot(CalSlot.Factory, 0x02, 2));
        Assert.Equal(0, Contract.ResolveCalSlot(CalSlot.User, 0x02, 2));
        Assert.Throws<UnknownFirmwareException>(() => Contract.ResolveCalSlot(CalSlot.User, 0x02, 3));
    }

    [Fact]
    public void SettingsValidationNamesEveryMistake()
    {
        Assert.Empty(new HttpApiOptions().Validate());
        Assert.Empty(new HttpApiOptions { Host = "::1" }.Validate());
        // Seven messages come from six properties: host, port, token, poll interval and history
        // length give one each, and each of the two bad CORS origins, one with a path and one
        // using ftp, gives another.
        var options = new HttpApiOptions
        {
            Host = "example.com", Port = -1, Token = "   ", CorsOrigins = ["https://dash.example/path", "ftp://x"],
            PollIntervalSeconds = 0.05, HistoryLength = 10001,
        };
        Assert.Equal(7, options.Validate().Count);
        // A non-loopback bind needs a token, and the token must be at least 16 characters long.
        Assert.Contains(new HttpApiOptions { Token = "short" }.Validate(), e => e.Contains("at least 16"));
        Assert.Contains(new HttpApiOptions { Host = "0.0.0.0" }.Validate(), e => e.Contains("Token is required"));
        Assert.Empty(new HttpApiOptions { Host = "0.0.0.0", Token = new string('t', 16) }.Validate());
    }

    [Fact]
    public void AllowedHostsFollowTheBoundHost()
    {
        // A loopback bind gives the three local names. Otherwise the configured names are kept
        // with case-insensitive duplicates removed, the bound host is added with an IPv6 address
        // in brackets, and a wildcard bind or a "*" entry gives just "*".
        Assert.Equal(["localhost", "127.0.0.1", "[::1]"], HttpApiOptions.AllowedHostsFor("127.0.0.1", ""));
        Assert.Equal(["a.example", "192.168.1.5"], HttpApiOptions.AllowedHostsFor("192.168.1.5", "a.example;A.EXAMPLE"));
        Assert.Equal(["localhost", "[fe80::1]"], HttpApiOptions.AllowedHostsFor("fe80::1", "localhost"));
        Assert.Equal(["*"], HttpApiOptions.AllowedHostsFor("0.0.0.0", "localhost"));
        Assert.Equal(["*"], HttpApiOptions.AllowedHostsFor("127.0.0.1", "localhost;*"));
    }

    [Fact]
    public void TokensMatchExactlyAndTheQueryTokenOnlyOnTheStream()
    {
        // Tokens match exactly and case-sensitively. The query token is only allowed on /events,
        // with or without a trailing slash. Exempt paths ignore case.
        Assert.True(TokenAuth.IsMatch("a-long-enough-token", "a-long-enough-token"));
        Assert.False(TokenAuth.IsMatch("a-long-enough-token", "a-long-enough-tokeN"));
        Assert.False(TokenAuth.IsMatch("a-long-enough-token", ""));
        Assert.True(TokenAuth.AllowsQueryToken("/events"));
        Assert.True(TokenAuth.AllowsQueryToken("/events/"));
        Assert.False(TokenAuth.AllowsQueryToken("/events/other"));
        Assert.False(TokenAuth.AllowsQueryToken("/devices"));
        Assert.True(TokenAuth.IsExempt("/HEALTH"));
    }

    [Fact]
    public void OriginsAreMatchedExactlyAfterTrimming()
    {
        // Entries are trimmed and an empty one is dropped. Of the two non-empty entries, only one
        // adds to DesktopOrigins.
        string[] allowed = OriginGuard.AllowedOrigins([" https://dash.example/ ", "", "HTTP://LOCALHOST:1420"]);
        Assert.Equal(OriginGuard.DesktopOrigins.Length + 1, allowed.Length);
        Assert.True(OriginGuard.IsAllowed(allowed, "https://DASH.example"));
        // Matching ignores case and a trailing slash, but a longer host that merely starts with an
        // allowed origin is refused.
        Assert.False(OriginGuard.IsAllowed(allowed, "https://dash.example.evil"));
        Assert.False(OriginGuard.IsAllowed(allowed, ""));
    }

    [Fact]
    public async Task DeviceAccessReportsDisconnectedBusyAndFailedOperations()
    {
        var device = new Device_BENCHLAB("COM91");
        var gate = new SemaphoreSlim(1, 1);
        // The lock factory hands back the test's own semaphore, and the 50 ms timeout keeps the
        // contention case short.
        var access = new DeviceAccess([device], new object(), _ => gate) { SerialLockTimeout = TimeSpan.FromMilliseconds(50) };

        // Device lookup by uid ignores case.
        Assert.Same(device, access.FindDevice(device.UidString.ToLowerInvariant()));
        Assert.Equal(7, await access.RunAsync(device, () => 7));

        // An IOException from the operation becomes 502 "hardware".
        var failed = await Assert.ThrowsAsync<ApiStatusException>(() => access.RunAsync<int>(device, () => throw new IOException("port gone")));
        Assert.Equal((502, "hardware"), (failed.StatusCode, failed.Error));

        // While the gate is held, the next call times out waiting for it and reports 409
        // "contended".
        await gate.WaitAsync();
        var busy = await Assert.ThrowsAsync<ApiStatusException>(() => access.RunAsync(device, () => 1));
        Assert.Equal((409, "contended"), (busy.StatusCode, busy.Error));

        // With no serial lock for the device, the call reports 503 "unavailable".
        access.SerialLockFor = _ => null!;
        var gone = await Assert.ThrowsAsync<ApiStatusException>(() => access.RunAsync(device, () => 1));
        Assert.Equal((503, "unavailable"), (gone.StatusCode, gone.Error));
    }

    [Fact]
    public async Task ConfigStorePersistsOnlyTheValidatedPollValues()
    {
        string file = Path.GetTempFileName();
        try
        {
            // The file holds a comment and keys the store does not manage. The 1.0-second interval
            // loads as 1000 ms.
            File.WriteAllText(file, """{ "AllowedHosts": "localhost", /* a comment */ "ApiSettings": { "Port": 9000, "PollInterval": 1.0 } }""");
            var store = new ServiceConfigStore(file, new HttpApiOptions { PollIntervalSeconds = 1.0, HistoryLength = 600 });
            Assert.Equal(new PollConfig(1000, 600), store.Current);

            // Setting 250 ms is saved as 0.25 seconds, and Port and AllowedHosts keep their
            // values.
            await store.UpdateAsync(c => c with { IntervalMs = 250 }, CancellationToken.None);
            Assert.Equal(new PollConfig(250, 600), store.Current);
            JsonNode saved = JsonNode.Parse(File.ReadAllText(file))!;
            Assert.Equal(0.25, saved["ApiSettings"]!["PollInterval"]!.GetValue<double>());
            Assert.Equal(9000, saved["ApiSettings"]!["Port"]!.GetValue<int>());
            Assert.Equal("localhost", saved["AllowedHosts"]!.GetValue<string>());

            // 99 ms and a length of 0 each fail, while 60000 ms and 10000 entries pass.
            Assert.Equal(2, ServiceConfigStore.Validate(99, 0).Count);
            Assert.Empty(ServiceConfigStore.Validate(60000, 10000));

            // When the file on disk no longer parses, the update throws and Current keeps 250, so
            // the value in memory is left as it was.
            File.WriteAllText(file, "{ not json");
            await Assert.ThrowsAnyAsync<JsonException>(() => store.UpdateAsync(c => c with { IntervalMs = 500 }, CancellationToken.None));
            Assert.Equal(250, store.Current.IntervalMs);

            // While SaveLock is held, an update gives up with a TimeoutException instead of
            // waiting forever.
            await store.SaveLock.WaitAsync();
            await Assert.ThrowsAsync<TimeoutException>(() => store.UpdateAsync(c => c, CancellationToken.None));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void EventClientDropsTheOldestControlFrameAndCoalescesTelemetry()
    {
        // The socket is null because only the queues are used here. 257 control frames against a
        // queue that holds 256 drops the oldest, byte 0.
        using var client = new EventClient(null!, "c1");
        for (int i = 0; i < 257; i++)
            client.EnqueueControl(new byte[] { (byte)i });
        Assert.Equal(1, client.DroppedControlFrames);

        // The second frame for A replaces the first, which is counted once as coalesced. B is not
        // subscribed and is ignored. That leaves 256 control frames plus one telemetry frame, 257
        // in all.
        client.SetSubscriptions(["A"]);
        client.OfferTelemetry("A", new byte[] { 1 });
        client.OfferTelemetry("A", new byte[] { 2 });
        client.OfferTelemetry("B", new byte[] { 3 });
        Assert.Equal(1, client.CoalescedTelemetryFrames);
        Assert.Equal(257, client.PendingCount);

        // Control frames come out first, starting at byte 1. The single telemetry frame, holding
        // the newest value 2, comes after the 256th, and then the queue is empty.
        Assert.True(client.TryDequeue(out var first));
        Assert.Equal(1, first.Span[0]);
        for (int i = 0; i < 255; i++) client.TryDequeue(out _);
        Assert.True(client.TryDequeue(out var telemetry));
        Assert.Equal(2, telemetry.Span[0]);
        Assert.False(client.TryDequeue(out _));
    }

    [Fact]
    public void LogRingKeepsTheNewestLinesInOrder()
    {
        var ring = new LogRing(3);
        for (int i = 1; i <= 5; i++)
            ring.Add(new LogLine(DateTime.UtcNow, "Information", "test", "line " + i));
        Assert.Equal(3, ring.Count);
        Assert.Equal(["line 4", "line 5"], ring.Tail(2).Select(l => l.Message));
        Assert.Equal(3, ring.Tail(10).Count);
        Assert.Empty(ring.Tail(0));
    }
}
