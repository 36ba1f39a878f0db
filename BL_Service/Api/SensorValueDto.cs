/*
 * Sealed record of an id, short name and a double value that may be null.
 */
namespace BL_Service.Api
{
    public sealed record SensorValueDto(int Id, string ShortName, double? Value);
}
