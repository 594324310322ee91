/*
 * Handles the two employee-cap effects on the host. It confirms the process is the network server
 * and that a player character and staff manager exist. It then reads the action word from the
 * effect code and raises or lowers the staff manager's maximum staff capacity by one. Every
 * outcome goes back as an EffectResponse, and a successful change also shows a notification with
 * the new cap.
 */
using System;
using ConnectorLib.JSON;
using Il2Cpp;
using Il2CppTMPro;
using MelonLoader;
using UnityEngine;
using Unity.Netcode;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Il2CppCayplayAI;
using CrowdControl;
using CrowdControl.Delegates.Util;

namespace CrowdControl.Delegates.Effects.Implementations
{
	[Effect("increase_employee_cap", "decrease_employee_cap")]
	public class EmployeeCapEffects : Effect
	{
		public EmployeeCapEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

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
				StaffManager staffManager = gameManager?.StaffManager;
				if (staffManager == null)
				{
					CrowdControlMod.Instance.Logger.Warning("EmployeeCapEffects: StaffManager missing.");
					return EffectResponse.Failure(request.ID, "Staff manager not found.");
				}

				// Both registered codes split into three parts: for example
				// "decrease_employee_cap" gives "decrease", "employee" and "cap". Only the first
				// part chooses the action.
				var parts = request.code.Split('_');
				if (parts.Length < 3)
				{
					return EffectResponse.Failure(request.ID, "Malformed effect code.");
				}

				string action = parts[0].ToLowerInvariant();
				int currentCap = staffManager.CurrentMaxStaffCapacity;
				int newCap = currentCap;

				if (action == "increase")
				{
					// checked makes an increase past int.MaxValue throw an OverflowException,
					// which the catch below turns into a failure response.
					newCap = checked(currentCap + 1);
					staffManager.CurrentMaxStaffCapacity = newCap;

					NotificationHelper.ShowEmployeeCapChanged(request, "increased", newCap);
				}
				else if (action == "decrease")
				{
					// With a cap of 1 the effect fails instead of writing 0, so the lowest cap
					// this code ever sets is 1.
					if (currentCap <= 1)
					{
						return EffectResponse.Failure(request.ID, "Cannot decrease employee cap below 1.");
					}

					newCap = checked(currentCap - 1);
					staffManager.CurrentMaxStaffCapacity = newCap;

					NotificationHelper.ShowEmployeeCapChanged(request, "decreased", newCap);
				}
				else
				{
					return EffectResponse.Failure(request.ID, "Unknown action for employee cap effect.");
				}

				return EffectResponse.Success(request.ID);
			}
			catch (Exception ex)
			{
				CrowdControlMod.Instance.Logger.Error($"Error in EmployeeCapEffects: {ex.Message}");
				return EffectResponse.Failure(request.ID, $"Error: {ex.Message}");
			}
		}
	}
}
