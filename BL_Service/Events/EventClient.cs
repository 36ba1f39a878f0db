using System.Net.WebSockets;

namespace BL_Service.Events;

// One connected WebSocket peer, holding two bounded queues:
//
//   * _control     - FIFO, capped at ControlQueueCapacity. A telemetry
//                    publisher must never wait on it, so when it is full the
//                    OLDEST control frame is dropped and DroppedControlFrames
//                    grows.
//   * _telemetry   - one slot per UID. A new snapshot for a UID that is still
//                    pending replaces it in place; only superseded *telemetry*
//                    frames are counted as CoalescedTelemetryFrames, never
//                    control frames. Subscription filtering happens at offer
//                    time, so unsubscribed UIDs never even occupy a slot.
//                    Which UIDs currently have a pending slot lives in
//                    _telemetryOrder, so the writer finds the next one
//                    without scanning the dictionary.
//
// The writer task drains control-then-telemetry, sending WITHOUT holding the
// lock (a WebSocket send may block on a slow peer).
internal sealed class EventClient : IDisposable
{
    private const int ControlQueueCapacity = 256;
    private readonly object _sync = new();
    /// <summary>
    /// Control frames leave in arrival order; at ControlQueueCapacity the front frame is dropped
    /// before the new one is added, so the count never exceeds 256.
    /// </summary>
    private readonly Queue<ReadOnlyMemory<byte>> _control = [];
    /// <summary>
    /// Keyed by exact UID, while subscriptions compare ignoring case; a UID differing only in case
    /// gets its own slot.
    /// </summary>
    private readonly Dictionary<string, ReadOnlyMemory<byte>> _telemetry = new(StringComparer.Ordinal);
    // UIDs with a pending (not yet sent) telemetry slot, in offer order. A UID
    // appears here exactly once while it has a _telemetry entry: superseding a
    // pending snapshot updates the slot in place, and a new UID is appended.
    private readonly Queue<string> _telemetryOrder = new();
    /// <summary>
    /// Maximum count of one: together with _signalled, any number of offers between two writer
    /// wake-ups cost at most one Release, which keeps Release from overflowing the maximum.
    /// </summary>
    private readonly SemaphoreSlim _signal = new(0, 1);
    private HashSet<string>? _subscriptions;
    /// <summary>
    /// True from the first enqueue after a wake-up until the writer clears it; only the call that
    /// flips it to true releases the semaphore.
    /// </summary>
    private bool _signalled;
    private bool _disposed;
    private static readonly TimeSpan DefaultSendTimeout = TimeSpan.FromSeconds(10);

    public EventClient(WebSocket socket, string id)
    {
        Socket = socket;
        Id = id;
    }

    public WebSocket Socket { get; }
    public string Id { get; }

    public long DroppedControlFrames { get; private set; }
    public long CoalescedTelemetryFrames { get; private set; }

    public void SetSubscriptions(IEnumerable<string>? uids)
    {
        lock (_sync)
        {
            // A null list means "everything"; the set is a fresh copy, so later changes to the
            // caller's sequence have no effect.
            _subscriptions = uids is null ? null : new HashSet<string>(uids, StringComparer.OrdinalIgnoreCase);
            // A subscribe can shrink the set; discard any pending telemetry for UIDs the
            // client no longer wants (unsubscribed UIDs receive nothing).
            if (_subscriptions is not null)
            {
                // Keys are copied first because removing entries while enumerating the dictionary
                // itself would throw.
                foreach (var pending in new List<string>(_telemetry.Keys))
                {
                    if (!_subscriptions.Contains(pending))
                    {
                        _telemetry.Remove(pending);
                    }
                }

                // Rebuild the order queue after pending slots were dropped.
                if (_telemetryOrder.Count > 0)
                {
                    var kept = new List<string>(_telemetryOrder.Count);
                    foreach (var uid in _telemetryOrder)
                    {
                        if (_telemetry.ContainsKey(uid))
                        {
                            kept.Add(uid);
                        }
                    }

                    _telemetryOrder.Clear();
                    foreach (var uid in kept)
                    {
                        _telemetryOrder.Enqueue(uid);
                    }
                }
            }
        }
    }

    public bool IsSubscribedTo(string uid)
    {
        lock (_sync)
        {
            return _subscriptions is null || _subscriptions.Contains(uid);
        }
    }

    // Control-plane: never blocks the publisher. Full queue -> drop oldest.
    public void EnqueueControl(ReadOnlyMemory<byte> frame)
    {
        // The release happens after the lock is left; ReleaseSignal takes the lock again to check
        // disposal.
        var signal = false;
        lock (_sync)
        {
            // With 256 frames queued, the 257th enqueue removes the oldest, adds the new one and
            // raises DroppedControlFrames by one.
            if (_control.Count >= ControlQueueCapacity)
            {
                _control.Dequeue();
                DroppedControlFrames++;
            }

            _control.Enqueue(frame);
            if (!_signalled)
            {
                _signalled = true;
                signal = true;
            }
        }

        if (signal)
        {
            ReleaseSignal();
        }
    }

