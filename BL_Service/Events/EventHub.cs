/*
 * Accepts event WebSocket connections, registers each as an EventClient under a fresh id, and fans
 * published frames out to them: device events go to every client's control queue, telemetry only
 * to clients subscribed to its UID. A separate counter, _reserved, caps admissions at MaxClients
 * through TryReserveClientSlot and ReleaseClientSlot; RunClientAsync never touches it.
 * RunClientAsync starts a client's writer and RunReaderAsync, waits for either to end, then
 * cancels both, removes the client, closes the socket if it still can and disposes the client. The
 * reader turns small JSON messages into subscribe or ping requests, and every reply, errors
 * included, goes through the control queue, so replies stay ordered with other control frames.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text.Json;
using BL_Service.Api;
using Microsoft.Extensions.Logging;

namespace BL_Service.Events;

// Bounded WebSocket events source: a registry of connected event clients,
// a client-slot budget (MaxClients) and the per-connection reader/writer loop.
public sealed class EventHub : IEventPublisher
{
    /// <summary>
    /// Bounds _reserved, not _clients, so ClientCount can differ from the number of reserved slots.
    /// </summary>
    public const int MaxClients = 32;
    private const int MaxMessageBytes = 4096;
    /// <summary>
    /// 1 MiB: the most bytes one incoming message may total before the connection is closed.
    /// </summary>
    private const long MaxDiscardedBytes = 1024 * 1024;
    private readonly ILogger _logger;
    private readonly ConcurrentDictionary<string, EventClient> _clients = new();
    /// <summary>
    /// Number of reserved client slots; changed only through compare-and-swap loops.
    /// </summary>
    private int _reserved;

    public EventHub(ILogger logger)
    {
        _logger = logger;
    }

    public int ClientCount => _clients.Count;

    public bool TryReserveClientSlot()
    {
        int current;
        do
        {
            current = Volatile.Read(ref _reserved);
            if (current >= MaxClients)
            {
                return false;
            }
        }
        while (Interlocked.CompareExchange(ref _reserved, current + 1, current) != current);

        return true;
    }

    // Releases a slot reserved by TryReserveClientSlot; never drops below zero.
    public void ReleaseClientSlot()
    {
        int current;
        do
        {
            current = Volatile.Read(ref _reserved);
            if (current == 0)
            {
                return;
            }
        }
        while (Interlocked.CompareExchange(ref _reserved, current - 1, current) != current);
    }

    public void Broadcast(ReadOnlyMemory<byte> frame)
    {
        foreach (var client in _clients.Values)
        {
            client.EnqueueControl(frame);
        }
    }

    public void PublishDeviceEvent(string @event, DeviceSummaryDto device)
        => Broadcast(EventMessages.Device(@event, device));

    public void PublishTelemetry(string uid, ReadOnlyMemory<byte> frame)
    {
        foreach (var client in _clients.Values)
        {
            // OfferTelemetry checks the subscription again under the client's lock, so a
            // SetSubscriptions landing between these two calls still keeps the frame out.
            if (client.IsSubscribedTo(uid))
            {
                client.OfferTelemetry(uid, frame);
            }
        }
    }

    // Runs one accepted events WebSocket to completion: sends the initial
    // hello snapshot (supplied by the caller) through the normal control
    // queue, then the writer and a subscription/ping reader loop run until
    // either side ends. Expected connection failures are swallowed and the
    // client dropped.
    public async Task RunClientAsync(WebSocket socket, ReadOnlyMemory<byte> helloFrame, CancellationToken cancellationToken)
    {
        var client = new EventClient(socket, Guid.NewGuid().ToString("N"));
        // Registering makes the client a target of Broadcast and PublishTelemetry from now on,
        // before its loops start; frames wait in its queues until the writer runs.
        _clients[client.Id] = client;
        client.EnqueueControl(helloFrame);

        // Cancelling the linked source stops this client's loops without
        // touching the caller's cancellationToken.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        _logger.LogInformation("Events client {ClientId} connected ({Count} total).", client.Id, _clients.Count);
        var writer = client.RunWriterAsync(linkedCts.Token);
        var reader = RunReaderAsync(client, linkedCts.Token);

        try
        {
            // Either completion means the client is finished.
            await Task.WhenAny(writer, reader).ConfigureAwait(false);
        }
        finally
        {
            // Stops whichever loop is still running; both use the linked token.
            linkedCts.Cancel();
            try
            {
                // Both loops must finish before the socket is closed and the client disposed; the
                // filtered exceptions are the expected ways a connection ends, and only socket
                // failures are logged.
                await Task.WhenAll(writer, reader).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is OperationCanceledException or WebSocketException or ObjectDisposedException or InvalidOperationException)
            {
                if (ex is WebSocketException)
                {
                    _logger.LogInformation("Events client {ClientId} dropped: {Message}", client.Id, ex.Message);
                }
            }

            // A publisher already enumerating _clients may still hold this client; Dispose below
            // makes its late signal release a no-op.
            _clients.TryRemove(client.Id, out _);
            _logger.LogInformation(
                "Events client {ClientId} disconnected (dropped {Dropped} control frames, coalesced {Coalesced} telemetry frames).",
                client.Id, client.DroppedControlFrames, client.CoalescedTelemetryFrames);

            // A close frame can only be sent in these states; in CloseReceived the peer has
            // already sent its close, and this reply completes the handshake.
            if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
            {
                try
                {
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "closing", CancellationToken.None)
                        .ConfigureAwait(false);
                }
                catch (WebSocketException ex)
                {
                    _logger.LogDebug("Events client {ClientId} close handshake failed: {Message}", client.Id, ex.Message);
                }
            }

            client.Dispose();
        }
    }

    private async Task RunReaderAsync(EventClient client, CancellationToken cancellationToken)
    {
        // message keeps the accepted bytes, while scratch receives every fragment, so fragments
        // past the limit never overwrite what was kept.
        var message = new byte[MaxMessageBytes];
        var scratch = new byte[MaxMessageBytes];
        while (!cancellationToken.IsCancellationRequested && client.Socket.State == WebSocketState.Open)
        {
            var length = 0;
            var overLimit = false;
            // Every byte of the current message, kept or not; reset for each message.
            long messageBytes = 0;
            WebSocketReceiveResult result;
            do
            {
                result = await client.Socket.ReceiveAsync(new ArraySegment<byte>(scratch), cancellationToken).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    // On a peer's close the reader ends; RunClientAsync then finds the socket in
                    // CloseReceived and answers the close.
                    return;
                }

                // A message longer than MaxMessageBytes is answered with an
                // invalid-argument error; once one message passes
                // MaxDiscardedBytes in total the connection is closed rather
                // than letting an oversized message grind indefinitely.
                messageBytes += result.Count;
                if (!overLimit)
                {
                    // With fragments of 3000 and 2000 bytes, the first is kept (length 3000) and
                    // the second would reach 5000, so overLimit is set and later fragments are
                    // only counted.
                    if (length + result.Count <= MaxMessageBytes)
                    {
                        Array.Copy(scratch, 0, message, length, result.Count);
                        length += result.Count;
                    }
                    else
                    {
                        overLimit = true;
                    }
                }

                // Checked after every fragment, so the connection closes as soon as one message
                // exceeds 1048576 bytes, not at its end.
                if (messageBytes > MaxDiscardedBytes)
                {
                    _logger.LogWarning(
                        "Events client {ClientId} kept sending one message past {Limit} bytes; closing the connection.",
                        client.Id,
                        MaxDiscardedBytes);
                    await CloseTooBigAsync(client).ConfigureAwait(false);
                    return;
                }
            } while (!result.EndOfMessage);

            if (overLimit)
            {
                SendError(client, "invalid-argument", $"Message is longer than the {MaxMessageBytes} byte limit for client messages.");
                // The oversized message is not parsed; the loop goes on to the next message.
                continue;
            }

            HandleClientMessage(client, message.AsSpan(0, length));
        }
    }

    // Best-effort close frame out, then a hard abort. A peer already mid-close
    // legitimately rejects the send (or stalls waiting for one), which is
    // acceptable here - the connection is being torn down regardless, and the
    // abort bounds how long an unresponsive peer can hold its slot afterwards.
    private async Task CloseTooBigAsync(EventClient client)
    {
        try
        {
            // CloseOutputAsync sends the close frame without waiting for the peer's; WaitAsync
            // turns a send stalled past two seconds into TimeoutException.
            await client.Socket.CloseOutputAsync(
                WebSocketCloseStatus.MessageTooBig,
                $"one message exceeded {MaxDiscardedBytes} bytes",
                CancellationToken.None)
                .WaitAsync(TimeSpan.FromSeconds(2))
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is WebSocketException or InvalidOperationException or TimeoutException)
        {
            _logger.LogDebug("Events client {ClientId}: could not send the close frame ({Message}); aborting instead.", client.Id, ex.Message);
        }
        finally
        {
            // Runs after a successful close frame too, so the socket ends at once and the writer
            // stops on its next state check.
            client.Socket.Abort();
        }
    }

    private void HandleClientMessage(EventClient client, ReadOnlySpan<byte> payload)
    {
        string type;
        List<string>? subscribed = null;
        var subscribeAll = false;
        try
        {
            var reader = new Utf8JsonReader(payload);
            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("type", out var typeElement) || typeElement.ValueKind != JsonValueKind.String)
            {
                SendError(client, "invalid-argument", "Message is missing a string 'type' property.");
                return;
            }

            type = typeElement.GetString() ?? string.Empty;
            // A subscribe without uids leaves subscribed null and subscribeAll false, which the
            // switch below treats as subscribing to all UIDs.
            if (type == "subscribe" && root.TryGetProperty("uids", out var uidsElement))
            {
                if (uidsElement.ValueKind == JsonValueKind.String)
                {
                    // Any string other than a case-insensitive "all" becomes a one-UID list.
                    subscribeAll = string.Equals(uidsElement.GetString(), "all", StringComparison.OrdinalIgnoreCase);
                    if (!subscribeAll)
                    {
                        subscribed = [uidsElement.GetString() ?? string.Empty];
                    }
                }
                else if (uidsElement.ValueKind == JsonValueKind.Array)
                {
                    // Non-string array items are skipped; an empty array gives an empty set, and
                    // the client then receives no telemetry.
                    subscribed = [];
                    foreach (var item in uidsElement.EnumerateArray())
                    {
                        if (item.ValueKind == JsonValueKind.String)
                        {
                            subscribed.Add(item.GetString() ?? string.Empty);
                        }
                    }
                }
                else
                {
                    // Numbers, objects, booleans and null are rejected and the current
                    // subscription stays as it was.
                    SendError(client, "invalid-argument", "subscribe.uids must be an array of UIDs or the string 'all'.");
                    return;
                }
            }
        }
        catch (JsonException ex)
        {
            SendError(client, "invalid-argument", "Malformed JSON: " + ex.Message);
            return;
        }

        // Matching is case-sensitive, so "Ping" is reported as an unknown type.
        switch (type)
        {
            case "subscribe":
                // null means every UID; SetSubscriptions also drops pending telemetry for UIDs
                // left out of a new list.
                client.SetSubscriptions(subscribeAll || subscribed is null ? null : subscribed);
                // The acknowledgement carries the same value passed to SetSubscriptions, null for
                // all.
                client.EnqueueControl(EventMessages.Subscribed(subscribeAll || subscribed is null ? null : subscribed));
                break;
            case "ping":
                client.EnqueueControl(EventMessages.Pong());
                break;
            default:
                SendError(client, "invalid-argument", "Unknown message type '" + type + "'.");
                break;
        }
    }

    /// <summary>
    /// Errors share the bounded control queue, so under overflow they can be dropped like any
    /// control frame.
    /// </summary>
    private static void SendError(EventClient client, string error, string message)
        => client.EnqueueControl(EventMessages.Error(error, message));
}
