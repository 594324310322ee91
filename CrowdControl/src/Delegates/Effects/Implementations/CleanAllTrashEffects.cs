/*
 * Handles six cleaning effect codes on the host by reading the game manager's cleaning system and
 * calling sjo and then mhf on each entry of its Trash, Puddles or Dirt collection. Start turns
 * away non-server peers, finds the cleaning system, then switches on the lower-cased request code.
 * Each case fails early when its collection is empty, cleans a copy of the collection, shows a
 * notification and logs. The trash, puddle and dirt cases wrap each item in its own try/catch and
 * count successes. The everything, poop and bird-poop cases do not, so a throw there reaches the
 * outer catch and the request fails.
 */
using System;
using System.Linq;
using ConnectorLib.JSON;
using Unity.Netcode;
using CrowdControl.Common;
using static CrowdControl.Common.Processor;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// The attribute lists the codes routed to this class; each has a matching case in the switch
    /// below, and any other code that reaches Start falls to default.
    /// </summary>
    [Effect("clean_all_trash", "clean_all_puddles", "clean_all_dirt", "clean_all_everything", 
            "clean_all_poop", "clean_all_bird_poop")]
    public class CleanAllTrashEffects(CrowdControlMod mod, NetworkClient client) : Effect(mod, client) 
    {
        /// <summary>
        /// Returns Success only when a case reaches its break. A missing system, an empty
        /// collection or an unknown code returns Failure with a message, and any uncaught exception
        /// is logged and returned as Failure without one.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            // Check if we're the host/server
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                // Unity's bool test on NetworkManager.Singleton is false when no manager exists,
                // so both clients and a missing manager stop here before any game state is read.
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }
            
            try
            {
                // Lower-casing lets a code such as "Clean_All_Dirt" still match the lower-case
                // case labels.
                var actionCode = request.code.ToLowerInvariant();
                
                var gameManager = ReflectionEx.GetGameManager();
                // Through ?. a null game manager and a null CleaningSystem both end up as null, so
                // the single check below covers both.
                var cleaningSystem = gameManager?.CleaningSystem;
                
                if (cleaningSystem == null)
                {
                    return EffectResponse.Failure(request.ID, "Cleaning system not available.");
                }
                
                switch (actionCode)
                {
                    case "clean_all_trash":
                        // This count is taken before cleaning and is the number the notification
                        // shows. For example, 5 items found gives "5" even if one throws and
                        // cleanedTrash ends at 4.
                        var trashCount = cleaningSystem.Trash.Count;
                        CrowdControlMod.Instance.Logger.Msg($"Found {trashCount} pieces of trash to clean");
                        
                        if (trashCount == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No trash to clean.");
                        }
                        
                        // The loop runs over a copy, so it stays valid if cleaning an item changes
                        // Trash. The count read after the loop reflects the live collection.
                        var trashArray = cleaningSystem.Trash.ToArray();
                        int cleanedTrash = 0;
                        
                        foreach (var trash in trashArray)
                        {
                            // Null entries are skipped and are not counted in cleanedTrash.
                            if (trash != null)
                            {
                                // The per-item try keeps one failing item from stopping the rest.
                                // The error is logged and that item is left out of cleanedTrash.
                                try
                                {
                                    // In every case of this switch, sjo is called before mhf on
                                    // each non-null entry.
                                    trash.sjo();
                                    trash.mhf();
                                    
                                    cleanedTrash++;
                                }
                                catch (Exception ex)
                                {
                                    CrowdControlMod.Instance.Logger.Error($"Error cleaning trash item {trash.name}: {ex.Message}");
                                }
                            }
                        }
                        
                        // Re-reading the live collection logs how many entries are left after the
                        // pass, next to how many calls completed.
                        var remainingTrash = cleaningSystem.Trash.Count;
                        CrowdControlMod.Instance.Logger.Msg($"After cleaning: {remainingTrash} pieces of trash remaining, cleaned {cleanedTrash} items manually");
                        
                        NotificationHelper.ShowItemsCleaned(request, "Trash", trashCount);
                        
                        CrowdControlMod.Instance.Logger.Msg($"Cleaned {cleanedTrash} pieces of trash and poop");
                        break;
                        
                    case "clean_all_puddles":
                        // Same pattern as trash: count, fail on zero, copy, guarded per-item
                        // cleaning, then notify with the count taken before cleaning.
                        var puddleCount = cleaningSystem.Puddles.Count;
                        if (puddleCount == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No puddles to clean.");
                        }
                        
                        var puddleArray = cleaningSystem.Puddles.ToArray();
                        int cleanedPuddles = 0;
                        
                        foreach (var puddle in puddleArray)
                        {
                            if (puddle != null)
                            {
                                try
                                {
                                    puddle.sjo();
                                    puddle.mhf();
                                    
                                    cleanedPuddles++;
                                }
                                catch (Exception ex)
                                {
                                    CrowdControlMod.Instance.Logger.Error($"Error cleaning puddle: {ex.Message}");
                                }
                            }
                        }
                        
                        var remainingPuddles = cleaningSystem.Puddles.Count;
                        CrowdControlMod.Instance.Logger.Msg($"After cleaning: {remainingPuddles} puddles remaining, cleaned {cleanedPuddles} items manually");
                        
                        NotificationHelper.ShowItemsCleaned(request, "Puddles", puddleCount);
                        
                        CrowdControlMod.Instance.Logger.Msg($"Cleaned {cleanedPuddles} puddles");
                        break;
                        
                    case "clean_all_dirt":
                        // clean_all_bird_poop below works on this same Dirt collection, but
                        // without per-item error handling.
                        var dirtCount = cleaningSystem.Dirt.Count;
                        if (dirtCount == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No dirt to clean.");
                        }
                        
                        var dirtArray = cleaningSystem.Dirt.ToArray();
                        int cleanedDirt = 0;
                        
                        foreach (var dirt in dirtArray)
                        {
                            if (dirt != null)
                            {
                                try
                                {
                                    dirt.sjo();
                                    dirt.mhf();
                                    
                                    cleanedDirt++;
                                }
                                catch (Exception ex)
                                {
                                    CrowdControlMod.Instance.Logger.Error($"Error cleaning dirt: {ex.Message}");
                                }
                            }
                        }
                        var remainingDirt = cleaningSystem.Dirt.Count;
                        CrowdControlMod.Instance.Logger.Msg($"After cleaning: {remainingDirt} dirt patches remaining, cleaned {cleanedDirt} items manually");
                        
                        NotificationHelper.ShowItemsCleaned(request, "Dirt", dirtCount);
                        
                        CrowdControlMod.Instance.Logger.Msg($"Cleaned {cleanedDirt} dirt patches and bird poop");
                        break;
                        
                    case "clean_all_everything":
                        // Sum of the three counts before cleaning. For example, 3 trash + 0
                        // puddles + 2 dirt = 5, which is both the value tested for zero and the
                        // number shown. The effect fails only when all three are empty.
                        var totalItems = cleaningSystem.Trash.Count + cleaningSystem.Puddles.Count + cleaningSystem.Dirt.Count;
                        if (totalItems == 0)
                        {
                            return EffectResponse.Failure(request.ID, "Park is already clean.");
                        }
                        
                        // There is no per-item try here. An exception from any item ends the
                        // effect in the outer catch and returns Failure, and items cleaned before
                        // it stay cleaned.
                        foreach (var trash in cleaningSystem.Trash.ToArray())
                        {
                            if (trash != null)
                            {
                                trash.sjo();
                                trash.mhf();
                            }
                        }
                        
                        foreach (var puddle in cleaningSystem.Puddles.ToArray())
                        {
                            if (puddle != null)
                            {
                                puddle.sjo();
                                puddle.mhf();
                            }
                        }
                        
                        foreach (var dirt in cleaningSystem.Dirt.ToArray())
                        {
                            if (dirt != null)
                            {
                                dirt.sjo();
                                dirt.mhf();
                            }
                        }
                        
                        NotificationHelper.ShowItemsCleaned(request, "everything", totalItems);
                        
                        CrowdControlMod.Instance.Logger.Msg($"Cleaned everything: {totalItems} items total");
                        break;
                        
                    case "clean_all_poop":
                        // This takes the whole Trash collection, so it cleans the same entries as
                        // clean_all_trash, with no success count and no per-item catch.
                        var poopItems = cleaningSystem.Trash.Count;
                        if (poopItems == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No poop to clean.");
                        }
                        
                        foreach (var trash in cleaningSystem.Trash.ToArray())
                        {
                            if (trash != null)
                            {
                                trash.sjo();
                                trash.mhf();
                            }
                        }
                        
                        NotificationHelper.ShowItemsCleaned(request, "Poop", poopItems);
                        
                        CrowdControlMod.Instance.Logger.Msg($"Cleaned all {poopItems} pieces of poop/trash");
                        break;
                        
                    case "clean_all_bird_poop":
                        // This takes the whole Dirt collection, the same entries clean_all_dirt
                        // handles.
                        var birdPoopItems = cleaningSystem.Dirt.Count;
                        if (birdPoopItems == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No bird poop to clean.");
                        }
                        
                        foreach (var dirt in cleaningSystem.Dirt.ToArray())
                        {
                            if (dirt != null)
                            {
                                dirt.sjo();
                                dirt.mhf();
                            }
                        }
                        
                        NotificationHelper.ShowItemsCleaned(request, "Bird Poop", birdPoopItems);
                        
                        CrowdControlMod.Instance.Logger.Msg($"Cleaned all {birdPoopItems} bird poop patches");
                        break;
                        
                    default:
                        // Reached only by a code outside the six case labels.
                        return EffectResponse.Failure(request.ID, "Invalid action specified.");
                }
                
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                // The whole exception, stack trace included, goes to the log, while the response
                // carries no message.
                CrowdControlMod.Instance.Logger.Error("Crowd Control Error: " + ex);
                return EffectResponse.Failure(request.ID);
            }
        }
    }
}
