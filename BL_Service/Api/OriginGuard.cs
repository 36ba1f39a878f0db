/*
 * Builds the list of allowed origins from the fixed desktop origins plus configured ones, then
 * installs middleware that answers state-changing requests from other origins with a 403 error
 * body. The array from AllowedOrigins is what Use receives, and each request's Origin is checked
 * against it through IsAllowed. A request with no Origin passes unless Sec-Fetch-Site says
 * cross-site.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BL_Service.Api;

/// <summary>
/// Defense for the browser-reachable case.
///
/// Safe methods (GET, HEAD, OPTIONS) always pass. A state-changing request that carries an
/// <c>Origin</c> outside the allowed list, or no <c>Origin</c> but <c>Sec-Fetch-Site: cross-site</c>,
/// is answered with 403.
/// </summary>
public static class OriginGuard
{
    /// <summary>The origins the shipped Tauri desktop hosts produce.</summary>
    public static readonly string[] DesktopOrigins =
    {
        "http://localhost:1420",
        "http://127.0.0.1:1420",
        "tauri://localhost",      // macOS
        "http://tauri.localhost", // Windows / Linux
        "https://tauri.localhost",
    };

    /// <summary>
    /// Desktop origins come first. Each configured entry is trimmed and loses trailing slashes, so
    /// an entry padded with spaces and ending in "/" is stored bare. Blank entries are skipped, and
    /// case-insensitive duplicates are removed.
    /// </summary>
    public static string[] AllowedOrigins(IEnumerable<string> configured)
    {
        var list = new List<string>(DesktopOrigins);
        foreach (var origin in configured)
        {
            if (!string.IsNullOrWhiteSpace(origin))
            {
                list.Add(origin.Trim().TrimEnd('/'));
            }
        }

        return list.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }

    public static bool IsAllowed(IReadOnlyCollection<string> allowed, string origin)
    {
        // An empty origin is never allowed. The request origin loses trailing slashes but not
        // whitespace before the case-insensitive match.
        return !string.IsNullOrEmpty(origin)
            && allowed.Contains(origin.TrimEnd('/'), StringComparer.OrdinalIgnoreCase);
    }

    public static void Use(IApplicationBuilder app, string[] allowedOrigins)
    {
        // Only requests that reach this middleware in the pipeline are checked.
        app.Use(async (context, next) =>
        {
            if (IsSafeMethod(context.Request.Method))
            {
                await next(context);
                return;
            }

            // An absent Origin header becomes an empty string, which selects the Sec-Fetch-Site
            // branch.
            var origin = context.Request.Headers.Origin.ToString();
            if (!string.IsNullOrEmpty(origin))
            {
                if (!IsAllowed(allowedOrigins, origin))
                {
                    await ApiErrors.WriteAsync(context, StatusCodes.Status403Forbidden, "forbidden-origin",
                        $"Origin '{origin}' is not allowed to change state on this service. "
                        + "Add it to ApiSettings:CorsOrigins if this is intentional.");
                    // Returning without calling next ends the request with the 403 already
                    // written.
                    return;
                }
            }
            else
            {
                // Defense in depth for requests that carry no Origin header.
                var fetchSite = context.Request.Headers["Sec-Fetch-Site"].ToString();
                // Requests without Origin whose Sec-Fetch-Site is absent, same-site, same-origin
                // or none still pass.
                if (string.Equals(fetchSite, "cross-site", StringComparison.OrdinalIgnoreCase))
                {
                    await ApiErrors.WriteAsync(context, StatusCodes.Status403Forbidden, "forbidden-origin",
                        "A cross-site browser request may not change state on this service.");
                    return;
                }
            }

            await next(context);
        });
    }

    private static bool IsSafeMethod(string method)
    {
        return HttpMethods.IsGet(method) || HttpMethods.IsHead(method) || HttpMethods.IsOptions(method);
    }
}
