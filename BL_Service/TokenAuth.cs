using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System.Security.Cryptography;
using System.Text;

namespace BL_Service;

/// <summary>
/// Optional shared-token authentication for the REST surface.
/// Off by default: localhost-only is itself the boundary. When a token is configured,
/// every route except /health requires it.
/// </summary>
public static class TokenAuth
{
    /// <summary>
    /// The header that carries the token on ordinary requests.
    /// </summary>
    public const string HeaderName = "X-Benchlab-Token";

    /// <summary>
    /// The query-string fallback, accepted ONLY on /events.
    /// Browser EventSource cannot set request headers, so this is the one channel the web GUI can
    /// authenticate its live stream with. Nothing else in the API takes a query token: the GUI
    /// sends the header everywhere else, and widening the fallback would put the secret into URLs
    /// that ordinary access logs record.
    /// </summary>
    public const string QueryName = "token";

    /// <summary>
    /// Registers the middleware. A null or empty token disables the whole thing, so call
    /// sites can register it unconditionally.
    /// </summary>
    public static void Use(IApplicationBuilder app, string expectedToken)
    {
        // Returning without registering leaves the pipeline untouched, so every route stays open.
        if (string.IsNullOrEmpty(expectedToken))
        {
            return;
        }

        app.Use(async (context, next) =>
        {
            // The exempt check runs first, so /health never reads any token.
            if (IsExempt(context.Request.Path))
            {
                await next();
                return;
            }

            // The header wins when present; the query string is consulted only for the
            // stream path, so everything else ignores a query token.
            string presented = context.Request.Headers[HeaderName].ToString();
            // The query value is used only when the header is absent or empty and the path is the
            // stream route.
            if (string.IsNullOrEmpty(presented) && AllowsQueryToken(context.Request.Path))
            {
                presented = context.Request.Query[QueryName].ToString();
            }

            // An empty presented token fails inside IsMatch, so a request without any token gets
            // 401 here.
            if (!IsMatch(expectedToken, presented))
            {
                // The pipeline stops here; next() is not called, so no later middleware or
                // endpoint sees the request.
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsJsonAsync(new
                {
                    error = "unauthorized",
                    message = "A valid X-Benchlab-Token header is required."
                });
                return;
            }

            await next();
        });
    }

    /// <summary>
    /// /health is the probe a supervisor uses, so it stays open even when a token is configured.
    /// </summary>
    public static bool IsExempt(PathString path) => path.Equals("/health", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The sole exception: the SSE stream may carry the shared secret in the query string,
    /// because <c>EventSource</c> cannot set request headers while <c>fetch</c> can. Widening
    /// this means widening where the secret can appear in URLs, so keep it to the stream route
    /// and no others.
    /// </summary>
    public static bool AllowsQueryToken(PathString path) =>
        path.StartsWithSegments("/events", out PathString rest) &&
        (rest.Value == null || rest.Value.Length == 0 || rest.Value == "/");

    /// <summary>
    /// Compares the presented token to the expected one in constant time. Both sides are hashed
    /// first so the comparison is over equal-length byte strings, which also removes any hint of
    /// the secret's length in the timing.
    /// </summary>
    public static bool IsMatch(string expected, string presented)
    {
        // A missing presented token is rejected before hashing rather than reaching the comparison.
        if (string.IsNullOrEmpty(presented))
        {
            // Rejected before hashing, so an empty token never matches even if the configured
            // token hashed to the same value.
            return false;
        }

        // SHA-256 always yields 32 bytes, so both buffers are exactly filled whatever the token
        // lengths.
        Span<byte> expectedHash = stackalloc byte[SHA256.HashSizeInBytes];
        Span<byte> presentedHash = stackalloc byte[SHA256.HashSizeInBytes];
        SHA256.HashData(Encoding.UTF8.GetBytes(expected), expectedHash);
        SHA256.HashData(Encoding.UTF8.GetBytes(presented), presentedHash);

        // A timing-safe compare: comparing secrets with == leaks the length of the matching prefix.
        return CryptographicOperations.FixedTimeEquals(expectedHash, presentedHash);
    }
}
