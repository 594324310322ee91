/*
 * Adds or removes a fixed sum of money on the host. Start checks for the network server and a
 * finance system, then splits the effect code into an action (givemoney or takemoney) and a size
 * that GetMoneyAmount maps to 100, 500 or 1000. For removals it refuses when the current balance
 * is lower than the sum. The change goes through TryApplyMoneyChange, which finds a money method
 * on the finance system by reflection and lets TryInvokeMoneyMethod call it with a matching
 * signature. A notification follows each applied change.
 */
using System;
using System.Reflection;
using System.Linq;
using ConnectorLib.JSON;
using Il2Cpp;
using Il2CppCayplayAI;
using Il2CppTMPro;
using MelonLoader;
using UnityEngine;
using Unity.Netcode;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using CrowdControl;
using CrowdControl.Delegates.Util;

namespace CrowdControl.Delegates.Effects.Implementations
{
		[Effect("givemoney_small", "givemoney_medium", "givemoney_large", "takemoney_small", "takemoney_medium", "takemoney_large")]
		public class MoneyEffects : Effect
		{
				public MoneyEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

			public override EffectResponse Start(EffectRequest request)
			{
				// Validate this is the host (server) only
				if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
				{
					return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
				}

				try
				{
					var gameManager = ReflectionEx.GetGameManager();
					if (gameManager?.FinanceSystem == null)
					{
						CrowdControlMod.Instance.Logger.Warning("MoneyEffects: FinanceSystem missing.");
						return EffectResponse.Failure(request.ID, "Finance system not available.");
					}

					var financeSystem = gameManager.FinanceSystem;
					// For example "takemoney_medium" splits into "takemoney" and "medium", giving
					// action takemoney and amount 500.
					var parts = request.code.Split('_');

					if (parts.Length < 2)
					{
						return EffectResponse.Failure(request.ID, "Malformed effect code.");
					}

					var action = parts[0].ToLowerInvariant();
					var amount = GetMoneyAmount(parts[1].ToLowerInvariant());

					// 0 is what GetMoneyAmount returns for an unrecognised size word, so here it
					// marks a code whose second part is not small, medium or large.
					if (amount == 0f)
					{
						return EffectResponse.Failure(request.ID, "Invalid money amount specified.");
					}

					if (action == "givemoney")
					{
						// Add money
						if (!TryApplyMoneyChange(financeSystem, amount, MoneyChangeReason.Cheating))
						{
							return EffectResponse.Failure(request.ID, "Unable to change money (method not found).");
						}

						NotificationHelper.ShowMoneyChanged(request, "added", amount);
						CrowdControlMod.Instance.Logger.Msg($"Gave {amount} money to player");
					}
					else if (action == "takemoney")
					{
						// Remove money
						float currentMoney = financeSystem.CurrentMoney?.Value ?? 0f;
						CrowdControlMod.Instance.Logger.Msg($"MoneyEffects: Player has ${currentMoney:F0}, trying to take ${amount:F0}");

						if (currentMoney < amount)
						{
							CrowdControlMod.Instance.Logger.Warning($"MoneyEffects: Not enough money - returning failure");
							// IMPORTANT: Return failure immediately if player doesn't have enough money
							return EffectResponse.Failure(request.ID, "Not enough money to take.");
						}

						// The amount is negated so that the same add-style method removes money:
						// taking 500 passes -500.
						if (!TryApplyMoneyChange(financeSystem, -amount, MoneyChangeReason.Cheating))
						{
							return EffectResponse.Failure(request.ID, "Unable to change money (method not found).");
						}

						NotificationHelper.ShowMoneyChanged(request, "removed", amount);
					}
					else
					{
						return EffectResponse.Failure(request.ID, "Invalid action specified.");
					}

					return EffectResponse.Success(request.ID);
				}
				catch (Exception ex)
				{
					CrowdControlMod.Instance.Logger.Error($"Crowd Control Error: {ex}");
					return EffectResponse.Failure(request.ID);
				}
			}

			/// <summary>
			/// Maps the already-lowercased size word to a sum. Any other word returns 0, which
			/// Start treats as invalid.
			/// </summary>
			private static float GetMoneyAmount(string amount)
			{
				switch (amount)
				{
					case "small": return 100f;
					case "medium": return 500f;
					case "large": return 1000f;
					default: return 0f;
				}
			}

				private static bool TryApplyMoneyChange(object financeSystem, float amount, MoneyChangeReason reason)
				{
					if (financeSystem == null)
					{
						return false;
					}

					var type = financeSystem.GetType();
					var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

					// Named candidates are tried in this order, and every overload with a given
					// name is offered to TryInvokeMoneyMethod. The first call that succeeds ends
					// the search.
					foreach (var name in new[] { "ChangeMoney", "AddMoney", "ModifyMoney", "ApplyMoneyChange", "ere" })
					{
						foreach (var method in type.GetMethods(flags).Where(m => m.Name == name))
						{
							if (TryInvokeMoneyMethod(financeSystem, method, amount, reason))
							{
								return true;
							}
						}
					}

					// If no named method works, any instance method whose name contains "Money" in
					// any letter case is tried, in the order GetMethods returns them.
					foreach (var method in type.GetMethods(flags))
					{
						if (method.Name.IndexOf("Money", StringComparison.OrdinalIgnoreCase) < 0)
						{
							continue;
						}

						if (TryInvokeMoneyMethod(financeSystem, method, amount, reason))
						{
							return true;
						}
					}

					return false;
				}

				private static bool TryInvokeMoneyMethod(object financeSystem, MethodInfo method, float amount, MoneyChangeReason reason)
				{
					var parameters = method.GetParameters();
					try
					{
						// Two call shapes are accepted: (float, reason), where reason is either
						// the enum or an int, and (float) alone. Any other signature returns false
						// without invoking.
						if (parameters.Length == 2 &&
							parameters[0].ParameterType == typeof(float) &&
							(parameters[1].ParameterType == typeof(MoneyChangeReason) || parameters[1].ParameterType == typeof(int)))
						{
							// An int parameter receives the enum's numeric value, while an enum
							// parameter receives the value as is.
							var reasonArg = parameters[1].ParameterType == typeof(int) ? (object)(int)reason : reason;
							method.Invoke(financeSystem, new object[] { amount, reasonArg });
							return true;
						}

						if (parameters.Length == 1 && parameters[0].ParameterType == typeof(float))
						{
							method.Invoke(financeSystem, new object[] { amount });
							return true;
						}
					}
					catch
					{
						// An exception from the invoked method counts as a failed attempt, and
						// TryApplyMoneyChange then moves on to the next candidate.
						return false;
					}

					return false;
				}
		}
}
