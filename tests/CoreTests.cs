using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Harness;

namespace Tests;

public class CoreTests
{
    [Fact]
    public void ConnectsAnswersRequestsAndReportsTheGameState()
    {
        var game = NewPark();
        // Outside the park scene the mod reports UNAVAILABLE and answers effects with Retry,
        // leaving the money unchanged.
        SceneManager.LoadScene("MainMenu");
        Next(m => (string)m["type"] == "gameUpdate" && (string)m["state"] == "UNAVAILABLE");
        var money = game.FinanceSystem.CurrentMoney.Value;
        Assert.Equal("Retry", (string)Run("givemoney_small")["status"]);
        Assert.Equal(money, game.FinanceSystem.CurrentMoney.Value);

        SceneManager.LoadScene("Park");
        Next(m => (string)m["type"] == "gameUpdate" && (string)m["state"] == "READY");
        Succeeded(Run("givemoney_small"));
        Assert.Equal(money + 100, game.FinanceSystem.CurrentMoney.Value);
        // An unknown effect code fails rather than asking for a retry.
        Assert.Equal("Failure", (string)Run("no_such_effect")["status"]);
    }

    [Fact]
    public void TimedEffectStopsAfterItsDurationAndTellsTheApp()
    {
        var game = NewPark();
        var player = UnityEngine.Object.FindObjectOfType<Il2Cpp.PlayerCharacter>();
        var response = Run("frozen_player", durationMs: 500);
        Succeeded(response);
        // The remaining time echoes the requested duration.
        Assert.Equal(500L, (long)response["timeRemaining"]);
        Assert.NotEqual(5f, player.PlayerMovementController.MoveSpeed);

        // The Finished message carries the id of the effect that started it.
        var id = (uint)response["id"];
        Next(m => (string)m["status"] == "Finished" && (uint)m["id"] == id);
        Assert.Equal(5f, player.PlayerMovementController.MoveSpeed);
    }

    [Fact]
    public void ClientSkipsABadMessageAndReadsEachOneOfAWrite()
    {
        NewPark();
        // Three NUL-terminated messages in one write, the first of them invalid JSON; it must be
        // skipped without losing the two after it.
        App.Write("{not json\0{\"id\":900,\"code\":\"player_ragdoll\"}\0{\"id\":901,\"code\":\"no_such_effect\"}\0");
        // Cast to a nullable id because not every message carries one.
        Succeeded(Next(m => (uint?)m["id"] == 900));
        Assert.Equal("Failure", (string)Next(m => (uint?)m["id"] == 901)["status"]);
    }
}
