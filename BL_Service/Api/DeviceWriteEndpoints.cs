/*
 * Registers the HTTP routes that read and write a connected device's settings: friendly name, fan
 * curves, RGB profiles, calibration, stored configuration and front-panel button presses. Each
 * handler first calls Resolve to turn the uid into a connected device or an error result, then
 * checks route indices and the body, converts the body to a wire struct through DtoMapper where
 * needed, and awaits the device call through access.RunAsync. A false result from the device
 * becomes a WriteFail error, and bad input becomes BadRequest. The two action routes depend on
 * ActionFilter to reject unknown action values before their switch statements run.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using BENCHLAB_Core;
using BL_Service.Events;

namespace BL_Service.Api;

/// <summary>
/// The device's configuration surface, all under <c>/device/{uid}/...</c>.
///
/// Every route here is a thin wrapper: resolve the device, validate the
/// input, call the corresponding <c>Device_BENCHLAB</c> method, and project
/// failure to an <see cref="ErrorDto"/> through <see cref="ApiErrors"/>.
/// A successful rename is also published as a device event.
///
/// Hardware touches go through <see cref="DeviceAccess.RunAsync{TResult}"/>.
/// </summary>
public static class DeviceWriteEndpoints
{
    /// <summary>
    /// Limits used by validation. Indices are accepted from 0 to count minus 1, so FanProfileCount
    /// 3 allows profiles 0, 1 and 2.
    /// </summary>
    private const int MaxNameLength = 31;
    private const int FanProfileCount = 3;
    private const int FanCount = 9;
    private const int RgbProfileCount = 2;
    /// <summary>
    /// Passed to DtoMapper.FromDto when converting a fan body into the wire struct.
    /// </summary>
    private const int FanCurvePoints = 2;

    /// <summary>
    /// Each route lambda captures access and events, so every request uses the same DeviceAccess
    /// and publisher that were passed in here.
    /// </summary>
    public static void Map(IEndpointRouteBuilder app, DeviceAccess access, IEventPublisher events)
    {
        // Checks run in a fixed order: device lookup, then empty name, then length, then character
        // range. Only the first failure is reported.
        app.MapPut("/device/{uid}/name", async Task<Results<NoContent, JsonHttpResult<ErrorDto>>> (string uid, DeviceNameDto body, CancellationToken ct) =>
        {
            var (device, err) = Resolve(access, uid);
            if (err is not null) return err;
            if (body is null || string.IsNullOrWhiteSpace(body.Name))
                return ApiErrors.BadRequest("name must not be empty.");
            // Length is counted in UTF-16 chars. Any name that passes the ASCII check below has
            // one char per byte, so a 31-character name means 31 bytes.
            if (body.Name.Length > MaxNameLength)
                return ApiErrors.BadRequest($"name must be at most {MaxNameLength} characters.");
            // Example: "Bench é" fails here because 'é' is above 0x7E, even though its length is
            // within the limit.
            if (!IsPrintableAscii(body.Name))
                return ApiErrors.BadRequest("name must contain only printable ASCII characters (0x20 to 0x7E).");

            // RunAsync hands back the bool returned by SetFriendlyName. false means the device
            // refused, not that the request was malformed.
            bool ok = await access.RunAsync(device!, () => device!.SetFriendlyName(body.Name), ct);
            if (!ok) return ApiErrors.WriteFail("The device rejected the name change.");

            // The event is published only after a successful write. The summary is built from the
            // device object after SetFriendlyName has run.
            events.PublishDeviceEvent("renamed", DtoMapper.ToSummaryDto(device!));
            return TypedResults.NoContent();
        })
        .WithName("SetDeviceName")
        .WithSummary("Stores a new friendly name on the device.")
        .ProducesDeviceWriteErrors();

        app.MapPut("/device/{uid}/fan/{profile:int}/{fan:int}", async Task<Results<NoContent, JsonHttpResult<ErrorDto>>> (string uid, int profile, int fan, FanConfigDto body, CancellationToken ct) =>
        {
            var (device, err) = Resolve(access, uid);
            if (err is not null) return err;
            // Route constraints guarantee only integers. The range is checked here, so /fan/3/0
            // gets a 400 before any device access.
            var indexErr = ValidateFanIndices(profile, fan);
            if (indexErr is not null) return indexErr;

            if (body is null)
                return ApiErrors.BadRequest("A FanConfig body is required.");

            Device_BENCHLAB.FanConfigStruct wire;
            // DtoMapper.FromDto reports invalid curve data through ArgumentException, which
            // becomes a 400 with its message. Other exception types are not caught here.
            try { wire = DtoMapper.FromDto(body, FanCurvePoints); }
            catch (ArgumentException e) { return ApiErrors.BadRequest(e.Message); }

            // The converted wire struct is captured by the closure and passed with the already
            // validated indices.
            bool ok = await access.RunAsync(device!, () => device!.WriteFanConfig(profile, fan, wire), ct);
            return ok ? TypedResults.NoContent()
                      : ApiErrors.WriteFail($"The device rejected fan configuration {profile}/{fan}.");
        })
        .WithName("SetFanConfig")
        .WithSummary("Writes one fan curve into one profile.")
        .ProducesDeviceWriteErrors();

        app.MapGet("/device/{uid}/fan/{profile:int}/{fan:int}", async Task<Results<Ok<FanConfigDto>, JsonHttpResult<ErrorDto>>> (string uid, int profile, int fan, CancellationToken ct) =>
        {
            var (device, err) = Resolve(access, uid);
            if (err is not null) return err;
            var indexErr = ValidateFanIndices(profile, fan);
            if (indexErr is not null) return indexErr;

            // ReadFanConfig returns a bool and hands back the config through an out parameter. The
            // lambda packs both into a tuple so RunAsync can return them together, and cfg is used
            // only when ok is true.
            var (ok, cfg) = await access.RunAsync(device!, () => (device!.ReadFanConfig(profile, fan, out var c), c), ct);
            return ok ? TypedResults.Ok(DtoMapper.ToDto(cfg))
                      : ApiErrors.WriteFail($"Could not read fan configuration {profile}/{fan}.");
        })
        .WithName("GetFanConfig")
        .WithSummary("Reads one fan curve from one profile.")
        .ProducesDeviceAccessQueryErrors();

        app.MapGet("/device/{uid}/fan", async Task<Results<Ok<FanConfigListDto>, JsonHttpResult<ErrorDto>>> (string uid, CancellationToken ct) =>
        {
            var (device, err) = Resolve(access, uid);
            if (err is not null) return err;

            // Capacity is 3 × 9 = 27 entries, one for each profile/fan pair, added in
            // profile-major order.
            var configs = new List<FanConfigEntryDto>(FanProfileCount * FanCount);
            for (int profile = 0; profile < FanProfileCount; profile++)
            {
                for (int fan = 0; fan < FanCount; fan++)
                {
                    // Copies the loop counters so that each closure, and each FanConfigEntryDto,
                    // gets fixed values rather than the shared loop variables.
                    int p = profile, f = fan;
                    // Each fan is read in its own awaited RunAsync call, one after another. The
                    // first failed read ends the request and discards the entries gathered so far.
                    var (ok, cfg) = await access.RunAsync(device!, () => (device!.ReadFanConfig(p, f, out var c), c), ct);
                    if (!ok) return ApiErrors.WriteFail("Could not read the full fan configuration set.");
                    configs.Add(new FanConfigEntryDto(p, f, DtoMapper.ToDto(cfg)));
                }
            }
            return TypedResults.Ok(new FanConfigListDto(device!.UidString, configs));
        })
        .WithName("GetAllFanConfigs")
        .WithSummary("Reads all 27 fan curves (3 profiles x 9 fans).")
        .ProducesDeviceAccessErrors();

        app.MapGet("/device/{uid}/rgb/{profile:int}", async Task<Results<Ok<RgbConfigDto>, JsonHttpResult<ErrorDto>>> (string uid, int profile, CancellationToken ct) =>
        {
            var (device, err) = Resolve(access, uid);
            if (err is not null) return err;
            // RGB profiles are accepted only as 0 or 1. The same check is repeated in the PUT
            // route below.
            if (profile < 0 || profile >= RgbProfileCount)
                return ApiErrors.BadRequest($"profile must be between 0 and {RgbProfileCount - 1}.");

            var (ok, cfg) = await access.RunAsync(device!, () => (device!.ReadRgbConfig(profile, out var c), c), ct);
            return ok ? TypedResults.Ok(DtoMapper.ToDto(cfg))
                      : ApiErrors.WriteFail($"Could not read RGB profile {profile}.");
        })
        .WithName("GetRgbConfig")
        .WithSummary("Reads one RGB profile.")
        .ProducesDeviceAccessQueryErrors();

        app.MapPut("/device/{uid}/rgb/{profile:int}", async Task<Results<NoContent, JsonHttpResult<ErrorDto>>> (string uid, int profile, RgbConfigDto body, CancellationToken ct) =>
        {
            var (device, err) = Resolve(access, uid);
            if (err is not null) return err;
            if (profile < 0 || profile >= RgbProfileCount)
                return ApiErrors.BadRequest($"profile must be between 0 and {RgbProfileCount - 1}.");
            if (body is null)
                return ApiErrors.BadRequest("An RgbConfig body is required.");

            Device_BENCHLAB.RGBConfigStruct wire;
            // This overload takes no point count, unlike the fan conversion. Any ArgumentException
            // it throws still becomes a 400.
            try { wire = DtoMapper.FromDto(body); }
            catch (ArgumentException e) { return ApiErrors.BadRequest(e.Message); }

            bool ok = await access.RunAsync(device!, () => device!.WriteRgbConfig(profile, wire), ct);
            return ok ? TypedResults.NoContent()
                      : ApiErrors.WriteFail($"The device rejected RGB profile {profile}.");
        })
        .WithName("SetRgbConfig")
        .WithSummary("Writes one RGB profile.")
        .ProducesDeviceWriteErrors();

        app.MapGet("/device/{uid}/calibration", async Task<Results<Ok<CalibrationDto>, JsonHttpResult<ErrorDto>>> (string uid, CancellationToken ct) =>
        {
            var (device, err) = Resolve(access, uid);
            if (err is not null) return err;

            // Same tuple pattern as the fan read: success flag plus the out value from
            // ReadCalConfig.
            var (ok, cal) = await access.RunAsync(device!, () => (device!.ReadCalConfig(out var c), c), ct);
            return ok ? TypedResults.Ok(DtoMapper.ToDto(cal))
                      : ApiErrors.WriteFail("Could not read the calibration table.");
        })
        .WithName("GetCalibration")
        .WithSummary("Reads the device calibration table.")
        .ProducesDeviceAccessErrors();

        app.MapPut("/device/{uid}/calibration", async Task<Results<NoContent, JsonHttpResult<ErrorDto>>> (string uid, CalibrationDto body, CancellationToken ct) =>
        {
            var (device, err) = Resolve(access, uid);
            if (err is not null) return err;
            if (body is null)
                return ApiErrors.BadRequest("A Calibration body is required.");

            // The current table is read before conversion and passed to DtoMapper.FromDto with the
            // body. If that read fails, nothing is written. The read and the write are two
            // separate RunAsync calls.
            var (readOk, existing) = await access.RunAsync(device!, () => (device!.ReadCalConfig(out var c), c), ct);
            if (!readOk)
                return ApiErrors.WriteFail("Could not read the existing calibration table to validate the write.");

            Device_BENCHLAB.CalibrationStruct wire;
            try { wire = DtoMapper.FromDto(body, existing); }
            catch (ArgumentException e) { return ApiErrors.BadRequest(e.Message); }

            bool ok = await access.RunAsync(device!, () => device!.WriteCalConfig(wire), ct);
            return ok ? TypedResults.NoContent()
                      : ApiErrors.WriteFail("The device rejected the calibration table.");
        })
        .WithName("SetCalibration")
        .WithSummary("Overwrites the device calibration table. Destructive; clients should confirm first.")
        .ProducesDeviceWriteErrors();

        app.MapPost("/device/{uid}/calibration/{action}", async Task<Results<NoContent, JsonHttpResult<ErrorDto>>> (string uid, string action, CalibrationSlotDto? body, CancellationToken ct) =>
        {
            var (device, err) = Resolve(access, uid);
            if (err is not null) return err;

            int slot;
            // A non-blank slotName takes precedence, and Slot is ignored whenever slotName is
            // present.
            if (!string.IsNullOrWhiteSpace(body?.SlotName))
            {
                // Trimming and lowercasing let " Factory " match. Any other text yields null and a
                // 400 that echoes the original value.
                CalSlot? named = body.SlotName.Trim().ToLowerInvariant() switch
                {
                    "factory" => CalSlot.Factory,
                    "user" => CalSlot.User,
                    _ => (CalSlot?)null
                };
                if (named is null)
                    return ApiErrors.BadRequest($"slotName must be \"factory\" or \"user\", got \"{body.SlotName}\".");
                try
                {
                    // The named slot is converted to a raw slot number using the device's product
                    // id and firmware version. An UnknownFirmwareException is turned into a 400
                    // rather than a guess.
                    slot = Contract.ResolveCalSlot(named.Value, device!.ProductId, device.Version);
                }
                catch (UnknownFirmwareException e)
                {
                    return ApiErrors.BadRequest(e.Message);
                }
            }
            else
            {
                // A missing body or a missing Slot both fall back to slot 0. Only 0 and 1 pass the
                // check that follows.
                slot = body?.Slot ?? 0;
                if (slot is not (0 or 1))
                    return ApiErrors.BadRequest("slot must be 0 or 1. Prefer slotName (\"factory\"/\"user\"): the raw slot number's meaning is firmware-dependent, and 0/1 do not mean the same thing on every firmware version.");
            }

            bool ok;
            // ActionFilter has already limited action to load or store, ignoring case. The default
            // branch throws only if that filter is removed or changed.
            switch (action.ToLowerInvariant())
            {
                case "load":
                    ok = await access.RunAsync(device!, () => device!.LoadCalibration(slot), ct);
                    break;
                case "store":
                    ok = await access.RunAsync(device!, () => device!.StoreCalibration(slot), ct);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
            return ok ? TypedResults.NoContent()
                      : ApiErrors.WriteFail($"The device rejected calibration {action} for slot {slot}.");
        })
        .AddEndpointFilter(ActionFilter("action", "load", "store"))
        .WithName("CalibrationSlotAction")
        .WithSummary("Loads a calibration slot into RAM, or stores the active calibration into a slot. Prefer the slotName field (\"factory\"/\"user\") over the raw slot number, which is firmware-dependent.")
        .ProducesDeviceWriteErrors();

        // The action is matched case-insensitively both here and in its filter, so "SAVE" and
        // "save" both reach SaveConfig.
        app.MapPost("/device/{uid}/config/{action}", async Task<Results<NoContent, JsonHttpResult<ErrorDto>>> (string uid, string action, CancellationToken ct) =>
        {
            var (device, err) = Resolve(access, uid);
            if (err is not null) return err;

            bool ok;
            switch (action.ToLowerInvariant())
            {
                case "save":
                    ok = await access.RunAsync(device!, () => device!.SaveConfig(), ct);
                    break;
                case "load":
                    ok = await access.RunAsync(device!, () => device!.LoadConfig(), ct);
                    break;
                case "reset":
                    ok = await access.RunAsync(device!, () => device!.ResetConfig(), ct);
                    break;
                default:
                    // Unreachable while the filter below allows only save, load and reset.
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
            return ok ? TypedResults.NoContent()
                      : ApiErrors.WriteFail($"The device rejected config {action}.");
        })
        .AddEndpointFilter(ActionFilter("action", "save", "load", "reset"))
        .WithName("DeviceConfigAction")
        .WithSummary("Saves, reloads or factory-resets the device's non-volatile configuration.")
        .ProducesDeviceWriteErrors();

        app.MapPost("/device/{uid}/button/{button}", async Task<Results<NoContent, JsonHttpResult<ErrorDto>>> (string uid, string button, CancellationToken ct) =>
        {
            var (device, err) = Resolve(access, uid);
            if (err is not null) return err;

            // Route text is uppercased and prefixed, so "power" parses as BUTTON_POWER.
            // Enum.TryParse also accepts comma-separated lists and combines them, so a segment with
            // a comma is refused.
            if (button.Contains(',') || !Enum.TryParse<Device_BENCHLAB.BUTTON>("BUTTON_" + button.ToUpperInvariant(), out var parsed))
                return ApiErrors.BadRequest($"Unknown button '{button}'. Valid values: power, reset, other, 5vsb.");
            // The 5VSB button is refused unless Variant is exactly "BL2". That check runs before
            // any hardware call.
            if (parsed == Device_BENCHLAB.BUTTON.BUTTON_5VSB && device!.Variant != "BL2")
                return ApiErrors.BadRequest("The 5vsb button exists only on BENCHLAB 2 devices.");

            // SendButtonPress receives only the parsed enum value. The request carries no
            // duration, matching the body-less route.
            bool ok = await access.RunAsync(device!, () => device!.SendButtonPress(parsed), ct);
            return ok ? TypedResults.NoContent()
                      : ApiErrors.WriteFail($"The device rejected the {button} button press.");
        })
        .WithName("PressButton")
        .WithSummary("Presses a front-panel button. The press is fixed length; this route takes no body.")
        .ProducesDeviceWriteErrors();
    }

    /// <summary>
    /// Returns either a device with a null error, or a null device with an error, never both. That
    /// is why callers use device! once err is null.
    /// </summary>
    private static (Device_BENCHLAB? Device, JsonHttpResult<ErrorDto>? Error) Resolve(DeviceAccess access, string uid)
    {
        var device = access.FindDevice(uid);
        // An unknown uid gives NotFound. A known device that is not Connected gives Disconnected,
        // so clients can tell the two cases apart.
        if (device is null)
            return (null, ApiErrors.NotFound($"No device with uid '{uid}'."));
        if (device.Status != DeviceStatus.Connected)
            return (null, ApiErrors.Disconnected($"Device '{uid}' is not currently connected."));
        return (device, null);
    }

    /// <summary>
    /// Accepts only chars from space (0x20) to tilde (0x7E). An empty string returns true, so the
    /// name route rejects blank input before calling this.
    /// </summary>
    private static bool IsPrintableAscii(string value)
    {
        foreach (char c in value)
            if (c < 0x20 || c > 0x7E) return false;
        return true;
    }

    /// <summary>
    /// Returns null when both indices are in range. The profile is checked first, so profile 3 with
    /// fan 9 reports only the profile error.
    /// </summary>
    private static JsonHttpResult<ErrorDto>? ValidateFanIndices(int profile, int fan)
    {
        if (profile is < 0 or >= FanProfileCount)
            return ApiErrors.BadRequest($"profile must be between 0 and {FanProfileCount - 1}.");
        if (fan is < 0 or >= FanCount)
            return ApiErrors.BadRequest($"fan must be between 0 and {FanCount - 1}.");
        return null;
    }

    /// <summary>
    /// An endpoint filter that lets the request through only when the named
    /// route value is one of the allowed values (case-insensitive); otherwise
    /// it answers with an <see cref="ErrorDto"/> bad request.
    /// </summary>
    private static Func<EndpointFilterInvocationContext, EndpointFilterDelegate, ValueTask<object?>> ActionFilter(
        string routeValue, params string[] allowed) => async (context, next) =>
    {
        // A missing route value becomes an empty string. That matches no allowed value and falls
        // through to the 400.
        var raw = context.HttpContext.Request.RouteValues[routeValue]?.ToString() ?? string.Empty;
        foreach (var a in allowed)
            if (string.Equals(raw, a, StringComparison.OrdinalIgnoreCase))
                return await next(context);
        // The message lists the allowed values in the order given, for example "action must be one
        // of save, load, reset".
        return ApiErrors.BadRequest($"{routeValue} must be one of {string.Join(", ", allowed)}.");
    };
}
