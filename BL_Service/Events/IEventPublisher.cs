using BL_Service.Api;

namespace BL_Service.Events;

/// <summary>
/// Publishes device events ("connected", "disconnected", "renamed") to the event stream.
/// </summary>
public interface IEventPublisher
{
    void PublishDeviceEvent(string @event, DeviceSummaryDto device);
}
