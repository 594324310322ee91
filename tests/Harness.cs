using EffectApp;
using Host;
using Il2Cpp;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>One effect app stand-in and one loaded pair of mods for the whole test run.</summary>
public static class Harness
{
    private static readonly Lazy<AppServer> app = new(() =>
    {
        var server = new AppServer();
        server.Start();
        Environment.SetEnvironmentVariable("CROWDCONTROL_CHAT_HOST", "127.0.0.1");
        // The client's loop is fire-and-forget (async void): started outside xunit's context so
        // that no test waits for it to end.
        var context = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(null);
        try { Loader.Start(); }
        finally { SynchronizationContext.SetSynchronizationContext(context); }
        WaitFor(() => server.ModConnected, "the mod to connect");
        return server;
    });

    public static AppServer App => app.Value;

    /// <summary>A fresh park in the park scene, the mod connected.</summary>
    public static GameManager NewPark(string scene = "Park")
    {
        _ = App;
        Loader.NewPark();
        SceneManager.LoadScene(scene);
        Loader.Frames(1);
        while (App.Received.TryTake(out _)) { }
        return GameManager.tos;
    }

    /// <summary>Sends the code as the app does and steps frames until the mod answers it.</summary>
    public static JObject Run(string code, string viewer = "alice", long? durationMs = null)
    {
        var id = App.Send(code, viewer, durationMs);
        return Next(m => (string)m["type"] == "effectResponse" && (uint)m["id"] == id);
    }

    public static JObject Next(Func<JObject, bool> match)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (DateTime.UtcNow < deadline)
        {
            Loader.Frames(1);
            while (App.Received.TryTake(out var message, 10))
                if (match(message)) return message;
        }
        throw new TimeoutException("no matching message from the mod");
    }

    /// <summary>Steps frames until the condition holds.</summary>
    public static void WaitFor(Func<bool> condition, string what)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("timed out waiting for " + what);
            Thread.Sleep(10);
            Loader.Frames(1);
        }
    }

    /// <summary>What the action writes to the console (the mods' log and the game's UI lines).</summary>
    public static string Log(Action action)
    {
        var output = new StringWriter();
        var previous = Console.Out;
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(previous); }
        return output.ToString();
    }

    public static void Succeeded(JObject response) => Assert.True((string)response["status"] == "Success", response.ToString());

    public static void Failed(JObject response, string message)
    {
        Assert.Equal("Failure", (string)response["status"]);
        Assert.Equal(message, (string)response["message"]);
    }
}
