using BL_Service.Configuration;

namespace BL_Service.Http;

/// <summary>
/// Brings the service to rest before a restart: once <see cref="RunAsync"/> has run, no device write
/// and no configuration save is in progress, and none can start before the process exits.
/// </summary>
public sealed class ServiceQuiesce
{
    private readonly Func<IEnumerable<SemaphoreSlim>> _serialLocks;
    private readonly ServiceConfigStore _configStore;
    private volatile bool _quiescing;

    /// <param name="serialLocks">Every device's serial lock, read when the drain starts.</param>
    /// <param name="configStore">The store whose save lock is taken last.</param>
    public ServiceQuiesce(Func<IEnumerable<SemaphoreSlim>> serialLocks, ServiceConfigStore configStore)
    {
        _serialLocks = serialLocks;
        _configStore = configStore;
    }

    public bool IsQuiescing => _quiescing;

    /// <summary>
    /// Sets <see cref="IsQuiescing"/>, then waits for each device's serial lock and the config save
    /// lock and keeps them: they are never released.
    /// </summary>
    public async Task RunAsync()
    {
        _quiescing = true;
        foreach (SemaphoreSlim serialLock in _serialLocks())
        {
            await serialLock.WaitAsync().ConfigureAwait(false);
        }
        await _configStore.SaveLock.WaitAsync().ConfigureAwait(false);
    }
}
