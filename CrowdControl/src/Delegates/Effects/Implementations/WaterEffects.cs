/*
 * Three Crowd Control effects apply a signed dirtiness change to each water surface found in the
 * loaded scene: plus 50 to contaminate, minus 100 to clean, and plus 100 for extreme
 * contamination. Each Start call first needs the game manager and at least one WaterSurface, and
 * the two contaminating effects also need a park prestige of at least 2. Each surface goes to
 * WaterSurfaceHelpers.TryChangeContamination, which returns whether the change worked and, if so,
 * the way it was applied. Successful surfaces are counted, and the effect shows a notification and
 * returns success only if that count is above zero. Any exception is logged and becomes a failure
 * response for the same request ID.
 */
using System;
using System.Linq;
using UnityEngine;
using Il2Cpp;
using ConnectorLib.JSON;
using System.Reflection;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Adds 50 dirtiness per surface, and refuses the request when the park's prestige is too low.
    /// </summary>
    [Effect("contaminate_all_water")]
    public class ContaminateAllWaterEffect : Effect
    {
        public ContaminateAllWaterEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // A null game manager means no park is loaded yet, and returning here keeps the
                // prestige read below from dereferencing null.
                GameManager gameManager = ReflectionEx.GetGameManager();
                if (gameManager == null) return EffectResponse.Failure(request.ID, "Game not ready.");

                // An empty or null result fails the request before any surface is changed.
                var waterSurfaces = GameObject.FindObjectsOfType<Il2Cpp.WaterSurface>();
                if (waterSurfaces == null || waterSurfaces.Length == 0) return EffectResponse.Failure(request.ID, "No water surfaces found.");

                int contaminatedCount = 0;
                // A positive amount raises dirtiness, and the cleaning effect passes a negative
                // amount to the same helper.
                float dirtinessToAdd = 50f;

                // Prestige is compared as a float, so 1.9 is refused and 2.0 passes. The check
                // comes after the surface search, so a scene with no water reports that reason
                // first.
                if (gameManager.ParkPrestige.Value < 2.0f)
                    return EffectResponse.Failure(request.ID, "Park must have at least 2 stars to pee in the pool.");

                foreach (var water in waterSurfaces)
                {
                    // Null entries are skipped, and they are neither counted nor reported as
                    // failures.
                    if (water == null) continue;

                    bool success = false;
                    // The helper returns false when it cannot apply the change. On success its out
                    // value names how the change was applied, and that value is only written to
                    // the log.
                    if (!success && WaterSurfaceHelpers.TryChangeContamination(water, dirtinessToAdd, out var method))
                    {
                        success = true;
                        CrowdControlMod.Instance.Logger.Msg($"Contaminated water surface {water.name} using {method} with {dirtinessToAdd}");
                    }

                    if (success) contaminatedCount++;
                    else
                    {
                        // When a surface cannot be changed, the log lists the names of all public
                        // and non-public instance methods on its runtime type, which shows what
                        // the surface exposes.
                        var waterType = water.GetType();
                        var methods = waterType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        var methodNames = string.Join(", ", methods.Select(m => m.Name));
                        CrowdControlMod.Instance.Logger.Warning($"WaterEffects: Could not contaminate {water.name}. Methods: {methodNames}");
                    }
                }

                // A single changed surface is enough for success. For example, three surfaces with
                // one success still succeed, and only zero successes fail.
                if (contaminatedCount == 0)
                {
                    CrowdControlMod.Instance.Logger.Warning("No pools could be contaminated - method not found or failed.");
                    return EffectResponse.Failure(request.ID, "No pools could be contaminated.");
                }

                CrowdControlMod.Instance.Logger.Msg($"Contaminated {contaminatedCount} water surfaces with {dirtinessToAdd} dirtiness each");
                // The notification receives the number of changed surfaces and the amount applied
                // to each one, not a summed total.
                NotificationHelper.ShowWaterContaminated(request, contaminatedCount, dirtinessToAdd);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                // Surfaces changed before an exception keep their new dirtiness, because nothing
                // is rolled back, and the request still reports failure.
                CrowdControlMod.Instance.Logger.Error($"Error contaminating water: {e}");
                return EffectResponse.Failure(request.ID, "Failed to contaminate water.");
            }
        }

    }

    /// <summary>
    /// Cleaning passes -100 to the same helper, has no prestige requirement, and logs a warning for
    /// each surface it could not clean.
    /// </summary>
    [Effect("clean_all_water")]
    public class CleanAllWaterEffect : Effect
    {
        public CleanAllWaterEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                GameManager gameManager = ReflectionEx.GetGameManager();
                if (gameManager == null) return EffectResponse.Failure(request.ID, "Game not ready.");

                var waterSurfaces = GameObject.FindObjectsOfType<Il2Cpp.WaterSurface>();
                if (waterSurfaces == null || waterSurfaces.Length == 0) return EffectResponse.Failure(request.ID, "No water surfaces found.");

                int cleanedCount = 0;
                // Because the value is negative, the helper lowers dirtiness, and the notification
                // and log receive the same negative number.
                float dirtinessToRemove = -100f;

                foreach (var water in waterSurfaces)
                {
                    if (water == null) continue;

                    bool success = false;
                    if (!success && WaterSurfaceHelpers.TryChangeContamination(water, dirtinessToRemove, out var method))
                    {
                        success = true;
                        CrowdControlMod.Instance.Logger.Msg($"Cleaned water surface {water.name} using {method} with {dirtinessToRemove}");
                    }

                    // A failed surface gets only a one-line warning here, without the method-name
                    // listing that the contamination effect logs.
                    if (success) cleanedCount++;
                    else CrowdControlMod.Instance.Logger.Warning($"WaterEffects: Could not clean {water.name} - all methods failed");
                }

                if (cleanedCount == 0)
                {
                    CrowdControlMod.Instance.Logger.Warning("No pools could be cleaned - method not found or failed.");
                    return EffectResponse.Failure(request.ID, "No pools could be cleaned.");
                }
                
                CrowdControlMod.Instance.Logger.Msg($"Cleaned {cleanedCount} water surfaces with {dirtinessToRemove} cleaning power each");
                NotificationHelper.ShowWaterCleaned(request, cleanedCount, dirtinessToRemove);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                CrowdControlMod.Instance.Logger.Error($"Error cleaning water: {e}");
                return EffectResponse.Failure(request.ID, "Failed to clean water.");
            }
        }
    }

    /// <summary>
    /// Follows the same flow as the contamination effect, with twice the amount per surface and the
    /// same prestige requirement.
    /// </summary>
    [Effect("extreme_water_contamination")]
    public class ExtremeWaterContaminationEffect : Effect
    {
        public ExtremeWaterContaminationEffect(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                GameManager gameManager = ReflectionEx.GetGameManager();
                if (gameManager == null) return EffectResponse.Failure(request.ID, "Game not ready.");

                var waterSurfaces = GameObject.FindObjectsOfType<Il2Cpp.WaterSurface>();
                if (waterSurfaces == null || waterSurfaces.Length == 0) return EffectResponse.Failure(request.ID, "No water surfaces found.");

                if (gameManager.ParkPrestige.Value < 2.0f)
                    return EffectResponse.Failure(request.ID, "Park must have at least 2 stars to pee in the pool.");

                int contaminatedCount = 0;
                float dirtinessToAdd = 100f;

                foreach (var water in waterSurfaces)
                {
                    if (water == null) continue;

                    bool success = false;
                    if (!success && WaterSurfaceHelpers.TryChangeContamination(water, dirtinessToAdd, out var method))
                    {
                        success = true;
                        CrowdControlMod.Instance.Logger.Msg($"Extremely contaminated water surface {water.name} using {method} with {dirtinessToAdd}");
                    }

                    // Surfaces that fail are not logged individually here, so they show only as a
                    // lower final count.
                    if (success) contaminatedCount++;
                }
                if (contaminatedCount == 0)
                {
                    CrowdControlMod.Instance.Logger.Warning("No pools could be extremely contaminated - method not found or failed.");
                    return EffectResponse.Failure(request.ID, "No pools could be extremely contaminated.");
                }
                
                CrowdControlMod.Instance.Logger.Msg($"Extremely contaminated {contaminatedCount} water surfaces with {dirtinessToAdd} dirtiness each");
                NotificationHelper.ShowWaterExtremelyContaminated(request, contaminatedCount, dirtinessToAdd);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                CrowdControlMod.Instance.Logger.Error($"Error extremely contaminating water: {e}");
                return EffectResponse.Failure(request.ID, "Failed to contaminate water.");
            }
        }
    }
}
