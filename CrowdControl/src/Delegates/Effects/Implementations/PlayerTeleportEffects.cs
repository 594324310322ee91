/*
 * Moves the host's player to one of two spots read from GameManager's AINetManager: a random
 * visitor spawn, or a point offset from the stuck-visitor respawn. Each position helper returns
 * Vector3.zero when anything on its lookup path is missing. Start treats that zero as "no position
 * found", so a spot lying exactly at the world origin is refused too. The position is assigned to
 * the player's transform directly.
 */
using ConnectorLib.JSON;
using Il2Cpp;
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

[Effect("teleport_random_park", "teleport_outside_park")]
public class PlayerTeleportEffects(CrowdControlMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
        {
            return EffectResponse.Failure(request.ID,
                "Host only effect (must be server).");
        }

        try
        {
            var player = ReflectionEx.GetPlayerCharacter();

            if (!player || player == null)
            {
                return EffectResponse.Failure(request.ID,
                    "Unable to trigger effect at this time.");
            }

            string action = request.code.ToLowerInvariant();

            switch (action)
            {
                case "teleport_random_park":
                    {
                        var randomPosition = GetRandomParkPosition();
                        if (randomPosition == Vector3.zero)
                        {
                            return EffectResponse.Failure(request.ID,
                                "No valid park positions found.");
                        }

                        // Assigning transform.position moves the player in one step, with no
                        // travel between the old and new spots.
                        player.transform.position = randomPosition;
                        NotificationHelper.ShowPlayerTeleported(request, "Random Park Location");
                        CrowdControlMod.Instance.Logger.Msg($"Teleported player to random park position: {randomPosition}");
                        break;
                    }

                case "teleport_outside_park":
                    {
                        var outsidePosition = GetOutsideParkPosition();
                        if (outsidePosition == Vector3.zero)
                        {
                            return EffectResponse.Failure(request.ID,
                                "No valid outside positions found.");
                        }

                        player.transform.position = outsidePosition;
                        NotificationHelper.ShowPlayerTeleported(request, "Outside Park");
                        CrowdControlMod.Instance.Logger.Msg($"Teleported player outside park: {outsidePosition}");
                        break;
                    }

                default:
                    return EffectResponse.Failure(request.ID, "Invalid action specified.");
            }

            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            CrowdControlMod.Instance.Logger.Error($"Crowd Control Error: {e}");
            return EffectResponse.Failure(request.ID);
        }
    }

    /// <summary>
    /// Picks one spawn with equal chance for each entry. The integer Random.Range excludes its
    /// upper bound, so with 4 spawns the index runs from 0 to 3.
    /// </summary>
    private Vector3 GetRandomParkPosition()
    {
        var gameManager = ReflectionEx.GetGameManager();
        if (gameManager?.AINetManager == null)
            return Vector3.zero;

        var visitorSpawns = GetVisitorSpawnPositions(gameManager.AINetManager);
        if (visitorSpawns == null || visitorSpawns.Count == 0)
            return Vector3.zero;

        var randomSpawn = visitorSpawns[UnityEngine.Random.Range(0, visitorSpawns.Count)];
        // A null entry yields zero and fails the effect; no other spawn is tried.
        if (randomSpawn != null)
        {
            return randomSpawn.position;
        }

        return Vector3.zero;
    }

    private Vector3 GetOutsideParkPosition()
    {
        var gameManager = ReflectionEx.GetGameManager();
        if (gameManager?.AINetManager == null)
            return Vector3.zero;

        var stuckRespawn = gameManager.AINetManager.StuckVisitorsRespawnPosition;
        if (stuckRespawn == null)
            return Vector3.zero;

        // Example: a respawn at (10, 0, -4) gives (10, 2, 6), two units up and ten along world +z,
        // whatever the respawn's own rotation.
        return stuckRespawn.position + Vector3.up * 2f + Vector3.forward * 10f;
    }

    /// <summary>
    /// The interop wrapper exposes the game's private field as a property holding an Il2Cpp list.
    /// Returns null when it is missing or holds no such list. The caller treats that as having no
    /// spawns.
    /// </summary>
    private static Il2CppSystem.Collections.Generic.List<Transform> GetVisitorSpawnPositions(AINetManager aiNet)
    {
        if (aiNet == null)
            return null;

        // The property is looked up on the AINetManager type itself, with both public and
        // non-public members searched.
        var propertyInfo = typeof(AINetManager).GetProperty("VisitorSpawnPositions",
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        return propertyInfo?.GetValue(aiNet) as Il2CppSystem.Collections.Generic.List<Transform>;
    }
}
