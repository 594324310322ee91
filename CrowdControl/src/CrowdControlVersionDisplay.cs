using MelonLoader;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Il2CppTMPro;

namespace CrowdControl
{
    /// <summary>
    /// Updates the Credits_Codes TextMeshPro component to show Crowd Control version
    /// </summary>
    public class CrowdControlVersionDisplay : MonoBehaviour
    {
        private TextMeshProUGUI textUI;
        /// <summary>
        /// Uses an already assigned text component, otherwise the one on this GameObject. Without
        /// one, no text is set and the delayed check is never scheduled.
        /// </summary>
        private void Start()
        {
            if (textUI == null)
			{
				textUI = GetComponent<TextMeshProUGUI>();
				
			}

			// Invoke finds the method by its name string, so renaming CheckCompatibility silently
			// stops the delayed check.
			if (textUI != null)
			{
				textUI.text = "Crowd Control v1.7.0";
				CrowdControlMod.Instance.Logger.Msg($"Crowd Control Version Display: {textUI.text}");
				
				// Schedule a delayed compatibility check to ensure game methods are loaded
				Invoke("CheckCompatibility", 3f); // Check after 3 seconds
			}
			else
			{
				CrowdControlMod.Instance.Logger.Warning($"CrowdControlVersionDisplay: TextMeshProUGUI component not found");
			}
        }
        
		/// <summary>
		/// On failure the version text is replaced and turned red. A log line is written in both
		/// outcomes.
		/// </summary>
		private void CheckCompatibility()
		{
			if (!CompatibilityChecker.IsCompatible)
			{
				// Game is incompatible - show error message
				if (textUI != null)
				{
					textUI.text = "Crowd Control Requires Update, Contact Support";
					textUI.color = Color.red;
				}
				
				CrowdControlMod.Instance.Logger.Warning($"Crowd Control Version Display: Mod requires update - compatibility check failed");
			}
			else
			{
				CrowdControlMod.Instance.Logger.Msg($"Crowd Control Version Display: Compatibility check passed");
			}
		}
    }
}
