/*
 * Sealed record holding a host string and integer port, compared by value rather than by
 * reference.
 */
namespace BL_Service.Api
{
    public sealed record ApiInfoDto(string Host, int Port);
}
