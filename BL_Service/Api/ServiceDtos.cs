/*
 * Records for the service endpoints' bodies: the configuration with its poll group, the outcome of
 * a config update or restart, and a page of log lines.
 */
namespace BL_Service.Api;

public sealed record ServiceConfigDto(ApiInfoDto Api, PollConfigDto Poll);

public sealed record PollConfigDto(int IntervalMs, int HistoryLength);

public sealed record ConfigUpdateResultDto(bool RestartRequired, ServiceConfigDto Config);

public sealed record RestartResultDto(bool Accepted, int ExitCode, string Message);

public sealed record LogDto(IReadOnlyList<LogLineDto> Lines, int Count, int Capacity);

public sealed record LogLineDto(DateTime TimestampUtc, string Level, string Category, string Message);
