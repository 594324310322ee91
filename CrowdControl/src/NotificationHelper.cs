/*
 * Turns Crowd Control effect requests into on-screen game notifications and console log lines. The
 * Show* helpers get the viewer name from an EffectRequest with GetViewerName, build a short
 * message, pick a notification type, and pass the result to ShowQuickEffectNotification. That
 * method looks for an object that can show notifications in up to four places, in a fixed order.
 * It hands each candidate to TryShowNotification, which uses reflection to probe the object's
 * methods by name and parameter shape and invokes the first one that accepts the call. A static
 * flag shared by all calls limits the diagnostic dump of available UI methods to one time per
 * process.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ConnectorLib.JSON;
using Il2Cpp;
using MelonLoader;

namespace CrowdControl
{
    /// <summary>
    /// Holds no state apart from _loggedUIMethods, so any member can be called without setup. The
    /// notification lookups find nothing until the game objects they search for exist.
    /// </summary>
    public static class NotificationHelper
    {
        // Flag to track if we've already logged available methods
        private static bool _loggedUIMethods = false;
        
        // Parse viewer name from EffectRequest JSON
        public static string GetViewerName(EffectRequest request, string defaultName = "Crowd Control")
        {
            // Serializes the whole request to JSON and parses it back, so the viewers array can be
            // read as a JToken. Any serialization or parse error is logged and falls back to
            // defaultName.
            try
            {
                string requestJson = JsonConvert.SerializeObject(request);
                // The as-cast gives null when the key is missing or is not an array, so a request
                // with no viewers goes straight to the default.
                JArray? viewers = JObject.Parse(requestJson)["viewers"] as JArray;
                if (viewers != null && viewers.Count > 0 && viewers[0] is JObject viewer)
                {
                    // Only the first viewer counts. A missing name key gives null here, so the
                    // default is returned.
                    return viewer["name"]?.ToString() ?? defaultName;
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Warning($"Failed to parse viewer name from JSON: {ex.Message}");
            }

            return defaultName;
        }

        // Parse target name from EffectRequest JSON
        public static string GetTargetName(EffectRequest request, string defaultName = "Streamer")
        {
            // Does the same JSON round trip as GetViewerName, but reads the targets array instead
            // of viewers.
            try
            {
                string requestJson = JsonConvert.SerializeObject(request);
                JArray? targets = JObject.Parse(requestJson)["targets"] as JArray;
                if (targets != null && targets.Count > 0 && targets[0] is JObject target)
                {
                    // Only the first target's name is used. A missing key falls back to
                    // defaultName.
                    return target["name"]?.ToString() ?? defaultName;
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Warning($"Failed to parse target name from JSON: {ex.Message}");
            }

            return defaultName;
        }

        // Parse target service from EffectRequest JSON
        public static string GetTargetService(EffectRequest request, string defaultService = "twitch")
        {
            // Does the same round trip and reads the same first target as GetTargetName, but takes
            // its service field.
            try
            {
                string requestJson = JsonConvert.SerializeObject(request);
                JArray? targets = JObject.Parse(requestJson)["targets"] as JArray;
                if (targets != null && targets.Count > 0 && targets[0] is JObject target)
                {
                    // A first target with no service key returns defaultService, which is "twitch"
                    // unless the caller gives another value.
                    return target["service"]?.ToString() ?? defaultService;
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Warning($"Failed to parse target service from JSON: {ex.Message}");
            }

            return defaultService;
        }

        // Helper method to capitalize first letter
        private static string CapitalizeFirst(string text)
        {
            // Null and empty input are returned unchanged, so text[0] is never read past the end.
            if (string.IsNullOrEmpty(text))
                return text;
            // Only the first character changes and the rest keeps its case. For example, "visitor"
            // becomes "Visitor" and "hOT dog" becomes "HOT dog".
            return char.ToUpper(text[0]) + text.Substring(1);
        }

        // Convert technical effect name to human-readable name
        public static string GetHumanReadableName(string technicalName)
        {
            // Null or empty input gives the literal "Unknown" instead of an empty string.
            if (string.IsNullOrEmpty(technicalName))
                return "Unknown";
            
            // Extract the base name
            string baseName = technicalName;
            
            // Remove leading numbers and underscore (e.g., "001_The" -> "The", "82_Cleanup" -> "Cleanup")
            int underscoreIndex = baseName.IndexOf('_');
            // Only the text up to and including the first underscore is dropped, so "A_B_C"
            // becomes "B_C". A name with no underscore is kept whole.
            if (underscoreIndex >= 0)
            {
                baseName = baseName.Substring(underscoreIndex + 1);
            }
            
            // Remove everything from the first parenthesis on (e.g., "ReviewBomb(3)3s" -> "ReviewBomb")
            int parenIndex = baseName.IndexOf('(');
            // Everything from the first '(' onward is cut, including any text after the closing
            // parenthesis.
            if (parenIndex >= 0)
            {
                baseName = baseName.Substring(0, parenIndex);
            }
            
            // Trim any remaining whitespace
            baseName = baseName.Trim();
            
            // Remove any trailing numbers that weren't in parentheses (e.g., "Effect5" -> "Effect")
            while (baseName.Length > 0 && (char.IsDigit(baseName[baseName.Length - 1]) || char.IsWhiteSpace(baseName[baseName.Length - 1])))
            {
                // Removes digits and spaces one at a time from the end and trims again each pass.
                // For example, "Effect 12" becomes "Effect 1", then "Effect", and the loop stops.
                // Digits inside the name are kept, and an all-digit name such as "42" ends up
                // empty.
                baseName = baseName.Substring(0, baseName.Length - 1).Trim();
            }
            
            // Convert PascalCase to human-readable: "SpawnVisitor" -> "Spawn Visitor"
            string humanReadable = "";
            // Inserts a space before every uppercase letter except the first, so runs of capitals
            // split letter by letter: "XPBoost" becomes "X P Boost". An empty baseName skips the
            // loop, and the method returns "".
            for (int i = 0; i < baseName.Length; i++)
            {
                if (i > 0 && char.IsUpper(baseName[i]))
                {
                    humanReadable += " ";
                }
                humanReadable += baseName[i];
            }
            
            // Full trace: "001_SpawnVisitor(3)5s" becomes "SpawnVisitor(3)5s", then
            // "SpawnVisitor", then "Spawn Visitor", and capitalizing leaves it unchanged.
            return CapitalizeFirst(humanReadable.Trim());
        }

        // Show an effect notification (for triggered effects)
        public static void ShowEffectNotification(string message, ENotificationType notificationType = ENotificationType.Positive, float delay = 0f)
        {
            // Forwards its three arguments unchanged to ShowQuickEffectNotification, where the
            // third one is the duration given to the game's notification call.
            ShowQuickEffectNotification(message, notificationType, delay);
        }

        // Show a quick Crowd Control notification (short duration)
        public static void ShowQuickEffectNotification(string message, ENotificationType notificationType = ENotificationType.Positive, float duration = 2f)
        {
            // The whole lookup sits in one try, so any failure is logged as an error and is not
            // thrown back to the caller.
            try
            {
                // The first strategy that succeeds sets this flag. Each later strategy runs only
                // while it is still false, so the order of the blocks below is the priority order.
                bool notificationShown = false;
                
                // Method 1: Use Il2Cpp UISystem.TryNotification (the actual game notification system)
                var player = ReflectionEx.GetPlayerCharacter();
                // The null-conditional covers both a missing player and a player whose UISystem is
                // null.
                if (player?.UISystem != null)
                {
                    notificationShown = TryShowNotification(player.UISystem, message, notificationType, duration);
                }
                
                // Method 2: Try finding UISystem in the scene
                if (!notificationShown)
                {
                    // Searches the scene for a UISystem. This runs when the player path found none
                    // or its call did not succeed.
                    var uiSystem = UnityEngine.Object.FindObjectOfType<Il2Cpp.UISystem>();
                    if (uiSystem != null)
                    {
                        notificationShown = TryShowNotification(uiSystem, message, notificationType, duration);
                    }
                }
                
                // Method 3: Try finding UISystem through GameManager
                if (!notificationShown)
                {
                    var gameManager = ReflectionEx.GetGameManager();
                    if (gameManager != null)
                    {
                        // Try to get UISystem from GameManager
                        var uiSystemProp = gameManager.GetType().GetProperty("UISystem", BindingFlags.Public | BindingFlags.Instance);
                        if (uiSystemProp != null)
                        {
                            // The as-cast turns a value of any other type into null, which skips
                            // the call.
                            var uiSystem = uiSystemProp.GetValue(gameManager) as Il2Cpp.UISystem;
                            if (uiSystem != null)
                            {
                                notificationShown = TryShowNotification(uiSystem, message, notificationType, duration);
                            }
                        }
                    }
                }
                
                // Method 4: Try finding NotificationManager in Il2Cpp
                if (!notificationShown)
                {
                    // Tries the assembly-qualified name with and without the Il2Cpp namespace.
                    // Type.GetType returns null instead of throwing when neither name resolves.
                    var notificationManagerType = Type.GetType("Il2Cpp.NotificationManager, Assembly-CSharp") ??
                                                  Type.GetType("NotificationManager, Assembly-CSharp");
                    if (notificationManagerType != null)
                    {
                        var instanceProp = notificationManagerType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
                        if (instanceProp != null)
                        {
                            // Instance is read as a static property, so no target object is
                            // passed.
                            var instance = instanceProp.GetValue(null);
                            if (instance != null)
                            {
                                // The manager is passed as a plain object, so TryShowNotification
                                // probes it with the same method-name list it uses for a UISystem.
                                notificationShown = TryShowNotification(instance, message, notificationType, duration);
                            }
                        }
                    }
                }
                
                // Fallback: Log if no notification method was found
                if (!notificationShown)
                {
                    // Only log this once per session to reduce spam
                    if (!_loggedUIMethods)
                    {
                        // Log available methods for debugging (only once)
                        var playerForMethods = ReflectionEx.GetPlayerCharacter();
                        // Fetches the player again, since the earlier lookup may have returned
                        // null at that point.
                        if (playerForMethods?.UISystem != null)
                        {
                            // Lists public and non-public instance methods as Name(ParamType,
                            // ...), so a working method name can be picked from the log.
                            var uiMethods = playerForMethods.UISystem.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            var methodList = string.Join(", ", uiMethods.Select(m => $"{m.Name}({string.Join(", ", m.GetParameters().Select(p => p.ParameterType.Name))})"));
                            CrowdControlMod.Instance.Logger.Warning($"NotificationHelper: No notification method found. Available UISystem methods: {methodList}");
                        }
                        else
                        {
                            // Reports which of the two was missing, because no method list can be
                            // built without a UISystem.
                            CrowdControlMod.Instance.Logger.Warning($"NotificationHelper: PlayerCharacter or UISystem is null. PlayerCharacter: {playerForMethods != null}, UISystem: {playerForMethods?.UISystem != null}");
                        }
                        // Set after the first failed attempt whichever branch logged, so later
                        // failures add only the ordinary Msg line below.
                        _loggedUIMethods = true;
                    }
                }
                
                // Log effect name to MelonLoader console (this always appears in game console)
                CrowdControlMod.Instance.Logger.Msg($"Crowd Control quick notification: {message}");
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not its stack trace.
                CrowdControlMod.Instance.Logger.Error($"Error showing Crowd Control quick notification: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Returns true as soon as one invocation returns without throwing. It does not check what
        /// the game did with the call. It returns false for a null object or when no overload under
        /// any listed name can be called.
        /// </summary>
        private static bool TryShowNotification(object uiSystem, string message, ENotificationType notificationType, float duration)
        {
            if (uiSystem == null) return false;
            
            // Try common notification method names
            string[] methodNames = { "ees", "eet", "eyo", "ShowNotification", "DisplayNotification", "AddNotification", "Notify", "Show", "Display" };
            
            // Names are tried in array order, and for each name every public and non-public
            // overload is tried. An earlier name therefore wins over a later one even when both
            // exist.
            foreach (var methodName in methodNames)
            {
                var methods = uiSystem.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                                     .Where(m => m.Name == methodName);
                
                foreach (var method in methods)
                {
                    // Which branch below runs depends only on the parameter count. Overloads with
                    // zero or more than three parameters are passed over.
                    var parameters = method.GetParameters();
                    
                    // Failures are caught per overload, so a bad invoke moves on to the next
                    // overload or name instead of ending the search.
                    try
                    {
                        // Try different parameter patterns
                        // Pattern 1: (LocalizedString/string, ENotificationType, float) or (LocalizedString/string, float, ENotificationType)
                        if (parameters.Length == 3)
                        {
                            // A three-parameter overload whose first parameter is not string-like
                            // reaches no return, and the loop moves on.
                            var paramTypes = parameters.Select(p => p.ParameterType).ToArray();
                            
                            // Check if first param is string-like
                            if (paramTypes[0] == typeof(string) || paramTypes[0].Name == "LocalizedString" || paramTypes[0].Name == "String")
                            {
                                // Starts as the raw string. If LocalizedString has no public
                                // (string) constructor, the raw string is passed anyway, and any
                                // type mismatch surfaces as an exception caught below.
                                object param1 = message;
                                // A LocalizedString is built by calling that type's constructor
                                // that takes a single string.
                                if (paramTypes[0].Name == "LocalizedString")
                                {
                                    // Create LocalizedString from string
                                    var constructor = paramTypes[0].GetConstructor(new Type[] { typeof(string) });
                                    if (constructor != null)
                                    {
                                        param1 = constructor.Invoke(new object[] { message });
                                    }
                                }
                                
                                // Try different orders for the second and third parameters
                                if ((paramTypes[1].Name == "ENotificationType" && (paramTypes[2].Name == "Single" || paramTypes[2] == typeof(float))) ||
                                    (methodName == "eyo" && paramTypes[1].Name == "ENotificationType" && (paramTypes[2].Name == "Single" || paramTypes[2] == typeof(float))))
                                {
                                    // Order: (message, notificationType, float)
                                    method.Invoke(uiSystem, new object[] { param1, notificationType, duration });
                                    // The (message, type, float) shape is the first ordering
                                    // matched, so it wins when both layouts could apply.
                                    CrowdControlMod.Instance.Logger.Msg($"NotificationHelper: Successfully called {methodName} with 3 parameters (ees order)");
                                    return true;
                                }
                                else if ((paramTypes[1].Name == "Single" || paramTypes[1] == typeof(float)) &&
                                         (paramTypes[2].Name == "ENotificationType"))
                                {
                                    // Order: (message, float, notificationType)
                                    method.Invoke(uiSystem, new object[] { param1, duration, notificationType });
                                    // Used when the float comes before the notification type, so
                                    // the arguments are swapped to match.
                                    CrowdControlMod.Instance.Logger.Msg($"NotificationHelper: Successfully called {methodName} with 3 parameters (eet order)");
                                    return true;
                                }
                                else
                                {
                                    // If order doesn't match exactly, try the most common order anyway
                                    method.Invoke(uiSystem, new object[] { param1, notificationType, duration });
                                    // Any other second and third parameter types still get the
                                    // (message, type, duration) order. If they cannot take those
                                    // values, Invoke throws and the catch moves on.
                                    CrowdControlMod.Instance.Logger.Msg($"NotificationHelper: Successfully called {methodName} with 3 parameters (default order)");
                                    return true;
                                }
                            }
                        }
                        // Pattern 2: (LocalizedString/string, ENotificationType) - 2 parameters
                        else if (parameters.Length == 2)
                        {
                            // Two-parameter overloads are used only when the first parameter is a
                            // string or LocalizedString and the second is named ENotificationType.
                            // The duration is not passed.
                            var paramTypes = parameters.Select(p => p.ParameterType).ToArray();
                            if ((paramTypes[0] == typeof(string) || paramTypes[0].Name == "LocalizedString") &&
                                paramTypes[1].Name == "ENotificationType")
                            {
                                object param1 = message;
                                if (paramTypes[0].Name == "LocalizedString")
                                {
                                    // Create LocalizedString from string
                                    var constructor = paramTypes[0].GetConstructor(new Type[] { typeof(string) });
                                    if (constructor != null)
                                    {
                                        param1 = constructor.Invoke(new object[] { message });
                                    }
                                }
                                // Only the message and type reach the game here, so the display
                                // time is whatever that method uses by default.
                                method.Invoke(uiSystem, new object[] { param1, notificationType });
                                CrowdControlMod.Instance.Logger.Msg($"NotificationHelper: Successfully called {methodName} with 2 parameters");
                                return true;
                            }
                        }
                        // Pattern 3: (LocalizedString/string) - 1 parameter
                        else if (parameters.Length == 1)
                        {
                            // The one-parameter form passes only the message. Both the
                            // notification type and the duration are dropped.
                            var paramType = parameters[0].ParameterType;
                            if (paramType == typeof(string) || paramType.Name == "LocalizedString")
                            {
                                object param1 = message;
                                if (paramType.Name == "LocalizedString")
                                {
                                    // Create LocalizedString from string
                                    var constructor = paramType.GetConstructor(new Type[] { typeof(string) });
                                    if (constructor != null)
                                    {
                                        param1 = constructor.Invoke(new object[] { message });
                                    }
                                }
                                // Accepted as success the moment this returns, even though the
                                // type and duration were not used.
                                method.Invoke(uiSystem, new object[] { param1 });
                                CrowdControlMod.Instance.Logger.Msg($"NotificationHelper: Successfully called {methodName} with 1 parameter");
                                return true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reflection wraps exceptions thrown inside the target method in
                        // TargetInvocationException. The logged text may therefore be the
                        // wrapper's generic message instead of the game's own error.
                        CrowdControlMod.Instance.Logger.Msg($"NotificationHelper: Method {methodName} with {parameters.Length} parameters failed: {ex.Message}");
                    }
                }
            }
            
            // Reached only after every name and overload has failed or been skipped.
            return false;
        }
        
        /// <summary>
        /// Being an iterator, this does nothing until it is started as a coroutine. It waits the
        /// given number of seconds, then removes the first on-screen notification whose text
        /// matches targetMessage exactly.
        /// </summary>
        private static IEnumerator DestroyNotificationAfterDelay(float delay, string targetMessage)
        {
            yield return new WaitForSeconds(delay);
            
            // Searches the loaded NotificationUI objects after the wait, so a notification that
            // has already closed is not found.
            var allNotifications = UnityEngine.Object.FindObjectsOfType<Il2Cpp.NotificationUI>();
            foreach (var notification in allNotifications)
            {
                if (notification != null)
                {
                    // Reads a non-public field named Text through reflection, then that object's
                    // public text property. If the field is missing the notification is skipped,
                    // and a missing property makes it compare as an empty string.
                    var textField = notification.GetType().GetField("Text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (textField != null)
                    {
                        var text = textField.GetValue(notification);
                        var textProperty = text?.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
                        var notificationText = textProperty?.GetValue(text)?.ToString() ?? "";
                        
                        // The match is exact and case-sensitive on the full text, so the caller
                        // must pass the whole composed message, viewer name included.
                        if (notificationText == targetMessage && notification != null)
                        {
                            // Destroy the notification GameObject
                            var gameObject = notification.GetType().GetProperty("gameObject", BindingFlags.Public | BindingFlags.Instance)?.GetValue(notification) as GameObject;
                            if (gameObject != null)
                            {
                                UnityEngine.Object.Destroy(gameObject);
                            }
                            // Stops after the first match, so duplicate notifications with the
                            // same text beyond the first are left alone.
                            break;
                        }
                    }
                }
            }
        }
        

        // Helper methods for specific effect types
        public static void ShowEffectSuccess(EffectRequest request, string effectName)
        {
            // Each helper below follows the same pattern: read the viewer name, which defaults to
            // "Crowd Control", build one sentence, and choose a notification type.
            string viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{effectName} triggered by {viewerName}!", ENotificationType.Positive);
        }

        public static void ShowVisitorSpawned(EffectRequest request, string visitorType)
        {
            string viewerName = GetViewerName(request);
            // Only visitorType is capitalized. The viewer name is inserted exactly as it was read.
            ShowQuickEffectNotification($"{CapitalizeFirst(visitorType)} spawned by {viewerName}!", ENotificationType.Positive);
        }

        public static void ShowParkRatingEffect(EffectRequest request, string effectName)
        {
            string viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{effectName} applied by {viewerName}!", ENotificationType.Positive);
        }

        public static void ShowTrashSpawned(EffectRequest request, string trashType)
        {
            string viewerName = GetViewerName(request);
            // Trash uses Neutral, where spawning visitors and hiring staff use Positive.
            ShowQuickEffectNotification($"{CapitalizeFirst(trashType)} spawned by {viewerName}!", ENotificationType.Neutral);
        }

        public static void ShowStaffHired(EffectRequest request, string staffType)
        {
            string viewerName = GetViewerName(request);
            ShowQuickEffectNotification($"{CapitalizeFirst(staffType)} hired by {viewerName}!", ENotificationType.Positive);
        }

        public static void ShowEmployeeCapChanged(EffectRequest request, string action, int newCap)
        {
            string viewerName = GetViewerName(request);
            string message = $"Employee cap {action} to {newCap} by {viewerName}!";
            // Case-sensitive check: only the exact string "increased" gives Positive, and any
            // other action is Neutral.
            ENotificationType type = action == "increased" ? ENotificationType.Positive : ENotificationType.Neutral;
            ShowQuickEffectNotification(message, type);
        }

        public static void ShowItemDropped(EffectRequest request, string itemName, int count)
        {
            string viewerName = GetViewerName(request);
            // The sentence does not include the count, so single and multiple drops read the same.
            string message = $"{CapitalizeFirst(itemName)} dropped by {viewerName}!";
            ShowQuickEffectNotification(message, ENotificationType.Neutral);
        }

        public static void ShowAllItemsDropped(EffectRequest request, int itemCount)
        {
            string viewerName = GetViewerName(request);
            // For example, itemCount 7 gives "7 items dropped by <viewer>!".
            string message = $"{itemCount} items dropped by {viewerName}!";
            ShowQuickEffectNotification(message, ENotificationType.Neutral);
        }

        public static void ShowCustomerRagdolled(EffectRequest request, string customerType, int count)
        {
            string viewerName = GetViewerName(request);
            string message = $"{CapitalizeFirst(customerType)} ragdolled by {viewerName}!";
            ShowQuickEffectNotification(message, ENotificationType.Neutral);
        }

        public static void ShowAllCustomersRagdolled(EffectRequest request, int customerCount)
        {
            string viewerName = GetViewerName(request);
            string message = $"{customerCount} customers ragdolled by {viewerName}!";
            ShowQuickEffectNotification(message, ENotificationType.Neutral);
        }

        public static void ShowCustomerLaunched(EffectRequest request, string customerType, int count)
        {
            string viewerName = GetViewerName(request);
            string message = $"{CapitalizeFirst(customerType)} launched by {viewerName}!";
            ShowQuickEffectNotification(message, ENotificationType.Neutral);
        }

        public static void ShowAllCustomersLaunched(EffectRequest request, int customerCount)
        {
            string viewerName = GetViewerName(request);
            string message = $"{customerCount} customers launched by {viewerName}!";
            ShowQuickEffectNotification(message, ENotificationType.Neutral);
        }

        public static void ShowPlayerEffect(EffectRequest request, string effectName)
        {
            string viewerName = GetViewerName(request);
            string message = $"{CapitalizeFirst(effectName)} applied to player by {viewerName}!";
            ShowQuickEffectNotification(message, ENotificationType.Neutral);
        }

        public static void ShowParkRatingChanged(EffectRequest request, string msg, string type)
        {
            string viewerName = GetViewerName(request);
            string message = $"{msg} by {viewerName}!";
            // Only the exact lowercase "positive" gives a Positive type. Any other value,
            // including "Positive", is Neutral.
            ENotificationType notifType = type == "positive" ? ENotificationType.Positive : ENotificationType.Neutral;
            ShowQuickEffectNotification(message, notifType);
        }

        public static void ShowMoneyChanged(EffectRequest request, string action, float amount)
        {
            string viewerName = GetViewerName(request);
            // The leading $ of the interpolated string is the interpolation marker and the next $
            // is literal text. F0 rounds to a whole number, so 1499.6 with action "given" shows
            // "$1500 given by <viewer>!" as Positive.
            string message = $"${amount:F0} {action} by {viewerName}!";
            ENotificationType type = action == "given" ? ENotificationType.Positive : ENotificationType.Neutral;
            ShowQuickEffectNotification(message, type);
        }

        public static void ShowXPChanged(EffectRequest request, string action, float amount)
        {
            string viewerName = GetViewerName(request);
            string message = $"{amount:F0}XP {action} by {viewerName}!";
            // 12.4 with action "added" reads "12XP added by <viewer>!" and is Positive. Any other
            // action is Neutral.
            ENotificationType type = action == "added" ? ENotificationType.Positive : ENotificationType.Neutral;
            ShowQuickEffectNotification(message, type);
        }

        public static void ShowItemsCleaned(EffectRequest request, string itemType, int count)
        {
            string viewerName = GetViewerName(request);
            string message = $"{itemType} cleaned by {viewerName}!";
            // The word "everything" replaces the whole sentence instead of being inserted into the
            // template.
            if (itemType == "everything")
            {
                message = $"All messes cleaned by {viewerName}!";
            }
            ShowQuickEffectNotification(message, ENotificationType.Positive);
        }

        public static void ShowCustomerMoodChanged(EffectRequest request, string mood, int count)
        {
            string viewerName = GetViewerName(request);
            string message = $"{count} customers made {CapitalizeFirst(mood)} by {viewerName}!";
            // Positive only for the exact moods "happy" or "clean". The count is shown as given.
            ENotificationType type = mood == "happy" || mood == "clean" ? ENotificationType.Positive : ENotificationType.Neutral;
            ShowQuickEffectNotification(message, type);
        }

        public static void ShowParkStatusChanged(EffectRequest request, string action)
        {
            string viewerName = GetViewerName(request);
            string message = $"Park {CapitalizeFirst(action)} by {viewerName}!";
            // Only "opened" is Positive. For example, "closed" shows "Park Closed by <viewer>!" as
            // Neutral.
            ENotificationType type = action == "opened" ? ENotificationType.Positive : ENotificationType.Neutral;
            ShowQuickEffectNotification(message, type);
        }

        public static void ShowPlayerTeleported(EffectRequest request, string location)
        {
            string viewerName = GetViewerName(request);
            // The location's first letter is capitalized and the rest is inserted unchanged.
            string message = $"Player teleported to {CapitalizeFirst(location)} by {viewerName}!";
            ShowQuickEffectNotification(message, ENotificationType.Neutral);
        }

        public static void ShowAttractionsChanged(EffectRequest request, string action, string msg)
        {
            string viewerName = GetViewerName(request);
            string message = $"{msg} {action} by {viewerName}!";
            // Only the exact action "repaired" gives Positive. Here msg comes before the action in
            // the sentence.
            ENotificationType type = action == "repaired" ? ENotificationType.Positive : ENotificationType.Neutral;
            ShowQuickEffectNotification(message, type);
        }

        public static void ShowCustomNotification(EffectRequest request, string message, ENotificationType notificationType = ENotificationType.Positive, float delay = 0f)
        {
            string viewerName = GetViewerName(request);
            // Appends " by <viewer>!" to the caller's text and passes the last argument through as
            // the duration.
            ShowQuickEffectNotification($"{message} by {viewerName}!", notificationType, delay);
        }
        public static void ShowWaterContaminated(EffectRequest request, int waterSurfaceCount, float contaminationAmount)
        {
            string viewerName = GetViewerName(request, "Crowd Control");
            // Uses Negative with a 3-second duration. The surface count and amount do not appear
            // in the message.
            ShowQuickEffectNotification($"{viewerName} peed in the pool!", ENotificationType.Negative, 3);
        }

        public static void ShowWaterCleaned(EffectRequest request, int waterSurfaceCount, float cleaningAmount)
        {
            string viewerName = GetViewerName(request, "Crowd Control");
            // Only the surface count is shown. The cleaning amount is not part of the text.
            ShowQuickEffectNotification($"Cleaned {waterSurfaceCount} pools. Thanks {viewerName}!", ENotificationType.Positive, 3);
        }

        public static void ShowWaterExtremelyContaminated(EffectRequest request, int waterSurfaceCount, float contaminationAmount)
        {
            string viewerName = GetViewerName(request, "Crowd Control");
            // Lasts 4 seconds, one longer than the other water messages.
            ShowQuickEffectNotification($"{viewerName} did more than just pee in the pool!", ENotificationType.Negative, 4);
        }

        public static void ShowStaffCapacityIncreased(EffectRequest request, int oldCapacity, int newCapacity)
        {
            string viewerName = GetViewerName(request, "Crowd Control");
            // Both capacities appear in the message, for example "from 5 to 8", shown as Positive
            // for 3 seconds.
            ShowQuickEffectNotification($"{viewerName} increased staff capacity from {oldCapacity} to {newCapacity}!", ENotificationType.Positive, 3);
        }
    }
}
