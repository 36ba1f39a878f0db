using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Microsoft.Extensions.Configuration;

namespace BL_Service
{
    /// <summary>
    /// Configuration of the HTTP / WebSocket API, read from the
    /// ApiSettings section of appsettings.json.
    /// ApiSettings:Token set to null disables authentication.
    /// </summary>
    public sealed class HttpApiOptions
    {
        /// <summary>Configuration section name.</summary>
        public const string SectionName = "ApiSettings";

        public const string DefaultHost = "127.0.0.1";
        public const int DefaultPort = 8585;
        public const string DefaultAllowedHosts = "localhost;127.0.0.1;[::1]";

        /// <summary>Shortest accepted token.</summary>
        public const int MinimumTokenLength = 16;

        /// <summary>
        /// Exact strings only; "[::]" and "::" both count, while other IPv6 spellings of the
        /// any-address do not.
        /// </summary>
        private static readonly string[] WildcardBinds = { "0.0.0.0", "*", "+", "::", "[::]" };

        public bool Enabled { get; set; } = true;

        public string Host { get; set; } = DefaultHost;

        public int Port { get; set; } = DefaultPort;

        /// <summary>Shared AllowedHosts value for host filtering (';' separated).</summary>
        public string AllowedHosts { get; set; } = DefaultAllowedHosts;

        /// <summary>
        /// Explicit CORS origins, exact match (no wildcard origins).
        /// </summary>
        public List<string> CorsOrigins { get; set; } = new List<string>();

        /// <summary>
        /// When null or empty, requests are accepted without authentication.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Seconds between live-stream frames.
        /// </summary>
        public double PollIntervalSeconds { get; set; } = 1.0;

        /// <summary>
        /// Samples kept per device for the history.
        /// </summary>
        public int HistoryLength { get; set; } = 600;

        /// <summary>
        /// Reads ApiSettings from configuration. Section keys are "Enabled",
        /// "Host", "Port", "Token", "CorsOrigins" (string array), "PollInterval"
        /// and "HistoryLength"; AllowedHosts is read from the top-level setting
        /// as a ';' separated string. Arrays read from environment variables must
        /// be indexed by position like so: ApiSettings__CorsOrigins__0=https://dash.example, ApiSettings__CorsOrigins__1=https://panel.example, etc.
        /// </summary>
        public static HttpApiOptions FromConfiguration(IConfiguration configuration)
        {
            IConfigurationSection section = configuration.GetSection(SectionName);

            var options = new HttpApiOptions
            {
                Enabled = section.GetValue<bool>("Enabled", true),
                Host = section.GetValue<string>("Host") ?? DefaultHost,
                Port = section.GetValue<int>("Port", DefaultPort),
                Token = NullIfEmpty(section.GetValue<string>("Token")),
                PollIntervalSeconds = section.GetValue<double>("PollInterval", 1.0),
                HistoryLength = section.GetValue<int>("HistoryLength", 600)
            };

            // Read from the top level, not from ApiSettings, so it is the same value the host
            // filtering uses; blank keeps the default.
            string hosts = configuration.GetValue<string>("AllowedHosts");
            if (!String.IsNullOrWhiteSpace(hosts))
            {
                options.AllowedHosts = hosts;
            }

            // A missing CorsOrigins section yields null from Get, replaced with an empty list.
            options.CorsOrigins = section.GetSection("CorsOrigins").Get<List<string>>() ?? new List<string>();
            return options;
        }

