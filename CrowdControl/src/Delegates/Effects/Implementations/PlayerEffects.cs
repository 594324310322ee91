/*
 * Runs two player effects on the host. ragdoll_player calls RagdollSystem.cwd with a small upward
 * vector. launch_player tries up to four launch routes in order and stops at the first one whose
 * method, field or system is found. Stop, when the ragdoll is enabled, invokes a recovery method
 * found by name. Every path through Start and Stop returns a response, with exceptions logged and
 * reported as failures.
 */
using ConnectorLib.JSON;
using Il2Cpp;
using System;
using Unity.Netcode;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

[Effect(new[] { "ragdoll_player", "launch_player" }, true)]
public class PlayerEffects(CrowdControlMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        // Check if this is the host
        if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
        {
            return EffectResponse.Failure(request.ID,
                "Host only effect (must be server).");
        }
        try
        {
            var player = ReflectionEx.GetPlayerCharacter();

            if (player == null)
            {
                return EffectResponse.Failure(request.ID, "Unable to find local player.");
            }

            // Parse the action from the effect code
            string action = request.code.ToLowerInvariant();

            // The code is lowered first, so it must equal one of the two attribute names ignoring
            // case.
            switch (action)
            {
                case "ragdoll_player":
                    if (player.RagdollSystem != null)
                    {
                        // The same vector of length 3 is used by the player_ragdoll effect.
                        player.RagdollSystem.cwd(Vector3.up * 3f);
                        CrowdControlMod.Instance.Logger.Msg("Ragdolled the player");
                    }
                    else
                    {
                        return EffectResponse.Failure(request.ID, "Player ragdoll system not available.");
                    }
                    break;

                // launchSuccessful is set as soon as a route's target is found and invoked without
                // throwing, and that skips every later route. It does not confirm the player
                // actually moved.
                case "launch_player":
                    // Try multiple methods to launch the player upward

                    bool launchSuccessful = false;

                    // Method 1: Try the EnableTempRagdollServerRpc method on the player
                    if (!launchSuccessful)
                    {
                        // NonPublic is included so the method is found whatever its visibility.
                        // GetMethod by name throws AmbiguousMatchException if several overloads
                        // share the name, and the catch turns that into a failure.
                        var enableTempRagdollMethodInfo = player.GetType().GetMethod("EnableTempRagdollServerRpc", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

                        if (enableTempRagdollMethodInfo != null)
                        {
                            Vector3 launchForce = Vector3.up * 250f; // Very high upward force
                            // The argument array must fit the method's parameters. A mismatch
                            // throws from Invoke and ends the request in the catch block instead
                            // of falling through to the next route.
                            enableTempRagdollMethodInfo.Invoke(player, new object[] { launchForce });
                            launchSuccessful = true;
                            CrowdControlMod.Instance.Logger.Msg("Launched player using EnableTempRagdollServerRpc");
                        }
                    }

                    // Method 2: Try directly calling the client-side "dyu" method with a parameter
                    if (!launchSuccessful && player.PlayerMovementController != null)
                    {
                        // dyu is looked up by exact name and given a single float of 250.
                        var launchMethodInfo = player.PlayerMovementController.GetType().GetMethod("dyu", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                        if (launchMethodInfo != null)
                        {
                            float launchForceParam = 250f; // Very high value for large launch
                            launchMethodInfo.Invoke(player.PlayerMovementController, new object[] { launchForceParam });
                            launchSuccessful = true;
                            CrowdControlMod.Instance.Logger.Msg("Launched player using dyu method");
                        }
                    }

                    // Method 3: Try to set the velocity property directly on the PlayerMovementController
                    if (!launchSuccessful && player.PlayerMovementController != null)
                    {
                        // velocity is read as a field, not a property. Its boxed value is unboxed
                        // to Vector3, so a field of another type throws.
                        var velocityFieldInfo = player.PlayerMovementController.GetType().GetField("velocity", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                        if (velocityFieldInfo != null)
                        {
                            // Get current velocity and add upward force
                            Vector3 currentVelocity = (Vector3)velocityFieldInfo.GetValue(player.PlayerMovementController);
                            // Example: a current velocity of (1, -2, 0) becomes (1, 23, 0).
                            Vector3 launchedVelocity = currentVelocity + Vector3.up * 25f;
                            velocityFieldInfo.SetValue(player.PlayerMovementController, launchedVelocity);
                            launchSuccessful = true;
                            CrowdControlMod.Instance.Logger.Msg("Launched player using PlayerMovementController velocity");
                        }
                    }

                    // Method 4: Use the base ragdoll system's cwd method as a final fallback
                    if (!launchSuccessful && player.RagdollSystem != null)
                    {
                        // This uses the same cwd call as ragdoll_player, with 250 in place of 3.
                        Vector3 ragdollForce = Vector3.up * 250f;
                        player.RagdollSystem.cwd(ragdollForce);
                        launchSuccessful = true;
                        CrowdControlMod.Instance.Logger.Msg("Launched player using RagdollSystem.cwd with force: " + ragdollForce.ToString());
                    }

                    // Reached only when no method, field or ragdoll system was found. An exception
                    // inside a route never gets here because it leaves through the catch.
                    if (!launchSuccessful)
                    {
                        return EffectResponse.Failure(request.ID, "Unable to launch player - no suitable method found.");
                    }
                    break;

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

    // Returns success both when nothing needed recovering and when a recovery ran; only an
    // exception yields a failure.
    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {
            var player = ReflectionEx.GetPlayerCharacter();

            // Only stop the ragdoll if the player is actually ragdolled
            if (player?.RagdollSystem != null && player.RagdollSystem.RagdollEnabled)
            {
                // Try the recovery method first
                var recoverMethodInfo = player.RagdollSystem.GetType().GetMethod("cbv", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                // cbv is tried first by exact name with no arguments. DisableRagdoll is used only
                // when cbv is absent. If neither exists nothing is invoked, yet the recovery
                // message is still logged.
                if (recoverMethodInfo != null)
                {
                    recoverMethodInfo.Invoke(player.RagdollSystem, null);
                }
                else
                {
                    // Fallback - look for a method that might disable ragdoll
                    var disableRagdollMethodInfo = player.RagdollSystem.GetType().GetMethod("DisableRagdoll", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    disableRagdollMethodInfo?.Invoke(player.RagdollSystem, null);
                }

                CrowdControlMod.Instance.Logger.Msg("Recovered player from ragdoll");
            }
            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            CrowdControlMod.Instance.Logger.Error($"Crowd Control Error in Stop: {e}");
            return EffectResponse.Failure(request.ID);
        }
    }
}
