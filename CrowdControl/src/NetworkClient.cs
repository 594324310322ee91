/*
 * Connects to the local app, retrying each second until Stop, and tells the mod on each connect.
 * While connected, it reads bytes and splits them on NUL into JSON EffectRequests that it queues
 * on the mod. Send serializes any object with a trailing NUL. _client is shared between the
 * connect task, which sets and clears it, and callers of Send, which read it once and write under
 * a lock.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ConnectorLib.JSON;
using Newtonsoft.Json;

namespace CrowdControl;

/// <summary>
/// TCP client to the effect app. Each message is a JSON object ended by a NUL byte. Requests are
/// read on a background task and handed to the mod, which runs them on the main thread.
/// </summary>
public class NetworkClient
{
    public const string HOST = "127.0.0.1";
    public const int PORT = 51337;

    private readonly CrowdControlMod _mod;
    private readonly object _writeLock = new();
    /// <summary>
    /// Cancelling ends the retry loop and aborts the pending read of the current connection.
    /// </summary>
    private readonly CancellationTokenSource _quit = new();
    private TcpClient? _client;

    public NetworkClient(CrowdControlMod mod)
    {
        _mod = mod;
    }

    /// <summary>
    /// The connect loop runs on the thread pool, so Start returns at once.
    /// </summary>
    public void Start() => Task.Run(ConnectLoop).Forget();

    public void Stop()
    {
        // Cancelling before closing means the loop sees the request when the closed socket throws,
        // and does not reconnect.
        _quit.Cancel();
        _client?.Close();
    }

    private async Task ConnectLoop()
    {
        while (!_quit.IsCancellationRequested)
        {
            try
            {
                // A fresh client per attempt; the using disposes it when the read loop ends or
                // throws.
                using var client = new TcpClient();
                await client.ConnectAsync(HOST, PORT);
                _client = client;
                _mod.Logger.Msg($"Connected to the Crowd Control app at {HOST}:{PORT}");
                _mod.Connected();
                // Returns when the app closes the stream, or throws on reset or cancellation.
                await ReadLoop(client.GetStream());
            }
            catch (Exception e) when (e is SocketException or IOException or ObjectDisposedException or OperationCanceledException) { }
            _client = null;
            // One second between attempts; a stopping client exits without waiting.
            if (!_quit.IsCancellationRequested) await Task.Delay(1000);
        }
    }

    private async Task ReadLoop(NetworkStream stream)
    {
        // Accumulates one message across reads, so an object split over two reads is joined before
        // parsing.
        var message = new MemoryStream();
        var buffer = new byte[4096];
        int read;
        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, _quit.Token)) > 0)
        {
            for (int i = 0; i < read; i++)
            {
                // A NUL ends a message; an empty message between two NULs deserializes to null and
                // is skipped.
                if (buffer[i] != 0) { message.WriteByte(buffer[i]); continue; }
                var json = Encoding.UTF8.GetString(message.ToArray());
                message.SetLength(0);
                try
                {
                    var request = JsonConvert.DeserializeObject<EffectRequest>(json);
                    if (request != null) _mod.Enqueue(request);
                }
                catch (JsonException e) { _mod.Logger.Error($"Bad message from the app: {e.Message}"); }
            }
        }
    }

    /// <summary>Writes the message as JSON; false when there is no connection or the write fails.</summary>
    public bool Send(object message)
    {
        // Read once, so the connect task clearing _client mid-call cannot change which socket is
        // used.
        var client = _client;
        if (client == null || !client.Connected) return false;
        try
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message) + "\0");
            // The lock keeps each message's bytes contiguous when two threads send at once.
            lock (_writeLock) client.GetStream().Write(bytes, 0, bytes.Length);
            return true;
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or InvalidOperationException)
        {
            return false;
        }
    }
}
