/*
 * Sends commands to a device's named pipe and checks the replies, mostly on the COM13 device. The
 * first line is the command, with arguments after colons, and an optional second line carries a
 * JSON or text payload. Data replies use PascalCase keys and are compared as raw text. Command
 * results carry lowercase success and message fields, and an unknown command gets a bare
 * "UnknownCommand" text. Some results are also checked over HTTP on the same shared service.
 */
using System.Text.Json;

namespace BL_Service.Tests;

/// <summary>Jobs 4, 5 and 6: the per-device named pipe, one command a connection.</summary>
[Collection("service")]
public sealed class PipeTests
{
    /// <summary>
    /// This is shared through the "service" collection, so pipe writes change the same device that
    /// the HTTP tests see.
    /// </summary>
    private readonly SharedService _shared;

    public PipeTests(SharedService shared) => _shared = shared;

    /// <summary>
    /// Looks up COM13 again on every call and builds its pipe name, then passes all the lines on as
    /// one command.
    /// </summary>
    private async Task<string> PipeAsync(params string[] lines) =>
        await ServiceProcess.PipeAsync(ServiceProcess.PipeName((await _shared.DeviceAsync("COM13")).Device), lines);

    private static JsonElement Json(string reply) => JsonDocument.Parse(reply).RootElement;

    [Fact]
    public async Task ReadingsCommandsAnswerWithTheDevicesSensors()
    {
        var (uid, _) = await _shared.DeviceAsync("COM13");

        JsonElement list = Json(await PipeAsync("GetUpdatedSensorList"));
        Assert.True(list.GetProperty("Success").GetBoolean());
        Assert.Equal(uid, list.GetProperty("Uid").GetString());
        JsonElement v5 = list.GetProperty("Sensors").EnumerateArray().First(s => s.GetProperty("ShortName").GetString() == "V5");
        Assert.InRange(v5.GetProperty("V").GetDouble(), 4.5, 5.5);

        JsonElement info = Json(await PipeAsync("GetDeviceInfo"));
        Assert.Equal("COM13", info.GetProperty("Port").GetString());
        Assert.Equal(list.GetProperty("Sensors").GetArrayLength(), info.GetProperty("SensorCount").GetInt32());
    }

    [Fact]
    public async Task ConfigurationWrittenOverThePipeReadsBack()
    {
        // The config is read before the write so the test can show afterwards that the write
        // changed it.
        JsonElement fan = Json(await PipeAsync("ReadFanConfig:2:8"));
        // At this level, Temp is sent as raw integers and Duty as a JSON string rather than an
        // array, and the read-back must match this text exactly.
        string written = """{"FanMode":1,"TempSource":5,"Temp":[250,650],"Duty":"ChQ=","RampStep":2,"FixedDuty":66,"MinDuty":10,"MaxDuty":90,"FanStop":1}""";
        Assert.True(Json(await PipeAsync("WriteFanConfig:2:8", written)).GetProperty("success").GetBoolean());
        Assert.Equal(written, await PipeAsync("ReadFanConfig:2:8"));
        Assert.NotEqual(written, fan.GetRawText());

        string rgb = """{"Mode":4,"Red":1,"Green":2,"Blue":3,"Direction":1,"Speed":40}""";
        Assert.True(Json(await PipeAsync("WriteRgbConfig:1", rgb)).GetProperty("success").GetBoolean());
        Assert.Equal(rgb, await PipeAsync("ReadRgbConfig:1"));

        JsonElement calibration = Json(await PipeAsync("ReadCalibration"));
        // The replace assumes the ambient offset starts at 0, and the read-back must show -25.
        string changed = calibration.GetRawText().Replace("\"Tamb\":{\"Offset\":0", "\"Tamb\":{\"Offset\":-25");
        Assert.True(Json(await PipeAsync("WriteCalibration", changed)).GetProperty("success").GetBoolean());
        Assert.Equal(-25, Json(await PipeAsync("ReadCalibration")).GetProperty("Tamb").GetProperty("Offset").GetInt32());

        // Profile 3 is out of range, so the reply reports failure instead of data.
        Assert.False(Json(await PipeAsync("ReadFanConfig:3:0")).GetProperty("success").GetBoolean());
    }

