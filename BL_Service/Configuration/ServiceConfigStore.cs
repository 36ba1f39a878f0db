using System.Text.Json;
using System.Text.Json.Nodes;

namespace BL_Service.Configuration;

/// <summary>The live poll settings: milliseconds between polls and history rows kept per device.</summary>
public sealed record PollConfig(int IntervalMs, int HistoryLength);

/// <summary>A configuration update that breaks one or more rules; <see cref="Errors"/> names each.</summary>
public sealed class ConfigValidationException : Exception
{
    public ConfigValidationException(IReadOnlyList<string> errors) : base(string.Join(" ", errors))
    {
        Errors = errors;
    }

    public IReadOnlyList<string> Errors { get; }
}

/// <summary>
/// The editable part of the service configuration (the poll group), kept live in <see cref="Current"/>
/// and persisted to ApiSettings:PollInterval (seconds) and ApiSettings:HistoryLength of
/// <see cref="FilePath"/>. The API bind address is reported read-only.
/// </summary>
public sealed class ServiceConfigStore
{
    /// <summary>How long an update waits for a save in progress before giving up.</summary>
    private static readonly TimeSpan SaveLockTimeout = TimeSpan.FromSeconds(5);

    private static readonly JsonDocumentOptions FileReadOptions =
        new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

    private PollConfig _current;

    public ServiceConfigStore(string filePath, HttpApiOptions options)
    {
        FilePath = filePath;
        ApiHost = options.Host;
        ApiPort = options.Port;
        _current = new PollConfig((int)Math.Round(options.PollIntervalSeconds * 1000), options.HistoryLength);
    }

    public PollConfig Current => Volatile.Read(ref _current);

    public string ApiHost { get; }

    public int ApiPort { get; }

    /// <summary>The appsettings.json that the service reads and that updates rewrite.</summary>
    public string FilePath { get; }

    /// <summary>Held while a save is in progress; <see cref="Http.ServiceQuiesce"/> takes it for good.</summary>
    public SemaphoreSlim SaveLock { get; } = new(1, 1);

    /// <summary>
    /// Applies <paramref name="update"/> to the current value, persists the result and makes it current.
    /// </summary>
    /// <exception cref="TimeoutException">Another save held the lock for too long.</exception>
    /// <exception cref="JsonException">The file is not valid JSON.</exception>
    public async Task UpdateAsync(Func<PollConfig, PollConfig> update, CancellationToken cancellationToken)
    {
        if (!await SaveLock.WaitAsync(SaveLockTimeout, cancellationToken).ConfigureAwait(false))
            throw new TimeoutException("Another configuration save is in progress; try again.");
        try
        {
            PollConfig next = update(Current);

            string text = await File.ReadAllTextAsync(FilePath, cancellationToken).ConfigureAwait(false);
            if (JsonNode.Parse(text, documentOptions: FileReadOptions) is not JsonObject root)
                throw new JsonException("The top level is not a JSON object.");
            if (root[HttpApiOptions.SectionName] is not JsonObject api)
                root[HttpApiOptions.SectionName] = api = new JsonObject();
            api["PollInterval"] = next.IntervalMs / 1000.0;
            api["HistoryLength"] = next.HistoryLength;

            // Written beside the file, then moved over it, so a failed write never leaves it half written.
            string temp = FilePath + ".tmp";
            await File.WriteAllTextAsync(temp, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }), cancellationToken)
                .ConfigureAwait(false);
            File.Move(temp, FilePath, overwrite: true);

            Volatile.Write(ref _current, next);
        }
        finally
        {
            SaveLock.Release();
        }
    }

    /// <summary>The rules of the poll group, with the bounds of <see cref="HttpApiOptions.Validate"/>.</summary>
    public static IReadOnlyList<string> Validate(int intervalMs, int historyLength)
    {
        var errors = new List<string>();
        if (intervalMs is < 100 or > 60000)
            errors.Add("poll.intervalMs must be between 100 and 60000.");
        if (historyLength is < 1 or > 10000)
            errors.Add("poll.historyLength must be between 1 and 10000.");
        return errors;
    }
}
