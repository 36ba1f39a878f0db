/*
 * Immutable record naming a calibration slot by number, with an optional SlotName that defaults to
 * null.
 */
namespace BL_Service.Api;

public sealed record CalibrationSlotDto(int Slot, string? SlotName = null);