    // Telemetry-plane: latest-snapshot-wins per UID.
    public void OfferTelemetry(string uid, ReadOnlyMemory<byte> frame)
    {
        var signal = false;
        lock (_sync)
        {
            // The filter is checked again under the lock, because SetSubscriptions may run between
            // the hub's IsSubscribedTo check and this call.
            if (_subscriptions is not null && !_subscriptions.Contains(uid))
            {
                return;
            }

            // An existing entry keeps its place in _telemetryOrder; only the frame is replaced, so
            // a UID updated often is not moved to the back.
            if (_telemetry.ContainsKey(uid))
            {
                CoalescedTelemetryFrames++;
            }
            else
            {
                _telemetryOrder.Enqueue(uid);
            }

            _telemetry[uid] = frame;
            if (!_signalled)
            {
                _signalled = true;
                signal = true;
            }
        }

        if (signal)
        {
            ReleaseSignal();
        }
    }

    // Releases the single signal the writer parks on. Disposal can race an
    // offer/enqueue that signalled just before the connection ended; once the
    // semaphore is gone that is harmless, so the release is skipped under the
    // same lock Dispose flips the flag under.
    private void ReleaseSignal()
    {
        lock (_sync)
        {
            if (_disposed)
            {
                return;
            }

            _ = _signal.Release();
        }
    }

    public int PendingCount
    {
        get
        {
            lock (_sync)
            {
                // Counts pending UIDs, not offers: ten snapshots for one UID still count as one.
                return _control.Count + _telemetry.Count;
            }
        }
    }

    // Visibility into the order queue, which stays bounded by the pending
    // UIDs, never by the number of OfferTelemetry calls.
    internal int TelemetryOrderCount
    {
        get
        {
            lock (_sync)
            {
                return _telemetryOrder.Count;
            }
        }
    }

    public Task RunWriterAsync(CancellationToken cancellationToken)
        => RunWriterAsync(cancellationToken, DefaultSendTimeout);

    // sendTimeout exists so a stalled peer can be dropped quickly without
    // waiting the production window. See RunWriterAsync(token) above.
    internal async Task RunWriterAsync(CancellationToken cancellationToken, TimeSpan sendTimeout)
    {
        while (!cancellationToken.IsCancellationRequested && Socket.State == WebSocketState.Open)
        {
            // Data enqueued before the wake-up is drained below even when it arrived in several
            // offers, because the inner loop keeps running until both queues are empty.
            await AwaitSignalAsync(cancellationToken).ConfigureAwait(false);
            while (TryDequeue(out var frame))
            {
                // Frames dequeued here and then abandoned by an early return are lost; the
                // connection is ending anyway.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (Socket.State != WebSocketState.Open)
                {
                    return;
                }

                try
                {
                    // Bounded by a per-send window: a peer that cannot accept
                    // one frame within the window is treated as dead and the
                    // socket is aborted.
                    await Socket.SendAsync(frame, WebSocketMessageType.Text, endOfMessage: true,
                        cancellationToken: cancellationToken)
                        .AsTask()
                        .WaitAsync(sendTimeout)
                        .ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                    // The abort makes the reader's pending receive fail, which ends RunClientAsync
                    // for this client.
                    Socket.Abort();
                    return;
                }
            }
        }
    }

    internal async Task AwaitSignalAsync(CancellationToken cancellationToken)
    {
        await _signal.WaitAsync(cancellationToken).ConfigureAwait(false);
        lock (_sync)
        {
            // Cleared only after the wait succeeds, so an offer racing this point either sees true
            // and skips the release while its frame is still drained, or signals again.
            _signalled = false;
        }
    }

    internal bool TryDequeue(out ReadOnlyMemory<byte> frame)
    {
        lock (_sync)
        {
            // Control frames always go ahead of telemetry, so a constant telemetry stream cannot
            // delay replies such as pong or error.
            if (_control.Count > 0)
            {
                frame = _control.Dequeue();
                return true;
            }

            // Drain the order queue past any UID whose pending slot was already
            // taken (Remove is a no-op then), so a burst of one-shot distinct
            // UIDs cannot leave the queue growing with the number of
            // OfferTelemetry calls rather than with pending UIDs.
            while (_telemetryOrder.Count > 0)
            {
                var uid = _telemetryOrder.Dequeue();
                if (_telemetry.Remove(uid, out var telemetryFrame))
                {
                    frame = telemetryFrame;
                    return true;
                }
            }

            frame = default;
            return false;
        }
    }

    public void Dispose()
    {
        lock (_sync)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // Later ReleaseSignal calls see _disposed under the same lock and skip the semaphore
            // that has been disposed.
            _signal.Dispose();
        }
    }
}
