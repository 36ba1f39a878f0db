using System.Diagnostics;
using System.Reflection;

namespace BL_Service;

/// <summary>
/// Process uptime for /health. Uptime uses the process start time and is computed on read
/// rather than stored.
/// </summary>
public static class ServiceClock
{
    /// <summary>
    /// The process start time in UTC. <see cref="Process.GetCurrentProcess"/> is not free on
    /// every call, and the health endpoint reads this constantly, so resolve it once.
    /// </summary>
    public static readonly DateTime StartedAtUtc = Process.GetCurrentProcess().StartTime.ToUniversalTime();

    /// <summary>
    /// Clamped at zero so a wall clock set back behind the start time never reports negative
    /// uptime. The cast truncates, so 59.9 s reads as 59.
    /// </summary>
    public static int UptimeSeconds => (int)Math.Max(0, (DateTime.UtcNow - StartedAtUtc).TotalSeconds);
}

/// <summary>
/// The service version string, read from the assembly metadata so it always matches
/// the build rather than being a hard-coded constant.
/// </summary>
public static class ServiceVersion
{
    static ServiceVersion()
    {
        Assembly assembly = typeof(ServiceVersion).Assembly;
        // The informational version is preferred, then the assembly version, and "0.0.0" only when
        // neither is present.
        Informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? assembly.GetName().Version?.ToString()
            ?? "0.0.0";
    }

    /// <summary>The version string a client should display, e.g. "2.0.0".</summary>
    public static readonly string Informational;
}