    [Fact]
    public async Task DeviceManagementCommandsActOnTheDevice()
    {
        var (uid, _) = await _shared.DeviceAsync("COM13");
        // A name set over the pipe shows up as deviceName in the HTTP info.
        Assert.True(Json(await PipeAsync("SetDeviceName", "Pipe Bench")).GetProperty("success").GetBoolean());
        Assert.Equal("Pipe Bench", (await _shared.Service.GetJsonAsync($"/device/{uid}/info")).GetProperty("deviceName").GetString());

        string rgb = """{"Mode":2,"Red":9,"Green":9,"Blue":9,"Direction":0,"Speed":9}""";
        // Save, reset and load are chained, and the final read only matches if save stored this
        // profile and load restored it.
        await PipeAsync("WriteRgbConfig:0", rgb);
        Assert.True(Json(await PipeAsync("SaveConfig")).GetProperty("success").GetBoolean());
        Assert.True(Json(await PipeAsync("ResetConfig")).GetProperty("success").GetBoolean());
        Assert.NotEqual(rgb, await PipeAsync("ReadRgbConfig:0"));
        Assert.True(Json(await PipeAsync("LoadConfig")).GetProperty("success").GetBoolean());
        Assert.Equal(rgb, await PipeAsync("ReadRgbConfig:0"));

        Assert.True(Json(await PipeAsync("SendButtonPress:power")).GetProperty("success").GetBoolean());
        Assert.True(Json(await PipeAsync("SendButtonPress:5vsb")).GetProperty("success").GetBoolean());
        // An unknown command is answered with bare text, not JSON, so it is compared as a string.
        Assert.Equal("UnknownCommand", await PipeAsync("Hello"));
    }

    [Fact]
    public async Task MalformedCommandsAreRefusedWithAMessage()
    {
        // In order, the cases are: a missing fan index, a non-numeric profile, an empty payload, a
        // non-JSON payload, a non-numeric RGB index, an empty calibration, a 33-character name, an
        // unknown button, and an extra argument.
        string[][] refused =
        [
            ["ReadFanConfig:1"],
            ["WriteFanConfig:x:1", "{}"],
            ["WriteFanConfig:1:1", ""],
            ["WriteFanConfig:1:1", "not json"],
            ["ReadRgbConfig:a"],
            ["WriteCalibration", ""],
            ["SetDeviceName", new string('n', 33)],
            ["SendButtonPress:eject"],
            ["SendButtonPress:power:now"],
        ];
        foreach (string[] command in refused)
        {
            JsonElement reply = Json(await PipeAsync(command));
            // The command text is passed as the assertion message, so a failure names the case
            // that broke.
            Assert.False(reply.GetProperty("success").GetBoolean(), command[0]);
            Assert.False(string.IsNullOrEmpty(reply.GetProperty("message").GetString()));
        }
    }

    [Fact]
    public async Task TheFiveVoltStandbyButtonExistsOnlyOnTheSecondModel()
    {
        // COM12 is a BL1 device, checked below. The button name is sent in upper case, so the
        // refusal comes from the model check and not from an unknown name.
        var (uid, earlier) = await _shared.DeviceAsync("COM12");
        Assert.Equal("BL1", earlier.GetProperty("variant").GetString());
        JsonElement reply = Json(await ServiceProcess.PipeAsync(ServiceProcess.PipeName(earlier), "SendButtonPress:5VSB"));
        Assert.Contains("only on BENCHLAB 2", reply.GetProperty("message").GetString());

        // Over HTTP the same model rule gives 400, while a reset press still works on this device.
        var response = await _shared.Service.SendJsonAsync(HttpMethod.Post, $"/device/{uid}/button/5vsb", null);
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, response.StatusCode);
        response = await _shared.Service.SendJsonAsync(HttpMethod.Post, $"/device/{uid}/button/reset", null);
        Assert.Equal(System.Net.HttpStatusCode.NoContent, response.StatusCode);
    }
}
