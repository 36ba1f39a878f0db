/*
 * Composes the service host: it validates the API settings, then builds the shared device state
 * (list, lock, per-port pipe servers and per-uid history) that the poller, the endpoints and the
 * port monitor all capture. Requests pass the ApiStatusException handler, CORS, the token check,
 * the origin guard and WebSockets before reaching the endpoints. A device arrival creates or
 * reuses its port's pipe server under the device lock, then publishes a connected event.
 */
using System.Collections.Concurrent;
using BENCHLAB_Core;
using BL_Service;
using BL_Service.Api;
using BL_Service.Configuration;
using BL_Service.Events;
using BL_Service.Http;
using BL_Service.Logging;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.HostFiltering;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Hosting.WindowsServices;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    // A Windows service starts in the system folder; its settings lie beside the program.
    ContentRootPath = WindowsServiceHelpers.IsWindowsService() ? AppContext.BaseDirectory : null
});

HttpApiOptions apiOptions = HttpApiOptions.FromConfiguration(builder.Configuration);
// Any setting error is printed to stderr and the process returns 1 before a host or device is
// created; a normal shutdown returns 0.
IReadOnlyList<string> settingErrors = apiOptions.Validate();
if (settingErrors.Count > 0)
{
    foreach (string error in settingErrors)
        Console.Error.WriteLine(error);
    return 1;
}

builder.Services.AddWindowsService();
var logRing = new LogRing();
builder.Logging.AddProvider(new RingLoggerProvider(logRing));

// The device side: the shared device list and its lock, a pipe server per port (each holding the
// port's DeviceEntry), and the telemetry history per device uid.
var devices = new List<Device_BENCHLAB>();
var devicesLock = new object();
// Keys are port names compared without case, so COM3 and com3 reach the same pipe server.
var pipes = new ConcurrentDictionary<string, SensorPipeServer>(StringComparer.OrdinalIgnoreCase);
var history = new ConcurrentDictionary<string, ConcurrentQueue<HistoryEntryDto>>();
// Updates rewrite the same appsettings.json that the builder read from the content root.
var configStore = new ServiceConfigStore(Path.Combine(builder.Environment.ContentRootPath, "appsettings.json"), apiOptions);
string[] allowedOrigins = OriginGuard.AllowedOrigins(apiOptions.CorsOrigins);

builder.Services.AddSingleton(sp => new EventHub(sp.GetRequiredService<ILogger<EventHub>>()));
builder.Services.AddHostedService(sp => new HardwarePoller(pipes, history, sp.GetRequiredService<EventHub>(), configStore,
    sp.GetRequiredService<ILogger<HardwarePoller>>()));

if (apiOptions.Enabled)
{
    string bindHost = HttpApiOptions.IsWildcard(apiOptions.Host) ? "*"
        : apiOptions.Host.Contains(':') && !apiOptions.Host.StartsWith('[') ? $"[{apiOptions.Host}]"
        : apiOptions.Host;
    builder.WebHost.UseUrls($"http://{bindHost}:{apiOptions.Port}");
    builder.Services.Configure<HostFilteringOptions>(o => o.AllowedHosts = apiOptions.EffectiveAllowedHosts());
}
else
{
    // With the API off, the poller and pipes still run; only the listener is replaced by one that
    // never binds.
    builder.Services.AddSingleton<IServer, NoHttpServer>();
}

// Only the naming policy is copied, so bodies the framework serializes itself get the same
// property names as those written through ApiJson.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = ApiJson.Options.PropertyNamingPolicy);
builder.Services.AddCors(o => o.AddDefaultPolicy(policy => policy
    .WithOrigins(allowedOrigins)
    .WithHeaders(TokenAuth.HeaderName, "Content-Type")
    .AllowAnyMethod()));
builder.Services.AddOpenApi(o =>
{
    o.AddDocumentTransformer<OpenApiTokenSecuritySchemeTransformer>();
    o.AddDocumentTransformer<OpenApiEventsPathTransformer>();
    o.AddOperationTransformer<OpenApiTokenRequirementTransformer>();
    o.AddSchemaTransformer<OpenApiLenientNumberSchemaTransformer>();
});

