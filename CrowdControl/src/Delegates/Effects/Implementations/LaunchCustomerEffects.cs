/*
 * Launches park customers into the air on the host by giving them a temporary ragdoll with a
 * random velocity. Start checks that the process is the network server and that a player character
 * and the AI net manager exist. It then splits the effect code into prefix, mode and type to pick
 * either one random customer or every eligible one. Candidates are copied from the manager's
 * AIBrains and filtered to non-null brains whose ragdoll is not already enabled, so customers
 * already ragdolled are skipped. A notification reports the count, and any exception becomes a
 * failure response.
 */
using System;
using System.Collections.Generic;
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
	[Effect("launch_random_customer", "launch_all_customers")]
	public class LaunchCustomerEffects : Effect
	{
		public LaunchCustomerEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

		public override EffectResponse Start(EffectRequest request)
		{
			// Validate this is the host (server) only
			if (NetworkManager.Singleton == null || !NetworkManager.Singleton.IsServer)
			{
				return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
			}

			try
			{
				var player = ReflectionEx.GetPlayerCharacter();
				if (player == null)
				{
					return EffectResponse.Failure(request.ID, "Unable to trigger effect at this time.");
				}

				var gameManager = ReflectionEx.GetGameManager();
				AINetManager aiNetManager = gameManager?.AINetManager;
				if (aiNetManager == null)
				{
					CrowdControlMod.Instance.Logger.Warning("LaunchCustomerEffects: AINetManager missing.");
					return EffectResponse.Failure(request.ID, "AI NetManager not found.");
				}

				// "launch_random_customer" gives "launch", "random" and "customer".
				// "launch_all_customers" ends in the plural "customers", which is what the second
				// branch matches.
				var parts = request.code.Split('_');
				if (parts.Length < 3)
				{
					return EffectResponse.Failure(request.ID, "Malformed effect code.");
				}

				string prefix = parts[0].ToLowerInvariant();
				string mode = parts[1].ToLowerInvariant();
				string type = parts[2].ToLowerInvariant();

				int launchCount = 0;

				if (prefix == "launch" && mode == "random" && type == "customer")
				{
					// Launch random single customer
					var customerList = new List<AIBrain>();
					foreach (var brain in aiNetManager.AIBrains)
					{
						customerList.Add(brain);
					}
					var activeCustomers = customerList.Where(brain => brain != null && !brain.AIRagdollSystem.RagdollEnabled).ToList();

					if (activeCustomers.Count == 0)
					{
						return EffectResponse.Failure(request.ID, "No customers available to launch.");
					}

					// Random.Range with int arguments excludes the upper bound, so the index runs
					// from 0 to Count - 1. With 3 candidates it returns 0, 1 or 2.
					var randomCustomer = activeCustomers[UnityEngine.Random.Range(0, activeCustomers.Count)];

					// The horizontal components fall between -15 and 15. The upward component
					// falls between 10 and 250, a higher ceiling than the 10 to 150 used when
					// launching everyone.
					Vector3 randomLaunchVelocity = new Vector3(
						UnityEngine.Random.Range(-15f, 15f),
						UnityEngine.Random.Range(10f, 250f),
						UnityEngine.Random.Range(-15f, 15f)
					);

					// The velocity is handed to the chosen brain's server RPC, which starts its
					// temporary ragdoll.
					randomCustomer.EnableTempRagdollServerRpc(randomLaunchVelocity);
					launchCount = 1;

					NotificationHelper.ShowCustomerLaunched(request, "random customer", 1);
				}
				else if (prefix == "launch" && mode == "all" && type == "customers")
				{
					// Launch all customers
					var allCustomerList = new List<AIBrain>();
					foreach (var brain in aiNetManager.AIBrains)
					{
						allCustomerList.Add(brain);
					}
					var allActiveCustomers = allCustomerList.Where(brain => brain != null && !brain.AIRagdollSystem.RagdollEnabled).ToList();

					if (allActiveCustomers.Count == 0)
					{
						return EffectResponse.Failure(request.ID, "No customers available to launch.");
					}

					foreach (var customer in allActiveCustomers)
					{
						// Each customer gets its own freshly rolled velocity, so customers
						// launched together scatter in different directions.
						Vector3 randomLaunchVelocity = new Vector3(
							UnityEngine.Random.Range(-15f, 15f),
							UnityEngine.Random.Range(10f, 150f),
							UnityEngine.Random.Range(-15f, 15f)
						);

						customer.EnableTempRagdollServerRpc(randomLaunchVelocity);
						// launchCount ends equal to the number of eligible customers, for example
						// 4 when four brains pass the filter, and that number is what the
						// notification shows.
						launchCount = launchCount + 1;
					}

					NotificationHelper.ShowAllCustomersLaunched(request, launchCount);
				}
				else
				{
					return EffectResponse.Failure(request.ID, "Unknown launch effect.");
				}

				return EffectResponse.Success(request.ID);
			}
			catch (Exception ex)
			{
				CrowdControlMod.Instance.Logger.Error($"Error in LaunchCustomerEffects: {ex.Message}");
				return EffectResponse.Failure(request.ID, $"Error: {ex.Message}");
			}
		}
	}
}
