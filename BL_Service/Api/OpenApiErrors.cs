/*
 * Extension methods that declare JSON ErrorDto error responses in the OpenAPI metadata of a route.
 * They add description only and do not change what a handler returns at runtime. ProducesApiErrors
 * does the work, and each named helper forwards a fixed set of status codes to it. Every method
 * returns the same builder so calls can be chained during endpoint registration.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace BL_Service.Api;

/// <summary>
/// Shared OpenAPI response helpers for endpoints that surface <see cref="ApiStatusException"/> via
/// <see cref="ApiErrors.WriteAsync"/>. Keeps endpoints from each repeating identical
/// <c>.Produces</c> chains.
/// </summary>
public static class OpenApiErrors
{
    /// <summary>Declare the JSON <see cref="ErrorDto"/> body for the given status codes.</summary>
    public static RouteHandlerBuilder ProducesApiErrors(this RouteHandlerBuilder builder, params int[] statusCodes)
    {
        // Each code adds its own Produces entry. An empty array adds nothing and returns the
        // builder unchanged.
        foreach (var status in statusCodes)
            builder.Produces<ErrorDto>(status, "application/json");
        return builder;
    }

    /// <summary>`not-found` — unknown device.</summary>
    public static RouteHandlerBuilder ProducesDeviceReadErrors(this RouteHandlerBuilder builder) =>
        builder.ProducesApiErrors(StatusCodes.Status404NotFound);

    /// <summary>Validation on a device-scoped parameter, plus `not-found`.</summary>
    public static RouteHandlerBuilder ProducesDeviceQueryErrors(this RouteHandlerBuilder builder) =>
        builder.ProducesApiErrors(StatusCodes.Status400BadRequest, StatusCodes.Status404NotFound);

    /// <summary>Device access failures — `contended`, `unavailable`, `hardware`, or `not-found`.</summary>
    public static RouteHandlerBuilder ProducesDeviceAccessErrors(this RouteHandlerBuilder builder) =>
        builder.ProducesApiErrors(
            StatusCodes.Status404NotFound,
            StatusCodes.Status409Conflict,
            StatusCodes.Status502BadGateway,
            StatusCodes.Status503ServiceUnavailable);

    /// <summary>
    /// This is the union of the device-query and device-access sets: 400 plus the four access
    /// codes.
    /// </summary>
    public static RouteHandlerBuilder ProducesDeviceAccessQueryErrors(this RouteHandlerBuilder builder) =>
        builder.ProducesApiErrors(
            StatusCodes.Status400BadRequest,
            StatusCodes.Status404NotFound,
            StatusCodes.Status409Conflict,
            StatusCodes.Status502BadGateway,
            StatusCodes.Status503ServiceUnavailable);

    /// <summary>
    /// This is the access-query set plus 403, six codes in all.
    /// </summary>
    public static RouteHandlerBuilder ProducesDeviceWriteErrors(this RouteHandlerBuilder builder) =>
        builder.ProducesApiErrors(
            StatusCodes.Status400BadRequest,
            StatusCodes.Status403Forbidden,
            StatusCodes.Status404NotFound,
            StatusCodes.Status409Conflict,
            StatusCodes.Status502BadGateway,
            StatusCodes.Status503ServiceUnavailable);

    public static RouteHandlerBuilder ProducesInvalidArgument(this RouteHandlerBuilder builder) =>
        builder.ProducesApiErrors(StatusCodes.Status400BadRequest);

    /// <summary>
    /// This declares 403, the status EventsEndpoints uses for a disallowed origin.
    /// </summary>
    public static RouteHandlerBuilder ProducesForbiddenOrigin(this RouteHandlerBuilder builder) =>
        builder.ProducesApiErrors(StatusCodes.Status403Forbidden);

    /// <summary>
    /// This declares 503, the status EventsEndpoints uses when the hub has no free client slot.
    /// </summary>
    public static RouteHandlerBuilder ProducesBusy(this RouteHandlerBuilder builder) =>
        builder.ProducesApiErrors(StatusCodes.Status503ServiceUnavailable);
}
