/*
 * Slows the player for a timed Crowd Control effect and later restores their speeds. Start runs
 * only on the server. It records the movement controller's move and sprint speeds in a dictionary
 * keyed by the request ID, then sets them to 0.5 and 1.0. Stop looks up that key, writes the saved
 * pair back and removes the entry. The dictionary is the only state the two calls share, so Stop
 * must receive the same request ID that Start stored.
 */
using ConnectorLib.JSON;
using Il2Cpp;
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations
{
    [Effect("frozen_player", 5, true)]
    public class FrozenPlayerEffect : Effect
    {
        // track original speeds per effect id
        private readonly Dictionary<string, (float move, float sprint)> m_originalSpeeds = new Dictionary<string, (float, float)>();

        public FrozenPlayerEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        //This method is to apply the effect
        public override EffectResponse Start(EffectRequest request)
        {
            // host only
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }

            try
            {
                var player = ReflectionEx.GetPlayerCharacter();
                if (player == null)
                {
                    return EffectResponse.Failure(request.ID, "Unable to find local player.");
                }

                // TIMED effect: Slow the player
                if (player.PlayerMovementController != null)
                {
                    // Read before the speeds are overwritten below, so these are the values to
                    // restore unless another activation already has a saved pair.
                    float originalMove = player.PlayerMovementController.MoveSpeed;
                    float originalSprint = player.PlayerMovementController.SprintSpeed;

                    // Keyed by request ID so overlapping activations each keep their own saved
                    // pair; a start while another runs saves that one's speeds from before its
                    // slow, so each Stop restores the player's own speeds.
                    foreach (var saved in m_originalSpeeds.Values) (originalMove, originalSprint) = saved;
                    // Indexer assignment, so a repeated request ID overwrites its earlier pair
                    // instead of throwing.
                    m_originalSpeeds[request.ID.ToString()] = (originalMove, originalSprint);

                    // slow the player
                    player.PlayerMovementController.MoveSpeed = 0.5f;
                    player.PlayerMovementController.SprintSpeed = 1.0f;

                    CrowdControlMod.Instance.Logger.Msg("Slowed the player (timed effect)");
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "Player movement controller not available.");
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                // Any exception is logged with its full text and reported as a failure with no
                // message.
                CrowdControlMod.Instance.Logger.Error($"Crowd Control Error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        //This method is to revert the effect
        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                var player = ReflectionEx.GetPlayerCharacter();
                if (player == null)
                {
                    return EffectResponse.Success(request.ID); // still considered successful
                }

                string key = request.ID.ToString();

                // A missing player or controller ends Stop with success and leaves any saved pair
                // for this ID in the dictionary.
                if (player.PlayerMovementController == null)
                {
                    return EffectResponse.Success(request.ID);
                }

                if (m_originalSpeeds.TryGetValue(key, out var originals))
                {
                    player.PlayerMovementController.MoveSpeed = originals.move;
                    player.PlayerMovementController.SprintSpeed = originals.sprint;
                    m_originalSpeeds.Remove(key);
                    CrowdControlMod.Instance.Logger.Msg("Restored player movement speed");

                    return EffectResponse.Success(request.ID);
                }

                // fallback to defaults
                player.PlayerMovementController.MoveSpeed = 5f;
                player.PlayerMovementController.SprintSpeed = 10f;

                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                // The "in Stop" text tells these errors apart from Start's in the log.
                CrowdControlMod.Instance.Logger.Error($"Crowd Control Error in Stop: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }
    }
}
