/*
 * Runs the built service as a separate dotnet process for end-to-end tests, each instance with its
 * own temporary content root, settings file, PnP folder and loopback port. The constructor writes
 * the settings and starts the process, and StartAsync then polls /health before handing the
 * instance out. Tests plug simulated devices by writing files into the PnP folder, then reach the
 * service over HTTP, named pipes and the /events WebSocket. SharedService keeps one such process
 * alive for a whole xUnit collection, and DisposeAsync kills the process tree and deletes the
 * temporary folder.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BL_Service.Tests;

/// <summary>
/// The service as a process of its own, started as the README starts it: from a content root (a
/// temporary folder with a copy of appsettings.json) on a free loopback port, with its simulated
/// devices plugged through the PnP folder.
/// </summary>
public sealed class ServiceProcess : IAsyncDisposable
{
    /// <summary>
    /// Computed once per test run by walking up from the test binaries to the folder that holds
    /// BackEnd.sln.
    /// </summary>
    private static readonly string RepoRoot = FindRepoRoot();
    private readonly Process _process;
    /// <summary>
    /// Collects stdout and stderr together; it is locked on every access because the output events
    /// fire on background threads.
    /// </summary>
    private readonly StringBuilder _output = new();

    private ServiceProcess(Action<JsonObject>? settings, string? models, string[] args)
    {
        ContentRoot = Directory.CreateTempSubdirectory("bl-service-").FullName;
        PnpDir = Directory.CreateDirectory(Path.Combine(ContentRoot, "pnp")).FullName;
        Port = FreePort();

        // Starts from the repository's own appsettings.json, so only the port and poll interval
        // differ from a normal run unless the caller changes more.
        var appSettings = JsonNode.Parse(File.ReadAllText(Path.Combine(RepoRoot, "BL_Service/appsettings.json")))!.AsObject();
        appSettings["ApiSettings"]!["Port"] = Port;
        appSettings["ApiSettings"]!["PollInterval"] = 0.2;
        // The callback runs after the defaults are set, so it can override them, as the test that
        // sets Port to 70000 does.
        settings?.Invoke(appSettings);
        File.WriteAllText(SettingsFile, appSettings.ToJsonString());

        // Picks the service build that matches the test build: with test binaries in
        // bin/Debug/net10.0/, the parent folder name is "Debug".
        string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = ContentRoot,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.ArgumentList.Add(Path.Combine(RepoRoot, "BL_Service/bin", configuration, "net10.0/BL_Service.dll"));
        foreach (string arg in args) start.ArgumentList.Add(arg);
        start.Environment["PNP_DEVICES_DIR"] = PnpDir;
        // An empty string is passed when no models are given, so the variable is always set for
        // the child process.
        start.Environment["BENCHLAB_SIM_MODELS"] = models ?? string.Empty;
        _process = new Process { StartInfo = start };
        // At end of stream e.Data is null and AppendLine adds an empty line.
        _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.Start();
        // Reading must begin right after Start so the redirected pipes are drained and the service
        // cannot block on a full output buffer.
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{Port}"), Timeout = TimeSpan.FromSeconds(30) };
    }

    public string ContentRoot { get; }
    public string PnpDir { get; }
    public int Port { get; }
    public HttpClient Http { get; }
    public string SettingsFile => Path.Combine(ContentRoot, "appsettings.json");

    public string Output
    {
        get { lock (_output) return _output.ToString(); }
    }

    /// <summary>Starts the service; <paramref name="models"/> is BENCHLAB_SIM_MODELS.</summary>
    public static ServiceProcess Launch(Action<JsonObject>? settings = null, string? models = null, params string[] args) =>
        new(settings, models, args);

    /// <summary>Starts the service and waits until /health answers.</summary>
    public static async Task<ServiceProcess> StartAsync(Action<JsonObject>? settings = null, string? models = null)
    {
        var service = Launch(settings, models);
        await Until(async () =>
        {
            // Fails at once with the service's captured output if the process dies during startup,
            // instead of waiting out the 15-second limit.
            Assert.False(service._process.HasExited, service.Output);
            // A refused connection counts as not ready yet, so polling continues.
            try { return (await service.Http.GetAsync("/health")).IsSuccessStatusCode; }
            catch (HttpRequestException) { return false; }
        }, "the service to answer /health");
        return service;
    }

    public async Task<int> WaitForExitAsync()
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        // Throws OperationCanceledException if the process is still running after 30 seconds.
        await _process.WaitForExitAsync(timeout.Token);
        return _process.ExitCode;
    }

    /// <summary>
    /// The file name is the port, and the two lines of content describe the device the PnP folder
    /// advertises for it.
    /// </summary>
    public void Plug(string port) =>
        File.WriteAllText(Path.Combine(PnpDir, port), $"USB Serial Device ({port})\nUSB\\VID_0483&PID_5740\\{port}\n");

    public void Unplug(string port) => File.Delete(Path.Combine(PnpDir, port));

    /// <summary>Waits until /devices lists the port with the status, and returns its summary.</summary>
    public async Task<JsonElement> WaitForDeviceAsync(string port, string status = "Connected")
    {
        JsonElement device = default;
        await Until(async () =>
        {
            JsonElement devices = await GetJsonAsync("/devices");
            // FirstOrDefault yields a default element with ValueKind Undefined when the port is
            // missing, which the kind check below rejects before status is read.
            device = devices.EnumerateArray().FirstOrDefault(d => d.GetProperty("port").GetString() == port);
            return device.ValueKind == JsonValueKind.Object && device.GetProperty("status").GetString() == status;
        }, $"{port} to be {status}");
        return device;
    }

    public async Task<JsonElement> GetJsonAsync(string path)
    {
        HttpResponseMessage response = await Http.GetAsync(path);
        Assert.True(response.IsSuccessStatusCode, $"GET {path}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    public Task<HttpResponseMessage> SendJsonAsync(HttpMethod method, string path, string? json, params (string Name, string Value)[] headers)
    {
        var request = new HttpRequestMessage(method, path);
        if (json is not null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        // TryAddWithoutValidation lets a test send headers exactly as given, including ones
        // HttpClient would reject.
        foreach (var (name, value) in headers) request.Headers.TryAddWithoutValidation(name, value);
        return Http.SendAsync(request);
    }

    /// <summary>The pipe name that SensorPipeServer gives a device.</summary>
    public static string PipeName(JsonElement device) =>
        $"BenchlabSensorPipe_{device.GetProperty("productId").GetInt32():X2}_{SensorPipeServer.StablePortHash(device.GetProperty("port").GetString()):D4}";

    /// <summary>One command a connection: sends the lines, returns the reply line.</summary>
    public static async Task<string> PipeAsync(string pipeName, params string[] lines)
    {
        using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        // Throws TimeoutException if no server accepts within 5 seconds, which callers polling for
        // a pipe catch and retry.
        await pipe.ConnectAsync(5000);
        using var reader = new StreamReader(pipe);
        using var writer = new StreamWriter(pipe) { AutoFlush = true };
        foreach (string line in lines) await writer.WriteLineAsync(line);
        // Returns an empty string when the server closes the pipe before sending a line.
        return await reader.ReadLineAsync() ?? string.Empty;
    }

    public async Task<ClientWebSocket> ConnectEventsAsync(string query = "")
    {
        var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{Port}/events{query}"), CancellationToken.None);
        return socket;
    }

    public static Task SendAsync(WebSocket socket, string text) =>
        socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);

    /// <summary>Reads frames until one of the type (and matching the filter) arrives.</summary>
    public static async Task<JsonElement> ReceiveAsync(WebSocket socket, string type, Func<JsonElement, bool>? filter = null)
    {
        // The 15-second limit covers the whole call, including frames skipped because their type
        // or filter does not match.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        var buffer = new byte[64 * 1024];
        while (true)
        {
            int length = 0;
            ValueWebSocketReceiveResult result;
            do
            {
                // Each fragment is written after the bytes already received, so a message split
                // over several frames is rebuilt in place before parsing.
                result = await socket.ReceiveAsync(buffer.AsMemory(length), timeout.Token);
                length += result.Count;
            } while (!result.EndOfMessage);
            // A close frame fails the test instead of being parsed as JSON.
            Assert.NotEqual(WebSocketMessageType.Close, result.MessageType);
            JsonElement frame = JsonDocument.Parse(buffer.AsMemory(0, length)).RootElement;
            if (frame.GetProperty("type").GetString() == type && (filter is null || filter(frame)))
                return frame;
        }
    }

    /// <summary>Polls the condition until it holds, for up to 15 seconds.</summary>
    public static async Task Until(Func<Task<bool>> condition, string what)
    {
        var watch = Stopwatch.StartNew();
        while (!await condition())
        {
            // The condition is checked before the elapsed time, so a condition that holds on its
            // last try still passes; otherwise polling repeats every 100 ms.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), $"Timed out waiting for {what}.");
            await Task.Delay(100);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (!_process.HasExited)
        {
            // The whole tree is killed because the dotnet host starts the service as its own
            // process.
            _process.Kill(entireProcessTree: true);
            await _process.WaitForExitAsync();
        }
        _process.Dispose();
        Http.Dispose();
        // Runs only after the process has exited, when nothing in the folder is still in use.
        Directory.Delete(ContentRoot, recursive: true);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }
}

/// <summary>
/// One running service shared by the device, pipe, HTTP and event stream tests, with a device
/// plugged on each of COM11 to COM19 (COM12 simulates the earlier model). Each test class keeps to
/// its own port.
/// </summary>
public sealed class SharedService : IAsyncLifetime
{
    /// <summary>
    /// One space-separated string, split wherever the ports are needed.
    /// </summary>
    public const string Ports = "COM11 COM12 COM13 COM14 COM15 COM16 COM17 COM18 COM19";

    public ServiceProcess Service { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // HistoryLength is lowered to 20, and COM12 alone is given the BL1 model.
        Service = await ServiceProcess.StartAsync(
            s => s["ApiSettings"]!["HistoryLength"] = 20, models: "COM12=BL1");
        // All ports are plugged before any wait, so the devices come up together rather than one
        // at a time.
        foreach (string port in Ports.Split(' ')) Service.Plug(port);
        foreach (string port in Ports.Split(' ')) await Service.WaitForDeviceAsync(port);
    }

    public async Task<(string Uid, JsonElement Device)> DeviceAsync(string port)
    {
        JsonElement device = await Service.WaitForDeviceAsync(port);
        return (device.GetProperty("uid").GetString()!, device);
    }

    public async Task DisposeAsync() => await Service.DisposeAsync();
}

/// <summary>
/// Test classes marked [Collection("service")] receive this one SharedService instance and do not
/// run in parallel with each other.
/// </summary>
[CollectionDefinition("service")]
public sealed class ServiceCollection : ICollectionFixture<SharedService>
{
}
