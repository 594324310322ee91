/*
 * Ragdolls one random customer, or every customer, on the host. Each chosen AIBrain's
 * EnableTempRagdollServerRpc receives a random launch vector. The effect code is split on
 * underscores, and its first three parts select the branch. Both branches collect only brains
 * whose ragdoll is not yet enabled, and fail when none remain. A player character must be found
 * before AINetManager is looked up.
 */
using Il2Cpp;
using Il2CppCayplayAI;
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using ConnectorLib.JSON;

namespace CrowdControl.Delegates.Effects.Implementations;

[Effect("ragdoll_random_customer", "ragdoll_all_customers")]
public class RagdollCustomerEffects(CrowdControlMod mod, NetworkClient client) : Effect(mod, client)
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

            var aiNet = ReflectionEx.GetGameManager()?.AINetManager;
            if (aiNet == null)
            {
                CrowdControlMod.Instance.Logger.Warning("RagdollCustomerEffects: AINetManager missing.");
                return EffectResponse.Failure(request.ID, "AI NetManager not found.");
            }

            // Example: ragdoll_random_customer splits into ragdoll, random and customer. Parts
            // after the third are ignored, and fewer than three parts is refused.
            string[] parts = request.code.Split('_');
            if (parts.Length < 3)
            {
                return EffectResponse.Failure(request.ID, "Malformed effect code.");
            }

            string action = parts[0].ToLowerInvariant();
            string scope = parts[1].ToLowerInvariant();
            string target = parts[2].ToLowerInvariant();

            int ragdolledCount = 0;

            // The comparisons use the lowered parts, so the code matches in any letter case.
            if (action == "ragdoll" && scope == "random" && target == "customer")
            {
                // Only target customers who aren't already ragdolled
                List<AIBrain> candidates = new List<AIBrain>();
                // Null slots and already ragdolled brains are skipped, so a customer who is still
                // down is not hit again.
                for (int i = 0; i < aiNet.AIBrains.Count; i++)
                {
                    var brain = aiNet.AIBrains[i];
                    if (brain != null && !brain.AIRagdollSystem.RagdollEnabled)
                        candidates.Add(brain);
                }

                if (candidates.Count == 0)
                {
                    return EffectResponse.Failure(request.ID, "No customers available to ragdoll.");
                }

                // Integer Random.Range excludes its upper bound, so the index covers every
                // candidate and nothing past the end.
                var target_brain = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                // Each axis is drawn separately, inclusive of its bounds: x and z from -5 to 5, y
                // from 2 to 8. The push therefore always has an upward part; one draw might give
                // (3.1, 5.0, -1.2).
                var launchForce = new Vector3(
                    UnityEngine.Random.Range(-5f, 5f),
                    UnityEngine.Random.Range(2f, 8f),
                    UnityEngine.Random.Range(-5f, 5f)
                );

                target_brain.EnableTempRagdollServerRpc(launchForce);
                ragdolledCount = 1;
                NotificationHelper.ShowCustomerRagdolled(request, "random customer", 1);
            }
            else if (action == "ragdoll" && scope == "all" && target == "customers")
            {
                // Only target customers who aren't already ragdolled
                List<AIBrain> candidates = new List<AIBrain>();
                for (int i = 0; i < aiNet.AIBrains.Count; i++)
                {
                    var brain = aiNet.AIBrains[i];
                    if (brain != null && !brain.AIRagdollSystem.RagdollEnabled)
                        candidates.Add(brain);
                }

                if (candidates.Count == 0)
                {
                    return EffectResponse.Failure(request.ID, "No customers available to ragdoll.");
                }

                // Each candidate gets its own random vector, so ragdolledCount ends equal to
                // candidates.Count.
                foreach (var brain in candidates)
                {
                    var launchForce = new Vector3(
                        UnityEngine.Random.Range(-5f, 5f),
                        UnityEngine.Random.Range(2f, 8f),
                        UnityEngine.Random.Range(-5f, 5f)
                    );
                    brain.EnableTempRagdollServerRpc(launchForce);
                    ragdolledCount++;
                }

                NotificationHelper.ShowAllCustomersRagdolled(request, ragdolledCount);
            }
            else
            {
                return EffectResponse.Failure(request.ID, "Unknown ragdoll effect.");
            }

            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            // Only the message is logged here, and the same message is sent back in the failure
            // response.
            CrowdControlMod.Instance.Logger.Error("Error in RagdollCustomerEffects: " + ex.Message);
            return EffectResponse.Failure(request.ID, "Error: " + ex.Message);
        }
    }
}
