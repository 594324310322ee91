// Stand-in for the desktop effect app (console): prints every message from the mod; each stdin line
// `<code> [viewer] [duration-ms]` sends a request.
using EffectApp;

var app = new AppServer();
app.MessageReceived += json => Console.WriteLine($"< {json}");
app.Start();
Console.WriteLine($"Effect app stand-in listening on 127.0.0.1:{AppServer.Port}. Type: <code> [viewer] [duration-ms]");
string? line;
while ((line = Console.ReadLine()) != null)
{
    var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length == 0) continue;
    if (!app.ModConnected) { Console.WriteLine("The mod is not connected."); continue; }
    long? duration = parts.Length > 2 && long.TryParse(parts[2], out var ms) ? ms : null;
    var id = app.Send(parts[0], parts.Length > 1 ? parts[1] : "viewer", duration);
    Console.WriteLine($"> request {id}: {parts[0]}");
}
