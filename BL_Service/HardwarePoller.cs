using System.Collections.Concurrent;
using BL_Service.Api;
using BL_Service.Configuration;
using BL_Service.Events;

namespace BL_Service;

/// <summary>
/// Refreshes every device's sensors once per poll interval, keeps each device's history up to the
/// history length, and pushes the readings to the event stream. Interval and length are read from
/// <see cref="ServiceConfigStore.Current"/> at each cycle, so a change applies on the next one.
/// </summary>
public sealed class HardwarePoller : BackgroundService
{
    private readonly ConcurrentDictionary<string, SensorPipeServer> _pipes;
    private readonly ConcurrentDictionary<string, ConcurrentQueue<HistoryEntryDto>> _history;
    private readonly EventHub _hub;
    private readonly ServiceConfigStore _configStore;
    private readonly ILogger _logger;

    public HardwarePoller(ConcurrentDictionary<string, SensorPipeServer> pipes,
        ConcurrentDictionary<string, ConcurrentQueue<HistoryEntryDto>> history,
        EventHub hub, ServiceConfigStore configStore, ILogger logger)
    {
        _pipes = pipes;
        _history = history;
        _hub = hub;
        _configStore = configStore;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            foreach (SensorPipeServer pipe in _pipes.Values)
            {
                try
                {
                    if (await pipe.RefreshSensorsAsync(stoppingToken))
                        Record(pipe.Entry.Device);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    _logger.LogError(ex, "Sensor refresh failed on {PipeName}.", pipe.PipeName);
                }
            }
            await Task.Delay(_configStore.Current.IntervalMs, stoppingToken);
        }
    }

    private void Record(BENCHLAB_Core.Device_BENCHLAB device)
    {
        DateTime now = DateTime.UtcNow;
        ConcurrentQueue<HistoryEntryDto> queue = _history.GetOrAdd(device.UidString, _ => new ConcurrentQueue<HistoryEntryDto>());
        queue.Enqueue(new HistoryEntryDto(now,
            device.SensorList.Select(s => new SensorValueDto(s.Id, s.ShortName, DtoMapper.CleanValue(s))).ToList()));
        while (queue.Count > _configStore.Current.HistoryLength)
            queue.TryDequeue(out _);

        _hub.PublishTelemetry(device.UidString, EventMessages.Telemetry(device.UidString, now, device.SensorList));
    }
}
