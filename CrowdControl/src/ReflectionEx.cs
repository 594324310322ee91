/*
 * Provides reflection helpers that read or write fields and properties and invoke methods by name
 * on any object, plus lookups for the game's GameManager, current EGameStage and PlayerCharacter.
 * GetCurrentGameStage builds on GetGameManager. GetGameManager caches only the GameManager type,
 * while GetPlayerCharacter caches the first instance it finds and returns it on later calls. The
 * lookups catch exceptions and return null instead of throwing.
 */
using System;
using System.Linq;
using System.Reflection;
using Il2Cpp;
using UnityEngine;

namespace CrowdControl;

internal static class ReflectionEx
{
	/// <summary>
	/// The members are looked up on the runtime type of obj, so with these flags a private member
	/// declared on a base class is not found and the lookup returns null.
	/// </summary>
	private const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	public static void SetField(this object obj, string prop, object val)
	{
		Type type = obj.GetType();
		FieldInfo field = type.GetField(prop, BINDING_FLAGS);
		field.SetValue(obj, val);
	}

	public static T GetField<T>(this object obj, string prop)
	{
		Type type = obj.GetType();
		FieldInfo field = type.GetField(prop, BINDING_FLAGS);
		// The cast unboxes exactly, so a field holding a boxed int read as GetField<long> throws
		// InvalidCastException.
		return (T)field.GetValue(obj);
	}

	public static void SetProperty(this object obj, string prop, object val)
	{
		Type type = obj.GetType();
		PropertyInfo property = type.GetProperty(prop, BINDING_FLAGS);
		property.SetValue(obj, val);
	}

	public static T GetProperty<T>(this object obj, string prop)
	{
		Type type = obj.GetType();
		PropertyInfo property = type.GetProperty(prop, BINDING_FLAGS);
		return (T)property.GetValue(obj);
	}

	public static void CallMethod(this object obj, string methodName, params object[] vals)
	{
		Type type = obj.GetType();
		// GetMethod by name alone throws AmbiguousMatchException when the type has overloads of
		// that name, and vals must match the chosen method's parameters in count and type.
		MethodInfo method = type.GetMethod(methodName, BINDING_FLAGS);
		method.Invoke(obj, vals);
	}

	public static T CallMethod<T>(this object obj, string methodName, params object[] vals)
	{
		Type type = obj.GetType();
		MethodInfo method = type.GetMethod(methodName, BINDING_FLAGS);
		return (T)method.Invoke(obj, vals);
	}

	/// <summary>
	/// Static caches shared across calls: the type is resolved once, and the player instance is
	/// kept after its first successful lookup.
	/// </summary>
	private static Type _cachedGameManagerType;
	private static PlayerCharacter _cachedPlayerCharacter;

	public static GameManager GetGameManager()
	{
		try
		{
			if (_cachedGameManagerType == null)
			{
				_cachedGameManagerType = typeof(GameManager);
				if (_cachedGameManagerType == null)
				{
					_cachedGameManagerType = HarmonyLib.AccessTools.TypeByName("GameManager");
				}
			}

			if (_cachedGameManagerType == null)
				return null;

			// Try properties first
			foreach (var pName in new[] { "tos", "rzy" })
			{
				// Only static public properties are checked here, in the listed order, and the
				// first non-null value is returned.
				var prop = _cachedGameManagerType.GetProperty(pName, BindingFlags.Static | BindingFlags.Public);
				if (prop != null)
				{
					var val = prop.GetValue(null);
					if (val != null)
						return (GameManager)val;
				}
			}
			
			// Property fallback: scan all properties for GameManager type
			var allProps = _cachedGameManagerType.GetProperties(BindingFlags.Static | BindingFlags.Public);
			foreach (var prop in allProps)
			{
				// This accepts properties typed as GameManager or any subclass of it, and returns
				// the first non-null one in reflection order.
				if (prop.PropertyType == _cachedGameManagerType || prop.PropertyType.IsSubclassOf(_cachedGameManagerType))
				{
					var val = prop.GetValue(null);
					if (val != null)
						return (GameManager)val;
				}
			}
			
			return null;
		}
		catch
		{
			// Any exception from reflection or from a property getter becomes null, so callers see
			// the same result for failure and for absence.
			return null;
		}
	}
	
	/// <summary>
	/// Gets the current game stage from GameManager.
	/// Tries the GameStage property first, then the bair property.
	/// </summary>
	public static EGameStage? GetCurrentGameStage()
	{
		try
		{
			var gameManager = GetGameManager();
			if (gameManager == null)
				return null;
			
			// Try the public GameStage property
			var gameStageProperty = gameManager.GetType().GetProperty("GameStage", BindingFlags.Public | BindingFlags.Instance);
			if (gameStageProperty != null)
			{
				var propertyValue = gameStageProperty.GetValue(gameManager);
				if (propertyValue != null)
				{
					// Read its Value property if it has one
					var valueProperty = propertyValue.GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance);
					// A direct EGameStage check runs only when no Value property exists. If Value
					// exists but its result is not an EGameStage, control falls through to the
					// bair lookup.
					if (valueProperty != null)
					{
						var value = valueProperty.GetValue(propertyValue);
						if (value is EGameStage stage)
							return stage;
					}
					// Try direct cast
					else if (propertyValue is EGameStage directStage)
						return directStage;
				}
			}
			
			// Fallback to the bair property
			var bairProperty = gameManager.GetType().GetProperty("bair", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			// Unlike GameStage, bair is searched among non-public members too.
			if (bairProperty != null)
			{
				var bairValue = bairProperty.GetValue(gameManager);
				if (bairValue != null)
				{
					var valueProperty = bairValue.GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance);
					if (valueProperty != null)
					{
						var value = valueProperty.GetValue(bairValue);
						if (value is EGameStage stage)
							return stage;
					}
					else if (bairValue is EGameStage directStage)
						return directStage;
				}
			}
			
			return null;
		}
		catch (Exception ex)
		{
			// Logging has its own try block so a failure while logging cannot escape, and null is
			// still returned.
			try { CrowdControlMod.Instance?.Logger?.Warning($"ReflectionEx.GetCurrentGameStage: Error: {ex.Message}"); } catch { }
			return null;
		}
	}

	public static PlayerCharacter GetPlayerCharacter()
	{
		try
		{
			// A cached player is returned without checking it again, so the lookup below runs only
			// until something is found.
			if (_cachedPlayerCharacter != null)
				return _cachedPlayerCharacter;
			
			Type t = typeof(PlayerCharacter);
			var staticProps = t.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			foreach (var prop in staticProps)
			{
				// Only members typed exactly as PlayerCharacter match. Static properties are
				// scanned before static fields.
				if (prop.PropertyType == t)
				{
					var val = prop.GetValue(null) as PlayerCharacter;
					if (val != null)
					{
						_cachedPlayerCharacter = val;
						return val;
					}
				}
			}
			
			var staticFields = t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			foreach (var field in staticFields)
			{
				if (field.FieldType == t)
				{
					var val = field.GetValue(null) as PlayerCharacter;
					if (val != null)
					{
						_cachedPlayerCharacter = val;
						return val;
					}
				}
			}
			
			// Fallback to FindObjectOfType (may be slower, but caches result)
			var go = UnityEngine.Object.FindObjectOfType<PlayerCharacter>();
			// FindObjectOfType returns null when no such object is active, and then nothing is
			// cached.
			if (go != null)
			{
				_cachedPlayerCharacter = go;
				return go;
			}
			
			return null;
		}
		catch
		{
			return null;
		}
	}
}
