/*
 * Every enabled log entry is formatted by the per-category logger, has any exception's type and
 * message appended, and is stored with a UTC timestamp in one shared ring. The ring keeps lines in
 * a queue guarded by a single lock. Add enqueues and then evicts from the front, and Tail copies
 * the newest lines out under that same lock.
 */
using Microsoft.Extensions.Logging;

namespace BL_Service.Logging;

/// <summary>
/// Fixed-capacity ring of recent log lines, filled by the Ring logger provider.
/// Lines past <see cref="Capacity"/> evict the oldest first.
/// Reads and writes are serialized with one lock.
/// </summary>
public sealed class LogRing
{
    public const int DefaultCapacity = 2000;

    private readonly object _sync = new();
    private readonly Queue<LogLine> _lines = new();

    public LogRing(int capacity = DefaultCapacity)
    {
        // A capacity below one would make Add evict every line it stores, so it is refused here.
        if (capacity < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity must be at least 1.");
        }
        Capacity = capacity;
    }

    public int Capacity { get; }

    public int Count
    {
        get
        {
            lock (_sync)
            {
                return _lines.Count;
            }
        }
    }

    public void Add(LogLine line)
    {
        lock (_sync)
        {
            _lines.Enqueue(line);
            // After one enqueue at most one line is over the bound, so this drops the oldest. With
            // capacity 2000, the 2001st Add removes the first line.
            while (_lines.Count > Capacity)
            {
                _lines.Dequeue();
            }
        }
    }

    /// <summary>Newest <paramref name="tail"/> lines in chronological order.</summary>
    public IReadOnlyList<LogLine> Tail(int tail)
    {
        if (tail < 1)
        {
            return Array.Empty<LogLine>();
        }
        lock (_sync)
        {
            int skip = Math.Max(0, _lines.Count - tail);
            // ToList copies inside the lock, so the returned list does not change with later Adds.
            return _lines.Skip(skip).ToList();
        }
    }
}

/// <summary>Records the service's own log output into a <see cref="LogRing"/>.</summary>
[ProviderAlias("Ring")]
public sealed class RingLoggerProvider : ILoggerProvider
{
    private readonly LogRing _ring;

    public RingLoggerProvider(LogRing ring) => _ring = ring;

    public ILogger CreateLogger(string categoryName) => new RingLogger(_ring, categoryName);

    public void Dispose()
    {
    }

    private sealed class RingLogger : ILogger
    {
        private readonly LogRing _ring;
        private readonly string _category;

        public RingLogger(LogRing ring, string category)
        {
            _ring = ring;
            _category = category;
        }

        /// <summary>
        /// Scopes are not tracked, so scope state never reaches the ring.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Every level except None is recorded by this logger.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            string message = formatter(state, exception);
            if (exception != null)
            {
                // Only the exception's type name and message are kept, not its stack trace or
                // inner exceptions.
                message += " | " + exception.GetType().Name + ": " + exception.Message;
            }

            _ring.Add(new LogLine(DateTime.UtcNow, logLevel.ToString(), _category, message));
        }
    }
}
