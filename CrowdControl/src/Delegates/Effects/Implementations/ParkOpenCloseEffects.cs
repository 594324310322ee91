/*
 * Opens or closes the park on the host. For park_open, if the game stage is already Open, it
 * reopens any closed attractions and fails when none were closed; otherwise it sets the stage to
 * Open through a reflected SetGameStage call. For park_close it fails if the stage is already
 * Closed. Otherwise it calls a reflected clearing method on the AI net manager, sets the stage to
 * Closed and closes every open attraction. Both paths show a notification on success, and any
 * exception is logged and returned as a failure.
 */
using System;
using ConnectorLib.JSON;
using Il2Cpp;
using MelonLoader;
using UnityEngine;
using Unity.Netcode;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Reflection;
using CrowdControl;
using CrowdControl.Delegates.Util;

namespace CrowdControl.Delegates.Effects.Implementations
{
	[Effect("park_open", "park_close")]
	public class ParkOpenCloseEffects : Effect
	{
		public ParkOpenCloseEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

		public override EffectResponse Start(EffectRequest request)
		{
			// Validate this is the host (server) only
			if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
			{
				return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
			}

			try
			{
				// Lowercasing lets codes that differ only in letter case match the two cases
				// below.
				var action = request.code.ToLowerInvariant();

				switch (action)
				{
					case "park_open":
						var gameManager = ReflectionEx.GetGameManager();
						var currentStage = ReflectionEx.GetCurrentGameStage();
						// When the stage is already Open, only attractions are touched and no
						// stage change is made.
						if (currentStage == Il2Cpp.EGameStage.Open)
						{
							var attractionManager = gameManager?.AttractionManager;
							if (attractionManager != null)
							{
								int reopenedCount = 0;
								foreach (var attraction in gameManager.AttractionManager.ParkAttractions)
								{
									if (!attraction.IsOpen)
									{
										attraction.IsOpen = true;
										reopenedCount++;
									}
								}

								// With every attraction already open, reopenedCount stays 0 and
								// the effect fails.
								if (reopenedCount > 0)
								{
									NotificationHelper.ShowParkStatusChanged(request, "opened");
									CrowdControlMod.Instance.Logger.Msg($"Reopened {reopenedCount} attractions");
								}
								else
								{
									return EffectResponse.Failure(request.ID, "Park and all attractions are already open.");
								}
							}
							else
							{
								return EffectResponse.Failure(request.ID, "Attraction manager not available.");
							}
						}
						else
						{
							// SetGameStage is found by reflection as a public instance method. If
							// it is missing, the stage is left as it is and the effect fails.
							var changeStage = gameManager?.GetType().GetMethod("SetGameStage", BindingFlags.Public | BindingFlags.Instance);
							// Without SetGameStage the open path fails before any notification,
							// leaving the stage unchanged.
							if (changeStage != null)
							{
								changeStage.Invoke(gameManager, new object[] { Il2Cpp.EGameStage.Open });
							}
							else
							{
								return EffectResponse.Failure(request.ID, "Unable to open the park.");
							}

							NotificationHelper.ShowParkStatusChanged(request, "opened");
							CrowdControlMod.Instance.Logger.Msg("Opened the park");
						}
						break;

					case "park_close":
						var gameManagerClose = ReflectionEx.GetGameManager();
						var currentStageClose = ReflectionEx.GetCurrentGameStage();
						if (currentStageClose == Il2Cpp.EGameStage.Closed)
						{
							return EffectResponse.Failure(request.ID, "Park is already closed.");
						}

						// Find and clear the AI netmanager first
						var aiNetManager = gameManagerClose?.AINetManager;
						if (aiNetManager != null)
						{
							// Call some kind of method to clear visitors
							var removeAllAICommand = new string[] { "eoo", "eop" };
							MethodInfo? removeAllAIMethod = null;
							foreach (string methodName in removeAllAICommand)
							{
								removeAllAIMethod = typeof(AINetManager).GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);
								if (removeAllAIMethod != null)
									break;
							}
							removeAllAIMethod?.Invoke(aiNetManager, null);
						}

						// Unlike the open path, a missing SetGameStage here does not fail the
						// effect, and the attraction closing below still runs.
						var changeStageClose = gameManagerClose?.GetType().GetMethod("SetGameStage", BindingFlags.Public | BindingFlags.Instance);
						if (changeStageClose != null)
						{
							changeStageClose.Invoke(gameManagerClose, new object[] { Il2Cpp.EGameStage.Closed });
						}

						// Close all attractions after forcing visitors out
						if (gameManagerClose?.AttractionManager != null)
						{
							int closedCount = 0;
							foreach (var attraction in gameManagerClose.AttractionManager.ParkAttractions)
							{
								if (attraction.IsOpen)
								{
									attraction.IsOpen = false;
									closedCount++;
								}
							}

							// The notification is shown even when closedCount is 0, as long as the
							// attraction manager exists.
							NotificationHelper.ShowParkStatusChanged(request, "closed");
							CrowdControlMod.Instance.Logger.Msg($"Park closed, {closedCount} attractions closed, all visitors cleared manually");
						}
						else
						{
							return EffectResponse.Failure(request.ID, "Attraction manager not available.");
						}
						break;

					default:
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
	}
}