        /// <summary>
        /// Configuration mistakes that would otherwise surface only as a runtime
        /// exception (or not at all). Empty when the options are usable.
        /// </summary>
        public IReadOnlyList<string> Validate()
        {
            var errors = new List<string>();

            if (String.IsNullOrWhiteSpace(Host))
            {
                errors.Add($"{SectionName}:Host must be an IP address, \"localhost\" or a wildcard bind (0.0.0.0).");
            }
            else if (!IsWildcard(Host) && !IsLocalhostName(Host) && !IPAddress.TryParse(Host, out _))
            {
                errors.Add($"{SectionName}:Host \"{Host}\" is not an IP address, \"localhost\" or a wildcard bind (0.0.0.0).");
            }

            if (Port is < 0 or > 65535)
            {
                errors.Add($"{SectionName}:Port must be between 0 and 65535.");
            }

            if (Token is not null)
            {
                // Whitespace-only is rejected rather than treated as disabled; length is checked
                // on the untrimmed value, so padding counts toward the 16.
                if (Token.Trim().Length == 0)
                {
                    errors.Add($"{SectionName}:Token must not be whitespace; use null to disable authentication.");
                }
                else if (Token.Length < MinimumTokenLength)
                {
                    errors.Add($"{SectionName}:Token must be at least {MinimumTokenLength} characters.");
                }
            }

            // A wildcard Host is not loopback, so binding to all interfaces always needs a token.
            if (!String.IsNullOrWhiteSpace(Host) && !IsLoopback(Host) && String.IsNullOrEmpty(Token))
            {
                errors.Add($"{SectionName}:Token is required when {SectionName}:Host is not a loopback address.");
            }

            foreach (string origin in CorsOrigins)
            {
                if (String.IsNullOrWhiteSpace(origin)) { continue; }
                if (!Uri.TryCreate(origin.Trim(), UriKind.Absolute, out Uri uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                    || uri.PathAndQuery != "/")
                {
                    errors.Add($"{SectionName}:CorsOrigins entry \"{origin}\" must be an origin such as https://dash.example (scheme and host, no path).");
                }
            }

            if (PollIntervalSeconds is < 0.1 or > 60.0)
            {
                errors.Add($"{SectionName}:PollInterval must be between 0.1 and 60 seconds.");
            }

            if (HistoryLength is < 1 or > 10000)
            {
                errors.Add($"{SectionName}:HistoryLength must be between 1 and 10000.");
            }

            return errors;
        }

        /// <summary>
        /// The AllowedHosts list implied by Host and the configured
        /// AllowedHosts: the configured list, plus the Host when it is a concrete
        /// non-loopback address, and "*" for a wildcard Host (which turns host
        /// checking off entirely).
        /// </summary>
        public string[] EffectiveAllowedHosts()
        {
            return AllowedHostsFor(Host, AllowedHosts);
        }

        /// <summary>
        /// The AllowedHosts list for an API host / configured-list pair.
        /// An empty configured list falls back to the loopback defaults, a "*" entry
        /// turns host checking off, and a concrete (non-loopback) API host is added,
        /// IPv6 addresses in brackets, so connections to the service's own IP are
        /// not rejected by host filtering.
        /// </summary>
        public static string[] AllowedHostsFor(string apiHost, string configured)
        {
            var hosts = (configured ?? String.Empty)
                .Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            if (hosts.Count == 0)
            {
                hosts.AddRange(DefaultAllowedHosts.Split(';'));
            }

            // A "*" entry wins over everything, including a concrete Host.
            if (hosts.Contains("*"))
            {
                return new[] { "*" };
            }

            if (!String.IsNullOrWhiteSpace(apiHost) && !IsLoopback(apiHost))
            {
                if (IsWildcard(apiHost))
                {
                    return new[] { "*" };
                }

                // IPv6 hosts arrive in request Host headers in brackets, so "fe80::1" is added as
                // "[fe80::1]"; one already in brackets is not bracketed again.
                hosts.Add(IPAddress.TryParse(apiHost, out IPAddress address)
                    && address.AddressFamily == AddressFamily.InterNetworkV6
                    ? "[" + apiHost.Trim('[', ']') + "]"
                    : apiHost);
            }

            // Case-insensitive, so "LOCALHOST" and "localhost" collapse to the first one seen.
            return hosts.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// True when the host string names a loopback address (localhost, the
        /// IPv4 or IPv6 loopback, with or without brackets).
        /// </summary>
        public static bool IsLoopback(string host)
        {
            if (IsLocalhostName(host))
            {
                return true;
            }

            // Brackets are stripped so both "[::1]" and "::1" count as loopback; host must not be
            // null.
            return IPAddress.TryParse(host.Trim('[', ']'), out IPAddress address)
                && IPAddress.IsLoopback(address);
        }

        /// <summary>
        /// True when the host string is a wildcard bind (0.0.0.0, *, +, ::).
        /// </summary>
        public static bool IsWildcard(string host)
        {
            return Array.Exists(WildcardBinds, candidate =>
                String.Equals(candidate, host, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsLocalhostName(string host)
        {
            return host.Equals("localhost", StringComparison.OrdinalIgnoreCase);
        }

        private static string NullIfEmpty(string value)
        {
            return String.IsNullOrEmpty(value) ? null : value;
        }
    }
}
