// The host example: loads both mods, builds a small park, loads the park scene and steps frames.
// Commands on stdin: scene NAME, key F2, status, quit.
using System.Collections.Concurrent;
using Host;
using MelonLoader;
using UnityEngine;
using UnityEngine.SceneManagement;

Loader.Start();
Loader.NewPark();
SceneManager.LoadScene("Park");

var commands = new ConcurrentQueue<string>();
var input = new Thread(() =>
{
    string? line;
    while ((line = Console.ReadLine()) != null) commands.Enqueue(line);
    commands.Enqueue("quit");
}) { IsBackground = true };
input.Start();
Console.WriteLine("Host running. Commands: scene NAME, key F2, status, quit");

while (true)
{
    while (commands.TryDequeue(out var command))
    {
        var parts = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        switch (parts.FirstOrDefault())
        {
            case "scene" when parts.Length > 1: SceneManager.LoadScene(parts[1]); break;
            case "key" when parts.Length > 1 && Enum.TryParse<KeyCode>(parts[1], true, out var key): Input.PressKey(key); break;
            case "status": Console.WriteLine(Park.Status()); break;
            case "quit": MelonHandler.Quit(); return;
            case null: break;
            default: Console.WriteLine("Commands: scene NAME, key F2, status, quit"); break;
        }
    }
    MelonHandler.Step();
    Thread.Sleep(16);
}
