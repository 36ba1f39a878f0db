// Stand-in for System.Management (WMI), which runs only on Windows, with only what ComPortMonitor
// calls. Its Win32_PnPEntity instances are the files of the folder that the environment variable
// PNP_DEVICES_DIR names (default: "pnp-devices" in the temp folder): a file's first line is the
// entity's Name, its second line the DeviceID. At the query's WITHIN interval a watcher compares
// the folder with what it saw before: a file that appeared raises __InstanceCreationEvent, one that
// went raises __InstanceDeletionEvent, for the class that the query selects FROM and only for
// entities whose Name matches the query's "TargetInstance.Name LIKE" pattern.
using System.Text.RegularExpressions;

namespace System.Management;

public class ManagementScope
{
    public ManagementScope(string path)
    {
        Path = path;
    }

    public string Path { get; }
}

public class EventQuery
{
    public EventQuery(string queryString)
    {
        QueryString = queryString;
    }

    public string QueryString { get; }
}

public class WqlEventQuery : EventQuery
{
    public WqlEventQuery(string queryString) : base(queryString)
    {
    }
}

public class ManagementBaseObject
{
    private readonly Dictionary<string, object?> _properties;

    public ManagementBaseObject(Dictionary<string, object?> properties)
    {
        _properties = properties;
    }

    public object? this[string propertyName] => _properties.GetValueOrDefault(propertyName);
}

public class EventArrivedEventArgs : EventArgs
{
    public EventArrivedEventArgs(ManagementBaseObject newEvent)
    {
        NewEvent = newEvent;
    }

    public ManagementBaseObject NewEvent { get; }
}

public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

public class ManagementEventWatcher : IDisposable
{
    private static readonly Regex QueryRegex = new(
        @"FROM\s+(?<class>\w+)\s+WITHIN\s+(?<within>[0-9.]+)(?:.*?TargetInstance\.Name\s+LIKE\s+'(?<like>[^']*)')?",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

    private readonly object _sync = new();
    private readonly bool _creation;
    private readonly TimeSpan _within;
    private readonly Regex? _nameLike;
    private readonly string _folder;
    private Dictionary<string, (string Name, string DeviceId)> _seen = new();
    private Timer? _timer;

    public ManagementEventWatcher(ManagementScope scope, EventQuery query)
    {
        Match match = QueryRegex.Match(query.QueryString);
        if (!match.Success)
            throw new ArgumentException($"Unsupported event query: {query.QueryString}", nameof(query));

        string eventClass = match.Groups["class"].Value;
        if (!eventClass.Equals("__InstanceCreationEvent", StringComparison.OrdinalIgnoreCase)
            && !eventClass.Equals("__InstanceDeletionEvent", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException($"Unsupported event class: {eventClass}", nameof(query));
        }
        _creation = eventClass.Equals("__InstanceCreationEvent", StringComparison.OrdinalIgnoreCase);
        _within = TimeSpan.FromSeconds(double.Parse(match.Groups["within"].Value, System.Globalization.CultureInfo.InvariantCulture));
        if (match.Groups["like"].Success)
        {
            // WQL LIKE: % is any run of characters, _ any one character; case-insensitive.
            string pattern = Regex.Escape(match.Groups["like"].Value).Replace("%", ".*").Replace("_", ".");
            _nameLike = new Regex("^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        _folder = Environment.GetEnvironmentVariable("PNP_DEVICES_DIR") is { Length: > 0 } folder
            ? folder
            : System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pnp-devices");
    }

    public event EventArrivedEventHandler? EventArrived;

    /// <summary>Takes the folder as it is now as the known state, then checks it every WITHIN interval.</summary>
    public void Start()
    {
        lock (_sync)
        {
            Directory.CreateDirectory(_folder);
            _seen = ReadEntities();
            _timer ??= new Timer(_ => Poll(), null, _within, _within);
        }
    }

    public void Stop()
    {
        lock (_sync)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    public void Dispose() => Stop();

    private void Poll()
    {
        var raised = new List<(string Name, string DeviceId)>();
        lock (_sync)
        {
            if (_timer is null) return;
            Dictionary<string, (string Name, string DeviceId)> now = ReadEntities();
            Dictionary<string, (string Name, string DeviceId)> before = _seen;
            _seen = now;
            var (from, other) = _creation ? (now, before) : (before, now);
            foreach (var (file, entity) in from)
            {
                if (!other.ContainsKey(file) && (_nameLike is null || _nameLike.IsMatch(entity.Name)))
                    raised.Add(entity);
            }
        }

        foreach (var (name, deviceId) in raised)
        {
            var target = new ManagementBaseObject(new() { ["Name"] = name, ["DeviceID"] = deviceId });
            EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject(new() { ["TargetInstance"] = target })));
        }
    }

    /// <summary>The entities in the folder; a file that is empty or can't be read yet is left for the next check.</summary>
    private Dictionary<string, (string Name, string DeviceId)> ReadEntities()
    {
        var entities = new Dictionary<string, (string Name, string DeviceId)>();
        foreach (string file in Directory.Exists(_folder) ? Directory.GetFiles(_folder) : Array.Empty<string>())
        {
            try
            {
                string[] lines = File.ReadAllLines(file);
                if (lines.Length > 0 && lines[0].Trim().Length > 0)
                    entities[file] = (lines[0].Trim(), lines.Length > 1 ? lines[1].Trim() : string.Empty);
            }
            catch (IOException)
            {
            }
        }
        return entities;
    }
}