var app = builder.Build();
var hub = app.Services.GetRequiredService<EventHub>();
// A port's serial lock is handed out only while its pipe still holds this very device object; a
// device replaced by a later connection gets null.
var access = new DeviceAccess(devices, devicesLock,
    d => pipes.TryGetValue(d.Port, out SensorPipeServer? p) && ReferenceEquals(p.Entry.Device, d) ? p.Entry.SerialLock : null);
// The lock list is built when the drain starts, so pipes added after startup are included.
var quiesce = new ServiceQuiesce(() => pipes.Values.Select(p => p.Entry.SerialLock).ToList(), configStore);

// Registered first so it wraps every later middleware and endpoint: an ApiStatusException thrown
// below becomes its status and ErrorDto body; other exceptions pass through.
app.Use(async (context, next) =>
{
    try
    {
        await next(context);
    }
    catch (ApiStatusException ex)
    {
        await ApiErrors.WriteAsync(context, ex.StatusCode, ex.Error, ex.Message);
    }
});
app.UseCors();
TokenAuth.Use(app, apiOptions.Token);
OriginGuard.Use(app, allowedOrigins);
app.UseWebSockets();

app.MapOpenApi("/openapi.json");
ServiceInfoEndpoints.Map(app, devices);
DeviceReadEndpoints.Map(app, devices, history);
DeviceWriteEndpoints.Map(app, access, hub);
ServiceEndpoints.Map(app, configStore, logRing, quiesce, new ProcessExit());
EventsEndpoints.Map(app, hub, allowedOrigins, () =>
{
    // The snapshot is taken under devicesLock so a connect cannot change the list while it is
    // enumerated.
    lock (devicesLock)
    {
        return EventMessages.Hello(ServiceVersion.Informational, configStore.Current.IntervalMs,
            devices.Select(DtoMapper.ToSummaryDto).ToList());
    }
});

var pipeLogger = app.Services.GetRequiredService<ILogger<SensorPipeServer>>();
var monitor = new ComPortMonitor(app.Services.GetRequiredService<ILogger<ComPortMonitor>>());
monitor.DeviceConnected += (port, vid, pid) =>
{
    var device = new Device_BENCHLAB(port);
    // A port that fails Connect gets no pipe, no list entry and no event.
    if (!device.Connect())
    {
        app.Logger.LogWarning("No BENCHLAB device answered on {Port}.", port);
        return;
    }
    lock (devicesLock)
    {
        if (pipes.TryGetValue(port, out SensorPipeServer? pipe))
        {
            // A port seen before keeps its entry and pipe; the new device object takes the old one's place.
            devices[devices.IndexOf(pipe.Entry.Device)] = device;
            pipe.Entry.Device = device;
        }
        else
        {
            pipe = new SensorPipeServer(new DeviceEntry(device), pipeLogger);
            pipes[port] = pipe;
            devices.Add(device);
            // The listen loop runs unawaited with the ApplicationStopping token; a pipe is created
            // only for a port's first device.
            _ = pipe.ListenAsync(app.Lifetime.ApplicationStopping);
        }
    }
    hub.PublishDeviceEvent("connected", DtoMapper.ToSummaryDto(device));
};
monitor.DeviceDisconnected += (port, vid, pid) =>
{
    if (!pipes.TryGetValue(port, out SensorPipeServer? pipe))
        return;
    Device_BENCHLAB device = pipe.Entry.Device;
    // The pipe, entry and list slot are kept, so a reconnect on the same port goes through the
    // reuse branch above.
    device.Disconnect();
    hub.PublishDeviceEvent("disconnected", DtoMapper.ToSummaryDto(device));
};
// Both handlers are attached before StartAsync, so they are in place for the first event the
// monitor raises.
await monitor.StartAsync(app.Lifetime.ApplicationStopping);
app.Lifetime.ApplicationStopping.Register(monitor.Dispose);

await app.RunAsync();
return 0;

/// <summary>Takes the place of the HTTP server when ApiSettings:Enabled is false: nothing listens.</summary>
internal sealed class NoHttpServer : IServer
{
    public IFeatureCollection Features { get; } = new FeatureCollection();

    public Task StartAsync<TContext>(IHttpApplication<TContext> application, CancellationToken cancellationToken)
        where TContext : notnull => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public void Dispose()
    {
    }
}
