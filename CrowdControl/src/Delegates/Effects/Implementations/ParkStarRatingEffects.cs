/*
 * Raises or lowers the park prestige by one on the host, within the range 1 to 5. Start reads the
 * current prestige and plot level from GameManager through reflection, accepting either a wrapper
 * object with a Value property or a bare number. It then hands the located property to
 * SetParkPrestige, which writes through the same two shapes. GetCurrentParkLevel reads the level
 * again after the write so the log can report a level change. A non-host instance, a missing
 * GameManager or an unfound prestige property each end in a failure response.
 */
using ConnectorLib.JSON;
using Il2Cpp;
using System;
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;

namespace CrowdControl.Delegates.Effects.Implementations;

[Effect("add_star", "remove_star")]
public class ParkStarRatingEffects(CrowdControlMod mod, NetworkClient client) : Effect(mod, client)
{
    /// <summary>
    /// request.code is lowered before the switch, so add_star and remove_star match in any letter
    /// case.
    /// </summary>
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
            GameManager gameManager = ReflectionEx.GetGameManager();
            if (gameManager == null)
            {
                CrowdControlMod.Instance.Logger.Warning("ParkStarRatingEffects: GameManager missing.");
                return EffectResponse.Failure(request.ID, "Game manager not available.");
            }

            // Parse the action from the effect code
            string action = request.code.ToLowerInvariant();

            // Get current park prestige
            float currentPrestige = 0f;
            // The lookup runs on the runtime type of gameManager. A null result sends control to
            // the name list in the else branch.
            PropertyInfo parkPrestigeProperty = gameManager.GetType().GetProperty("ParkPrestige",
                BindingFlags.Public | BindingFlags.Instance);

            if (parkPrestigeProperty != null)
            {
                object parkPrestigeValue = parkPrestigeProperty.GetValue(gameManager);
                if (parkPrestigeValue != null)
                {
                    // A Value property marks a wrapper around the number. Its value is unboxed
                    // straight to float, so a wrapper holding another numeric type throws, and the
                    // catch block turns that into a failure.
                    PropertyInfo valueProp = parkPrestigeValue.GetType().GetProperty("Value");
                    if (valueProp != null)
                    {
                        currentPrestige = (float)valueProp.GetValue(parkPrestigeValue);
                    }
                    else if (parkPrestigeValue is float)
                    {
                        currentPrestige = (float)parkPrestigeValue;
                    }
                }
            }
            else
            {
                // Try other potential property names
                string[] possibleNames = { "ParkPrestige", "CurrentParkPrestige", "ParkStarRating", "StarRating" };
                // Only properties whose value itself has a Value property are accepted here; a
                // bare float under one of these names is skipped. The first match wins and is kept
                // in parkPrestigeProperty for the later write.
                foreach (string name in possibleNames)
                {
                    PropertyInfo prop = gameManager.GetType().GetProperty(name,
                        BindingFlags.Public | BindingFlags.Instance);
                    if (prop != null)
                    {
                        object value = prop.GetValue(gameManager);
                        if (value != null)
                        {
                            PropertyInfo valueProp = value.GetType().GetProperty("Value");
                            if (valueProp != null)
                            {
                                currentPrestige = (float)valueProp.GetValue(value);
                                parkPrestigeProperty = prop;
                                CrowdControlMod.Instance.Logger.Msg($"ParkStarRatingEffects: Found prestige property: {name}");
                                break;
                            }
                        }
                    }
                }
            }

            // Still null here means no candidate name matched. The full public property list is
            // logged so the right name can be read from the log.
            if (parkPrestigeProperty == null)
            {
                CrowdControlMod.Instance.Logger.Error("ParkStarRatingEffects: Could not find ParkPrestige property on GameManager");

                // Log all available properties for debugging
                PropertyInfo[] allProps = gameManager.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                string propList = string.Join(", ", allProps.Select(p => p.Name));
                CrowdControlMod.Instance.Logger.Error($"Available properties: {propList}");

                return EffectResponse.Failure(request.ID, "Park prestige property not found.");
            }

            // Get current park level to check if we should trigger a level change
            PropertyInfo parkLevelProperty = gameManager.GetType().GetProperty("CurrentParkPlotLevel",
                BindingFlags.Public | BindingFlags.Instance);
            if (parkLevelProperty == null)
            {
                // Try alternative property name
                parkLevelProperty = gameManager.GetType().GetProperty("bais", BindingFlags.Public | BindingFlags.Instance);
            }

            // The level stays 0 when neither property exists or its value has neither shape.
            // GetCurrentParkLevel applies the same rules, so the before and after values are read
            // the same way.
            int currentLevel = 0;
            if (parkLevelProperty != null)
            {
                object parkLevelValue = parkLevelProperty.GetValue(gameManager);
                if (parkLevelValue != null)
                {
                    PropertyInfo valueProp = parkLevelValue.GetType().GetProperty("Value");
                    if (valueProp != null)
                    {
                        // Unboxed straight to int, so a wrapper around a non-int value throws into
                        // the catch block.
                        currentLevel = (int)valueProp.GetValue(parkLevelValue);
                    }
                    else if (parkLevelValue is int)
                    {
                        currentLevel = (int)parkLevelValue;
                    }
                }
            }

