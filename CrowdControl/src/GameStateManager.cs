/*
 * Derives whether Crowd Control effects may run from the active scene's name, and reports state to
 * the client. It sends an update only when the state differs from the last one sent successfully,
 * unless the caller forces it.
 */
using MelonLoader;
using ConnectorLib.JSON;
using System;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace CrowdControl
{
	public class GameStateManager
	{
		private readonly CrowdControlMod _mod;
		public GameStateManager(CrowdControlMod mod)
		{
			_mod = mod;
		}

		public bool IsActiveInConversation { get; set; } = false;
		public bool IsReady(string code = "")
		{
			var gamestate = GetGameState();
			return gamestate == GameState.READY;
		}

		public GameState GetGameState()
		{
			try
			{
				// On menu/title screen, don't accept any control codes
				var currentScene = SceneManager.GetActiveScene();
				// The match is a case-insensitive substring test. A scene named "MainMenu", or any
				// name containing "main" such as "Domain", counts as unavailable.
				if (currentScene.name.ToLower().Contains("menu") || 
					currentScene.name.ToLower().Contains("title") || 
					currentScene.name.ToLower().Contains("main"))
				{
					return GameState.UNAVAILABLE; // Use existing enum value for unavailable/menu
				}
				
				return GameState.READY; // In-game, accept control codes
			}
			catch (Exception e)
			{
				CrowdControlMod.Instance.Logger.Error($"ERROR {e}");
				return GameState.COMMUNICATION_ERROR_REMOVE;
			}
		}

		/// <summary>
		/// Holds the last state the client accepted; null until the first successful send.
		/// </summary>
		private GameState? _last_game_state;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool UpdateGameState(bool force = false)
		{
			return UpdateGameState(GetGameState(), force);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool UpdateGameState(GameState newState, bool force)
		{
			return UpdateGameState(newState, null, force);
		}

		public bool UpdateGameState(GameState newState, string? message = null, bool force = false)
		{
			// A repeated state is treated as already delivered and returns true without sending.
			// Passing force resends it anyway.
			if (!force && _last_game_state == newState) return true;
			// Recorded only once sent, so a failed send is tried again on the next update.
			if (!_mod.Client.Send(new GameUpdate(newState, message))) return false;
			_last_game_state = newState;
			return true;
		}
	}
}
