using Microsoft.AspNetCore.Http.HttpResults;

namespace BL_Service.Api;

/// <summary>
/// The <see cref="ErrorDto"/> responses of the API, each with its status code and error code.
/// </summary>
public static class ApiErrors
{
    public static JsonHttpResult<ErrorDto> NotFound(string message) => Error(StatusCodes.Status404NotFound, "not-found", message);

    public static JsonHttpResult<ErrorDto> BadRequest(string message) => Error(StatusCodes.Status400BadRequest, "invalid-argument", message);

    public static JsonHttpResult<ErrorDto> Disconnected(string message) => Error(StatusCodes.Status503ServiceUnavailable, "unavailable", message);

    public static JsonHttpResult<ErrorDto> WriteFail(string message) => Error(StatusCodes.Status502BadGateway, "hardware", message);

    public static JsonHttpResult<ErrorDto> ServiceBusy(string message) => Error(StatusCodes.Status503ServiceUnavailable, "busy", message);

    /// <summary>Writes the same body straight to a response, for middleware and non-endpoint code.</summary>
    public static Task WriteAsync(HttpContext context, int status, string error, string message)
    {
        context.Response.StatusCode = status;
        return context.Response.WriteAsJsonAsync(new ErrorDto(error, message), ApiJson.Options);
    }

    private static JsonHttpResult<ErrorDto> Error(int status, string error, string message) =>
        TypedResults.Json(new ErrorDto(error, message), ApiJson.Options, statusCode: status);
}

/// <summary>
/// A device access failure with the status and error code that the API answers it with.
/// </summary>
public sealed class ApiStatusException : Exception
{
    private ApiStatusException(int statusCode, string error, string message) : base(message)
    {
        StatusCode = statusCode;
        Error = error;
    }

    public int StatusCode { get; }

    public string Error { get; }

    public static ApiStatusException Disconnected(string message) => new(StatusCodes.Status503ServiceUnavailable, "unavailable", message);

    public static ApiStatusException Busy(string message) => new(StatusCodes.Status409Conflict, "contended", message);

    public static ApiStatusException WriteFailed(string message) => new(StatusCodes.Status502BadGateway, "hardware", message);
}