            switch (action)
            {
                // Example: prestige 3.4 becomes 4.4, and 4.5 passes the check and clamps to 5. A
                // prestige of 0, left when the property's value was null, becomes 1 because the
                // lower clamp bound is 1.
                case "add_star":
                    // Check if already at maximum
                    if (currentPrestige >= 5f)
                    {
                        return EffectResponse.Failure(request.ID, "Park already has maximum 5 stars.");
                    }

                    // Add one star (limited to max of 5)
                    float newPrestige = Mathf.Clamp(currentPrestige + 1f, 1f, 5f);
                    // The level is read again only after this write, and the longer log line is
                    // chosen only when that second read is higher than the first.
                    SetParkPrestige(gameManager, parkPrestigeProperty, newPrestige);

                    // Check if park level changed
                    int newLevel = GetCurrentParkLevel(gameManager, parkLevelProperty);
                    if (newLevel > currentLevel)
                    {
                        CrowdControlMod.Instance.Logger.Msg($"Added star to park! Rating: {currentPrestige:F1} -> {newPrestige:F1} (Level {currentLevel} -> {newLevel})");
                    }
                    else
                    {
                        CrowdControlMod.Instance.Logger.Msg($"Added star to park! Rating: {currentPrestige:F1} -> {newPrestige:F1}");
                    }

                    // Show notification
                    NotificationHelper.ShowParkRatingChanged(request, "Star added", "positive");
                    break;

                // Example: 4.2 becomes 3.2, and 1.5 passes the check and clamps to 1. Any value at
                // or below 1, including the 0 left when the property's value was null, is refused
                // without a write.
                case "remove_star":
                    // Check if already at minimum
                    if (currentPrestige <= 1f)
                    {
                        return EffectResponse.Failure(request.ID, "Park already has minimum 1 star.");
                    }

                    // Remove one star (limited to min of 1)
                    float reducedPrestige = Mathf.Clamp(currentPrestige - 1f, 1f, 5f);
                    SetParkPrestige(gameManager, parkPrestigeProperty, reducedPrestige);

                    // Check if park level changed
                    int reducedLevel = GetCurrentParkLevel(gameManager, parkLevelProperty);
                    if (reducedLevel < currentLevel)
                    {
                        CrowdControlMod.Instance.Logger.Msg($"Removed star from park! Rating: {currentPrestige:F1} -> {reducedPrestige:F1} (Level {currentLevel} -> {reducedLevel})");
                    }
                    else
                    {
                        CrowdControlMod.Instance.Logger.Msg($"Removed star from park! Rating: {currentPrestige:F1} -> {reducedPrestige:F1}");
                    }

                    // Show notification
                    NotificationHelper.ShowParkRatingChanged(request, "Star removed", "negative");
                    break;

                // Any other code is refused before the park is touched, since no write happens
                // outside the two cases.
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
    /// Returns 0 when the property is missing, its value is null, or the value is neither a Value
    /// wrapper nor a boxed int. Otherwise it returns the int read the same way Start reads it.
    /// </summary>
    private int GetCurrentParkLevel(GameManager gameManager, PropertyInfo levelProperty)
    {
        if (levelProperty == null) return 0;

        object value = levelProperty.GetValue(gameManager);
        if (value != null)
        {
            PropertyInfo valueProp = value.GetType().GetProperty("Value");
            if (valueProp != null)
            {
                return (int)valueProp.GetValue(value);
            }
            else if (value is int)
            {
                return (int)value;
            }
        }
        return 0;
    }

    /// <summary>
    /// Writes the new prestige back in the shape it was read from: into the wrapper's Value
    /// property when there is one, otherwise onto the GameManager property itself.
    /// </summary>
    private void SetParkPrestige(GameManager gameManager, PropertyInfo parkPrestigeProperty, float value)
    {
        if (parkPrestigeProperty == null)
        {
            CrowdControlMod.Instance.Logger.Error("ParkStarRatingEffects: Cannot set prestige - property is null");
            return;
        }

        // Get the prestige object
        object parkPrestigeValue = parkPrestigeProperty.GetValue(gameManager);

        if (parkPrestigeValue != null)
        {
            // Check if it has a "Value" property (Il2Cpp pattern)
            PropertyInfo valueProp = parkPrestigeValue.GetType().GetProperty("Value");
            // Setting Value changes the object returned by the getter. The game sees the change
            // only if that getter returns its live object.
            if (valueProp != null)
            {
                // Set the Value property
                valueProp.SetValue(parkPrestigeValue, value);
                CrowdControlMod.Instance.Logger.Msg($"ParkStarRatingEffects: Set ParkPrestige.Value to {value}");
            }
            else if (parkPrestigeValue is float)
            {
                // Try setting it directly
                parkPrestigeProperty.SetValue(gameManager, value);
                CrowdControlMod.Instance.Logger.Msg($"ParkStarRatingEffects: Set ParkPrestige to {value}");
            }
            else
            {
                // Try setting the whole property
                parkPrestigeProperty.SetValue(gameManager, value);
                CrowdControlMod.Instance.Logger.Msg($"ParkStarRatingEffects: Set ParkPrestige (direct) to {value}");
            }
        }
        else
        {
            // Try setting it directly
            parkPrestigeProperty.SetValue(gameManager, value);
            CrowdControlMod.Instance.Logger.Msg($"ParkStarRatingEffects: Set ParkPrestige (fallback) to {value}");
        }
    }
}
