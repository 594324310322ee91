using ChatServer;
using Il2Cpp;
using Il2CppCayplayAI;
using Xunit;
using static Tests.Harness;

namespace Tests;

public class ChatTests
{
    /// <summary>
    /// One chat server for all tests, started on first use and never stopped.
    /// </summary>
    private static readonly Lazy<IrcServer> chat = new(() =>
    {
        var server = new IrcServer();
        server.Start();
        return server;
    });

    private static AIBrain SpawnFor(GameManager game, string viewer)
    {
        Succeeded(Run("spawnvisitor_paid", viewer));
        WaitFor(() => chat.Value.Channel == "streamer", "the streamer's channel to be joined");
        // The brain added last is taken as the visitor just spawned for the viewer.
        return game.AINetManager.AIBrains.ToArray().Last();
    }

    [Fact]
    public void ViewersChatShowsOverTheVisitorSpawnedForThemAlsoAfterTheServerClosesIt()
    {
        // Started before the park is built, so the server is listening by the time the mod joins
        // the channel.
        _ = chat.Value;
        var game = NewPark();
        var visitor = SpawnFor(game, "alice");
        Assert.True(chat.Value.Say("alice", "badges=subscriber/12;color=#FF0000", "hello park"));
        WaitFor(() => visitor.ThoughtsSystem.Bubbles.Contains("alice: hello park"), "alice's thought bubble");

        // The pause gives the mod time to see the closed connection; the respawn then waits until
        // the channel is joined before chatting.
        chat.Value.Drop();
        Thread.Sleep(500);
        visitor = SpawnFor(game, "alice");
        Assert.True(chat.Value.Say("alice", "subscriber=1", "back again"));
        WaitFor(() => visitor.ThoughtsSystem.Bubbles.Contains("alice: back again"), "alice's thought bubble");
    }

    [Fact]
    public void OnlySubscribersModeratorsAndVipsAreShown()
    {
        _ = chat.Value;
        var game = NewPark();
        var visitor = SpawnFor(game, "bob");
        // None of the next three lines may show: no qualifying badge or flag, no tags at all, and
        // a sender with no visitor.
        chat.Value.Say("bob", "badges=premium/1;mod=0;subscriber=0", "not shown");
        chat.Value.Say("bob", "-", "no tags");
        chat.Value.Say("nobody", "mod=1", "no visitor of mine");
        chat.Value.Say("bob", "badges=vip/1", "shown");
        // Lines are sent in order, so once the VIP line shows, the three before it have already
        // been dropped.
        WaitFor(() => visitor.ThoughtsSystem.Bubbles.Count > 0, "bob's thought bubble");
        Assert.Equal(new[] { "bob: shown" }, visitor.ThoughtsSystem.Bubbles);
        Assert.All(game.AINetManager.AIBrains.ToArray().Where(v => v != visitor), v => Assert.Empty(v.ThoughtsSystem.Bubbles));
    }
}
