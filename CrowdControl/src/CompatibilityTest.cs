using MelonLoader;
using System;
using UnityEngine;

namespace CrowdControl
{
    /// <summary>
    /// Simple test to demonstrate the assembly-based compatibility checking
    /// </summary>
    public class CompatibilityTest : MonoBehaviour
    {
        /// <summary>
        /// ForceCompatibilityCheck clears the cache first, so this always reruns the check instead
        /// of reporting an earlier result.
        /// </summary>
        public void TestCompatibilityCheck()
        {
            // Test the compatibility checker
            if (CompatibilityChecker.ForceCompatibilityCheck())
            {
                UnityEngine.Debug.Log("✅ Compatibility Check: PASSED - All critical GameManager methods found");
            }
            else
            {
                UnityEngine.Debug.Log("❌ Compatibility Check: FAILED - GameManager methods missing, mod requires update");
            }
            
            // Get detailed info
            var info = CompatibilityChecker.GetCompatibilityInfo();
            UnityEngine.Debug.Log($"Compatibility Info:\n{info}");
        }
        
        /// <summary>
        /// Writes log text only; no game type or checker state is touched.
        /// </summary>
        public void SimulateOldGameManager()
        {
            // Simulate what happens when GameManager has old method names
            UnityEngine.Debug.Log("🔧 Simulating old GameManager method names (sqy, dfe, bbte, zbm)...");
            UnityEngine.Debug.Log("This would cause compatibility check to fail and show 'Crowd Control Requires Update, Contact Support'");
        }
        
        /// <summary>
        /// Runs each diagnostic in turn. The final IsCompatible read reuses a cached result if a
        /// check already ran, unlike QuickGameManagerTest, which forces a new one.
        /// </summary>
        public void TestAssemblyBasedCompatibility()
        {
            // Test the new assembly-based compatibility check
            UnityEngine.Debug.Log("🔍 Testing Assembly-Based Compatibility Check...");
            UnityEngine.Debug.Log("This approach works even when GameManager instance is not available (e.g., on title screen)");
            
            // List all loaded assemblies
            var assemblies = CompatibilityChecker.ListLoadedAssemblies();
            UnityEngine.Debug.Log($"Loaded Assemblies:\n{assemblies}");
            
            // Test GameManager type
            var typeTest = CompatibilityChecker.TestGameManagerType();
            UnityEngine.Debug.Log($"GameManager Type Test:\n{typeTest}");
            
            // Get detailed compatibility info
            var info = CompatibilityChecker.GetCompatibilityInfo();
            UnityEngine.Debug.Log($"Assembly Compatibility Info:\n{info}");
            
            // Test the compatibility check
            var isCompatible = CompatibilityChecker.IsCompatible;
            UnityEngine.Debug.Log($"Final Result: {(isCompatible ? "✅ COMPATIBLE" : "❌ INCOMPATIBLE")}");
        }
        
        /// <summary>
        /// Forces a fresh check, so the result reflects the game's current assemblies rather than
        /// the cached value.
        /// </summary>
        public void QuickGameManagerTest()
        {
            // Quick test to verify all GameManager methods are working
            UnityEngine.Debug.Log("🚀 Quick GameManager Test - Testing all methods immediately...");
            
            var typeTest = CompatibilityChecker.TestGameManagerType();
            UnityEngine.Debug.Log($"GameManager Type Test:\n{typeTest}");
            
            var isCompatible = CompatibilityChecker.ForceCompatibilityCheck();
            UnityEngine.Debug.Log($"Immediate Compatibility Result: {(isCompatible ? "✅ COMPATIBLE" : "❌ INCOMPATIBLE")}");
        }
        
        /// <summary>
        /// Writes log text only; nothing is checked or changed.
        /// </summary>
        public void SimulateNewGameManager()
        {
            // Simulate what happens when GameManager has new method names
            UnityEngine.Debug.Log("✅ Simulating new GameManager method names (tos, dht, bais, bair)...");
            UnityEngine.Debug.Log("This would cause compatibility check to pass and show 'Crowd Control v1.1.3.0'");
        }
    }
}
