/*
 * Changes visitor mood or hygiene on the host for eight effect codes. Start turns away non-server
 * peers, then switches on the lower-cased code. Every case first fetches the visitors with
 * GetVisitors and fails when there are none. The "some" and "random" cases shuffle that list and
 * take about 30% of it (at least one); the "all" cases use everyone. Mood cases pass thought types
 * to each visitor's ThoughtsSystem through cmy, while smelly and clean cases write HygieneNeed
 * directly, then each case notifies and logs the number of visitors picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using Unity.Netcode;
using UnityEngine;
using Il2CppCayplayAI;
using CrowdControl.Common;
using static CrowdControl.Common.Processor;
using Il2Cpp;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Each listed code has its own case below; any other code falls to default and fails.
    /// </summary>
    [Effect("customers_happy_some", "customers_mad_some", "customers_happy_all", "customers_mad_all", 
            "customers_smelly_some", "customers_smelly_all", "clean_customers_random", "clean_customers_all")]
    public class CustomerMoodEffects(CrowdControlMod mod, NetworkClient client) : Effect(mod, client)
    {
        /// <summary>
        /// Returns Success only when a case completes. No visitors, an unknown code or an exception
        /// all give Failure.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            // Check if we're the host/server
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                // This check runs before any game state is read, so a client never reaches
                // GetVisitors.
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }
            
            try
            {
                // Lower-casing lets mixed-case codes match the lower-case labels.
                var actionCode = request.code.ToLowerInvariant();
                
                switch (actionCode)
                {
                    case "customers_happy_some":
                        // A new list is built for each request, so the selection reflects the
                        // visitors present right now.
                        var allVisitors = GetVisitors();
                        if (allVisitors.Count == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No visitors in the park.");
                        }
                        
                        // About 30% of visitors, rounded, with a floor of one. For example, 7
                        // visitors gives 2.1 → 2, 2 visitors gives 0.6 → 1, and 1 visitor gives
                        // 0.3 → 0, which Max raises to 1.
                        int happyCount = Mathf.Max(1, Mathf.RoundToInt(allVisitors.Count * 0.3f));
                        // Ordering by a random key shuffles the list. OrderBy reads each element's
                        // key once, so Take returns a random subset with no repeats.
                        var happySelected = allVisitors.OrderBy(x => UnityEngine.Random.value).Take(happyCount).ToList();

                        foreach (var visitor in happySelected)
                        {
                            // Visitors without a ThoughtsSystem are skipped but still counted in
                            // happySelected.Count, which the notification shows.
                            if (visitor.ThoughtsSystem != null)
                            {
                                // Each picked visitor gets two positive thought types; the "all"
                                // variant below gives four.
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.Satisfied);
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.LikesTheAttraction);
                            }
                        }

                        NotificationHelper.ShowCustomerMoodChanged(request, "Happy", happySelected.Count);
                        CrowdControlMod.Instance.Logger.Msg($"Made {happySelected.Count} visitors happy");
                        break;
                        
                    case "customers_mad_some":
                        var allVisitorsMadSome = GetVisitors();
                        if (allVisitorsMadSome.Count == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No visitors in the park.");
                        }
                        
                        // The same 30%-with-a-floor-of-one rule as happy_some, applied to a
                        // freshly fetched list.
                        int madCount = Mathf.Max(1, Mathf.RoundToInt(allVisitorsMadSome.Count * 0.3f));
                        var madSelected = allVisitorsMadSome.OrderBy(x => UnityEngine.Random.value).Take(madCount).ToList();

                        foreach (var visitor in madSelected)
                        {
                            if (visitor.ThoughtsSystem != null)
                            {
                                // Each picked visitor gets two negative thought types; mad_all
                                // below gives four.
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.DislikesTheAttraction);
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.Rejected);
                            }
                        }

                        NotificationHelper.ShowCustomerMoodChanged(request, "Mad", madSelected.Count);
                        CrowdControlMod.Instance.Logger.Msg($"Made {madSelected.Count} visitors mad");
                        break;
                        
                    case "customers_happy_all":
                        var allVisitorsHappy = GetVisitors();
                        if (allVisitorsHappy.Count == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No visitors in the park.");
                        }

                        // No sampling here: every visitor in the list is changed and counted.
                        foreach (var visitor in allVisitorsHappy)
                        {
                            if (visitor.ThoughtsSystem != null)
                            {
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.Satisfied);
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.LikesTheAttraction);
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.LovesPoint);
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.PhotoOpportunity);
                            }
                        }

                        NotificationHelper.ShowCustomerMoodChanged(request, "Happy", allVisitorsHappy.Count);
                        CrowdControlMod.Instance.Logger.Msg($"Made all {allVisitorsHappy.Count} visitors happy");
                        break;
                        
                    case "customers_mad_all":
                        var allVisitorsMad = GetVisitors();
                        if (allVisitorsMad.Count == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No visitors in the park.");
                        }

                        foreach (var visitor in allVisitorsMad)
                        {
                            if (visitor.ThoughtsSystem != null)
                            {
                                // The same two negative types as mad_some, plus two more.
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.DislikesTheAttraction);
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.Rejected);
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.Ignored);
                                visitor.ThoughtsSystem.cmy(Il2Cpp.VisitorThoughtType.BadPriceQuality);
                            }
                        }

                        NotificationHelper.ShowCustomerMoodChanged(request, "Mad", allVisitorsMad.Count);
                        CrowdControlMod.Instance.Logger.Msg($"Made all {allVisitorsMad.Count} visitors mad");
                        break;
                        
                    case "customers_smelly_some":
                        var allVisitorsSmellySome = GetVisitors();
                        if (allVisitorsSmellySome.Count == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No visitors in the park.");
                        }
                        
                        // The same 30% sampling rule, this time choosing visitors whose hygiene is
                        // lowered.
                        int smellyCount = Mathf.Max(1, Mathf.RoundToInt(allVisitorsSmellySome.Count * 0.3f));
                        var smellySelected = allVisitorsSmellySome.OrderBy(x => UnityEngine.Random.value).Take(smellyCount).ToList();

                        foreach (var visitor in smellySelected)
                        {
                            // The smelly cases write 0.1 straight into HygieneNeed, while the
                            // clean cases write 1.0.
                            visitor.Data.HygieneNeed.Value = 0.1f;
                        }

                        NotificationHelper.ShowCustomerMoodChanged(request, "Smelly", smellySelected.Count);
                        CrowdControlMod.Instance.Logger.Msg($"Made {smellySelected.Count} visitors smelly");
                        break;
                        
                    case "customers_smelly_all":
                        var allVisitorsSmelly = GetVisitors();
                        if (allVisitorsSmelly.Count == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No visitors in the park.");
                        }

                        foreach (var visitor in allVisitorsSmelly)
                        {
                            // Every visitor's hygiene is set to the same 0.1, whatever it was
                            // before.
                            visitor.Data.HygieneNeed.Value = 0.1f;
                        }

                        NotificationHelper.ShowCustomerMoodChanged(request, "Smelly", allVisitorsSmelly.Count);
                        CrowdControlMod.Instance.Logger.Msg($"Made all {allVisitorsSmelly.Count} visitors smelly");
                        break;
                        
                    case "clean_customers_random":
                        var allVisitorsCleanRandom = GetVisitors();
                        if (allVisitorsCleanRandom.Count == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No visitors in the park.");
                        }
                        
                        // The same 30%-with-a-floor-of-one sampling as the other partial effects.
                        int cleanCount = Mathf.Max(1, Mathf.RoundToInt(allVisitorsCleanRandom.Count * 0.3f));
                        var cleanSelected = allVisitorsCleanRandom.OrderBy(x => UnityEngine.Random.value).Take(cleanCount).ToList();

                        foreach (var visitor in cleanSelected)
                        {
                            // 1.0 is the value both clean cases use, the opposite end from the
                            // smelly cases' 0.1.
                            visitor.Data.HygieneNeed.Value = 1.0f;
                        }

                        NotificationHelper.ShowCustomerMoodChanged(request, "Cleaned", cleanSelected.Count);
                        CrowdControlMod.Instance.Logger.Msg($"Cleaned {cleanSelected.Count} visitors");
                        break;
                        
                    case "clean_customers_all":
                        var allVisitorsClean = GetVisitors();
                        if (allVisitorsClean.Count == 0)
                        {
                            return EffectResponse.Failure(request.ID, "No visitors in the park.");
                        }

                        foreach (var visitor in allVisitorsClean)
                        {
                            visitor.Data.HygieneNeed.Value = 1.0f;
                        }

                        NotificationHelper.ShowCustomerMoodChanged(request, "Cleaned", allVisitorsClean.Count);
                        CrowdControlMod.Instance.Logger.Msg($"Cleaned all {allVisitorsClean.Count} visitors");
                        break;
                        
                    default:
                        // Only codes outside the eight case labels reach here.
                        return EffectResponse.Failure(request.ID, "Invalid action specified.");
                }
                
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                // The whole exception goes to the log, while the response itself carries no
                // message.
                CrowdControlMod.Instance.Logger.Error("Crowd Control Error: " + ex);
                return EffectResponse.Failure(request.ID);
            }
        }
        
        // Copy Il2CppSystem.Collections.Generic.List<Il2CppCayplayAI.AIBrain> into a System.Collections.Generic.List<Il2CppCayplayAI.AIBrain>
        private List<AIBrain> GetVisitors()
        {
            // When the game manager, its AINetManager or its AIBrains list is missing, this
            // returns an empty list rather than null, so callers need only test Count == 0.
            var gameManager = ReflectionEx.GetGameManager();
            if (gameManager?.AINetManager?.AIBrains == null)
            {
                return new List<AIBrain>();
            }

            var il2cppList = gameManager.AINetManager.AIBrains;
            var managedList = new List<AIBrain>();
            
            // Manual conversion from IL2CPP list to managed list
            var enumerator = il2cppList.GetEnumerator();
            // Walking the game list's enumerator copies each entry in enumeration order into a
            // managed List, which the LINQ shuffling and foreach loops in Start then use.
            while (enumerator.MoveNext())
            {
                var brain = enumerator.Current;
                managedList.Add(brain);
            }
            
            // Each call returns a new list owned by the caller, so sampling and changes to it
            // don't touch the game's own list.
            return managedList;
        }
    }
}
