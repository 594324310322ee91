// Stand-in for the desktop effect app: listens where the mod connects, sends it effect requests and
// collects every message the mod sends back. Not the real app.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ConnectorLib.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EffectApp;

public class AppServer
{
    public const int Port = 51337;
    public const string Streamer = "streamer";

    private readonly TcpListener _listener = new(IPAddress.Loopback, Port);
    private TcpClient? _mod;
    private uint _nextId = 1;

    /// <summary>Every message received from the mod, in order.</summary>
    public BlockingCollection<JObject> Received { get; } = new();
    public event Action<string>? MessageReceived;

    public void Start()
    {
        _listener.Start();
        Task.Run(AcceptLoop);
    }

    private async Task AcceptLoop()
    {
        while (true)
        {
            var client = await _listener.AcceptTcpClientAsync();
            _mod = client;
            _ = Task.Run(() => ReadLoop(client));
        }
    }

    private async Task ReadLoop(TcpClient client)
    {
        var stream = client.GetStream();
        var message = new List<byte>();
        var buffer = new byte[4096];
        try
        {
            int read;
            while ((read = await stream.ReadAsync(buffer)) > 0)
                for (int i = 0; i < read; i++)
                {
                    if (buffer[i] != 0) { message.Add(buffer[i]); continue; }
                    var json = Encoding.UTF8.GetString(message.ToArray());
                    message.Clear();
                    MessageReceived?.Invoke(json);
                    Received.Add(JObject.Parse(json));
                }
        }
        catch (IOException) { }
    }

    public bool ModConnected => _mod?.Connected ?? false;

    /// <summary>Sends a request for the code from the viewer, with the streamer as target; returns its id.</summary>
    public uint Send(string code, string viewer = "viewer", long? durationMs = null)
    {
        var request = new EffectRequest
        {
            ID = _nextId++,
            code = code,
            viewers = { new Viewer { name = viewer } },
            targets = { new Target { name = Streamer, service = "twitch" } },
            duration = durationMs,
        };
        Write(JsonConvert.SerializeObject(request) + "\0");
        return request.ID;
    }

    /// <summary>Writes raw text to the mod; each message must end with a NUL.</summary>
    public void Write(string text) => _mod!.GetStream().Write(Encoding.UTF8.GetBytes(text));
}
