/*
 * Spawns a park visitor for a viewer when the host runs one of the three spawn effect codes. It
 * reaches the game's spawn and data members through reflection, trying candidate names and
 * signatures in turn. Start checks the server role, the local player, the game stage and the AI
 * manager, gathers base stats and a spawn point, then branches on the second segment of the code.
 * Spawning goes through TrySpawnVisitorBrain, which hands each candidate method to
 * TryInvokeSpawnMethod, which asks TryBuildArgs to fill the parameters by type. The visitor then
 * gets the viewer's name and, when it is an AIBrain, is registered with the chat integration; the
 * static helpers keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ConnectorLib.JSON;
using CrowdControl.Delegates;
using CrowdControl.Delegates.Effects;
using HarmonyLib;
using Il2Cpp;
using Unity.Netcode;
using UnityEngine;
using Il2CppGameManager = Il2Cpp.GameManager;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// All three codes map to this one class. Start tells them apart by the text after the first
    /// underscore, so "spawnvisitor_sneak" selects the "sneak" branch.
    /// </summary>
    [Effect(new string[] { "spawnvisitor_paid", "spawnvisitor_new", "spawnvisitor_sneak" })]
    public class SpawnVisitor : Effect
    {
        public SpawnVisitor(CrowdControlMod mod, NetworkClient client) : base(mod, client)
        {
        }

        // Each failed precondition returns a Failure carrying its own message, and reaching the
        // end of the switch returns Success. Any exception thrown along the way, including one
        // from a reflected game call, is caught at the bottom and reported as a Failure without a
        // message.
        public override EffectResponse Start(EffectRequest request)
        {
            // Host only effect (must be server)
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                // The Unity boolean test on the singleton treats a missing manager and a destroyed
                // one alike, so clients and sessions without networking both stop here.
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }

            try
            {
                PlayerCharacter playerCharacter = ReflectionEx.GetPlayerCharacter();
                // A local player is required up front. The spawn position lookup also reads the
                // player when it finds no spawn list, and then places the visitor in front of
                // them.
                if (!playerCharacter || playerCharacter == null)
                {
                    return EffectResponse.Failure(request.ID, "Unable to trigger effect at this time.");
                }

                // Parse effect type
                string[] codeParts = request.code.Split('_');
                // A code with no underscore splits into one part and is rejected, while
                // "spawnvisitor_new" splits into "spawnvisitor" and "new".
                if (codeParts.Length < 2)
                {
                    return EffectResponse.Failure(request.ID, "Malformed effect code.");
                }

                // Only the second part is read, so extra parts such as "spawnvisitor_new_x" still
                // select "new". Lowercasing lets "NEW" match as well.
                string effectType = codeParts[1].ToLowerInvariant(); // "paid", "new", or "sneak"

                // Get requester info
                string targetService = NotificationHelper.GetTargetService(request, "twitch");
                string targetName = NotificationHelper.GetTargetName(request, "samplestreamer");
                // viewerName becomes the visitor's label and the key it is registered under for
                // chat. targetService and targetName are only used at the end, to decide whether
                // to join a channel and which one.
                string viewerName = NotificationHelper.GetViewerName(request, "CrowdControl");

                // Check if park is open
                EGameStage? gameStage = ReflectionEx.GetCurrentGameStage();
                // A null stage from the lookup also compares unequal here, so an unknown stage is
                // refused just like a closed park.
                if (gameStage != EGameStage.PlayAreaOpen)
                {
                    return EffectResponse.Failure(request.ID, "Park isn't open!");
                }

                // Get game manager and AI NetManager
                Il2Cpp.GameManager? gameManager = ReflectionEx.GetGameManager();
                Il2Cpp.AINetManager? aiNet = gameManager?.AINetManager;
                
                // A null gameManager makes aiNet null through ?. and fails here. The Unity
                // comparison also treats a destroyed manager as missing.
                if (aiNet == null)
                {
                    return EffectResponse.Failure(request.ID, "AI NetManager.");
                }

                // Get visitor settings for stats
                Il2Cpp.VisitorSettings visitorSettings = GetVisitorSettings();
                // Both results can be null when the settings or a stats object are not found.
                // Spawning still goes ahead, and TryBuildArgs then gives null to any
                // reference-type stats parameter.
                object? stats = GetVisitorBaseStats(visitorSettings);

                // Get spawn position
                Vector3 spawnPos = GetRandomVisitorSpawnPos(aiNet);

                // The visitor spawned for the viewer, whichever branch spawned it
                object? spawnedVisitor = null;

                // Spawn visitor based on effect type
                switch (effectType)
                {
                    // This branch searches for a spawn method itself instead of going straight to
                    // TrySpawnVisitorBrain, and unlike that helper it accepts a method that
                    // returns void. TrySpawnVisitorBrain remains the fallback.
                    case "new":
                        {
                            // Public and non-public instance methods are both searched, here and
                            // in the name loop below.
                            MethodInfo[] allMethods = aiNet.GetType().GetMethods(
                                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                            
                            // This list holds candidates whose return type name contains "Brain".
                            // It is only consulted once the name list below yields nothing.
                            List<MethodInfo> methods = allMethods.Where(m => 
                                m.ReturnType != null && 
                                (m.ReturnType.Name == "AIBrain" || m.ReturnType.Name.Contains("Brain"))).ToList();

                            // Try different method names - start with likely candidates
                            string[] methodNames = new[] { "ens", "SpawnVisitor", "Spawn", "CreateVisitor", "AddVisitor", "dxu", "SpawnCustomer", "CreateCustomer", "ent" };
                            MethodInfo? spawnMethod = null;
                            // spawnMethod is reassigned on every pass; a method the checks below
                            // reject is cleared, so only an accepted one survives the loop.
                            foreach (var name in methodNames)
                            {
                                // If a name matches several overloads, GetMethod throws
                                // AmbiguousMatchException. This branch does not catch it, so it
                                // ends in the message-less Failure from the outer catch.
                                spawnMethod = aiNet.GetType().GetMethod(name,
                                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                                if (spawnMethod != null)
                                {
                                    ParameterInfo[] testParams = spawnMethod.GetParameters();
                                    bool hasCorrectSignature = (testParams.Length >= 1 && 
                                        (testParams[0].ParameterType == typeof(Vector3) || 
                                         testParams[0].ParameterType.Name == "Vector3"));
                                    
                                    // A found method is accepted by any of three rules: it returns
                                    // void and takes a Vector3 first, its return type is named
                                    // like a brain, or it has at least one parameter. Only a
                                    // parameterless method with a non-brain return type is
                                    // rejected; for example, Spawn() returning int moves on to the
                                    // next name, while Spawn(int) returning bool is kept.
                                    if (hasCorrectSignature && spawnMethod.ReturnType == typeof(void))
                                    {
                                        break; // Use it anyway - might return AIBrain in IL2CPP
                                    }
                                    else if (spawnMethod.ReturnType != null && 
                                        (spawnMethod.ReturnType.Name == "AIBrain" || spawnMethod.ReturnType.Name.Contains("Brain")))
                                    {
                                        break;
                                    }
                                    else if (testParams.Length >= 1)
                                    {
                                        // Accept if it has parameters (might be our spawn method)
                                        break;
                                    }
                                }
                                spawnMethod = null;
                            }

                            // Second choice: the first brain-returning method whose first
                            // parameter is a Vector3.
                            if (spawnMethod == null)
                            {
                                // If still not found, try brain methods that take Vector3
                                spawnMethod = methods.FirstOrDefault(m => m.GetParameters().Length >= 1 && 
                                    (m.GetParameters()[0].ParameterType == typeof(Vector3) || 
                                     m.GetParameters()[0].ParameterType.Name == "Vector3"));
                            }

                            // Last choice: any brain-returning method, whatever its parameters.
                            // The call below may then throw, which hands over to the fallback.
                            if (spawnMethod == null && methods.Count > 0)
                            {
                                spawnMethod = methods.FirstOrDefault();
                            }

                            // Stays null when the call throws or the chosen method returns void,
                            // because Invoke returns null for void methods. A void method that ran
                            // has spawned its visitor, so only a failed call triggers the fallback
                            // spawn below.
                            object? newVisitor = null;
                            // Marks that a void method ran without throwing. This tells the
                            // fallback below not to spawn a second visitor.
                            bool spawnedWithoutBrain = false;
                            if (spawnMethod != null)
                            {
                                ParameterInfo[] methodParams = spawnMethod.GetParameters();
                                try
                                {
                                    // Arguments are chosen by parameter count alone. For example,
                                    // a method taking (Vector3, bool) falls to the last branch and
                                    // receives only spawnPos, so Invoke throws a parameter count
                                    // error; that is caught and leads to TrySpawnVisitorBrain.
                                    if (methodParams.Length == 1 &&
                                        (methodParams[0].ParameterType == typeof(Vector3) || 
                                         methodParams[0].ParameterType.Name == "Vector3"))
                                    {
                                        // Single Vector3 parameter
                                        newVisitor = spawnMethod.Invoke(aiNet, new object[] { spawnPos });
                                    }
                                    else if (methodParams.Length == 0)
                                    {
                                        // No parameters
                                        newVisitor = spawnMethod.Invoke(aiNet, null);
                                    }
                                    else
                                    {
                                        newVisitor = spawnMethod.Invoke(aiNet, new object[] { spawnPos });
                                    }
                                    // Set only after Invoke returns, so a call that threw leaves
                                    // it false and the fallback still runs.
                                    spawnedWithoutBrain = spawnMethod.ReturnType == typeof(void);
                                }
                                catch (Exception)
                                {
                                    // Falls back to TrySpawnVisitorBrain below
                                }
                            }

                            // If still null, try TrySpawnVisitorBrain fallback
                            if (newVisitor == null && !spawnedWithoutBrain)
                            {
                                // Reached when no method was found, the call threw, or a
                                // value-returning method gave null.
                                newVisitor = TrySpawnVisitorBrain(aiNet, spawnPos, stats);
                                if (newVisitor == null)
                                {
                                    return EffectResponse.Failure(request.ID, "Unable to spawn visitor - method not found or failed.");
                                }
                            }

                            // Set visitor name
                            TrySetVisitorName(newVisitor, viewerName);
                            // When a void method did the spawning, newVisitor is null. Naming then
                            // returns at once, and the chat registration below is skipped because
                            // null fails the AIBrain type test.
                            spawnedVisitor = newVisitor;

                            NotificationHelper.ShowVisitorSpawned(request, "New Visitor");
                            break;
                        }
                    case "paid":
                    // Any type other than "new" and "sneak" lands here too, since the default
                    // label shares this block with "paid".
                    default:
                        {
                            // Ticket-holding visitor
                            object? visitor = TrySpawnVisitorBrain(aiNet, spawnPos, stats);
                            // Unlike "new", this path uses only TrySpawnVisitorBrain, so a void
                            // spawn method is never called here.
                            if (visitor == null)
                            {
                                return EffectResponse.Failure(request.ID, "Unable to spawn visitor.");
                            }

                            // Access Data property via reflection
                            object? visitorData = TryGetMember(visitor, "Data");
                            
                            // Set HasTicket = true
                            TrySetNetworkVariableBool(visitorData, "_DoesHaveTicket", true);
                            
                            // Clear clothes
                            TrySetNetworkVariableBool(visitorData, "_DoesHaveClothes", false);
                            
                            // Call Data.beck() to apply body layering
                            TryInvokeBoolMethod(visitorData, "beck", true);

                            // Update visitor count
                            if (gameManager != null)
                            {
                                var totalVisitors = gameManager.TotalAmountOfVisitors;
                                // Only this branch adds to the park's visitor total, one per
                                // successful spawn; for example, 41 becomes 42. The count stays
                                // raised even if a later step here throws.
                                totalVisitors.Value = totalVisitors.Value + 1;
                            }

                            // Set visitor name
                            TrySetVisitorName(visitor, viewerName);
                            spawnedVisitor = visitor;

                            // Paint visitor blue
                            object? characterCustomiser = TryGetMember(visitor, "CharacterCustomiserUtility");
                            if (characterCustomiser != null)
                            {
                                // The method is looked up among public members only. When it or
                                // the customiser is absent, the colour step is skipped and the
                                // spawn still succeeds.
                                MethodInfo? fnyMethod = characterCustomiser.GetType().GetMethod("fny",
                                    BindingFlags.Public | BindingFlags.Instance);
                                if (fnyMethod != null)
                                {
                                    // An exception here reaches the outer catch, so the request
                                    // reports Failure even though the visitor already exists, has
                                    // been counted and has been named.
                                    fnyMethod.Invoke(characterCustomiser, new object[] { true, Color.blue });
                                }
                            }

                            NotificationHelper.ShowVisitorSpawned(request, "Paid Visitor");
                            break;
                        }
                    case "sneak":
                        {
                            // A visitor without a ticket, not counted in the park's total.
                            object? sneaker = TrySpawnVisitorBrain(aiNet, spawnPos, stats);
                            if (sneaker == null)
                            {
                                return EffectResponse.Failure(request.ID, "Unable to spawn visitor.");
                            }

                            // No data flags are written on this path, so the visitor keeps
                            // whatever ticket and clothing state the spawn method gave it.
                            TrySetVisitorName(sneaker, viewerName);
                            spawnedVisitor = sneaker;
                            NotificationHelper.ShowVisitorSpawned(request, "Sneaky Visitor");
                            break;
                        }
                }

                // The viewer's chat lines show over this visitor; on twitch, the streamer's
                // channel is joined to read them.
                if (spawnedVisitor is Il2CppCayplayAI.AIBrain spawnedBrain)
                {
                    // targetService falls back to "twitch" when the request has none, so such a
                    // request joins targetName's channel. The comparison ignores case.
                    if (targetService.Equals("twitch", StringComparison.OrdinalIgnoreCase))
                    {
                        TwitchChatIntegration.Instance.ConnectToChannel(targetName);
                    }
                    // Registration happens for every service; only joining a channel depends on
                    // the service being twitch.
                    TwitchChatIntegration.Instance.RegisterVisitor(viewerName, spawnedBrain);
                }

                // An unrecognised type has already gone through the default branch and shown "Paid
                // Visitor", so it also gets this second, generic notification.
                if (effectType != "new" && effectType != "sneak" && effectType != "paid")
                {
                    NotificationHelper.ShowVisitorSpawned(request, "Visitor");
                }

                return EffectResponse.Success(request.ID);
            }
            catch (Exception)
            {
                // The exception is discarded, and callers see a Failure with no message whichever
                // step threw.
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Get a random visitor spawn position from AI NetManager.
        /// </summary>
        public static Vector3 GetRandomVisitorSpawnPos(Il2Cpp.AINetManager aiNet)
        {
            // A null manager returns the world origin, the same value used when every lookup below
            // fails.
            if (aiNet == null)
            {
                return Vector3.zero;
            }

            // Try to find spawn position collection
            string[] possibleFieldNames = new[] 
            { 
                "VisitorSpawnPositions", "SpawnPositions", "VisitorSpawns", "Spawns", "SpawnPoints"
            };
            
            // Stays null until a name yields a recognised collection type. A value of any other
            // type is ignored and the next name is tried.
            List<Transform>? spawnPositions = null;
            
            // Try to find as a field, or as the property the interop wrapper makes of it
            foreach (var fieldName in possibleFieldNames)
            {
                var field = aiNet.GetType().GetField(fieldName, 
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                var property = aiNet.GetType().GetProperty(fieldName,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null || property != null)
                {
                    // When a field and a property share the name, the field is read. A getter that
                    // throws is not caught here and reaches Start's catch.
                    var value = field != null ? field.GetValue(aiNet) : property.GetValue(aiNet);
                    if (value != null)
                    {
                        // Try as List<Transform>
                        if (value is List<Transform> list)
                        {
                            // A managed list is used as it is. The Il2Cpp list and the array below
                            // are copied into a new managed list, so the rest of the method reads
                            // only one type.
                            spawnPositions = list;
                            break;
                        }
                        // Try as Il2CppSystem.Collections.Generic.List<Transform>
                        if (value is Il2CppSystem.Collections.Generic.List<Transform> il2cppList)
                        {
                            spawnPositions = new List<Transform>();
                            for (int i = 0; i < il2cppList.Count; i++)
                            {
                                spawnPositions.Add(il2cppList[i]);
                            }
                            // The search stops at the first recognised collection even when it is
                            // empty. An empty result then lets the method search below run.
                            break;
                        }
                        // Try as Transform[]
                        if (value is Transform[] array)
                        {
                            spawnPositions = new List<Transform>(array);
                            break;
                        }
                    }
                }
            }

            // If not found as field, try as method
            if (spawnPositions == null || spawnPositions.Count == 0)
            {
                // Unlike the field search, a Transform array is not an accepted return type here.
                string[] possibleMethodNames = new[] { "GetSpawnPositions", "GetVisitorSpawnPositions", "GetSpawns" };
                foreach (var methodName in possibleMethodNames)
                {
                    var method = aiNet.GetType().GetMethod(methodName,
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                    // Methods that need arguments are skipped.
                    if (method != null && method.GetParameters().Length == 0)
                    {
                        try
                        {
                            // Any exception from the call is swallowed, and the next name is
                            // tried.
                            var value = method.Invoke(aiNet, null);
                            if (value != null)
                            {
                                if (value is List<Transform> list)
                                {
                                    spawnPositions = list;
                                    break;
                                }
                                if (value is Il2CppSystem.Collections.Generic.List<Transform> il2cppList)
                                {
                                    spawnPositions = new List<Transform>();
                                    for (int i = 0; i < il2cppList.Count; i++)
                                    {
                                        spawnPositions.Add(il2cppList[i]);
                                    }
                                    break;
                                }
                            }
                        }
                        catch
                        {
                            // Method invocation failed
                        }
                    }
                }
            }

            // Pick random position from list or fallback
            if (spawnPositions == null || spawnPositions.Count == 0)
            {
                // Fallback: spawn near player
                PlayerCharacter? playerChar = ReflectionEx.GetPlayerCharacter();
                // Unity's null test also treats a destroyed player as absent.
                if (playerChar != null)
                {
                    Vector3 playerPos = playerChar.transform.position;
                    // The visitor is placed five units ahead along the player's facing; for
                    // example, a player at (10, 0, 0) facing +Z gives (10, 0, 5).
                    return playerPos + playerChar.transform.forward * 5f;
                }
                return Vector3.zero;
            }

            // Pick random position from spawn list
            int randomIndex = UnityEngine.Random.Range(0, spawnPositions.Count);
            // The integer Range excludes its upper bound, so with 4 spawn points the index runs
            // from 0 to 3 and each point is equally likely.
            Transform spawnTransform = spawnPositions[randomIndex];
            
            // A null or destroyed Transform at the chosen index yields the origin; no other entry
            // is tried.
            if (spawnTransform != null)
            {
                return spawnTransform.position;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Spawn a visitor brain using the appropriate method.
        /// </summary>
        public static object? TrySpawnVisitorBrain(Il2Cpp.AINetManager aiNet, Vector3 pos, object? stats)
        {
            if (aiNet == null) return null;

            BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;

            // Find method that spawns visitors and returns AIBrain
            // Try different method names and signatures
            Type aiNetType = aiNet.GetType();
            
            // Common method names for spawning visitors - prioritize likely candidates
            string[] methodNames = new[] 
            { 
                "ens", "ent",
                "SpawnVisitor", "Spawn", "CreateVisitor", "AddVisitor", 
                "SpawnCustomer", "CreateCustomer", "dxu"
            };

            // Each name goes to TryInvokeSpawnMethod, which returns null for a name the type lacks
            // or for a void method, so absent names simply fall through. The order differs from
            // the list in Start, since "ent" is tried second here.
            foreach (var methodName in methodNames)
            {
                // An overloaded name makes GetMethod throw AmbiguousMatchException. This helper
                // does not catch it, so it propagates to the caller.
                MethodInfo? method = aiNetType.GetMethod(methodName, bindingFlags);
                object? result = TryInvokeSpawnMethod(aiNet, method, pos, stats);
                if (result != null)
                {
                    return result;
                }
            }

            // If not found, try any method that returns a brain
            MethodInfo[] allMethods = aiNetType.GetMethods(bindingFlags);
            // The second pass goes over every method in the order reflection lists them. A method
            // already tried by name is tried again if it returns a brain type.
            foreach (var method in allMethods)
            {
                if (method.ReturnType != typeof(void))
                {
                    // Any method whose return type name contains "Brain" qualifies. Each one is
                    // invoked with arguments built from its parameter types until one returns
                    // non-null.
                    if (method.ReturnType.Name == "AIBrain" || method.ReturnType.Name.Contains("Brain"))
                    {
                        object? result = TryInvokeSpawnMethod(aiNet, method, pos, stats);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                }
            }

            // Null tells the caller that no method produced a visitor, and the callers in Start
            // turn that into a Failure.
            return null;
        }

        // The first non-null result wins, and a throw or a null result both move on to the next
        // attempt. The two attempts differ only in their bool arguments, so a method without bool
        // parameters is called twice with identical arguments when the first call yields nothing.
        // A void method is not called: it hands back no brain, so each attempt would spawn another
        // visitor.
        private static object? TryInvokeSpawnMethod(object aiNet, MethodInfo? method, Vector3 pos, object? stats)
        {
            if (method == null || method.ReturnType == typeof(void)) return null;

            // Try (Vector3 pos, AIStatsSO stats, bool isNewbie=false)
            if (TryBuildArgs(method, pos, stats, false, out object?[] args))
            {
                try
                {
                    // The first call passes false for every bool parameter.
                    var result = method.Invoke(aiNet, args);
                    if (result != null)
                    {
                        return result;
                    }
                }
                catch
                {
                    // Expected fallbacks, continue to next attempt
                }
            }

            // Try (Vector3 pos, AIStatsSO stats, bool isNewbie=true)
            if (TryBuildArgs(method, pos, stats, true, out args))
            {
                try
                {
                    // Reached after the first call threw or returned null, this time with true for
                    // each bool parameter.
                    var result = method.Invoke(aiNet, args);
                    if (result != null)
                    {
                        return result;
                    }
                }
                catch
                {
                    // Expected fallbacks, continue
                }
            }

            return null;
        }

        // Fills each parameter by type, checking in a fixed order: Vector3, stats, enum, bool,
        // int, float, string, then null for any reference type. It returns false only for a value
        // type outside that list, such as a long or a struct other than Vector3. For example,
        // (Vector3, AIStatsSO, bool) with stats present gives [pos, stats, false].
        private static bool TryBuildArgs(MethodInfo method, Vector3 pos, object? stats, bool boolValue, out object?[] args)
        {
            var parameters = method.GetParameters();
            // The array is allocated before the loop, so a false result leaves it partly filled;
            // callers only invoke with it when the result is true.
            args = new object?[parameters.Length];

            for (int i = 0; i < parameters.Length; i++)
            {
                Type paramType = parameters[i].ParameterType;

                // Every Vector3 parameter receives the same position. The name test also matches a
                // type named Vector3 that is not Unity's.
                if (paramType == typeof(Vector3) || paramType.Name == "Vector3")
                {
                    args[i] = pos;
                    continue;
                }

                // Stats are matched by assignability or by an equal type name. With stats null
                // this check is skipped, and a reference-type stats parameter falls through to the
                // null branch below.
                if (stats != null && (paramType.IsInstanceOfType(stats) || paramType.Name == stats.GetType().Name))
                {
                    args[i] = stats;
                    continue;
                }

                // Enums are checked before bool and int, so an enum parameter never receives the
                // bool argument or a plain 0.
                if (paramType.IsEnum)
                {
                    // Handle enum parameters (like ECharacterSex)
                    args[i] = GetEnumDefault(paramType);
                    continue;
                }

                if (paramType == typeof(bool))
                {
                    // This is the only argument that differs between the two calls in
                    // TryInvokeSpawnMethod.
                    args[i] = boolValue;
                    continue;
                }

                if (paramType == typeof(int))
                {
                    args[i] = 0;
                    continue;
                }

                if (paramType == typeof(float))
                {
                    args[i] = 0f;
                    continue;
                }

                if (paramType == typeof(string))
                {
                    args[i] = string.Empty;
                    continue;
                }

                // Any other class or interface parameter gets null. A nullable value type such as
                // int? counts as a value type and makes the build fail.
                if (!paramType.IsValueType)
                {
                    args[i] = null;
                    continue;
                }

                // A failure here skips only this attempt, and TryInvokeSpawnMethod moves on.
                return false;
            }

            return true;
        }

        // Picks a member to pass for an enum parameter: ECharacterSex prefers a member named None,
        // and every other enum takes names[0]. Enum.GetNames orders names by underlying value, so
        // names[0] is the member with the smallest unsigned value; for example, with Male = 1 and
        // Female = 2 it is Male.
        private static object GetEnumDefault(Type enumType)
        {
            // Get the first value of the enum
            string[] names = Enum.GetNames(enumType);
            // An enum with no members still yields a value, the zero of its underlying type.
            if (names.Length == 0)
            {
                return Enum.ToObject(enumType, 0);
            }

            // For ECharacterSex, try to find "None"
            if (enumType.Name.Contains("ECharacterSex", StringComparison.OrdinalIgnoreCase))
            {
                // "None" is found while ignoring case, and parsing the name found gives that exact
                // member.
                var preferred = Array.Find(names, n => 
                    n.Equals("None", StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(preferred))
                {
                    return Enum.Parse(enumType, preferred);
                }
                // Use first value if "None" not found
                return Enum.Parse(enumType, names[0]);
            }

            // For other enums, try to use first value
            return Enum.Parse(enumType, names[0]);
        }


        /// <summary>
        /// Set visitor name in the visitor brain.
        /// </summary>
        public static void TrySetVisitorName(object brain, string viewerName)
        {
            // A null brain or a blank viewer name leaves the visitor's label unchanged.
            if (brain == null || string.IsNullOrWhiteSpace(viewerName)) return;

            // Try to find Nameplate component
            object? nameplate = TryGetMember(brain, "Nameplate") ?? TryGetMember(brain, "NamePlate");
            if (nameplate != null)
            {
                // If the nameplate exists but has no writable text member, the DisplayName or Name
                // member is tried next.
                if (TrySetText(nameplate, viewerName)) return;
            }

            // Fallback: try DisplayName or Name field
            object? displayName = TryGetMember(brain, "DisplayName") ?? TryGetMember(brain, "Name");
            if (displayName != null)
            {
                // When DisplayName or Name is itself a string, it is left unchanged. String has
                // neither a writable text property nor a SetText method, so TrySetText returns
                // false.
                TrySetText(displayName, viewerName);
            }
        }

        // Returns true once the text has been written by either route. An exception from the
        // setter or the method is not caught and reaches the caller.
        private static bool TrySetText(object? target, string text)
        {
            if (target == null) return false;

            Type targetType = target.GetType();
            
            // Try text property (TextMeshPro uses "text")
            PropertyInfo? textProp = targetType.GetProperty("text", 
                BindingFlags.Public | BindingFlags.Instance) ??
                targetType.GetProperty("Text", 
                BindingFlags.Public | BindingFlags.Instance);
            // A read-only text property is passed over in favour of SetText.
            if (textProp != null && textProp.CanWrite)
            {
                textProp.SetValue(target, text);
                return true;
            }

            // Try SetText method
            MethodInfo? setTextMethod = targetType.GetMethod("SetText", 
                BindingFlags.Public | BindingFlags.Instance);
            // Only a one-parameter SetText is called. If SetText has several overloads, the lookup
            // itself throws AmbiguousMatchException.
            if (setTextMethod != null && setTextMethod.GetParameters().Length == 1)
            {
                setTextMethod.Invoke(target, new object[] { text });
                return true;
            }

            return false;
        }

        // A property wins over a field of the same name. Null means the member is missing or holds
        // null, and callers treat both alike. A getter that throws is not caught.
        private static object? TryGetMember(object? obj, string name)
        {
            if (obj == null) return null;

            Type type = obj.GetType();
            
            PropertyInfo? prop = type.GetProperty(name, 
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            if (prop != null)
            {
                // The value is read even from a non-public property.
                return prop.GetValue(obj);
            }

            FieldInfo? field = type.GetField(name, 
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            if (field != null)
            {
                return field.GetValue(obj);
            }

            return null;
        }

        private static void TryInvokeBoolMethod(object? obj, string methodName, bool value)
        {
            if (obj == null) return;

            MethodInfo? method = obj.GetType().GetMethod(methodName, 
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            if (method != null)
            {
                var parameters = method.GetParameters();
                // A method of that name with any other signature is skipped without an error.
                if (parameters.Length == 1 && parameters[0].ParameterType == typeof(bool))
                {
                    method.Invoke(obj, new object[] { value });
                }
            }
        }

        // Writes through the member's Value property when that is a writable bool, which is how a
        // network variable wrapper is updated. When the member is a plain bool instead, the boxed
        // copy read by TryGetMember cannot be changed, so the value is written back to the member
        // on obj itself.
        private static void TrySetNetworkVariableBool(object? obj, string propertyOrFieldName, bool value)
        {
            if (obj == null) return;

            object? networkVar = TryGetMember(obj, propertyOrFieldName);
            // A missing member leaves obj unchanged, and no error is raised.
            if (networkVar == null) return;

            // Try Value property setter
            Type varType = networkVar.GetType();
            PropertyInfo? valueProp = varType.GetProperty("Value", 
                BindingFlags.Public | BindingFlags.Instance);
            // If the Value property is missing, read-only or not a bool, this step is passed over,
            // and nothing is written unless the member is a plain bool.
            if (valueProp != null && valueProp.CanWrite && valueProp.PropertyType == typeof(bool))
            {
                valueProp.SetValue(networkVar, value);
                return;
            }

            // Fallback: direct bool field/property assignment
            if (varType == typeof(bool))
            {
                Type objType = obj.GetType();
                PropertyInfo? directProp = objType.GetProperty(propertyOrFieldName, 
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (directProp != null && directProp.CanWrite)
                {
                    directProp.SetValue(obj, value);
                    return;
                }
                
                FieldInfo? directField = objType.GetField(propertyOrFieldName, 
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (directField != null)
                {
                    directField.SetValue(obj, value);
                    return;
                }
            }
        }

        // Looks for a stats object in three passes and returns the first non-null result: the
        // listed public property names, then any public property declared as AIStatsSO, then any
        // field of that type. The first pass tests the runtime type name. A named property holding
        // a derived type is therefore skipped there, but it may still be found in the second pass
        // by its declared type.
        public static object? GetVisitorBaseStats(Il2Cpp.VisitorSettings visitorSettings)
        {
            // A null settings object, which is what GetVisitorSettings returns when nothing
            // matches, gives null stats.
            if (visitorSettings == null) return null;
            
            Type visitorSettingsType = visitorSettings.GetType();

            // Try common property names for different visitor types
            string[] possibleNames = new[] 
            { 
                "yla",
                "baseVisitorStats", 
                "adultStats", 
                "pedestrianStats",
                "teenStats",
                "seniorStats",
                "baoi"
            };

            foreach (var name in possibleNames)
            {
                PropertyInfo? prop = visitorSettingsType.GetProperty(name, 
                    BindingFlags.Public | BindingFlags.Instance);
                if (prop != null)
                {
                    object? statsValue = prop.GetValue(visitorSettings);
                    if (statsValue != null && statsValue.GetType().Name == "AIStatsSO")
                    {
                        return statsValue;
                    }
                }
            }

            // Search all properties for AIStatsSO type
            PropertyInfo[] allProps = visitorSettingsType.GetProperties(
                BindingFlags.Public | BindingFlags.Instance);
            
            // Properties are matched here by declared type name, so a stats property with an
            // unlisted name is still found.
            foreach (var prop in allProps)
            {
                if (prop.PropertyType.Name == "AIStatsSO")
                {
                    object? statsValue = prop.GetValue(visitorSettings);
                    if (statsValue != null)
                    {
                        return statsValue;
                    }
                }
            }

            // Try fields as well
            FieldInfo[] allFields = visitorSettingsType.GetFields(
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            
            // Fields include non-public ones, unlike both property passes.
            foreach (var field in allFields)
            {
                if (field.FieldType.Name == "AIStatsSO")
                {
                    object? statsValue = field.GetValue(visitorSettings);
                    if (statsValue != null)
                    {
                        return statsValue;
                    }
                }
            }

            // Fallback - return null (will be handled by caller)
            return null;
        }

        // Reads public static properties of GameSettings by candidate name and returns the first
        // value that is a VisitorSettings. A property of another type, or one holding null, moves
        // the search on to the next name.
        public static VisitorSettings? GetVisitorSettings()
        {
            // Any exception, such as a getter that throws, ends the search with null instead of
            // reaching Start.
            try
            {
                // Try different accessor names (game may be obfuscated)
                Type gameSettingsType = typeof(GameSettings);
                
                // Try static accessors
                string[] possibleNames = new[] { "yil", "VisitorSettings", "sio", "sip", "balj" };
                foreach (var name in possibleNames)
                {
                    PropertyInfo? prop = gameSettingsType.GetProperty(name, 
                        BindingFlags.Public | BindingFlags.Static);
                    if (prop != null)
                    {
                        object? value = prop.GetValue(null);
                        if (value != null && value is VisitorSettings visitorSettings)
                        {
                            return visitorSettings;
                        }
                    }
                }
            }
            catch
            {
                // Silently fail - we'll use direct spawn without stats
            }

            // Fallback - return null if not found
            return null;
        }
    }
}
