/*
 * Immutable record pairing an error value with its message text.
 */
namespace BL_Service.Api;
public sealed record ErrorDto(string Error, string Message);
