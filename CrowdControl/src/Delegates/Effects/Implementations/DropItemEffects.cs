/*
 * Makes the host's player character drop either the selected inventory item or every occupied
 * slot. Start turns away non-server peers, finds the player and its InventorySystem, then splits
 * the code on underscores to tell drop_item from drop_all_items. Both paths pass a slot index to
 * TryDropItem, which uses reflection to find and invoke the first available drop method from a
 * fixed list of candidates. A slot counts as occupied when its ItemSO is non-null and its Type is
 * not EItemType.None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using Unity.Netcode;
using UnityEngine;
using Il2Cpp;
using CrowdControl.Common;
using System.Reflection;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Both codes are parsed by splitting on underscores rather than matched as whole strings.
    /// </summary>
    [Effect("drop_item", "drop_all_items")]
    public class DropItemEffects(CrowdControlMod mod, NetworkClient client) : Effect(mod, client)
    {
        public override EffectResponse Start(EffectRequest request)
        {
            // Check if we're the host/server
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }
            
            try
            {
                var playerCharacter = ReflectionEx.GetPlayerCharacter();
                // Unity's bool test also catches destroyed objects, while the == null comparison
                // covers a plain null reference.
                if (!playerCharacter || playerCharacter == null)
                {
                    return EffectResponse.Failure(request.ID, "Unable to trigger effect at this time.");
                }

                var inventorySystem = playerCharacter.InventorySystem;
                if (inventorySystem == null)
                {
                    CrowdControlMod.Instance.Logger.Warning("DropItemEffects: InventorySystem missing.");
                    return EffectResponse.Failure(request.ID, "Inventory system not found.");
                }

                // "drop_item" splits into ["drop","item"] and "drop_all_items" into
                // ["drop","all","items"]. Fewer than two parts can match neither branch.
                var parts = request.code.Split('_');
                if (parts.Length < 2)
                {
                    return EffectResponse.Failure(request.ID, "Malformed effect code.");
                }
                var first = parts[0].ToLowerInvariant();
                var second = parts[1].ToLowerInvariant();
                // With only two parts, third is empty, so drop_item can never pass the third ==
                // "items" test of the all branch.
                var third = parts.Length > 2 ? parts[2].ToLowerInvariant() : "";
                int droppedCount = 0;

                if (first == "drop" && second == "item")
                {
                    var currentIndex = inventorySystem.CurrentIndex;
                    // The inventory must exist and the selected index must lie within it;
                    // otherwise the effect reports "No item to drop."
                    if (inventorySystem.PlayerInventory != null && currentIndex >= 0 && currentIndex < inventorySystem.PlayerInventory.Count)
                    {
                        var slot = inventorySystem.PlayerInventory[currentIndex];
                        if (slot.ItemSO != null && slot.ItemSO.Type != EItemType.None)
                        {
                            // The type name is read before TryDropItem runs, and it is the name
                            // the notification shows.
                            var itemName = slot.ItemSO.Type.ToString();

                            // TryDropItem returns false only when none of its candidate methods
                            // matched; that becomes "Unable to drop item."
                            if (TryDropItem(inventorySystem, currentIndex))
                            {
                                droppedCount = 1;
                                NotificationHelper.ShowItemDropped(request, itemName, 1);
                            }
                            else
                            {
                                return EffectResponse.Failure(request.ID, "Unable to drop item.");
                            }
                        }
                        else
                        {
                            return EffectResponse.Failure(request.ID, "No item to drop.");
                        }
                    }
                    else
                    {
                        return EffectResponse.Failure(request.ID, "No item to drop.");
                    }
                }
                else if (first == "drop" && second == "all" && third == "items")
                {
                    // This first pass only decides whether any slot is occupied. Only the list's
                    // Count is used afterwards.
                    var itemsDropped = new List<string>();
                    for (int i = 0; i < inventorySystem.PlayerInventory.Count; i++)
                    {
                        var slot = inventorySystem.PlayerInventory[i];
                        if (slot.ItemSO != null && slot.ItemSO.Type != EItemType.None)
                        {
                            itemsDropped.Add(slot.ItemSO.Type.ToString());
                        }
                    }
                    
                    if (itemsDropped.Count == 0)
                    {
                        return EffectResponse.Failure(request.ID, "No items to drop.");
                    }
                    
                    // Walks from the last slot to the first, selecting each occupied slot with
                    // SelectItem before passing its index to TryDropItem.
                    for (int i = inventorySystem.PlayerInventory.Count - 1; i >= 0; i--)
                    {
                        var slot = inventorySystem.PlayerInventory[i];
                        if (slot.ItemSO != null && slot.ItemSO.Type != EItemType.None)
                        {
                            inventorySystem.SelectItem(i);
                            if (TryDropItem(inventorySystem, i))
                            {
                                droppedCount++;
                            }
                        }
                    }
                    
                    // droppedCount counts successful invocations and can be lower than the number
                    // of occupied slots; with none, nothing was dropped.
                    if (droppedCount == 0)
                    {
                        return EffectResponse.Failure(request.ID, "Unable to drop items.");
                    }
                    // The number shown is the count of successful TryDropItem calls, not the
                    // number of occupied slots found in the first pass.
                    NotificationHelper.ShowAllItemsDropped(request, droppedCount);
                }
                else
                {
                    return EffectResponse.Failure(request.ID, "Unknown drop effect.");
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                // Only the exception message is logged and returned in the response, without the
                // stack trace.
                CrowdControlMod.Instance.Logger.Error($"Error in DropItemEffects: {e.Message}");
                return EffectResponse.Failure(request.ID, $"Error: {e.Message}");
            }
        }

        /// <summary>
        /// Tries four candidates in a fixed order and invokes the first whose shape matches:
        /// dwu(bool, int) with true and the slot, then parameterless dwv, then parameterless dww,
        /// then SendReleaseItemAtIndex_Rpc(int). Returns true once one has been invoked, and false
        /// when none matched. dwv and dww receive no slot index.
        /// </summary>
        private static bool TryDropItem(InventorySystem inventorySystem, int slotIndex)
        {
            // Instance methods of both public and non-public visibility are searched.
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var type = inventorySystem.GetType();

            var dropMethod = type.GetMethod("dwu", flags);
            if (dropMethod != null)
            {
                var parameters = dropMethod.GetParameters();
                // The signature is checked before invoking so the argument array fits. A different
                // shape falls through to the next candidate.
                if (parameters.Length == 2 
                    && parameters[0].ParameterType == typeof(bool)
                    && parameters[1].ParameterType == typeof(int))
                {
                    // An exception thrown inside the invoked method comes out of Invoke wrapped in
                    // TargetInvocationException and reaches Start's catch.
                    dropMethod.Invoke(inventorySystem, [true, slotIndex]);
                    return true;
                }
            }

            dropMethod = type.GetMethod("dwv", flags);
            if (dropMethod != null && dropMethod.GetParameters().Length == 0)
            {
                dropMethod.Invoke(inventorySystem, null);
                return true;
            }

            dropMethod = type.GetMethod("dww", flags);
            if (dropMethod != null && dropMethod.GetParameters().Length == 0)
            {
                dropMethod.Invoke(inventorySystem, null);
                return true;
            }

            dropMethod = type.GetMethod("SendReleaseItemAtIndex_Rpc", flags);
            if (dropMethod != null)
            {
                var parameters = dropMethod.GetParameters();
                if (parameters.Length == 1 && parameters[0].ParameterType == typeof(int))
                {
                    dropMethod.Invoke(inventorySystem, [slotIndex]);
                    return true;
                }
            }

            // No candidate matched, so nothing was invoked.
            return false;
        }
    }
}
