/*
 * Six Crowd Control effects add or remove 50, 200 or 500 research experience, and they run only on
 * the network host. The request code is split at the underscore into an action and a size, and the
 * size maps to an amount. The research system is then searched by name for a public method that
 * takes one float. If such a method is found, it is invoked with the change, or with the new total
 * when the method is SetExperience. If none is found, the CurrentExperience and
 * CurrentResearchPoints values are read and written through reflection instead. Removal counts
 * each research point as 100 experience, spends whole points to cover any shortfall, and fails
 * when the combined worth is below the amount.
 */
using System;
using System.Reflection;
using UnityEngine;
using Il2Cpp;
using ConnectorLib.JSON;
using Unity.Netcode;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// One class handles all six codes, and Start reads the direction and size back from the code
    /// string.
    /// </summary>
    [Effect("addxp_small", "addxp_medium", "addxp_large", "removexp_small", "removexp_medium", "removexp_large")]
    public class XPEffects : Effect
    {
        public XPEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client)
        { }

        /// <summary>
        /// Maps a size word to its XP amount. A result of 0 means the size is unknown, and Start
        /// checks for it to reject the request.
        /// </summary>
        private static float GetXPAmount(string amount) => amount switch
        {
            "small" => 50f,
            "medium" => 200f,
            "large" => 500f,
            _ => 0f
        };

        public override EffectResponse Start(EffectRequest request)
        {
            // This check runs before anything else, so only the server changes experience, and a
            // missing NetworkManager counts as not being the server.
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }

            try
            {
                GameManager gameManager = ReflectionEx.GetGameManager();
                // The null-conditional operator makes a missing game manager and a missing
                // research system produce the same failure.
                if (gameManager?.ResearchSystem == null)
                {
                    CrowdControlMod.Instance.Logger.Warning("XPEffects: ResearchSystem missing.");
                    return EffectResponse.Failure(request.ID, "Research system not available.");
                }

                var researchSystem = gameManager.ResearchSystem;
                // For example, removexp_medium splits into removexp and medium, giving the action
                // removexp and 200 XP. Only the first two parts are read.
                string[] parts = request.code.Split('_');
                if (parts.Length < 2) return EffectResponse.Failure(request.ID, "Malformed effect code.");

                string action = parts[0].ToLowerInvariant();
                float xpAmount = GetXPAmount(parts[1].ToLowerInvariant());
                if (xpAmount == 0f) return EffectResponse.Failure(request.ID, "Invalid XP amount specified.");

                MethodInfo? xpMethod = null;
                // Candidates are tried in this order, and the first public instance method taking
                // exactly one float is used. A method with a matching name but a different
                // signature is cleared, so the search continues.
                foreach (var methodName in new[] { "ebj", "AddExperience", "AddXP", "SetExperience" })
                {
                    xpMethod = researchSystem.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
                    if (xpMethod != null)
                    {
                        var parameters = xpMethod.GetParameters();
                        if (parameters.Length == 1 && parameters[0].ParameterType == typeof(float))
                        {
                            CrowdControlMod.Instance.Logger.Msg($"XPEffects: Found XP method: {methodName}");
                            break;
                        }
                        xpMethod = null;
                    }
                }

                if (xpMethod == null)
                {
                    // On this path, experience changes through the Value property of the
                    // CurrentExperience object rather than through a method call.
                    CrowdControlMod.Instance.Logger.Warning("XPEffects: No XP method found, trying to set CurrentExperience.Value directly");

                    var currentXpProperty = researchSystem.GetType().GetProperty("CurrentExperience");
                    if (currentXpProperty != null)
                    {
                        var currentXpObj = currentXpProperty.GetValue(researchSystem);
                        var valueProperty = currentXpObj?.GetType().GetProperty("Value");
                        if (valueProperty != null)
                        {
                            // The unboxing cast requires Value to hold a float. Any other type
                            // throws and ends in the catch block.
                            float currentXP = (float)valueProperty.GetValue(currentXpObj);

                            if (action == "addxp")
                            {
                                valueProperty.SetValue(currentXpObj, currentXP + xpAmount);
                                NotificationHelper.ShowXPChanged(request, "added", xpAmount);
                                CrowdControlMod.Instance.Logger.Msg($"Added {xpAmount} XP to player (direct property set)");
                            }
                            else if (action == "removexp")
                            {
                                // Research points are optional here. If the property or its Value
                                // is missing, points count as 0 and experience alone has to cover
                                // the removal.
                                var currentPointsProperty = researchSystem.GetType().GetProperty("CurrentResearchPoints");
                                float currentRPs = 0;
                                if (currentPointsProperty != null)
                                {
                                    var currentPointsObj = currentPointsProperty.GetValue(researchSystem);
                                    var pointsValueProperty = currentPointsObj?.GetType().GetProperty("Value");
                                    if (pointsValueProperty != null)
                                    {
                                        currentRPs = (float)pointsValueProperty.GetValue(currentPointsObj);
                                    }
                                }

                                const float rpToXpConversion = 100f;
                                float totalXPPossessed = currentXP + (currentRPs * rpToXpConversion);

                                // This check returns before any write. For example, 30 XP and 1
                                // point are worth 130, which cannot cover a removal of 200.
                                if (totalXPPossessed < xpAmount)
                                {
                                    return EffectResponse.Failure(request.ID, "Player has lost enough XP already.");
                                }

                                // Research points make up what experience lacks, e.g. 30 XP and 2
                                // points less 200 leave 30 XP and 0 points.
                                float pointsSpent = MathF.Ceiling(MathF.Max(0f, xpAmount - currentXP) / rpToXpConversion);
                                // Points are written only when some are spent, so a player with
                                // enough experience keeps the same points value.
                                if (pointsSpent > 0)
                                {
                                    var pointsObj = currentPointsProperty.GetValue(researchSystem);
                                    pointsObj.GetType().GetProperty("Value").SetValue(pointsObj, currentRPs - pointsSpent);
                                }
                                // The new experience is the old experience plus the worth of the
                                // spent points, minus the amount. For example, removing 200 from
                                // 450 XP spends no points and leaves 250.
                                valueProperty.SetValue(currentXpObj, currentXP + pointsSpent * rpToXpConversion - xpAmount);
                                NotificationHelper.ShowXPChanged(request, "removed", xpAmount);
                                CrowdControlMod.Instance.Logger.Msg($"Removed {xpAmount} XP from player (had {totalXPPossessed} total XP, Level {currentRPs})");
                            }
                            return EffectResponse.Success(request.ID);
                        }
                    }
                    
                    // This is reached when CurrentExperience or its Value property is missing, and
                    // in that case nothing has been changed.
                    CrowdControlMod.Instance.Logger.Error("XPEffects: Could not find XP method or CurrentExperience property");
                    return EffectResponse.Failure(request.ID, "Research system method not available.");
                }

                // From here on, the typed CurrentExperience and CurrentResearchPoints properties
                // are read directly instead of through reflection.
                if (action == "addxp")
                {
                    // A setter-style method gets the new total instead of the change.
                    xpMethod.Invoke(researchSystem, [xpMethod.Name == "SetExperience" ? researchSystem.CurrentExperience.Value + xpAmount : xpAmount]);
                    NotificationHelper.ShowXPChanged(request, "added", xpAmount);
                    CrowdControlMod.Instance.Logger.Msg($"Added {xpAmount} XP to player");
                }
                else if (action == "removexp")
                {
                    float currentXP = researchSystem.CurrentExperience.Value;
                    float researchPointValue = researchSystem.CurrentResearchPoints.Value;

                    const float pointWorth = 100f;
                    float totalXPPossessed = currentXP + (researchPointValue * pointWorth);

                    if (totalXPPossessed < xpAmount)
                    {
                        return EffectResponse.Failure(request.ID, "Player has lost enough XP already.");
                    }

                    // Research points make up what experience lacks, 100 XP each, so experience
                    // does not go below zero. Removal reuses the add method with the net change.
                    float pointsSpent = MathF.Ceiling(MathF.Max(0f, xpAmount - currentXP) / pointWorth);
                    // Worked example: 120 XP and 5 points, removing 500, are worth 620 in total.
                    // The shortfall of 380 rounds up to 4 points, and the change is 400 minus 500,
                    // or -100. That leaves 20 XP and 1 point, a total worth of 120, which equals
                    // 620 minus 500.
                    float change = pointsSpent * pointWorth - xpAmount;
                    xpMethod.Invoke(researchSystem, [xpMethod.Name == "SetExperience" ? currentXP + change : change]);
                    // Points are lowered after the invoke, so an exception thrown by the invoke
                    // leaves them unchanged.
                    researchSystem.CurrentResearchPoints.Value = researchPointValue - pointsSpent;
                    NotificationHelper.ShowXPChanged(request, "removed", xpAmount);
                    CrowdControlMod.Instance.Logger.Msg($"Removed {xpAmount} XP from player (had {totalXPPossessed} total XP, Level {researchPointValue})");
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "Invalid action specified.");
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                // Any exception, including one raised inside a reflected call, returns a failure
                // with no message.
                CrowdControlMod.Instance.Logger.Error($"Crowd Control Error: {e}");
                return EffectResponse.Failure(request.ID);
            }
        }
    }
}
