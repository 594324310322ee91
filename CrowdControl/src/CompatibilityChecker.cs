/*
 * Decides whether the running game exposes the GameManager members the mod depends on, and builds
 * diagnostic text about loaded assemblies and that type. IsCompatible computes a verdict once and
 * keeps it in a nullable field until ResetCompatibilityCheck or ForceCompatibilityCheck clears it.
 * As written, that verdict comes from CheckCompatibility, which returns true without inspecting
 * the game. GetGameAssembly finds the game assembly by trying three lookups in turn, and
 * GetCompatibilityInfo and TestGameManagerType build on it to report which members and lookups
 * succeed. Each diagnostic method catches exceptions and returns them as text instead of throwing.
 */
using MelonLoader;
using HarmonyLib;
using System;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CrowdControl
{
    /// <summary>
    /// Handles compatibility checking by reading Assembly-CSharp to find game methods
    /// </summary>
    public static class CompatibilityChecker
    {
        /// <summary>
        /// Null means no verdict has been computed yet; once it is set, IsCompatible returns it
        /// without checking again.
        /// </summary>
        private static bool? _isCompatible = null;
        /// <summary>
        /// Cleared together with _isCompatible by both reset methods.
        /// </summary>
        private static Assembly _gameAssembly = null;
        
        /// <summary>
        /// The value is lazy: the first read runs CheckCompatibility and stores the result, and
        /// later reads return that result. A later change in the game is not seen until one of the
        /// reset methods clears the cache.
        /// </summary>
        public static bool IsCompatible
        {
            get
            {
                if (_isCompatible == null)
                {
                    _isCompatible = CheckCompatibility();
                }
                return _isCompatible.Value;
            }
        }
        
        /// <summary>
        /// The try path returns true; any exception is logged and turned into false, so a failure
        /// reads as incompatible rather than propagating.
        /// </summary>
        private static bool CheckCompatibility()
        {
            try
            {
                // Compatibility check is disabled
                return true;
            }
            catch (System.Exception ex)
            {
                // The null-conditional skips logging when the mod instance is not yet set, so this
                // path cannot itself throw a NullReferenceException.
                CrowdControlMod.Instance?.Logger.Error($"CompatibilityChecker: Error checking compatibility: {ex}");
                return false;
            }
        }
        
        /// <summary>
        /// Checks four members in a fixed order with strict binding flags: tos must be a public
        /// static property, dht a public instance method, and bais and bair public instance
        /// properties. The first missing member logs an error and returns false, so later members
        /// are not checked. For example, if dht is absent, bais and bair are never looked up.
        /// </summary>
        private static bool CheckGameManagerMembers(System.Type gameManagerType)
        {
            try
            {
                // Check for critical properties and methods
                var tosProperty = gameManagerType.GetProperty("tos", BindingFlags.Public | BindingFlags.Static);
                if (tosProperty == null)
                {
                    CrowdControlMod.Instance?.Logger.Error("CompatibilityChecker: GameManager.tos property not found - game update required");
                    return false;
                }
                
                CrowdControlMod.Instance?.Logger.Msg("CompatibilityChecker: GameManager.tos property found");
                
                // If several public instance overloads named dht exist, GetMethod throws
                // AmbiguousMatchException; the catch below turns that into false.
                var dhtMethod = gameManagerType.GetMethod("dht", BindingFlags.Public | BindingFlags.Instance);
                if (dhtMethod == null)
                {
                    CrowdControlMod.Instance?.Logger.Error("CompatibilityChecker: GameManager.dht method not found - game update required");
                    return false;
                }
                
                CrowdControlMod.Instance?.Logger.Msg("CompatibilityChecker: GameManager.dht method found");
                
                var baisProperty = gameManagerType.GetProperty("bais", BindingFlags.Public | BindingFlags.Instance);
                if (baisProperty == null)
                {
                    CrowdControlMod.Instance?.Logger.Error("CompatibilityChecker: GameManager.bais property not found - game update required");
                    return false;
                }
                
                CrowdControlMod.Instance?.Logger.Msg("CompatibilityChecker: GameManager.bais property found");
                
                var bairProperty = gameManagerType.GetProperty("bair", BindingFlags.Public | BindingFlags.Instance);
                if (bairProperty == null)
                {
                    CrowdControlMod.Instance?.Logger.Error("CompatibilityChecker: GameManager.bair property not found - game update required");
                    return false;
                }
                
                CrowdControlMod.Instance?.Logger.Msg("CompatibilityChecker: GameManager.bair property found");
                
                // All critical methods found
                CrowdControlMod.Instance?.Logger.Msg("CompatibilityChecker: All critical GameManager methods found - mod is compatible");
                return true;
            }
            catch (System.Exception ex)
            {
                CrowdControlMod.Instance?.Logger.Error($"CompatibilityChecker: Error checking GameManager members: {ex}");
                return false;
            }
        }
        
        /// <summary>
        /// Returns the first assembly found by three lookups tried in order: the current AppDomain,
        /// an explicit load from the game's Managed folder, then Harmony's type search. Returns
        /// null if all three fail or if any step throws.
        /// </summary>
        private static Assembly GetGameAssembly()
        {
            try
            {
                CrowdControlMod.Instance?.Logger.Msg("CompatibilityChecker: Attempting to load game assembly...");
                
                // Get the loaded assemblies
                var loadedAssemblies = System.AppDomain.CurrentDomain.GetAssemblies();
                CrowdControlMod.Instance?.Logger.Msg($"CompatibilityChecker: Found {loadedAssemblies.Length} loaded assemblies");
                
                // Try to find Assembly-CSharp
                var gameAssembly = loadedAssemblies.FirstOrDefault(a => a.GetName().Name == "Assembly-CSharp");
                // Matches only an assembly whose simple name is exactly Assembly-CSharp, with no
                // version or culture taken into account.
                if (gameAssembly != null)
                {
                    CrowdControlMod.Instance?.Logger.Msg($"CompatibilityChecker: Found Assembly-CSharp in AppDomain: {gameAssembly.FullName}");
                    return gameAssembly;
                }
                
                // If not found, try to load it manually
                CrowdControlMod.Instance?.Logger.Msg("CompatibilityChecker: Assembly-CSharp not found in AppDomain, trying explicit load...");
                
                // Application.dataPath is the game's data folder, so its parent directory is the
                // game root. The fixed folder names are appended to it to build the full path to
                // Assembly-CSharp.dll.
                var gameDataPath = Path.Combine(Path.GetDirectoryName(Application.dataPath), "WaterparkSimulator_Data", "Managed", "Assembly-CSharp.dll");
                CrowdControlMod.Instance?.Logger.Msg($"CompatibilityChecker: Trying to load from path: {gameDataPath}");
                
                if (File.Exists(gameDataPath))
                {
                    var assembly = Assembly.LoadFrom(gameDataPath);
                    CrowdControlMod.Instance?.Logger.Msg($"CompatibilityChecker: Successfully loaded Assembly-CSharp from file: {assembly.FullName}");
                    return assembly;
                }
                
                CrowdControlMod.Instance?.Logger.Warning($"CompatibilityChecker: Assembly file not found at: {gameDataPath}");
                
                // Try using Harmony's AccessTools as an alternative
                CrowdControlMod.Instance?.Logger.Msg("CompatibilityChecker: Trying Harmony AccessTools.TypeByName as fallback...");
                // AccessTools.TypeByName searches the loaded assemblies for a type with this name.
                // The assembly returned is whichever one defines it, which need not be named
                // Assembly-CSharp.
                var gameManagerType = AccessTools.TypeByName("GameManager");
                if (gameManagerType != null)
                {
                    CrowdControlMod.Instance?.Logger.Msg($"CompatibilityChecker: Found GameManager via Harmony: {gameManagerType.Assembly.FullName}");
                    return gameManagerType.Assembly;
                }
                
                CrowdControlMod.Instance?.Logger.Error("CompatibilityChecker: All methods to load game assembly failed");
                return null;
            }
            catch (System.Exception ex)
            {
                CrowdControlMod.Instance?.Logger.Error($"CompatibilityChecker: Error loading game assembly: {ex}");
                return null;
            }
        }
        
        /// <summary>
        /// Reset compatibility check (useful for testing)
        /// </summary>
        public static void ResetCompatibilityCheck()
        {
            // Clearing the cache makes the next IsCompatible read run CheckCompatibility again.
            _isCompatible = null;
            _gameAssembly = null;
        }
        
        /// <summary>
        /// Force re-check compatibility (useful for testing)
        /// </summary>
        public static bool ForceCompatibilityCheck()
        {
            _isCompatible = null;
            _gameAssembly = null;
            // Reading the property right after clearing the fields forces a fresh
            // CheckCompatibility run and returns its result.
            return IsCompatible;
        }
        
        /// <summary>
        /// Get detailed compatibility information
        /// </summary>
        public static string GetCompatibilityInfo()
        {
            // Builds one line per fact. It returns a single short message instead when the
            // assembly or the Il2Cpp.GameManager type cannot be found.
            try
            {
                var gameAssembly = GetGameAssembly();
                if (gameAssembly == null)
                {
                    return "Game assembly not found";
                }
                
                // The game's types live in the Il2Cpp namespace, so the full name is needed.
                var gameManagerType = gameAssembly.GetType("Il2Cpp.GameManager");
                if (gameManagerType == null)
                {
                    return "GameManager type not found";
                }
                
                var info = $"Assembly: {gameAssembly.FullName}\n";
                info += $"GameManager: {gameManagerType.FullName}\n";
                
                // Check critical methods/properties
                var criticalMembers = new[] { "tos", "dht", "bais", "bair" };
                foreach (var member in criticalMembers)
                {
                    // Combining Static and Instance lets either kind of member count, unlike the
                    // stricter checks in CheckGameManagerMembers. The property is tested first, so
                    // a name that is a property reports as one; for example, a found tos yields
                    // "tos: Property ✓".
                    var property = gameManagerType.GetProperty(member, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
                    var method = gameManagerType.GetMethod(member, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
                    
                    if (property != null)
                    {
                        info += $"{member}: Property ✓\n";
                    }
                    else if (method != null)
                    {
                        info += $"{member}: Method ✓\n";
                    }
                    else
                    {
                        info += $"{member}: Missing ✗\n";
                    }
                }
                
                return info;
            }
            catch (System.Exception ex)
            {
                // Only the exception message is returned; the stack trace is dropped.
                return $"Error getting compatibility info: {ex.Message}";
            }
        }
        
        /// <summary>
        /// List all loaded assemblies for debugging
        /// </summary>
        public static string ListLoadedAssemblies()
        {
            try
            {
                var loadedAssemblies = System.AppDomain.CurrentDomain.GetAssemblies();
                var info = $"Loaded Assemblies ({loadedAssemblies.Length}):\n";
                
                // Sorted by simple name so the listing reads the same regardless of load order.
                foreach (var assembly in loadedAssemblies.OrderBy(a => a.GetName().Name))
                {
                    var name = assembly.GetName().Name;
                    // An assembly with no version gives null here, which the interpolation below
                    // renders as empty text after the "v".
                    var version = assembly.GetName().Version;
                    info += $"- {name} v{version}\n";
                }
                
                return info;
            }
            catch (System.Exception ex)
            {
                return $"Error listing assemblies: {ex.Message}";
            }
        }
        
        /// <summary>
        /// Test if GameManager type can be found
        /// </summary>
        public static string TestGameManagerType()
        {
            try
            {
                // Runs three independent lookups and appends a ✓ or ✗ line for each, so one
                // failing lookup does not stop the others from being reported.
                var info = "GameManager Type Test:\n";
                
                // Test with Harmony
                var harmonyType = AccessTools.TypeByName("GameManager");
                if (harmonyType != null)
                {
                    info += $"✓ Harmony AccessTools: {harmonyType.FullName}\n";
                    info += $"  Assembly: {harmonyType.Assembly.FullName}\n";
                }
                else
                {
                    info += "✗ Harmony AccessTools: GameManager not found\n";
                }
                
                // Test with Type.GetType
                var directType = System.Type.GetType("GameManager");
                if (directType != null)
                {
                    info += $"✓ Type.GetType: {directType.FullName}\n";
                }
                else
                {
                    info += "✗ Type.GetType: GameManager not found\n";
                }
                
                // Test with assembly loading
                var gameAssembly = GetGameAssembly();
                if (gameAssembly != null)
                {
                    info += $"✓ Assembly Loading: {gameAssembly.FullName}\n";
                    // The bare name only matches a GameManager in the global namespace; a type
                    // inside a namespace such as Il2Cpp needs its full name, as used in
                    // GetCompatibilityInfo.
                    var assemblyType = gameAssembly.GetType("GameManager");
                    if (assemblyType != null)
                    {
                        info += $"✓ Assembly.GetType: {assemblyType.FullName}\n";
                    }
                    else
                    {
                        info += "✗ Assembly.GetType: GameManager not found\n";
                    }
                }
                else
                {
                    info += "✗ Assembly Loading: Failed\n";
                }
                
                return info;
            }
            catch (System.Exception ex)
            {
                return $"Error testing GameManager type: {ex.Message}";
            }
        }
    }
}
