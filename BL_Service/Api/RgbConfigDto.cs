/*
 * Immutable record of six integer RGB settings: mode, red, green and blue channels, direction and
 * speed.
 */
namespace BL_Service.Api;

public sealed record RgbConfigDto(
    int Mode,
    int Red,
    int Green,
    int Blue,
    int Direction,
    int Speed);
