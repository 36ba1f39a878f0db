/*
 * Immutable record carrying one device name, with value-based equality.
 */
namespace BL_Service.Api;
public sealed record DeviceNameDto(string Name);
