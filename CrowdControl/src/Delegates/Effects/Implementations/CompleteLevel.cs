/*
 * Handles the player_ragdoll effect. It looks up the player character and calls its
 * RagdollSystem.cwd with a vector of length 3 pointing straight up. It fails when no player is
 * found, and any exception is logged and reported as a failure.
 */
using ConnectorLib.JSON;
using Il2Cpp;
using System;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

[Effect("player_ragdoll")]
public class CompleteLevel(CrowdControlMod mod, NetworkClient client) : Effect(mod, client)
{
    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            var player = ReflectionEx.GetPlayerCharacter();

            if (!player || player == null)
            {
                return EffectResponse.Failure(request.ID,
                    "Unable to trigger effect at this time.");
            }

            player.RagdollSystem.cwd(Vector3.up * 3f);

            return EffectResponse.Success(request.ID);
        }
        catch (Exception e)
        {
            CrowdControlMod.Instance.Logger.Error($"Crowd Control Error: {e}");
            return EffectResponse.Failure(request.ID);
        }
    }
}
