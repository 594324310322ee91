// Stand-in for the chat IRC server: acknowledges the capability request, remembers the joined
// channel and sends viewers' chat lines to the connected client. Not the real server.
using System.Net;
using System.Net.Sockets;

namespace ChatServer;

public class IrcServer
{
    public const int Port = 6667;

    private readonly TcpListener _listener = new(IPAddress.Loopback, Port);
    private StreamWriter? _client;
    private TcpClient? _connection;

    /// <summary>The channel the client joined, without '#'.</summary>
    public string? Channel { get; private set; }
    public event Action<string>? LineReceived;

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
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            Channel = null;
            _client = writer;
            _connection = client;
            _ = Task.Run(() => ReadLoop(new StreamReader(client.GetStream()), writer));
        }
    }

    private void ReadLoop(StreamReader reader, StreamWriter writer)
    {
        try
        {
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                LineReceived?.Invoke(line);
                if (line.StartsWith("CAP REQ :")) writer.WriteLine($":tmi.twitch.tv CAP * ACK :{line["CAP REQ :".Length..]}");
                else if (line.StartsWith("JOIN #")) Channel = line["JOIN #".Length..].Trim();
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }

    /// <summary>Closes the client's connection, as a server restart would.</summary>
    public void Drop()
    {
        Channel = null;
        _connection?.Close();
    }

    /// <summary>Sends the user's chat line to the joined channel; tags null or "-" sends none.</summary>
    public bool Say(string user, string? tags, string text)
    {
        if (_client == null || Channel == null) return false;
        var prefix = string.IsNullOrEmpty(tags) || tags == "-" ? "" : $"@{tags} ";
        _client.WriteLine($"{prefix}:{user}!{user}@{user}.tmi.twitch.tv PRIVMSG #{Channel} :{text}");
        return true;
    }
}
