/*
 * Applies the four Crowd Control effects "random_broken", "all_broken", "random_repaired" and
 * "all_repaired" to park attractions. Durability 0 counts as broken and 1 as fully repaired. Start
 * runs only on the server. It collects the attractions whose DurabilityDropInGameHour is non-zero,
 * picks targets for the requested code and writes CurrentDurabilityLevel.Value directly. After
 * each write it calls TriggerAttractionVisualUpdate, which works through a long chain of
 * reflection lookups and object toggles to make the game react to the new value. Some steps in
 * that chain stop the chain when they succeed, and others let it carry on. A notification is then
 * shown and success is reported, while any exception that escapes becomes a plain failure
 * response.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ConnectorLib.JSON;
using CrowdControl;
using CrowdControl.Components;
using CrowdControl.Delegates;
using CrowdControl.Delegates.Effects.Components;
using UnityEngine;
using Unity.Netcode;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// The four codes listed here are the only values the switch in Start accepts; any other code
    /// reaches the default branch and fails with "Invalid action specified."
    /// </summary>
    [Effect("random_broken", "all_broken", "random_repaired", "all_repaired")]
    public class RepairBreakEffects : Effect
    {
        /// <summary>
        /// Holds no state of its own and passes the mod and client straight to the Effect base
        /// class.
        /// </summary>
        public RepairBreakEffects(CrowdControlMod mod, NetworkClient client) 
            : base(mod, client) { }

        /// <summary>
        /// Checks run in a fixed order: server check, attraction manager, the durability filter,
        /// and finally the code-specific check of whether there is anything to change. Each failed
        /// check returns a Failure with its own message, and nothing is changed before the switch.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            // The implicit bool conversion of a Unity Object is false for a missing or destroyed
            // NetworkManager. The effect is refused both when there is no NetworkManager and when
            // this instance is a client.
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }

            // Covers everything from the GameManager lookup to the notifications. A throw partway
            // through a branch still leaves the durability writes made before it, while the
            // response becomes a failure with no message.
            try
            {
                // The null-conditional check that follows handles both a null GameManager and a
                // GameManager without an AttractionManager.
                Il2Cpp.GameManager gameManager = ReflectionEx.GetGameManager();
                if (gameManager?.AttractionManager == null)
                {
                    CrowdControlMod.Instance.Logger.Warning("RepairBreakEffects: AttractionManager missing.");
                    return EffectResponse.Failure(request.ID, "Attraction manager not available.");
                }

                var attractionManager = gameManager.AttractionManager;
                // Only attractions that wear down over game time take part. An attraction with a
                // DurabilityDropInGameHour of exactly 0f is left out of every branch, so it is
                // never broken or repaired here.
                var attractionsWithDurability = new List<Il2Cpp.AttractionInteraction>();
                
                for (int i = 0; i < attractionManager.ParkAttractions.Count; i++)
                {
                    var attraction = attractionManager.ParkAttractions[i];
                    // An exact float comparison, so any non-zero rate, including a negative one,
                    // counts as having durability.
                    if (attraction.DurabilityDropInGameHour != 0f)
                    {
                        attractionsWithDurability.Add(attraction);
                    }
                }

                // If the park has no wearing attractions, every code fails here before the switch,
                // even an unknown code that would otherwise hit the default branch.
                if (attractionsWithDurability.Count == 0)
                {
                    CrowdControlMod.Instance.Logger.Warning("RepairBreakEffects: No attractions with durability found.");
                    return EffectResponse.Failure(request.ID, "No attractions with durability found.");
                }

                // The code is lower-cased so that, for example, "ALL_BROKEN" still matches the
                // lower-case case labels.
                string action = request.code.ToLowerInvariant();
                
                switch (action)
                {
                    case "random_broken":
                        // Any durability above 0 counts as breakable. With durabilities [0, 0.4,
                        // 1], the candidates are the 0.4 and the 1 attraction.
                        var unbrokenAttractions = new List<Il2Cpp.AttractionInteraction>();
                        foreach (var att in attractionsWithDurability)
                        {
                            if (att.CurrentDurabilityLevel.Value > 0f)
                            {
                                unbrokenAttractions.Add(att);
                            }
                        }
                        
                        if (unbrokenAttractions.Count == 0)
                        {
                            return EffectResponse.Failure(request.ID, "All attractions are already broken.");
                        }
                        
                        // Unity's integer Random.Range excludes its upper bound, so with 2
                        // candidates it returns 0 or 1 and always yields a valid index.
                        var attractionToBreak = unbrokenAttractions[UnityEngine.Random.Range(0, unbrokenAttractions.Count)];
                        // The old value is read before the write so the visual update can be given
                        // the real old and new pair, for example 0.4 and 0.
                        float currentDurabilityBreak = attractionToBreak.CurrentDurabilityLevel.Value;
                        attractionToBreak.CurrentDurabilityLevel.Value = 0f;
                        
                        // Trigger visual update
                        TriggerAttractionVisualUpdate(attractionToBreak, currentDurabilityBreak, 0f);
                        
                        // This invoke has no local try, so an exception from a listener goes to
                        // the outer catch. The attraction is then already at 0 but the request is
                        // reported as failed and no notification is shown.
                        if (attractionToBreak.OnAttractionFullyBrokenEvent != null)
                        {
                            attractionToBreak.OnAttractionFullyBrokenEvent.Invoke();
                        }
                        
                        // The notification shows the chosen attraction's GameObject name after it
                        // passes through NotificationHelper.
                        string brokenName = NotificationHelper.GetHumanReadableName(attractionToBreak.name);
                        NotificationHelper.ShowAttractionsChanged(request, "broke", brokenName);
                        break;

                    case "all_broken":
                        // A pre-check only: the loop stops at the first attraction above 0, so if
                        // all are already 0 the request fails without breaking or notifying
                        // anything.
                        bool hasUnbroken = false;
                        foreach (var att in attractionsWithDurability)
                        {
                            if (att.CurrentDurabilityLevel.Value > 0f)
                            {
                                hasUnbroken = true;
                                break;
                            }
                        }
                        
                        if (!hasUnbroken)
                        {
                            return EffectResponse.Failure(request.ID, "All attractions are already broken.");
                        }
                        
                        int brokenCount = 0;
                        // With durabilities [0, 0.4, 1], the 0.4 and 1 attractions are set to 0
                        // and brokenCount ends at 2. The one already at 0 gets no visual update
                        // and no broken event.
                        foreach (var att in attractionsWithDurability)
                        {
                            if (att.CurrentDurabilityLevel.Value > 0f)
                            {
                                float currentDur = att.CurrentDurabilityLevel.Value;
                                att.CurrentDurabilityLevel.Value = 0f;
                                
                                // Trigger visual update
                                TriggerAttractionVisualUpdate(att, currentDur, 0f);
                                
                                if (att.OnAttractionFullyBrokenEvent != null)
                                {
                                    // Unlike the single-target branch, a throwing listener is
                                    // swallowed here, so one failing attraction does not stop the
                                    // others from breaking or being counted.
                                    try { att.OnAttractionFullyBrokenEvent.Invoke(); } catch { }
                                }
                                
                                brokenCount++;
                            }
                        }
                        
                        // The count of attractions broken by this call is shown instead of a name.
                        NotificationHelper.ShowAttractionsChanged(request, "broke", $"{brokenCount} attractions");
                        break;

                    case "random_repaired":
                        // Only attractions at exactly 0 qualify. With durabilities [0, 0.4, 1],
                        // only the first can be picked, and a worn attraction at 0.4 is never
                        // chosen by this code.
                        var brokenAttractions = new List<Il2Cpp.AttractionInteraction>();
                        foreach (var att in attractionsWithDurability)
                        {
                            // An exact comparison that matches the 0f written by the breaking
                            // branches.
                            if (att.CurrentDurabilityLevel.Value == 0f)
                            {
                                brokenAttractions.Add(att);
                            }
                        }
                        
                        if (brokenAttractions.Count == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No attractions are broken.");
                        }
                        
                        var attractionToRepair = brokenAttractions[UnityEngine.Random.Range(0, brokenAttractions.Count)];
                        float currentDurabilityRepair = attractionToRepair.CurrentDurabilityLevel.Value;
                        // Setting 1f always restores full durability, whatever the picked
                        // attraction had before. No repaired event is raised, unlike the broken
                        // event in the breaking branches.
                        attractionToRepair.CurrentDurabilityLevel.Value = 1f;
                        
                        // Trigger visual update
                        TriggerAttractionVisualUpdate(attractionToRepair, currentDurabilityRepair, 1f);
                        
                        string repairedName = NotificationHelper.GetHumanReadableName(attractionToRepair.name);
                        NotificationHelper.ShowAttractionsChanged(request, "repaired", repairedName);
                        break;

                    case "all_repaired":
                        // Any durability below 1 counts, not only 0. If every wearing attraction
                        // is already at 1 or higher, the request fails.
                        bool hasNotFullyRepaired = false;
                        foreach (var att in attractionsWithDurability)
                        {
                            if (att.CurrentDurabilityLevel.Value < 1f)
                            {
                                hasNotFullyRepaired = true;
                                break;
                            }
                        }
                        
                        if (!hasNotFullyRepaired)
                        {
                            return EffectResponse.Failure(request.ID, "All attractions are already in good condition.");
                        }
                        
                        int repairedCount = 0;
                        // With durabilities [0, 0.4, 1], the first two are set to 1 and
                        // repairedCount is 2. The third takes the else branch and gets only the
                        // nudge below. A value above 1 matches neither branch and is left
                        // untouched.
                        foreach (var att in attractionsWithDurability)
                        {
                            float currentDur = att.CurrentDurabilityLevel.Value;
                            if (currentDur < 1f)
                            {
                                att.CurrentDurabilityLevel.Value = 1f;
                                // Trigger visual update
                                TriggerAttractionVisualUpdate(att, currentDur, 1f);
                                repairedCount++;
                            }
                            else if (currentDur == 1f)
                            {
                                // Force a visual update even if already at 1.0 by briefly changing it
                                // This ensures visuals are correct even if the attraction was already repaired
                                att.CurrentDurabilityLevel.Value = 0.9999f;
                                // The two writes run back to back in the same frame, so the stored
                                // value ends where it started at 1.
                                att.CurrentDurabilityLevel.Value = 1f;
                                // The pair passed here is 0.9999 to 1, because the real old value
                                // is already 1 and would not describe a change.
                                TriggerAttractionVisualUpdate(att, 0.9999f, 1f);
                            }
                        }
                        
                        // repairedCount counts only attractions that were below 1. The nudged ones
                        // are not included.
                        NotificationHelper.ShowAttractionsChanged(request, "repaired", $"{repairedCount} attractions");
                        break;

                    // Reached only by a code that passed the earlier checks but matches none of
                    // the four labels.
                    default:
                        return EffectResponse.Failure(request.ID, "Invalid action specified.");
                }

                // Every branch that reaches here has changed at least one attraction, because each
                // branch returns a failure first when it has nothing to change.
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                // The full exception, with its stack trace, goes to the log, while the caller gets
                // a failure with no message.
                CrowdControlMod.Instance.Logger.Error($"Crowd Control Error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }
        
        /// <summary>
        /// Tries to make the game react to a durability change that was written directly to
        /// CurrentDurabilityLevel. Callers write the new value before calling, so
        /// CurrentDurabilityLevel.Value already equals newValue in every call made from Start.
        /// Steps run in order. Some of them return as soon as one call completes without throwing,
        /// while the ezm to fnb calls, the one-float candidates, the Building methods and the
        /// NetworkObject calls always let later steps run as well.
        /// </summary>
        private void TriggerAttractionVisualUpdate(Il2Cpp.AttractionInteraction attraction, float oldValue, float newValue)
        {
            try
            {
                // First, check if there's a ServerRpc method we can call via networking
                // Try to find any ServerRpc method related to durability/breaking/repairing
                var serverRpcMethods = attraction.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // Scans every instance method, public and non-public, including inherited public
                // ones. The first matching method that can be invoked ends the whole update.
                foreach (var method in serverRpcMethods)
                {
                    string methodNameLower = method.Name.ToLowerInvariant();
                    // A name has to contain "serverrpc" and also one of "durability", "break" or
                    // "repair", compared case-insensitively. For example, "RepairServerRpc"
                    // matches.
                    if (methodNameLower.Contains("serverrpc"))
                    {
                        if (methodNameLower.Contains("durability") || methodNameLower.Contains("break") || methodNameLower.Contains("repair"))
                        {
                            try
                            {
                                var parameters = method.GetParameters();
                                // A single float parameter receives the current stored value,
                                // which is already newValue, rather than oldValue. Any other
                                // parameter shape is skipped without a call, and the scan goes on.
                                if (parameters.Length == 1 && parameters[0].ParameterType == typeof(float))
                                {
                                    // A throw inside this invoke is caught by the empty catch
                                    // below, so the scan continues with the next method instead of
                                    // returning.
                                    method.Invoke(attraction, new object[] { attraction.CurrentDurabilityLevel.Value });
                                    return; // Success via RPC
                                }
                                else if (parameters.Length == 0)
                                {
                                    method.Invoke(attraction, null);
                                    return; // Success via RPC
                                }
                            }
                            catch
                            {
                                // Continue to next method
                            }
                        }
                    }
                }
                
                // Try ezm method - likely the actual game method for updating durability state
                var ezmMethod = attraction.GetType().GetMethod("ezm", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // ezm, ezn, fao and fnb are each looked up by exact name and called with the old
                // and new values. If several exist, all of them run, and a failure in one is only
                // logged before the next is tried.
                if (ezmMethod != null)
                {
                    try
                    {
                        // If ezm does not take exactly two float-compatible arguments, Invoke
                        // throws, and the catch logs the message.
                        ezmMethod.Invoke(attraction, new object[] { oldValue, newValue });
                    }
                    catch (Exception ex)
                    {
                        CrowdControlMod.Instance.Logger.Warning($"ezm method failed: {ex.Message}");
                    }
                }
                
                // Try ezn method
                var eznMethod = attraction.GetType().GetMethod("ezn", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // Runs whether or not ezm existed or succeeded.
                if (eznMethod != null)
                {
                    try
                    {
                        eznMethod.Invoke(attraction, new object[] { oldValue, newValue });
                    }
                    catch (Exception ex)
                    {
                        CrowdControlMod.Instance.Logger.Warning($"ezn method failed: {ex.Message}");
                    }
                }
                
                // Try fao method
                var faoMethod = attraction.GetType().GetMethod("fao", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // Same handling as ezm and ezn: call with the old and new values, and log on
                // failure.
                if (faoMethod != null)
                {
                    try
                    {
                        faoMethod.Invoke(attraction, new object[] { oldValue, newValue });
                    }
                    catch (Exception ex)
                    {
                        CrowdControlMod.Instance.Logger.Warning($"fao method failed: {ex.Message}");
                    }
                }
                
                // Try fnb method
                var fnbMethod = attraction.GetType().GetMethod("fnb", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // The last of the two-argument names. Whatever it does, the chain goes on to the
                // single-float names.
                if (fnbMethod != null)
                {
                    try
                    {
                        fnbMethod.Invoke(attraction, new object[] { oldValue, newValue });
                    }
                    catch (Exception ex)
                    {
                        CrowdControlMod.Instance.Logger.Warning($"fnb method failed: {ex.Message}");
                    }
                }
                
                // Try other candidate methods with one float parameter
                var candidateMethods = new string[] { "cjm", "cjn", "cjq", "cjr", "chc", "rto", "chf", "ruw" };
                // Each listed name that exists with exactly one float parameter is called with
                // newValue, and the others are skipped. All listed methods are tried, and none of
                // them ends the chain.
                foreach (var methodName in candidateMethods)
                {
                    var method = attraction.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (method != null)
                    {
                        try
                        {
                            var parameters = method.GetParameters();
                            // The parameter check happens before the invoke, so a method with the
                            // right name but another signature is silently passed over.
                            if (parameters.Length == 1 && parameters[0].ParameterType == typeof(float))
                            {
                                method.Invoke(attraction, new object[] { newValue });
                            }
                        }
                        catch (Exception ex)
                        {
                            CrowdControlMod.Instance.Logger.Warning($"{methodName} method failed: {ex.Message}");
                        }
                    }
                }
                
                // Try common Unity/Game framework visual update methods
                var visualUpdateMethod = attraction.GetType().GetMethod("OnDurabilityChanged", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // OnDurabilityChanged, then UpdateVisualState, then RefreshVisual: the first of
                // these that exists on the attraction is called with no arguments and ends the
                // update. These three calls have no local try, so a throw goes to the outer catch
                // and ends the update too, skipping all later steps.
                if (visualUpdateMethod != null)
                {
                    visualUpdateMethod.Invoke(attraction, null);
                    return;
                }
                
                // Checked only when OnDurabilityChanged was not found.
                var updateVisualMethod = attraction.GetType().GetMethod("UpdateVisualState", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (updateVisualMethod != null)
                {
                    updateVisualMethod.Invoke(attraction, null);
                    return;
                }
                
                // The last of the three named no-argument hooks on the attraction itself.
                var refreshVisualMethod = attraction.GetType().GetMethod("RefreshVisual", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (refreshVisualMethod != null)
                {
                    refreshVisualMethod.Invoke(attraction, null);
                    return;
                }
                
                // Check if CurrentDurabilityLevel is a networked variable with OnValueChanged event
                var durabilityField = attraction.GetType().GetField("CurrentDurabilityLevel", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // The member is looked up as a field by name. If CurrentDurabilityLevel is not a
                // field of that name, this step is skipped without error.
                if (durabilityField != null)
                {
                    var durabilityValue = durabilityField.GetValue(attraction);
                    if (durabilityValue != null)
                    {
                        // Reads an instance property named OnValueChanged from whatever object the
                        // field holds, then calls that delegate's Invoke with the old and new
                        // values.
                        var valueChangedProperty = durabilityValue.GetType().GetProperty("OnValueChanged", BindingFlags.Public | BindingFlags.Instance);
                        if (valueChangedProperty != null)
                        {
                            var valueChangedEvent = valueChangedProperty.GetValue(durabilityValue);
                            if (valueChangedEvent != null)
                            {
                                var invokeMethod = valueChangedEvent.GetType().GetMethod("Invoke");
                                if (invokeMethod != null)
                                {
                                    // Calls the subscribers directly with the pair, without
                                    // changing the stored value. A throw here is not caught
                                    // locally, so it goes to the outer catch.
                                    invokeMethod.Invoke(valueChangedEvent, new object[] { oldValue, newValue });
                                    return;
                                }
                            }
                        }
                    }
                }
                
                // Try calling durability change handlers on the Building component
                if (attraction.Building != null)
                {
                    // Every listed name that exists on the Building is called if its signature
                    // fits. Such a method takes no arguments, one float (newValue) or two floats
                    // (oldValue, newValue). Calls with any other signature are skipped, and
                    // failures are ignored.
                    var building = attraction.Building;
                    var buildingType = building.GetType();
                    
                    // Check for common building visual update methods
                    var buildingVisualMethods = new string[] { "UpdateVisualState", "RefreshVisual", "UpdateBrokenState", 
                                                               "SetBroken", "OnDurabilityChanged", "UpdateState", "RefreshState",
                                                               "chj", "chl" };
                    
                    // The list order sets the call order, so UpdateVisualState runs before
                    // SetBroken when both exist. SetBroken receives no argument or a float, never
                    // a bool.
                    foreach (var methodName in buildingVisualMethods)
                    {
                        var method = buildingType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (method != null)
                        {
                            try
                            {
                                var parameters = method.GetParameters();
                                // For a no-argument method the values are not passed, so the
                                // method has to read the state itself.
                                if (parameters.Length == 0)
                                {
                                    method.Invoke(building, null);
                                }
                                else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(float))
                                {
                                    method.Invoke(building, new object[] { newValue });
                                }
                                else if (parameters.Length == 2 && parameters[0].ParameterType == typeof(float) && parameters[1].ParameterType == typeof(float))
                                {
                                    method.Invoke(building, new object[] { oldValue, newValue });
                                }
                                // Don't return - continue trying other methods
                            }
                            catch (Exception)
                            {
                                // Continue to next method
                            }
                        }
                    }
                }
                
                // Try calling durability change handlers on the AttractionInteractable component (if different from attraction)
                if (attraction.gameObject != null)
                {
                    // Only UpdateVisualState is tried on this component. If it is found it ends
                    // the update, and a throw from it reaches the outer catch.
                    var attractionInteractable = attraction.gameObject.GetComponent<Il2Cpp.AttractionInteractable>();
                    if (attractionInteractable != null)
                    {
                        var interactableUpdateMethod = attractionInteractable.GetType().GetMethod("UpdateVisualState", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (interactableUpdateMethod != null)
                        {
                            interactableUpdateMethod.Invoke(attractionInteractable, null);
                            return;
                        }
                    }
                }
                
                // Try finding and calling any MonoBehaviour on the attraction's GameObject that might handle visuals
                if (attraction.gameObject != null)
                {
                    // Goes through every MonoBehaviour on the attraction's own GameObject, and
                    // possibly the attraction itself. For each behaviour the names are tried in
                    // list order, and the first method with no parameters or with two floats is
                    // called and ends the update.
                    var behaviours = attraction.gameObject.GetComponents<MonoBehaviour>();
                    foreach (var behaviour in behaviours)
                    {
                        // A destroyed component compares equal to null in Unity, so it is skipped
                        // instead of being reflected on.
                        if (behaviour == null) continue;
                        var behaviourType = behaviour.GetType();
                        var visualMethodNames = new string[] { "UpdateVisualState", "RefreshVisual", "OnDurabilityChanged", 
                                                               "UpdateState", "RefreshState", "OnStateChanged" };
                        
                        foreach (var methodName in visualMethodNames)
                        {
                            var method = behaviourType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            if (method != null)
                            {
                                try
                                {
                                    var parameters = method.GetParameters();
                                    if (parameters.Length == 0)
                                    {
                                        method.Invoke(behaviour, null);
                                        return;
                                    }
                                    else if (parameters.Length == 2 && parameters[0].ParameterType == typeof(float) && parameters[1].ParameterType == typeof(float))
                                    {
                                        method.Invoke(behaviour, new object[] { oldValue, newValue });
                                        return;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                
                // Check ALL public/private methods to find update-related methods
                var allMethods = attraction.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // Collects every no-parameter method whose lower-cased name contains one of the
                // listed words and is not an accessor, a "__" name or a standard object method.
                // For example, "UpdateBar" would qualify through "update".
                var candidates = new List<MethodInfo>();
                
                // Look for methods that might handle visual updates: parameterless methods with names suggesting visuals/updates
                foreach (var method in allMethods)
                {
                    string methodName = method.Name.ToLowerInvariant();
                    // Skip system methods and properties
                    if (methodName.StartsWith("get_") || methodName.StartsWith("set_") || 
                        methodName.StartsWith("__") || methodName == "tostring" || 
                        methodName == "gethashcode" || methodName == "equals" || 
                        methodName == "gettype") continue;
                    
                    // Look for methods related to durability/state/update/visual
                    if (methodName.Contains("durability") || methodName.Contains("visual") || 
                        methodName.Contains("update") || methodName.Contains("refresh") ||
                        methodName.Contains("state") || methodName.Contains("sync") ||
                        methodName.Contains("broken") || methodName.Contains("repair"))
                    {
                        // A method taking any parameter is left out here even when its name
                        // matches.
                        var parameters = method.GetParameters();
                        // Only parameterless methods (easiest to call)
                        if (parameters.Length == 0)
                        {
                            candidates.Add(method);
                        }
                    }
                }
                
                // Try parameterless methods (no risk of wrong parameters)
                foreach (var method in candidates)
                {
                    // Candidates are tried in the order GetMethods returned them, and the first
                    // one that completes without throwing ends the update. A throw is logged and
                    // the next one is tried.
                    try
                    {
                        // Any matching method gets called, including ones whose name matches only
                        // through a word such as "update" or "state".
                        method.Invoke(attraction, null);
                        return; // Success!
                    }
                    catch (Exception ex)
                    {
                        CrowdControlMod.Instance.Logger.Warning($"Failed to invoke {method.Name}: {ex.Message}");
                        // Continue to next method
                    }
                }
                
                // If we never found any candidates, log the available methods to identify the right one
                if (candidates.Count == 0)
                {
                    // Runs only when no name matched at all, not when candidates existed but all
                    // threw. The list is written to the log to help choose a method to call.
                    CrowdControlMod.Instance.Logger.Warning($"No candidate methods found for visual update. Available methods:");
                    var methodNames = new List<string>();
                    foreach (var method in allMethods)
                    {
                        string methodName = method.Name;
                        // Unlike the candidate filter, this check is case-sensitive and also keeps
                        // methods with one or two parameters.
                        if (!methodName.StartsWith("get_") && !methodName.StartsWith("set_") && 
                            !methodName.StartsWith("__") && method.GetParameters().Length <= 2)
                        {
                            methodNames.Add($"{methodName}({method.GetParameters().Length} params)");
                        }
                    }
                    // At most the first 20 collected names are logged. With 35 collected names,
                    // entries 0 to 19 are written and the rest are dropped.
                    for (int i = 0; i < Math.Min(20, methodNames.Count); i++)
                    {
                        CrowdControlMod.Instance.Logger.Warning($"  - {methodNames[i]}");
                    }
                }
                
                // If no methods worked, try triggering networking update methods
                // Check if this is a networked object that needs to sync changes
                try
                {
                    // Both NetworkObject calls below are made when present. Any failure in this
                    // block is swallowed, and the chain continues either way.
                    var networkObject = attraction.GetComponent<NetworkObject>();
                    if (networkObject != null)
                    {
                        // Try MarkNetworkObjectDirty
                        var networkObjectDirtyMethod = typeof(NetworkObject).GetMethod("MarkNetworkObjectDirty", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        // Looked up by name on NetworkObject through reflection. If the Netcode
                        // version has no such method, the step does nothing.
                        if (networkObjectDirtyMethod != null)
                        {
                            networkObjectDirtyMethod.Invoke(networkObject, null);
                        }
                        
                        // Try SetDirty
                        var setDirtyMethod = typeof(NetworkObject).GetMethod("SetDirty", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        // Runs even if the previous method was found and called.
                        if (setDirtyMethod != null)
                        {
                            setDirtyMethod.Invoke(networkObject, null);
                        }
                    }
                }
                catch { }
                
                // Try OnNetworkVariableChanged or similar networking callbacks
                var networkCallbackMethods = new string[] { 
                    "OnNetworkVariableChanged", 
                    "OnDurabilityLevelChanged", 
                    "OnStateChanged",
                    "HandleDurabilityChange",
                    "NotifyDurabilityChanged",
                    "BroadcastDurabilityChange"
                };
                
                // The first listed name that exists ends the update, as long as reading its
                // parameters does not throw. The return runs even when the signature matched none
                // of the three shapes and nothing was called, so later names and steps are then
                // skipped.
                foreach (string methodName in networkCallbackMethods)
                {
                    var method = attraction.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (method != null)
                    {
                        try
                        {
                            // The three shapes are: no parameters, two floats (old and new), or
                            // one float (new).
                            var parameters = method.GetParameters();
                            if (parameters.Length == 0)
                            {
                                method.Invoke(attraction, null);
                            }
                            else if (parameters.Length == 2 && parameters[0].ParameterType == typeof(float) && parameters[1].ParameterType == typeof(float))
                            {
                                method.Invoke(attraction, new object[] { oldValue, newValue });
                            }
                            else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(float))
                            {
                                method.Invoke(attraction, new object[] { newValue });
                            }
                            return;
                        }
                        catch { }
                    }
                }
                
                // Try manually toggling the broken and intact model variants
                if (attraction.gameObject != null)
                {
                    // Many games have separate child objects for broken vs intact states
                    var allChildTransforms = attraction.gameObject.GetComponentsInChildren<Transform>(true);
                    // Any value at or below 0 counts as broken, so repairs to 1 pass false and
                    // breaks to 0 pass true.
                    bool isBroken = newValue <= 0f;
                    
                    // GetComponentsInChildren with true includes inactive children, so a hidden
                    // variant can be turned back on. The list also includes the attraction's own
                    // transform, whose name is checked like any child's.
                    foreach (var childTransform in allChildTransforms)
                    {
                        if (childTransform == null) continue;
                        
                        // Children whose names contain "broken", "damage" or "break" are shown
                        // when breaking and hidden when repairing. Names with "normal", "working"
                        // or "intact" are hidden only when breaking, and a repair never re-enables
                        // them.
                        string childName = childTransform.name.ToLowerInvariant();
                        
                        // Look for broken/damaged variants
                        if (childName.Contains("broken") || childName.Contains("damage") || childName.Contains("break"))
                        {
                            if (childTransform.gameObject != null)
                            {
                                if (isBroken)
                                {
                                    childTransform.gameObject.SetActive(true);
                                }
                                else
                                {
                                    childTransform.gameObject.SetActive(false);
                                }
                            }
                        }
                        // Look for intact/normal variants 
                        else if (isBroken) // Only when breaking
                        {
                            // Reached only for names without the broken words. On a repair nothing
                            // in this branch runs.
                            if (childName.Contains("normal") || childName.Contains("working") || childName.Contains("intact"))
                            {
                                if (childTransform.gameObject != null)
                                {
                                    childTransform.gameObject.SetActive(false);
                                }
                            }
                        }
                    }
                    
                    // Also try to find visual components and refresh them
                    var visualBehaviours = attraction.gameObject.GetComponentsInChildren<MonoBehaviour>(true);
                    // Searches components on the whole hierarchy, inactive ones too, whose type
                    // name contains a visual-related word. The first listed method with no
                    // parameters, or with one bool parameter (receiving isBroken), that completes
                    // ends the update.
                    foreach (var behaviour in visualBehaviours)
                    {
                        if (behaviour == null) continue;
                        
                        var behaviourType = behaviour.GetType();
                        // The type name is compared case-insensitively. A component type named
                        // "RideModelSwitcher", for example, matches through "model".
                        string behaviourName = behaviourType.Name.ToLowerInvariant();
                        
                        // Look for visual/renderer-related components
                        if (behaviourName.Contains("visual") || behaviourName.Contains("render") || 
                            behaviourName.Contains("model") || behaviourName.Contains("mesh") ||
                            behaviourName.Contains("state") || behaviourName.Contains("broken"))
                        {
                            // Try common visual refresh methods
                            var visualMethods = new string[] { "UpdateVisualState", "RefreshVisual", "OnDurabilityChanged",
                                                               "UpdateState", "RefreshState", "SetBroken", "SetRepaired",
                                                               "UpdateBrokenState" };
                            
                            // Names are tried in list order on each matching component before
                            // moving on to the next component.
                            foreach (var methodName in visualMethods)
                            {
                                var visualMethod = behaviourType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                                if (visualMethod != null)
                                {
                                    try
                                    {
                                        var parameters = visualMethod.GetParameters();
                                        // Two-float and one-float signatures are not called in
                                        // this step, and only no-argument and single-bool methods
                                        // are.
                                        if (parameters.Length == 0)
                                        {
                                            visualMethod.Invoke(behaviour, null);
                                            return; // Found and invoked visual method
                                        }
                                        else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(bool))
                                        {
                                            visualMethod.Invoke(behaviour, new object[] { isBroken });
                                            return; // Found and invoked visual method
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
                
                // Try invalidating the BuildingSystem cache for this attraction
                try
                {
                    // Fetches the GameManager again, as Start does, and looks for a BuildingSystem
                    // on its runtime type, first as a public property and then as a field. Its
                    // method cxg is called with the attraction, and that call ends the update.
                    var gameManager = ReflectionEx.GetGameManager();
                    if (gameManager?.AttractionManager != null)
                    {
                        // Look up the BuildingSystem on the GameManager
                        var attractionManagerType = gameManager.GetType();
                        // The variable holds the GameManager's type despite its name. The property
                        // lookup includes public members only, and the field lookup below also
                        // includes non-public ones.
                        var buildingSystemProperty = attractionManagerType.GetProperty("BuildingSystem", BindingFlags.Public | BindingFlags.Instance);
                        if (buildingSystemProperty == null)
                        {
                            // Try as a field instead
                            var buildingSystemField = attractionManagerType.GetField("BuildingSystem", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                            if (buildingSystemField != null)
                            {
                                // Reached only when there is no public BuildingSystem property.
                                var buildingSystemValue = buildingSystemField.GetValue(gameManager);
                                if (buildingSystemValue != null)
                                {
                                    // If cxg does not accept the attraction as its only argument,
                                    // Invoke throws and the catch below logs it, after which the
                                    // final step still runs.
                                    var invalidateMethod = buildingSystemValue.GetType().GetMethod("cxg", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                                    if (invalidateMethod != null)
                                    {
                                        invalidateMethod.Invoke(buildingSystemValue, new object[] { attraction });
                                        return; // Success via cache invalidation
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The property route, which makes the same cxg call as the field
                            // route.
                            var buildingSystem = buildingSystemProperty.GetValue(gameManager);
                            if (buildingSystem != null)
                            {
                                var invalidateMethod = buildingSystem.GetType().GetMethod("cxg", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                                if (invalidateMethod != null)
                                {
                                    invalidateMethod.Invoke(buildingSystem, new object[] { attraction });
                                    return; // Success via cache invalidation
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CrowdControlMod.Instance.Logger.Warning($"BuildingSystem.cxg call failed: {ex.Message}");
                }
                
                // Final fallback: briefly change the durability value and restore it
                float stateBefore = attraction.CurrentDurabilityLevel.Value;
                // Reached only when no earlier step returned. The value is raised by 0.0001 and
                // put back at once, for example 0 to 0.0001 to 0, so the stored value ends where
                // it started.
                attraction.CurrentDurabilityLevel.Value = stateBefore + 0.0001f;
                // Restores the exact value read above, so the caller's write of newValue survives
                // the nudge.
                attraction.CurrentDurabilityLevel.Value = stateBefore;
            }
            catch (Exception ex)
            {
                // Any exception that escaped the steps without a local catch ends here. It is
                // logged as a warning with only its message, and Start carries on as if the update
                // had run.
                CrowdControlMod.Instance.Logger.Warning($"Failed to trigger visual update: {ex.Message}");
            }
        }
    }
}
