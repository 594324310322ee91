/*
 * Runs effects aimed at the local player and checks the player's systems afterwards. Timed effects
 * are followed with Next until the mod sends a Finished message carrying the same id as the first
 * response.
 */
using Il2Cpp;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using static Tests.Harness;

namespace Tests;

public class PlayerTests
{
    private static PlayerCharacter Player => PlayerCharacter.LocalPlayer;

    [Fact]
    public void EffectNotificationReachesThePlayersUI()
    {
        NewPark();
        Succeeded(Run("givemoney_small", "alice"));
        // The small gift is $100, and the notification names the viewer passed to Run.
        Assert.Contains(("$100 added by alice!", ENotificationType.Neutral), Player.UISystem.Notifications);
    }

    [Fact]
    public void PlayerRagdollRagdollsThePlayer()
    {
        NewPark();
        Succeeded(Run("player_ragdoll"));
        Assert.True(Player.RagdollSystem.RagdollEnabled);
    }

    [Fact]
    public void LaunchPlayerLaunchesAndItsStopRecovers()
    {
        NewPark();
        var response = Run("launch_player", durationMs: 200);
        Succeeded(response);
        // A launch applies a straight upward force of 250 and keeps the ragdoll on until the 200
        // ms duration ends.
        Assert.Equal(Vector3.up * 250f, Player.RagdollSystem.LastForce);
        Assert.True(Player.RagdollSystem.RagdollEnabled);

        Next(m => (string)m["status"] == "Finished" && (uint)m["id"] == (uint)response["id"]);
        Assert.False(Player.RagdollSystem.RagdollEnabled);
    }

    [Fact]
    public void FrozenPlayerLastsFiveSecondsByDefaultAndOverlapsLeaveTheSpeeds()
    {
        NewPark();
        var response = Run("frozen_player");
        // With no duration given, the response reports 5000 ms remaining.
        Assert.Equal(5000L, (long)response["timeRemaining"]);
        Assert.Equal(0.5f, Player.PlayerMovementController.MoveSpeed);
        Assert.Equal(1.0f, Player.PlayerMovementController.SprintSpeed);

        Next(m => (string)m["status"] == "Finished" && (uint)m["id"] == (uint)response["id"]);
        Assert.Equal(8f, Player.PlayerMovementController.SprintSpeed);

        // The 100 ms freeze ends while the 300 ms one is still active. Once the second one
        // finishes, both speeds must be back at 5 and 8, not at the frozen 0.5 and 1.0.
        Run("frozen_player", durationMs: 100);
        var second = Run("frozen_player", durationMs: 300);
        Next(m => (string)m["status"] == "Finished" && (uint)m["id"] == (uint)second["id"]);
        Assert.Equal(5f, Player.PlayerMovementController.MoveSpeed);
        Assert.Equal(8f, Player.PlayerMovementController.SprintSpeed);
    }

    [Fact]
    public void TeleportsLandOnASpawnPositionAndOutsideThePark()
    {
        NewPark();
        Succeeded(Run("teleport_random_park"));
        // The random teleport must land exactly on one of the two spawn points, at z 40 or z -40.
        Assert.Contains(Player.transform.position, new[] { new Vector3(0, 0, 40), new Vector3(0, 0, -40) });

        Succeeded(Run("teleport_outside_park"));
        Assert.Equal(new Vector3(100, 2, 10), Player.transform.position);
    }

    [Fact]
    public void DropsLeaveTheInventoryAndAnEmptyInventoryFails()
    {
        NewPark();
        var inventory = Player.InventorySystem.PlayerInventory;
        Succeeded(Run("drop_item"));
        // One drop empties only the first slot, and the second slot keeps its item.
        Assert.Null(inventory[0].ItemSO);
        Assert.NotNull(inventory[1].ItemSO);

        Succeeded(Run("drop_all_items"));
        Assert.All(inventory, slot => Assert.Null(slot.ItemSO));

        Failed(Run("drop_item"), "No item to drop.");
        Failed(Run("drop_all_items"), "No items to drop.");
    }

    [Fact]
    public void AClientIsRefusedHostOnlyEffects()
    {
        NewPark();
        // Once the game is started as a client, host-only effects are refused and the player is
        // not ragdolled.
        NetworkManager.Singleton.StartClient();
        Failed(Run("ragdoll_player"), "Host only effect (must be server).");
        Assert.False(Player.RagdollSystem.RagdollEnabled);
    }
}
