// Stand-in for the chat IRC server (console): prints what the mod sends; each stdin line
// `<user> <tags or -> <text>` is sent as that user's chat line to the joined channel.
using ChatServer;

var server = new IrcServer();
server.LineReceived += line => Console.WriteLine($"< {line}");
server.Start();
Console.WriteLine($"Chat server stand-in listening on 127.0.0.1:{IrcServer.Port}. Type: <user> <tags or -> <text>");
string? input;
while ((input = Console.ReadLine()) != null)
{
    var parts = input.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length < 3) { Console.WriteLine("Type: <user> <tags or -> <text>, e.g. alice subscriber=1 hello"); continue; }
    if (!server.Say(parts[0], parts[1], parts[2])) Console.WriteLine("No channel joined yet.");
}
