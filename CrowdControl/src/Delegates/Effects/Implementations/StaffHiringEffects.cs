/*
 * Turns Crowd Control effect requests into staff changes in a game hosted on this machine: hiring
 * one worker of a job type, firing a random worker (optionally of one job), or raising the staff
 * cap by one. Start checks that the game runs as the network server, lowercases the request code
 * and dispatches it. Hire codes go through CreateNewStaff; fire codes pick a brain with
 * GetRandomStaffMember or GetRandomStaffMemberOfJob and pass it to FireStaffMember. CreateNewStaff
 * reaches the game's staff and AI managers almost entirely through reflection, trying candidate
 * method and property names in order and using the first that fits. The _hireQueued field carries
 * one fact from CreateNewStaff back to Start within a single request: a hire went through but no
 * brain came back. The static naming helpers give staff the viewer's name, with a random numeric
 * suffix when that name is already taken.
 */
using MelonLoader;
using UnityEngine;
using System.Reflection;
using Il2Cpp;
using Newtonsoft.Json;
using ConnectorLib.JSON;
using Unity.Netcode;
using Il2CppTMPro;
using Il2CppCayplayAI;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using Il2CppSystem.Collections.Generic;

namespace CrowdControl.Delegates.Effects.Implementations
{
    /// <summary>
    /// Each of the 21 codes listed here has its own case in Start's switch, matched after
    /// lowercasing. A code added here without a case ends in the default "Invalid action
    /// specified." failure. The ticket agent codes map to EStaffJobType.SecurityGuard in both the
    /// hire and the fire cases.
    /// </summary>
    [Effect(
        "hire_cleaner",
        "hire_maintenance",
        "hire_ticket_agent",
        "hire_builder",
        "hire_healer",
        "hire_jack_of_all_trades",
        "hire_vendor",
        "hire_restocker",
        "hire_paramedic",
        "hire_random",
        "fire_worker",
        "fire_cleaner",
        "fire_maintenance",
        "fire_ticket_agent",
        "fire_builder",
        "fire_healer",
        "fire_jack_of_all_trades",
        "fire_vendor",
        "fire_restocker",
        "fire_paramedic",
        "increase_staff_capacity"
    )]
    public class StaffHiringEffects : Effect
    {
        /// <summary>
        /// Set by CreateNewStaff when a hire method was invoked but no AIBrain could be handed
        /// back. Start reads it right after that call to report success instead of a failure. It
        /// is an instance field, so its value only means something between the CreateNewStaff call
        /// and the checks that follow it in the same Start call.
        /// </summary>
        private bool _hireQueued;

        /// <summary>
        /// Passes mod and client straight to the Effect base. The only state of its own is
        /// _hireQueued, which starts false.
        /// </summary>
        public StaffHiringEffects(CrowdControlMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Returns exactly one response per request. Every failure path returns early with a
        /// message, except an exception, which is logged and answered with a failure carrying no
        /// message. Fire and capacity codes that reach the end of the switch succeed. Hire codes go
        /// through the three-tier check after the switch, which depends on both the returned brain
        /// and _hireQueued.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            // The implicit bool conversion of a Unity object is false for a missing singleton, so
            // both "no network manager" and "running only as a client" end up here. The whole
            // effect is refused off the server because hiring spawns networked objects and firing
            // despawns them, and in Netcode for GameObjects only the server does that.
            if (!NetworkManager.Singleton || !NetworkManager.Singleton.IsServer)
            {
                return EffectResponse.Failure(request.ID, "Host only effect (must be server).");
            }

            // The helpers mostly catch their own exceptions. This catch covers Start's own reads,
            // such as hiredStaff.StaffInfo.Value.Name or the nameplate assignment.
            try
            {
                // The field outlives the request on this instance. Clearing it first keeps a hire
                // queued by an earlier request from turning a later failed hire into a success.
                _hireQueued = false;
                // The name fetched here travels two ways. CreateNewStaff writes it, made unique,
                // into the generated staff data. The nameplate step after the switch writes it
                // unchanged onto a found brain.
                string viewerName = NotificationHelper.GetViewerName(request, "CrowdControl");

                // One lookup serves Start itself. CreateNewStaff and the fire helpers fetch the
                // game manager again on their own.
                GameManager gameManager = ReflectionEx.GetGameManager();
                // A missing StaffManager refuses every code, fire codes included, before any
                // per-code work starts.
                if (gameManager?.StaffManager == null)
                {
                    CrowdControlMod.Instance.Logger.Warning("StaffHiringEffects: StaffManager missing.");
                    return EffectResponse.Failure(request.ID, "Staff manager not available.");
                }

                // Matching uses the lowercased code, so a request code in any letter case reaches
                // the same case. The invariant culture keeps the result the same whatever the
                // machine's locale.
                string normalizedCode = request.code.ToLowerInvariant();
                // Only the hire cases assign this. For fire and capacity codes it stays null and
                // is never read, because the block after the switch is entered only for codes
                // starting with "hire_".
                AIBrain? hiredStaff = null;

                // A fire case returns a failure from inside the switch when nobody fits, and
                // default returns for unknown codes. Every other case breaks to the shared result
                // checks below.
                switch (normalizedCode)
                {
                    // The hire cases all follow one pattern: call CreateNewStaff, then notify when
                    // there is either a brain or a queued hire. When both are missing, nothing is
                    // shown here and the checks after the switch turn the request into a failure,
                    // naming the capacity if that was the cause.
                    case "hire_cleaner":
                        hiredStaff = CreateNewStaff(EStaffJobType.Cleaning, viewerName);
                        if (hiredStaff != null)
                        {
                            // StaffInfo.Value is read directly. If that read throws, Start's catch
                            // answers with a failure, even though CreateNewStaff has already done
                            // the hire.
                            CrowdControlMod.Instance.Logger.Msg("Hired new cleaner: " + hiredStaff.StaffInfo.Value.Name);
                            NotificationHelper.ShowStaffHired(request, "Cleaner");
                        }
                        else if (_hireQueued)
                        {
                            NotificationHelper.ShowStaffHired(request, "Cleaner");
                        }
                        break;
                    case "hire_maintenance":
                        hiredStaff = CreateNewStaff(EStaffJobType.Maintenance, viewerName);
                        if (hiredStaff != null)
                        {
                            CrowdControlMod.Instance.Logger.Msg("Hired new maintenance worker: " + hiredStaff.StaffInfo.Value.Name);
                            NotificationHelper.ShowStaffHired(request, "Maintenance Worker");
                        }
                        else if (_hireQueued)
                        {
                            NotificationHelper.ShowStaffHired(request, "Maintenance Worker");
                        }
                        break;
                    case "hire_ticket_agent":
                        // Ticket agents are hired as EStaffJobType.SecurityGuard. The
                        // fire_ticket_agent case selects by the same job type.
                        hiredStaff = CreateNewStaff(EStaffJobType.SecurityGuard, viewerName);
                        if (hiredStaff != null)
                        {
                            CrowdControlMod.Instance.Logger.Msg("Hired new ticket agent: " + hiredStaff.StaffInfo.Value.Name);
                            NotificationHelper.ShowStaffHired(request, "Ticket Agent");
                        }
                        else if (_hireQueued)
                        {
                            NotificationHelper.ShowStaffHired(request, "Ticket Agent");
                        }
                        break;
                    case "hire_healer":
                        hiredStaff = CreateNewStaff(EStaffJobType.Healer, viewerName);
                        if (hiredStaff != null)
                        {
                            CrowdControlMod.Instance.Logger.Msg("Hired new healer: " + hiredStaff.StaffInfo.Value.Name);
                            NotificationHelper.ShowStaffHired(request, "Healer");
                        }
                        else if (_hireQueued)
                        {
                            NotificationHelper.ShowStaffHired(request, "Healer");
                        }
                        break;
                    case "hire_vendor":
                        hiredStaff = CreateNewStaff(EStaffJobType.Vendor, viewerName);
                        if (hiredStaff != null)
                        {
                            CrowdControlMod.Instance.Logger.Msg("Hired new vendor: " + hiredStaff.StaffInfo.Value.Name);
                            NotificationHelper.ShowStaffHired(request, "Vendor");
                        }
                        else if (_hireQueued)
                        {
                            NotificationHelper.ShowStaffHired(request, "Vendor");
                        }
                        break;
                    case "hire_restocker":
                        hiredStaff = CreateNewStaff(EStaffJobType.Restocker, viewerName);
                        if (hiredStaff != null)
                        {
                            CrowdControlMod.Instance.Logger.Msg("Hired new restocker: " + hiredStaff.StaffInfo.Value.Name);
                            NotificationHelper.ShowStaffHired(request, "Restocker");
                        }
                        else if (_hireQueued)
                        {
                            NotificationHelper.ShowStaffHired(request, "Restocker");
                        }
                        break;
                    case "hire_builder":
                        hiredStaff = CreateNewStaff(EStaffJobType.Builder, viewerName);
                        if (hiredStaff != null)
                        {
                            CrowdControlMod.Instance.Logger.Msg("Hired new builder: " + hiredStaff.StaffInfo.Value.Name);
                            NotificationHelper.ShowStaffHired(request, "Builder");
                        }
                        else if (_hireQueued)
                        {
                            NotificationHelper.ShowStaffHired(request, "Builder");
                        }
                        break;
                    case "hire_jack_of_all_trades":
                        hiredStaff = CreateNewStaff(EStaffJobType.JackOfAllTrades, viewerName);
                        if (hiredStaff != null)
                        {
                            CrowdControlMod.Instance.Logger.Msg("Hired new jack of all trades: " + hiredStaff.StaffInfo.Value.Name);
                            NotificationHelper.ShowStaffHired(request, "Jack Of All Trades");
                        }
                        else if (_hireQueued)
                        {
                            NotificationHelper.ShowStaffHired(request, "Jack Of All Trades");
                        }
                        break;
                    case "hire_paramedic":
                        // Paramedic hires get extra log lines here and inside CreateNewStaff,
                        // where several branches log only when jobType is Paramedic.
                        CrowdControlMod.Instance.Logger.Msg("StaffHiringEffects: Attempting to hire Paramedic...");
                        hiredStaff = CreateNewStaff(EStaffJobType.Paramedic, viewerName);
                        if (hiredStaff != null)
                        {
                            CrowdControlMod.Instance.Logger.Msg("Hired new paramedic: " + hiredStaff.StaffInfo.Value.Name);
                            NotificationHelper.ShowStaffHired(request, "Paramedic");
                        }
                        else
                        {
                            // The else branch covers a null return with no queued hire. It only
                            // logs and notifies. The checks after the switch then report the
                            // failure.
                            if (_hireQueued)
                            {
                                NotificationHelper.ShowStaffHired(request, "Paramedic");
                            }
                            else
                            {
                                CrowdControlMod.Instance.Logger.Msg("StaffHiringEffects: Paramedic hire succeeded via bbsb - staff will appear after network sync");
                                NotificationHelper.ShowStaffHired(request, "Paramedic");
                            }
                        }
                        break;
                    case "hire_random":
                        // Pool for hire_random. Each entry has the same chance, so with eight
                        // entries each job type is picked one time in eight.
                        var availableJobTypes = new[] {
                            EStaffJobType.Cleaning,
                            EStaffJobType.Maintenance,
                            EStaffJobType.SecurityGuard,
                            EStaffJobType.Healer,
                            EStaffJobType.Vendor,
                            EStaffJobType.Restocker,
                            EStaffJobType.Builder,
                            EStaffJobType.Paramedic
                        };
                        // The integer overload of UnityEngine.Random.Range excludes its upper
                        // bound, so Range(0, 8) returns 0 to 7 and always indexes inside the
                        // array. JackOfAllTrades is not in the pool, so hire_random never hires
                        // one.
                        EStaffJobType randomJobType = availableJobTypes[UnityEngine.Random.Range(0, availableJobTypes.Length)];
                        hiredStaff = CreateNewStaff(randomJobType, viewerName);
                        if (hiredStaff != null)
                        {
                            CrowdControlMod.Instance.Logger.Msg($"Hired random {randomJobType} worker: {hiredStaff.StaffInfo.Value.Name}");
                            // The label is built from the enum name, so a random Healer pick is
                            // announced as "Random Healer Worker" and a ticket agent as "Random
                            // SecurityGuard Worker".
                            NotificationHelper.ShowStaffHired(request, $"Random {randomJobType} Worker");
                        }
                        else if (_hireQueued)
                        {
                            NotificationHelper.ShowStaffHired(request, $"Random {randomJobType} Worker");
                        }
                        break;
                    // FireStaffMember returns nothing and reports its own trouble only to the log.
                    // Once a candidate exists, the case breaks to the shared Success at the end of
                    // Start.
                    case "fire_worker":
                        AIBrain? staffToFire = GetRandomStaffMember();
                        if (staffToFire == null)
                        {
                            return EffectResponse.Failure(request.ID, "No staff members to fire.");
                        }
                        FireStaffMember(staffToFire);
                        break;
                    case "fire_cleaner":
                        // Each job-specific fire case differs only in the job type passed and in
                        // its failure text. A null candidate, whether from an empty job or from an
                        // exception inside the lookup, returns that failure before anything is
                        // fired.
                        AIBrain? cleanerToFire = GetRandomStaffMemberOfJob(EStaffJobType.Cleaning);
                        if (cleanerToFire == null)
                        {
                            return EffectResponse.Failure(request.ID, "No cleaning staff members to fire.");
                        }
                        FireStaffMember(cleanerToFire);
                        break;
                    case "fire_maintenance":
                        AIBrain? maintenanceToFire = GetRandomStaffMemberOfJob(EStaffJobType.Maintenance);
                        if (maintenanceToFire == null)
                        {
                            return EffectResponse.Failure(request.ID, "No maintenance staff members to fire.");
                        }
                        FireStaffMember(maintenanceToFire);
                        break;
                    case "fire_ticket_agent":
                        // Ticket agents are looked up as SecurityGuard, the same job type used
                        // when they are hired.
                        AIBrain? ticketAgentToFire = GetRandomStaffMemberOfJob(EStaffJobType.SecurityGuard);
                        if (ticketAgentToFire == null)
                        {
                            return EffectResponse.Failure(request.ID, "No ticket agent staff members to fire.");
                        }
                        FireStaffMember(ticketAgentToFire);
                        break;
                    case "fire_healer":
                        AIBrain? healerToFire = GetRandomStaffMemberOfJob(EStaffJobType.Healer);
                        if (healerToFire == null)
                        {
                            return EffectResponse.Failure(request.ID, "No healer staff members to fire.");
                        }
                        FireStaffMember(healerToFire);
                        break;
                    case "fire_vendor":
                        AIBrain? vendorToFire = GetRandomStaffMemberOfJob(EStaffJobType.Vendor);
                        if (vendorToFire == null)
                        {
                            return EffectResponse.Failure(request.ID, "No vendor staff members to fire.");
                        }
                        FireStaffMember(vendorToFire);
                        break;
                    case "fire_restocker":
                        AIBrain? restockerToFire = GetRandomStaffMemberOfJob(EStaffJobType.Restocker);
                        if (restockerToFire == null)
                        {
                            return EffectResponse.Failure(request.ID, "No restocker staff members to fire.");
                        }
                        FireStaffMember(restockerToFire);
                        break;
                    case "fire_paramedic":
                        AIBrain? paramedicToFire = GetRandomStaffMemberOfJob(EStaffJobType.Paramedic);
                        if (paramedicToFire == null)
                        {
                            return EffectResponse.Failure(request.ID, "No paramedic staff members to fire.");
                        }
                        FireStaffMember(paramedicToFire);
                        break;
                    case "fire_builder":
                        AIBrain? builderToFire = GetRandomStaffMemberOfJob(EStaffJobType.Builder);
                        if (builderToFire == null)
                        {
                            return EffectResponse.Failure(request.ID, "No builder staff members to fire.");
                        }
                        FireStaffMember(builderToFire);
                        break;
                    case "fire_jack_of_all_trades":
                        AIBrain? jackToFire = GetRandomStaffMemberOfJob(EStaffJobType.JackOfAllTrades);
                        if (jackToFire == null)
                        {
                            return EffectResponse.Failure(request.ID, "No jack of all trades staff members to fire.");
                        }
                        FireStaffMember(jackToFire);
                        break;
                    case "increase_staff_capacity":
                        // StaffManager was checked non-null at the start, so this repeated check
                        // fails only if the manager disappeared during the request.
                        var staffMgrInc = gameManager?.StaffManager;
                        if (staffMgrInc == null)
                        {
                            return EffectResponse.Failure(request.ID, "Staff manager not available.");
                        }
                        // Capacity grows by exactly one per request and has no upper limit here. A
                        // cap of 10 becomes 11, and the notification shows both numbers.
                        int oldCapacity = staffMgrInc.CurrentMaxStaffCapacity;
                        int newCapacity = oldCapacity + 1;
                        // Writing the property on the host's StaffManager is the whole effect.
                        // CreateNewStaff's capacity check reads the same CurrentMaxStaffCapacity,
                        // so the next hire sees the raised cap.
                        staffMgrInc.CurrentMaxStaffCapacity = newCapacity;
                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Increased staff capacity from {oldCapacity} to {newCapacity}");
                        NotificationHelper.ShowStaffCapacityIncreased(request, oldCapacity, newCapacity);
                        break;
                    // Reached by any code that has no case above.
                    default:
                        return EffectResponse.Failure(request.ID, "Invalid action specified.");
                }

                // Hire results settle in three tiers: a brain was found, so name it and succeed; a
                // hire was queued, so succeed; otherwise nobody was hired, and the failure names
                // the capacity when that was the cause.
                if (normalizedCode.StartsWith("hire_"))
                {
                    // A found brain is the strongest result: its nameplate is relabelled and the
                    // request succeeds without any look at capacity.
                    if (hiredStaff != null)
                    {
                        // Set nameplate to username
                        hiredStaff.Nameplate.text = viewerName;
                        // The nameplate gets the raw viewer name, while CreateNewStaff may have
                        // stored a suffixed, unique form in the staff data or StaffInfo. The two
                        // can therefore differ, for example a nameplate reading "Viewer" over a
                        // stored name "Viewer0427".
                        CrowdControlMod.Instance.Logger.Msg("StaffHiringEffects: Set nameplate to '" + viewerName + "' for found staff");
                        return EffectResponse.Success(request.ID, null);
                    }
                    else if (_hireQueued)
                    {
                        // A queued hire succeeds without the capacity check. The new member may
                        // already count toward CurrentStaffCount, and a check could then find the
                        // roster full and report a failure for a hire that went through.
                        CrowdControlMod.Instance.Logger.Msg("StaffHiringEffects: Hire queued asynchronously; skipping capacity check.");
                        return EffectResponse.Success(request.ID, null);
                    }
                    else
                    {
                        // Nobody was hired: check whether the capacity was the cause
                        int maxCapacity = gameManager?.StaffManager?.CurrentMaxStaffCapacity ?? 1;
                        // The fallbacks of 1 for capacity and 0 for count only apply if the
                        // manager vanished mid-request; they let the check pass. Example: 10 staff
                        // with capacity 10 gives a failure naming "10/10". 9 with capacity 10
                        // gives the plain failure below.
                        int currentStaffCount = gameManager?.StaffManager?.CurrentStaffCount ?? 0;
                        if (currentStaffCount >= maxCapacity)
                        {
                            return EffectResponse.Failure(request.ID, $"Cannot hire - at max capacity (StaffManager: {currentStaffCount}/{maxCapacity})");
                        }
                        // Reached when there was room but every hire route failed, for example
                        // when no generation settings or no usable hire method were found.
                        return EffectResponse.Failure(request.ID, "Unable to hire staff.");
                    }
                }

                // Only fire and capacity codes reach this line, since every hire code returns from
                // the block above.
                return EffectResponse.Success(request.ID, null);
            }
            catch (Exception ex)
            {
                // The full exception, stack trace included, goes to the log. The response carries
                // a null message.
                CrowdControlMod.Instance.Logger.Error($"Crowd Control Error: {ex}");
                return EffectResponse.Failure(request.ID, null);
            }
        }

        /// <summary>
        /// Hires one staff member of jobType on the server and tries to return its AIBrain. Steps,
        /// in order: snapshot existing brain ids; check capacity; build staff data through the
        /// generation settings; pick and invoke a hire method; then find the new brain by comparing
        /// ids against the snapshot. A null return means either failure or a hire whose brain is
        /// not visible yet. Callers tell these apart through _hireQueued, which every hire whose
        /// brain is not handed back sets.
        /// </summary>
        private AIBrain? CreateNewStaff(EStaffJobType jobType, string? viewerName = null)
        {
            // Every place that sets _hireQueued returns right after, so an exception caught at the
            // end of this method always leaves the field false and Start reports a failure.
            try
            {
                // Use reflection to access the GameManager and create a new staff member
                // This mimics what the vanilla game does when hiring staff
                GameManager? gameManager = ReflectionEx.GetGameManager();
                // Start checked the same manager, but this method fetches it again. If it is gone,
                // the method returns null with no queued hire.
                if (gameManager == null)
                {
                    CrowdControlMod.Instance.Logger.Warning("StaffHiringEffects: GameManager missing.");
                    return null;
                }

                // Record existing staff NetworkObjectIds before hiring to identify the new staff later
                var existingStaffIds = new System.Collections.Generic.HashSet<ulong>();
                // The snapshot must be taken before any hire call, because the brain search at the
                // end treats every brain whose NetworkObjectId is missing here as new. Errors are
                // swallowed and leave a partial or empty set. In that case more existing staff
                // look new, and the search relies on preferring unnamed brains and the highest id.
                try
                {
                    if (gameManager.AINetManager?.AIBrains != null)
                    {
                        for (int i = 0; i < gameManager.AINetManager.AIBrains.Count; i++)
                        {
                            var brain = gameManager.AINetManager.AIBrains[i];
                            try
                            {
                                var staffInfoProp = brain.GetType().GetProperty("StaffInfo", BindingFlags.Public | BindingFlags.Instance);
                                if (staffInfoProp != null)
                                {
                                    // Only the brain's type is tested for a public StaffInfo
                                    // property, not its value. Each brain whose type has that
                                    // property gets its id recorded.
                                    existingStaffIds.Add(brain.NetworkObjectId);
                                }
                            }
                            catch { }
                        }
                    }
                }
                catch { }

                // A missing StaffManager ends the attempt with null and _hireQueued false, which
                // Start turns into a failure.
                StaffManager staffManager = gameManager.StaffManager;
                if (staffManager == null)
                {
                    CrowdControlMod.Instance.Logger.Warning("StaffHiringEffects: StaffManager missing.");
                    return null;
                }

                // Check capacity directly from StaffManager, not AIBrains count
                // AIBrains might include leftover brains that don't have StaffInfo, which would incorrectly block hiring
                int maxCaps = staffManager.CurrentMaxStaffCapacity;
                int maxCapacity = maxCaps;
                // currentStaffCount is read once here and reused later as the baseline. After a
                // hire call, a CurrentStaffCount above it counts as proof that someone was added,
                // for example 4 before and 5 after.
                int currentStaffCount = staffManager.CurrentStaffCount;
                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Capacity check - StaffManager count: {currentStaffCount}, Max capacity: {maxCapacity}");

                // Equal counts already block. With 6 staff and a cap of 6 the method returns null
                // without trying any hire, and Start re-reads the same numbers to report "6/6".
                if (currentStaffCount >= maxCapacity)
                {
                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Cannot hire - at max capacity (StaffManager: {currentStaffCount}, max: {maxCapacity})");
                    return null;
                }

                // AINetManager is needed at the end to find the new brain. Without it nothing is
                // hired at all.
                if (gameManager.AINetManager == null)
                {
                    CrowdControlMod.Instance.Logger.Warning("StaffHiringEffects: AINetManager missing.");
                    return null;
                }

                // The settings instance is exposed under obfuscated static property names
                Type gameSettingsType = typeof(GameSettings);

                object? settings = null;
                // The two static property names are tried in order, and the first that exists and
                // yields a non-null value supplies the settings. When neither does, settings stays
                // null and the generation settings check below ends the attempt.
                foreach (string propName in new[] { "yis", "balr" })
                {
                    PropertyInfo? prop = gameSettingsType.GetProperty(propName, BindingFlags.Public | BindingFlags.Static);
                    if (prop != null)
                    {
                        settings = prop.GetValue(null, null);
                        if (settings != null) break;
                    }
                }

                object? staffGenSettings = null;
                if (settings != null)
                {
                    // The generation settings object is read by name from the settings instance.
                    // Every later strategy calls methods on it, so it must exist before any hire
                    // is tried.
                    PropertyInfo? staffGenProp = settings.GetType().GetProperty("StaffGenerationSettings", BindingFlags.Public | BindingFlags.Instance);
                    if (staffGenProp != null)
                    {
                        staffGenSettings = staffGenProp.GetValue(settings, null);
                    }
                }

                // Without generation settings no hire method is attempted at all. The method
                // returns null with _hireQueued false, which Start reports as a failure.
                if (staffGenSettings == null)
                {
                    CrowdControlMod.Instance.Logger.Warning("StaffHiringEffects: StaffGenerationSettings missing.");
                    return null;
                }

                // Get the staff data to hire (we need StaffStats, not Staff object)
                // First, try using StaffGenerationSettingsSO which has eje method
                object? staffData = null;
                try
                {
                    // This first strategy runs only when the generation settings really are a
                    // StaffGenerationSettingsSO. Otherwise the `as` cast yields null and the
                    // name-based fallbacks below take over.
                    var staffGenSettingsSO = staffGenSettings as Il2Cpp.StaffGenerationSettingsSO;
                    if (staffGenSettingsSO != null)
                    {
                        // Non-public members are included here. Most fallback lookups on the
                        // generation settings below search public instance methods only.
                        BindingFlags allBindings = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
                        // Initialize default brains first (eja method)
                        staffGenSettingsSO.GetType().GetMethod("eja", allBindings)?.Invoke(staffGenSettingsSO, null);
                        // Get StaffStats first (needed for eje method)
                        StaffStats? defaultStats = GetStaffStatsFromGenerationSettings(staffGenSettingsSO, jobType);
                        // The stats are wrapped in an Il2CppSystem.Nullable for the call. When
                        // GetStaffStatsFromGenerationSettings finds none, null is passed in that
                        // slot instead.
                        Il2CppSystem.Nullable<StaffStats>? nullableStats = defaultStats.HasValue ? new Il2CppSystem.Nullable<StaffStats>(defaultStats.Value) : null;

                        // Try to find the staff data generation method
                        string[] possibleMethodNames = { "eje", "GenerateStaffData", "CreateStaffData", "GetStaffData" };
                        // Names are tried in order, and the first that returns non-null data wins.
                        // A three-parameter method receives (jobType, stats, true) and a
                        // two-parameter one receives (jobType, stats). Any other parameter count
                        // is skipped without a call.
                        foreach (string methodName in possibleMethodNames)
                        {
                            MethodInfo? method = staffGenSettingsSO.GetType().GetMethod(methodName, allBindings);
                            if (method != null)
                            {
                                ParameterInfo[] parameters = method.GetParameters();
                                if (parameters.Length == 3)
                                {
                                    // An argument that does not fit the real parameter types makes
                                    // Invoke throw. That leaves the loop and lands in the catch
                                    // below, so later names in this list are not tried.
                                    staffData = method.Invoke(staffGenSettingsSO, new object[] { jobType, nullableStats, true });
                                }
                                else if (parameters.Length == 2)
                                {
                                    staffData = method.Invoke(staffGenSettingsSO, new object[] { jobType, nullableStats });
                                }
                                if (staffData != null)
                                {
                                    // The viewer name is written into the data before the hire
                                    // call, so the spawned staff member carries it from the start.
                                    // SetStaffViewerName does nothing when the name is empty or
                                    // whitespace.
                                    SetStaffViewerName(ref staffData, viewerName);
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Generated Staff using StaffGenerationSettingsSO.{methodName} for {jobType}");
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception soEx)
                {
                    // Only the message is logged. staffData stays as it was, normally null, so the
                    // generic strategies below still run.
                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: StaffGenerationSettingsSO generation failed: {soEx.Message}");
                }

                // Find the AIBrainSO for this job type
                // Try AIBrainSO method as fallback
                object? brainSO = null;
                // A brain-asset method qualifies only with exactly one parameter whose type is
                // EStaffJobType. The first such method that returns non-null stops the search.
                string[] brainMethodNames = { "ejd", "GetAIBrainSO", "GetAIBrain", "GetStaffAIBrain" };

                MethodInfo? brainMethod = null;
                foreach (string methodName in brainMethodNames)
                {
                    brainMethod = staffGenSettings.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
                    if (brainMethod != null)
                    {
                        ParameterInfo[] methodParams = brainMethod.GetParameters();
                        if (methodParams.Length == 1 && methodParams[0].ParameterType == jobType.GetType())
                        {
                            brainSO = brainMethod.Invoke(staffGenSettings, new object[] { jobType });
                            if (brainSO != null)
                            {
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found AIBrainSO using method {methodName}");
                                break;
                            }
                        }
                    }
                }

                // A missing brain asset does not stop the attempt. It is logged, with a separate
                // message for paramedics, and generation continues.
                if (brainSO == null)
                {
                    if (jobType == EStaffJobType.Paramedic)
                    {
                        CrowdControlMod.Instance.Logger.Warning("StaffHiringEffects: No AIBrainSO found for Paramedic - this might be why hiring fails. Will try to generate staff data anyway.");
                    }
                    else
                    {
                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: No AIBrainSO found for job type {jobType} - will try to generate staff data anyway");
                    }
                }
                else
                {
                    // Debug: log what AIBrainSO type we got for Paramedic
                    if (jobType == EStaffJobType.Paramedic)
                    {
                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found AIBrainSO for Paramedic: {brainSO.GetType().Name}");
                    }
                }

                // Try to get staff data generation method (only if SO method didn't work)
                if (staffData == null)
                {
                    // This second strategy runs only when the first produced no data. Names are
                    // tried in order over public instance methods of the generation settings. Each
                    // candidate is called according to its parameter count: one, three with a bool
                    // last, or none. Other shapes are skipped.
                    string[] generateMethodNames = { "eje", "bbhi", "bcuf", "bcug", "bbhm", "bbhn", "bbho", "bbhp", "bbhq", "bbhr", "bbhs",
                        "GenerateStaffData", "CreateStaffData", "GetStaffData" };

                    MethodInfo? generateMethod = null;
                    foreach (string methodName in generateMethodNames)
                    {
                        generateMethod = staffGenSettings.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
                        if (generateMethod != null)
                        {
                            // Check if this method takes EStaffJobType as parameter
                            ParameterInfo[] methodParams = generateMethod.GetParameters();
                            // A one-parameter method receives jobType whatever its declared type.
                            // A mismatch throws inside the try, is logged, and the loop moves on
                            // to the next name.
                            if (methodParams.Length == 1)
                            {
                                try
                                {
                                    staffData = generateMethod.Invoke(staffGenSettings, new object[] { jobType });
                                    if (staffData != null)
                                    {
                                        SetStaffViewerName(ref staffData, viewerName);
                                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Generated staff data using method {methodName}");
                                        break;
                                    }
                                }
                                catch (Exception innerEx)
                                {
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Method {methodName} failed: {innerEx.Message}");
                                }
                            }
                            else if (methodParams.Length == 3 && methodParams[0].ParameterType == typeof(EStaffJobType) && methodParams[2].ParameterType == typeof(bool))
                            {
                                // eje(EStaffJobType, Nullable<StaffStats>, bool) - need to create nullable StaffStats
                                try
                                {
                                    // For the three-parameter shape the middle argument is built
                                    // from the declared parameter type, so it matches whatever
                                    // nullable wrapper the method expects.
                                    object? nullableStats = null;
                                    // Try to get default StaffStats from GameSettings first
                                    StaffStats? defaultStats = GetStaffStatsFromGenerationSettings(staffGenSettings, jobType);
                                    // With default stats and a value-type slot, the slot gets
                                    // those stats. With a value-type slot but no stats, a default
                                    // instance is created, which for a System.Nullable<T> slot is
                                    // null once boxed. When the slot is not a value type, null is
                                    // passed.
                                    if (defaultStats.HasValue && methodParams[1].ParameterType.IsValueType)
                                    {
                                        // Create a nullable StaffStats with the default stats
                                        nullableStats = Activator.CreateInstance(methodParams[1].ParameterType, new object[] { defaultStats.Value });
                                    }
                                    else if (methodParams[1].ParameterType.IsValueType)
                                    {
                                        // Create a nullable with default constructor (null/unset state)
                                        nullableStats = Activator.CreateInstance(methodParams[1].ParameterType);
                                    }

                                    // Invoke with job type, nullable StaffStats, and hiring=true
                                    staffData = generateMethod.Invoke(staffGenSettings, new object[] { jobType, nullableStats, true });
                                    if (staffData != null)
                                    {
                                        SetStaffViewerName(ref staffData, viewerName);
                                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Generated staff data using method {methodName}(EStaffJobType, Nullable<StaffStats>, bool)");
                                        break;
                                    }
                                }
                                catch (Exception innerEx)
                                {
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Method {methodName} (3 params) failed: {innerEx.Message}");
                                }
                            }
                            else if (methodParams.Length == 0)
                            {
                                // Method takes no parameters - might return a dictionary
                                try
                                {
                                    // A method without parameters is accepted only if it returns a
                                    // System.Collections.Generic.Dictionary. The entry for jobType
                                    // is read through its get_Item indexer. A missing key throws;
                                    // the empty catch swallows it and the loop moves on.
                                    var result = generateMethod.Invoke(staffGenSettings, null);
                                    if (result != null)
                                    {
                                        var resultType = result.GetType();
                                        if (resultType.IsGenericType && resultType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.Dictionary<,>))
                                        {
                                            var itemMethod = resultType.GetMethod("get_Item");
                                            if (itemMethod != null)
                                            {
                                                try
                                                {
                                                    staffData = itemMethod.Invoke(result, new object[] { jobType });
                                                    if (staffData != null)
                                                    {
                                                        SetStaffViewerName(ref staffData, viewerName);
                                                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Got staff data from {methodName} dictionary");
                                                        break;
                                                    }
                                                }
                                                catch { }
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }

                // Last resort: try properties
                if (staffData == null)
                {
                    // This last property lookup only fills brainSO and never sets staffData. When
                    // staffData is still null here, the direct-hire block below runs next.
                    PropertyInfo? allBrainsProp = staffGenSettings.GetType().GetProperty("AIJobBrains", BindingFlags.Public | BindingFlags.Instance);
                    if (allBrainsProp != null)
                    {
                        var allBrains = allBrainsProp.GetValue(staffGenSettings, null);
                        if (allBrains != null)
                        {
                            var allBrainsType = allBrains.GetType();
                            if (allBrainsType.IsGenericType)
                            {
                                var itemMethod = allBrainsType.GetMethod("get_Item");
                                if (itemMethod != null)
                                {
                                    try
                                    {
                                        var brain = itemMethod.Invoke(allBrains, new object[] { jobType });
                                        if (brain != null)
                                        {
                                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found AIBrainSO from AIJobBrains property");
                                            brainSO = brain;
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }

                // hireSuccess is shared by every hire route below. A route that sets it true
                // either returns at once with a queued hire or lets the brain search at the end
                // run.
                bool hireSuccess = false;
                MethodInfo? jobTypeMethod = null;

                // Only try direct hire if we couldn't generate staff data
                if (staffData == null)
                {
                    // IL2CPP-safe hiring: Try methods that don't require serialization
                    string[] hireMethodNames = { "evo", "HireStaff", "AddStaff", "CreateStaff", "edh" };
                    // This direct route runs only without staff data. Each name is looked up among
                    // public instance methods of StaffManager. A method qualifies if its first
                    // parameter is EStaffJobType, any enum, or int, and it is called with jobType
                    // alone or with (jobType, true). The first call that succeeds returns null
                    // with _hireQueued set.
                    foreach (string methodName in hireMethodNames)
                    {
                        MethodInfo? method = staffManager.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
                        if (method != null)
                        {
                            ParameterInfo[] parameters = method.GetParameters();
                            if (parameters.Length >= 1)
                            {
                                try
                                {
                                    // A Staff first parameter would need a built Staff object,
                                    // which this route does not have, so such a method is passed
                                    // over by the continue below.
                                    Type paramType = parameters[0].ParameterType;
                                    // Skip if it takes a Staff object (would cause serialization)
                                    if (paramType == typeof(Il2Cpp.Staff)) continue;

                                    // Accept EStaffJobType or any enum type
                                    if (paramType == typeof(EStaffJobType) || paramType.IsEnum || paramType == typeof(int))
                                    {
                                        object? result = null;
                                        if (parameters.Length == 1)
                                        {
                                            result = method.Invoke(staffManager, new object[] { jobType });
                                        }
                                        else if (parameters.Length == 2 && parameters[1].ParameterType == typeof(bool))
                                        {
                                            result = method.Invoke(staffManager, new object[] { jobType, true });
                                        }

                                        // A void method makes Invoke return null, so it never
                                        // counts as a success here. A bool result counts as its
                                        // own value, and any other non-null result counts as
                                        // success.
                                        if (result != null)
                                        {
                                            if (result is bool)
                                            {
                                                hireSuccess = (bool)result;
                                            }
                                            else
                                            {
                                                hireSuccess = true;
                                            }
                                            // Returns null with _hireQueued set, so Start reports
                                            // the hire without a capacity check that may already
                                            // count the new staff member.
                                            if (hireSuccess)
                                            {
                                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully hired staff using {methodName} method");
                                                // Staff will appear via network spawn, return null and let network system handle it
                                                _hireQueued = true;
                                                return null;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Method {methodName} failed: {ex.Message}");
                                }
                            }
                        }
                    }

                    // Any success would have returned above, so none of the direct methods worked.
                    // The attempt ends with null and no queued hire.
                    if (!hireSuccess)
                    {
                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Could not generate staff data or hire staff directly for job type {jobType}");
                        return null;
                    }
                }

                // If we have staffData, use StaffGenerationSettings approach
                if (staffData != null)
                {
                    // Log what we generated for debugging
                    string generatedName = staffData?.GetType().GetProperty("Name")?.GetValue(staffData)?.ToString() ?? "Unknown";
                    // Every path through the direct-hire block returns, so staffData is non-null
                    // from here on. Its runtime type drives the parameter matching in the
                    // hire-method search below.
                    var staffDataType = staffData?.GetType();
                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Generated staff data for {jobType} - Name: {generatedName}, Type: {staffDataType?.Name}");

                    // The hire method is chosen by priority: HireStaff_Rpc taking a Staff, then
                    // evo when its first parameter accepts the data type, then any overload from a
                    // list of names that accepts it. A job-type method is searched for only when
                    // all three fail, so hireMethod and jobTypeMethod are never both set.
                    MethodInfo? hireMethod = null;

                    // First try HireStaff_Rpc
                    MethodInfo? hireRpcMethod = staffManager.GetType().GetMethod("HireStaff_Rpc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (hireRpcMethod != null)
                    {
                        ParameterInfo[] rpcParams = hireRpcMethod.GetParameters();
                        // The first parameter is matched either by the type name "Staff" or by the
                        // exact Il2Cpp.Staff type. A HireStaff_Rpc with any other first parameter
                        // is ignored.
                        if (rpcParams.Length >= 1)
                        {
                            // It takes a Staff object (released build)
                            if (rpcParams[0].ParameterType.Name == "Staff" || rpcParams[0].ParameterType == typeof(Il2Cpp.Staff))
                            {
                                hireMethod = hireRpcMethod;
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found HireStaff_Rpc(Staff) method - this is the new hire method (replaces evo)");
                            }
                        }
                    }

                    // If not found, try the original evo method (for older builds)
                    if (hireMethod == null)
                    {
                        MethodInfo? evoMethod = staffManager.GetType().GetMethod("evo", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                        if (evoMethod != null)
                        {
                            ParameterInfo[] evoParams = evoMethod.GetParameters();
                            // IsAssignableFrom also admits base types, so a first parameter
                            // declared as object or as a base class of the data type matches too.
                            if (evoParams.Length >= 1)
                            {
                                // Check if it takes StaffStats directly
                                if (evoParams[0].ParameterType == staffDataType || evoParams[0].ParameterType.IsAssignableFrom(staffDataType))
                                {
                                    hireMethod = evoMethod;
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found evo method with StaffStats parameter - using original method");
                                }
                            }
                        }
                    }

                    // Look for any method that takes StaffStats as first parameter
                    if (hireMethod == null)
                    {
                        // GetMethods filtered by name is used so that every overload is seen;
                        // GetMethod by name alone throws AmbiguousMatchException when a name is
                        // overloaded. The first overload whose first parameter accepts the data
                        // wins, with names tried in list order.
                        string[] hireMethodNames = { "HireStaff", "AddStaff", "CreateStaff", "SpawnStaff", "evo" };
                        foreach (string methodName in hireMethodNames)
                        {
                            var methods = staffManager.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                                .Where(m => m.Name == methodName);

                            foreach (var method in methods)
                            {
                                ParameterInfo[] methodParams = method.GetParameters();
                                if (methodParams.Length >= 1)
                                {
                                    // Check if first parameter is StaffStats or a base type (Nullable<StaffStats>)
                                    if (methodParams[0].ParameterType == staffDataType ||
                                        methodParams[0].ParameterType.IsAssignableFrom(staffDataType))
                                    {
                                        hireMethod = method;
                                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found hire method that accepts StaffStats: {methodName}");
                                        break;
                                    }
                                }
                            }
                            if (hireMethod != null) break;
                        }
                    }

                    // Try to find hire method with job type (bbsb, etc.)
                    if (hireMethod == null)
                    {
                        // Runs only when no hire method accepting the data exists. The first
                        // overload of these names whose first parameter is EStaffJobType becomes
                        // jobTypeMethod.
                        string[] jobTypeMethodNames = { "bbsb", "bbsc", "bbsd", "bbsf" };
                        foreach (string methodName in jobTypeMethodNames)
                        {
                            var methods = staffManager.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                                .Where(m => m.Name == methodName);

                            foreach (var method in methods)
                            {
                                ParameterInfo[] methodParams = method.GetParameters();
                                if (methodParams.Length >= 1 && methodParams[0].ParameterType == typeof(EStaffJobType))
                                {
                                    jobTypeMethod = method;
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found job type method: {methodName}");
                                    break;
                                }
                            }
                            if (jobTypeMethod != null) break;
                        }
                    }

                    // Special logging for paramedic methods
                    if (jobType == EStaffJobType.Paramedic && jobTypeMethod == null && hireMethod == null)
                    {
                        // This search runs for paramedics only when neither method was found, so
                        // a paramedic is never hired twice for one request.
                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: [PARAMEDIC] No method found in standard list that accepts EStaffJobType. Searching all methods...");
                        // jobTypeMethods is a deferred query, evaluated again by each
                        // FirstOrDefault, Take, Count and First below. It yields every instance
                        // method whose first parameter is EStaffJobType.
                        var allMethods = staffManager.GetType()
                            .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                        // Look for methods that might accept EStaffJobType
                        var jobTypeMethods = allMethods.Where(m =>
                            m.GetParameters().Length > 0 &&
                            m.GetParameters()[0].ParameterType == typeof(EStaffJobType));

                        // Prioritize methods that look like they're used for direct hiring (not timers/events)
                        string[] preferredMethodNames = { "bbsb", "bbsc", "bbsd", "bbsf" };
                        foreach (string preferredName in preferredMethodNames)
                        {
                            var preferredMethod = jobTypeMethods.FirstOrDefault(m => m.Name == preferredName);
                            if (preferredMethod != null)
                            {
                                jobTypeMethod = preferredMethod;
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: [PARAMEDIC] Found preferred method: {preferredName}");
                                break;
                            }
                        }

                        // Logging stops after ten signatures, however many methods match.
                        foreach (var method in jobTypeMethods.Take(10)) // Log first 10
                        {
                            string methodSig = $"{method.Name}(" + string.Join(", ", method.GetParameters().Select(p => $"{p.ParameterType.Name} {p.Name}")) + ")";
                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: [PARAMEDIC] Found method accepting EStaffJobType: {methodSig}");
                        }

                        // If still not found, use the first method that accepts EStaffJobType
                        if (jobTypeMethod == null && jobTypeMethods.Count() > 0)
                        {
                            // Falls back to the first matching method in the order reflection
                            // returned them, with no check of its name.
                            jobTypeMethod = jobTypeMethods.First();
                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: [PARAMEDIC] Using first available method: {jobTypeMethod.Name}");
                        }
                    }

                    // Call jobTypeMethod FIRST to actually hire the staff
                    if (jobTypeMethod != null)
                    {
                        // The call shape follows the signature. (job, bool) is tried with true,
                        // then false; (job, int) with 1, then 0; (job) is called alone; any longer
                        // signature is padded by type. The (bool) casts throw when the method
                        // returns something other than a bool, and that exception lands in the
                        // catch below.
                        ParameterInfo[] jobTypeParams = jobTypeMethod.GetParameters();

                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found jobTypeMethod: {jobTypeMethod.Name}({string.Join(", ", jobTypeParams.Select(p => $"{p.ParameterType.Name} {p.Name}"))})");

                        try
                        {
                            if (jobTypeParams.Length == 2 && jobTypeParams[1].ParameterType == typeof(bool))
                            {
                                hireSuccess = (bool)jobTypeMethod.Invoke(staffManager, new object[] { jobType, true });
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Called {jobTypeMethod.Name}({jobType}, true) - Result: {hireSuccess}");
                                // If that didn't work, try with false
                                if (!hireSuccess)
                                {
                                    hireSuccess = (bool)jobTypeMethod.Invoke(staffManager, new object[] { jobType, false });
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Called {jobTypeMethod.Name}({jobType}, false) - Result: {hireSuccess}");
                                }
                            }
                            else if (jobTypeParams.Length == 2 && jobTypeParams[1].ParameterType == typeof(int))
                            {
                                hireSuccess = (bool)jobTypeMethod.Invoke(staffManager, new object[] { jobType, 1 });
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Called {jobTypeMethod.Name}({jobType}, 1) - Result: {hireSuccess}");
                                if (!hireSuccess)
                                {
                                    hireSuccess = (bool)jobTypeMethod.Invoke(staffManager, new object[] { jobType, 0 });
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Called {jobTypeMethod.Name}({jobType}, 0) - Result: {hireSuccess}");
                                }
                            }
                            else if (jobTypeParams.Length == 1)
                            {
                                // Only job type
                                var result = jobTypeMethod.Invoke(staffManager, new object[] { jobType });
                                // A bool return counts as itself. Any other non-null return counts
                                // as success, and null, including the result of a void method,
                                // counts as failure.
                                hireSuccess = result is bool b ? b : (result != null);
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Called {jobTypeMethod.Name}({jobType}) - Result: {hireSuccess}");
                                // Log what the method returned
                                if (result != null && !(result is bool))
                                {
                                    // Only logged when the method hands back an AIBrain. The brain
                                    // used for naming is still found by the search at the end.
                                    var aiBrainResult = result as AIBrain;
                                    if (aiBrainResult != null)
                                    {
                                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: {jobTypeMethod.Name} returned staff member directly: {aiBrainResult.StaffInfo.Value.Name} ({aiBrainResult.StaffInfo.Value.JobType})");
                                    }
                                }
                            }
                            else
                            {
                                // Try with default/null for extra parameters
                                var parametersList = new System.Collections.Generic.List<object>() { jobType };
                                // Each extra parameter is padded by type: bool gets true, int gets
                                // 1, float gets 1f, and anything else gets null. A method
                                // (EStaffJobType, bool, float, string) is therefore called with
                                // (jobType, true, 1f, null).
                                for (int i = 1; i < jobTypeParams.Length; i++)
                                {
                                    if (jobTypeParams[i].ParameterType == typeof(bool))
                                    {
                                        parametersList.Add(true);
                                    }
                                    else if (jobTypeParams[i].ParameterType == typeof(int))
                                    {
                                        parametersList.Add(1);
                                    }
                                    else if (jobTypeParams[i].ParameterType == typeof(float))
                                    {
                                        parametersList.Add(1f);
                                    }
                                    else
                                    {
                                        parametersList.Add(null);
                                    }
                                }
                                var result = jobTypeMethod.Invoke(staffManager, parametersList.ToArray());
                                hireSuccess = result is bool b ? b : (result != null);
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Called {jobTypeMethod.Name} with {parametersList.Count} parameters - Result: {hireSuccess}");
                            }

                            // A true result only logs here. The method goes on instead of
                            // returning, and a later step decides whether the hire is reported as
                            // found or queued.
                            if (hireSuccess)
                            {
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: {jobTypeMethod.Name} returned true for {jobType} - this may be validation only. Will try actual hire methods.");
                                // DON'T return yet - methods may return true without creating staff
                                // Continue to try other methods that actually create staff
                            }
                            else
                            {
                                // A false result writes up to ten StaffManager method signatures
                                // with hire-related names to the log, so methods can be matched by
                                // name.
                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: {jobTypeMethod.Name} returned false. Method signature: {jobTypeMethod.Name}({string.Join(", ", jobTypeParams.Select(p => $"{p.ParameterType.Name} {p.Name}"))})");
                                // Log all available hire methods for debugging
                                var allMethods = staffManager.GetType()
                                    .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                                    .Where(m => m.Name.Contains("Hire") || m.Name.Contains("Staff") || m.Name == "evo" || m.Name.Contains("Add") || m.Name.Contains("Create"));
                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Available hire-related methods:");
                                foreach (var method in allMethods.Take(10))
                                {
                                    string methodSig = $"{method.Name}(" + string.Join(", ", method.GetParameters().Select(p => $"{p.ParameterType.Name} {p.Name}")) + ")";
                                    CrowdControlMod.Instance.Logger.Warning($"  - {methodSig}");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any throw, including a failed bool cast, leaves hireSuccess at its
                            // last value. Only the exception and its inner one are logged.
                            CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Failed to call {jobTypeMethod.Name} with job type: {ex.Message}");
                            if (ex.InnerException != null)
                            {
                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Inner exception: {ex.InnerException.Message}");
                            }
                        }
                    }

                    // Now try the hire method with StaffStats
                    bool calledHireMethod = false;
                    // Two argument shapes are handled. Either the data fits the first parameter
                    // directly, or the first parameter is named Staff while the data type is named
                    // StaffStats, and then a Staff object is built from the stats first.
                    // calledHireMethod turns true only after an Invoke returns without throwing.
                    if (hireMethod != null)
                    {
                        ParameterInfo[] hireMethodParams = hireMethod.GetParameters();
                        // A parameterless hire method leaves this null. That fails both shape
                        // tests and reaches the mismatch warning.
                        Type? expectedHireParamType = hireMethodParams.Length > 0 ? hireMethodParams[0].ParameterType : null;

                        try
                        {
                            // Check if expected parameter type is a base type (like Nullable<StaffStats>) that StaffStats can be assigned to
                            if (expectedHireParamType != null && staffDataType != null &&
                                expectedHireParamType.IsAssignableFrom(staffDataType))
                            {
                                // StaffStats is compatible with the expected parameter type
                                if (hireMethodParams.Length == 2 && hireMethodParams[1].ParameterType == typeof(bool))
                                {
                                    // hireMethod(StaffStats, bool)
                                    hireSuccess = (bool)hireMethod.Invoke(staffManager, new object[] { staffData, true });
                                    calledHireMethod = true;
                                }
                                else if (hireMethodParams.Length == 1)
                                {
                                    // hireMethod(StaffStats)
                                    var result = hireMethod.Invoke(staffManager, new object[] { staffData });
                                    hireSuccess = result is bool b ? b : (result != null);
                                    calledHireMethod = true;
                                }
                            }
                            else if (expectedHireParamType != null && staffDataType != null &&
                                     expectedHireParamType.Name == "Staff" && staffDataType.Name == "StaffStats")
                            {
                                // The method expects Staff, but we have StaffStats - need to create a Staff object
                                Type staffType = expectedHireParamType;

                                // First, try to find a constructor or method that accepts StaffStats
                                object? staffObj = null;

                                // Try constructor that might accept StaffStats
                                var staffConstructor = staffType.GetConstructor(new Type[] { staffDataType });
                                // A constructor taking exactly the data type is preferred.
                                // Otherwise a parameterless instance gets the data through its
                                // writable Stats property and, where possible, a JobType.
                                if (staffConstructor != null)
                                {
                                    staffObj = staffConstructor.Invoke(new object[] { staffData });
                                }
                                else
                                {
                                    // Try creating Staff via parameterless constructor and setting properties
                                    staffObj = Activator.CreateInstance(staffType);
                                    // Try to find a property to set the stats (probably 'Stats')
                                    var statsProperty = staffType.GetProperty("Stats", BindingFlags.Public | BindingFlags.Instance);
                                    // When Stats is missing or read-only, the object keeps its
                                    // default contents and is still passed to the hire method
                                    // below.
                                    if (statsProperty != null && statsProperty.CanWrite)
                                    {
                                        statsProperty.SetValue(staffObj, staffData);
                                        // Also try to set JobType if Staff has that property
                                        var jobTypeProperty = staffType.GetProperty("JobType", BindingFlags.Public | BindingFlags.Instance);
                                        if (jobTypeProperty != null && jobTypeProperty.CanWrite)
                                        {
                                            // JobType comes from the data's own JobType property
                                            // when it has one, and from the request's jobType
                                            // otherwise. A null value read from the data leaves
                                            // JobType unset.
                                            var staffDataJobTypeProp = staffDataType.GetProperty("JobType", BindingFlags.Public | BindingFlags.Instance);
                                            if (staffDataJobTypeProp != null)
                                            {
                                                var jobTypeValue = staffDataJobTypeProp.GetValue(staffData);
                                                if (jobTypeValue != null)
                                                {
                                                    jobTypeProperty.SetValue(staffObj, jobTypeValue);
                                                }
                                            }
                                            else
                                            {
                                                jobTypeProperty.SetValue(staffObj, jobType);
                                            }
                                        }
                                    }
                                }

                                if (staffObj != null)
                                {
                                    // Each SetStaffViewerName call draws its own suffix when the
                                    // viewer name is taken, so this Staff object may end up with a
                                    // different suffix than the data built earlier.
                                    SetStaffViewerName(ref staffObj, viewerName);
                                    // Log Staff object details for Paramedic
                                    if (jobType == EStaffJobType.Paramedic)
                                    {
                                        try
                                        {
                                            var objType = staffObj.GetType();
                                            var jobTypeProp = objType.GetProperty("JobType");
                                            var statsProp = objType.GetProperty("Stats");
                                            var nameProp = objType.GetProperty("Name");
                                            var sexProp = objType.GetProperty("Sex");
                                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: [PARAMEDIC] Created Staff object - JobType: {jobTypeProp?.GetValue(staffObj)}, Name: {nameProp?.GetValue(staffObj)}, Sex: {sexProp?.GetValue(staffObj)}, Has Stats: {statsProp?.GetValue(staffObj) != null}");
                                        }
                                        catch (Exception logEx)
                                        {
                                            CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: [PARAMEDIC] Could not log Staff properties: {logEx.Message}");
                                        }
                                    }

                                    // Now try calling hireMethod with the Staff object
                                    try
                                    {
                                        // Only (Staff, bool) with true and (Staff) are called. Any
                                        // other shape leaves calledHireMethod false, so the
                                        // last-resort block below tries the same method again.
                                        if (hireMethodParams.Length == 2 && hireMethodParams[1].ParameterType == typeof(bool))
                                        {
                                            hireSuccess = (bool)hireMethod.Invoke(staffManager, new object[] { staffObj, true });
                                            calledHireMethod = true;
                                        }
                                        else if (hireMethodParams.Length == 1)
                                        {
                                            var result = hireMethod.Invoke(staffManager, new object[] { staffObj });
                                            hireSuccess = result is bool b ? b : (result != null);
                                            calledHireMethod = true;
                                        }
                                        if (hireSuccess)
                                        {
                                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully created Staff from StaffStats and called {hireMethod.Name}");
                                        }
                                        else
                                        {
                                            // Log when method returns false but doesn't throw
                                            if (jobType == EStaffJobType.Paramedic)
                                            {
                                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: [PARAMEDIC] {hireMethod.Name} returned false (no exception, but hire failed)");
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Log exception for Paramedic
                                        if (jobType == EStaffJobType.Paramedic)
                                        {
                                            CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: [PARAMEDIC] Exception calling {hireMethod.Name}: {ex.Message}");
                                            if (ex.InnerException != null)
                                            {
                                                CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: [PARAMEDIC] Inner: {ex.InnerException.Message}");
                                            }
                                            // Both branches rethrow, the paramedic one after extra
                                            // error lines. The outer catch then logs the
                                            // exception, calledHireMethod stays false, and the
                                            // last-resort block below tries the same method again.
                                            throw;
                                        }
                                        throw; // Re-throw to be caught by outer catch block
                                    }
                                }
                                else
                                {
                                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Could not create Staff object from StaffStats");
                                }
                            }
                            else
                            {
                                // Parameter types don't match - log for debugging
                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Method {hireMethod.Name} parameter type mismatch: expects {expectedHireParamType?.Name}, got {staffDataType?.Name}");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Caught here are failed invokes, failed bool casts and rethrows from
                            // the Staff branch. Nothing is returned, so control moves on to the
                            // calledHireMethod check with that flag still false.
                            CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Failed to call {hireMethod.Name}: {ex.Message}");
                            // Check for inner exception
                            if (ex.InnerException != null)
                            {
                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Inner exception: {ex.InnerException.Message}");
                            }
                            // Special handling for Paramedic - log more details
                            if (jobType == EStaffJobType.Paramedic)
                            {
                                // For paramedics the full exception and every public property
                                // value of the data are logged. A getter that throws here is not
                                // caught by this block and reaches the method's outer catch.
                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: [PARAMEDIC] Exception details - Method: {hireMethod.Name}, Parameters: {string.Join(", ", hireMethod.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name))}, staffDataType: {staffDataType?.Name}");
                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: [PARAMEDIC] Full exception stack: {ex}");
                                if (staffData != null)
                                {
                                    var staffDataProps = staffData.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: [PARAMEDIC] StaffStats properties: {string.Join(", ", staffDataProps.Select(p => $"{p.Name}: {p.GetValue(staffData)}"))}");
                                }
                            }
                        }
                    }

                    // Check if hire succeeded
                    if (calledHireMethod)
                    {
                        // Once a call has returned normally, the outcome is settled here whatever
                        // the call returned. Returning now keeps the last-resort block from
                        // calling a hire method a second time and creating a duplicate worker.
                        if (!hireSuccess)
                        {
                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: {hireMethod.Name} invoked but returned false; assuming async hire succeeded and skipping duplicates.");
                        }
                        // _hireQueued makes Start report success without a capacity check.
                        _hireQueued = true;
                        return null;
                    }

                    // Last resort: try to create Staff object using Activator and set all properties
                    if (hireMethod != null)
                    {
                        // The last-resort block runs only when the chosen hire method threw or its
                        // signature fitted none of the shapes above. It builds a fresh Staff
                        // object with every writable string property non-null. It then judges
                        // success by the return value and by whether CurrentStaffCount rose.
                        ParameterInfo[] hireMethodParams = hireMethod.GetParameters();
                        Type? expectedHireParamType = hireMethodParams.Length > 0 ? hireMethodParams[0].ParameterType : null;

                        try
                        {
                            // If expected parameter is Staff and we have StaffStats, try to create Staff via Activator
                            if (expectedHireParamType != null && staffDataType != null &&
                                expectedHireParamType.Name == "Staff" && staffDataType.Name == "StaffStats")
                            {
                                // Create Staff object using Activator with IL2CPP support
                                Type staffType = typeof(Il2Cpp.Staff);
                                // Unlike the first attempt, the object here is always of type
                                // Il2Cpp.Staff, whatever the parameter type is.
                                object? staffObj = null;

                                // Try constructor that might accept StaffStats
                                var staffConstructor = staffType.GetConstructor(new Type[] { staffDataType });
                                // With a constructor taking the data type, only blanks are patched
                                // afterwards. Every writable string property that reads null or
                                // empty is set to "", then Name is filled in.
                                if (staffConstructor != null)
                                {
                                    staffObj = staffConstructor.Invoke(new object[] { staffData });

                                    // Even when staffData is passed to constructor, string fields may not be set
                                    // Check all string properties and set them if they're null/empty
                                    var stringProps = staffType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                        .Where(p => p.PropertyType == typeof(string) && p.CanWrite);
                                    foreach (var stringProp in stringProps)
                                    {
                                        var currentValue = stringProp.GetValue(staffObj);
                                        if (currentValue == null || string.IsNullOrEmpty(currentValue.ToString()))
                                        {
                                            // Set empty string to prevent null reference in serialization
                                            stringProp.SetValue(staffObj, "");
                                        }
                                    }

                                    // Explicitly handle Name property
                                    var nameProp = staffType.GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                                    // The blank pass has just set empty names to "", and this
                                    // check still catches them. The name is chosen in the order
                                    // viewer name, generated data name, then "Staff", and is made
                                    // unique before it is set.
                                    if (nameProp != null && nameProp.CanWrite)
                                    {
                                        var currentName = nameProp.GetValue(staffObj);
                                        if (currentName == null || string.IsNullOrEmpty(currentName.ToString()))
                                        {
                                            // Prefer the viewer name, then the generated name
                                            string? nameToSet = viewerName;
                                            if (string.IsNullOrEmpty(nameToSet) && staffData != null)
                                            {
                                                var staffDataNameProp = staffDataType.GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                                                if (staffDataNameProp != null)
                                                {
                                                    var staffDataName = staffDataNameProp.GetValue(staffData);
                                                    if (staffDataName != null && !string.IsNullOrEmpty(staffDataName.ToString()))
                                                    {
                                                        nameToSet = staffDataName.ToString();
                                                    }
                                                }
                                            }

                                            // If still no name, use fallback
                                            if (string.IsNullOrEmpty(nameToSet))
                                            {
                                                nameToSet = "Staff";
                                            }

                                            nameToSet = EnsureUniqueStaffNameStatic(gameManager, nameToSet);
                                            nameProp.SetValue(staffObj, nameToSet);
                                        }
                                    }
                                }
                                else
                                {
                                    // Create via parameterless constructor
                                    staffObj = Activator.CreateInstance(staffType);

                                    // Set Stats property
                                    var statsProperty = staffType.GetProperty("Stats", BindingFlags.Public | BindingFlags.Instance);
                                    // Without that constructor the object is assembled by hand:
                                    // Stats takes the data and JobType takes the request's
                                    // jobType, each only when writable.
                                    if (statsProperty != null && statsProperty.CanWrite)
                                    {
                                        statsProperty.SetValue(staffObj, staffData);
                                        // Set JobType
                                        var jobTypeProperty = staffType.GetProperty("JobType", BindingFlags.Public | BindingFlags.Instance);
                                        if (jobTypeProperty != null && jobTypeProperty.CanWrite)
                                        {
                                            jobTypeProperty.SetValue(staffObj, jobType);
                                        }
                                    }

                                    // Set all string properties to empty strings instead of null (prevents null reference in serialization)
                                    var stringProps = staffType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                        .Where(p => p.PropertyType == typeof(string) && p.CanWrite);
                                    // Each blank string property is copied from a same-named,
                                    // non-empty string on the data when one exists, and set to ""
                                    // otherwise. The continue skips the "" assignment after a
                                    // successful copy.
                                    foreach (var stringProp in stringProps)
                                    {
                                        var currentValue = stringProp.GetValue(staffObj);
                                        if (currentValue == null || string.IsNullOrEmpty(currentValue.ToString()))
                                        {
                                            // Check if staffData has this property for its value, otherwise use empty string
                                            if (staffData != null)
                                            {
                                                var staffDataStringProp = staffDataType.GetProperty(stringProp.Name, BindingFlags.Public | BindingFlags.Instance);
                                                if (staffDataStringProp != null)
                                                {
                                                    var staffDataValue = staffDataStringProp.GetValue(staffData);
                                                    if (staffDataValue != null && !string.IsNullOrEmpty(staffDataValue.ToString()))
                                                    {
                                                        stringProp.SetValue(staffObj, staffDataValue.ToString());
                                                        continue;
                                                    }
                                                }
                                            }
                                            stringProp.SetValue(staffObj, "");
                                        }
                                    }

                                    // Explicitly handle Name property (prevents null reference in serialization)
                                    var nameProp = staffType.GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                                    // The order here differs from the constructor branch: the
                                    // generated data name comes first, then the viewer name, then
                                    // "Staff".
                                    if (nameProp != null && nameProp.CanWrite)
                                    {
                                        var currentName = nameProp.GetValue(staffObj);
                                        if (currentName == null || string.IsNullOrEmpty(currentName.ToString()))
                                        {
                                            // Get name from staffData if available, otherwise use viewer name or fallback
                                            string? nameToSet = null;
                                            if (staffData != null)
                                            {
                                                var staffDataNameProp = staffDataType.GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                                                if (staffDataNameProp != null)
                                                {
                                                    var staffDataName = staffDataNameProp.GetValue(staffData);
                                                    if (staffDataName != null && !string.IsNullOrEmpty(staffDataName.ToString()))
                                                    {
                                                        nameToSet = staffDataName.ToString();
                                                    }
                                                }
                                            }

                                            // If still no name, use viewer name or fallback
                                            if (string.IsNullOrEmpty(nameToSet))
                                            {
                                                // `??` replaces only null, so an empty viewer name
                                                // stays empty. The whitespace test below then skips
                                                // the uniqueness check, and Name is set to "".
                                                nameToSet = viewerName ?? "Staff";
                                            }

                                            if (!string.IsNullOrWhiteSpace(nameToSet))
                                            {
                                                nameToSet = EnsureUniqueStaffNameStatic(gameManager, nameToSet);
                                            }
                                            nameProp.SetValue(staffObj, nameToSet);
                                        }
                                    }
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Created Staff object using Activator and set properties (including all string fields)");
                                }

                                // The hire method is called with the Staff object as its only
                                // argument.
                                if (staffObj != null)
                                {
                                    // Now try calling hireMethod with the Staff object
                                    object[] hireArgsToTry = new object[] { staffObj };
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Calling {hireMethod.Name}(Staff) to actually create staff...");
                                    try
                                    {
                                        var hireResult = hireMethod.Invoke(staffManager, hireArgsToTry);
                                        // A bool result counts as itself, and any other non-null
                                        // result counts as success.
                                        hireSuccess = hireResult is bool b ? b : (hireResult != null);
                                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: {hireMethod.Name}(Staff) returned: {hireSuccess}");

                                        // Verify staff was actually created - check if count increased
                                        if (!hireSuccess)
                                        {
                                            // A false return is overruled when the count has
                                            // grown: 4 staff before the attempt and 5 now counts
                                            // as a hire.
                                            int newCount = staffManager.CurrentStaffCount;
                                            if (newCount > currentStaffCount)
                                            {
                                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: {hireMethod.Name} returned false but staff count increased ({currentStaffCount} -> {newCount}), assuming success");
                                                hireSuccess = true;
                                            }
                                        }
                                    }
                                    catch (Exception invokeEx)
                                    {
                                        // Check if staff was actually created despite exception
                                        int newCount = staffManager.CurrentStaffCount;
                                        // `&&` binds tighter than `||`. The expression is true
                                        // when the inner exception's message mentions
                                        // NullReferenceException or WriteValueSafe, or when the
                                        // outer message does. Only those messages are treated as
                                        // serialization errors.
                                        bool isSerializationError = invokeEx.InnerException != null &&
                                            (invokeEx.InnerException.Message.Contains("NullReferenceException") ||
                                             invokeEx.InnerException.Message.Contains("WriteValueSafe")) ||
                                            invokeEx.Message.Contains("NullReferenceException") ||
                                            invokeEx.Message.Contains("WriteValueSafe");

                                        // A grown count wins over the exception. Otherwise only
                                        // non-serialization errors are logged, and hireSuccess
                                        // stays false in both cases.
                                        if (newCount > currentStaffCount)
                                        {
                                            // Staff was created despite exception - this is normal for netcode serialization errors
                                            hireSuccess = true;
                                        }
                                        else if (!isSerializationError)
                                        {
                                            // Only log if it's not a known harmless serialization error
                                            CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: {hireMethod.Name} threw exception and staff count didn't increase: {invokeEx.Message}");
                                            if (invokeEx.InnerException != null)
                                            {
                                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Inner exception: {invokeEx.InnerException.Message}");
                                            }
                                        }
                                    }
                                }
                            }
                            else if (expectedHireParamType != null && staffDataType != null &&
                                expectedHireParamType.IsAssignableFrom(staffDataType))
                            {
                                // When the data fits the parameter directly, the same two shapes
                                // as in the first attempt are tried: (data, true) or (data).
                                if (hireMethodParams.Length == 2 && hireMethodParams[1].ParameterType == typeof(bool))
                                {
                                    hireSuccess = (bool)hireMethod.Invoke(staffManager, new object[] { staffData, true });
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Called {hireMethod.Name}(StaffStats, true) - Result: {hireSuccess}");
                                }
                                else if (hireMethodParams.Length == 1)
                                {
                                    var result = hireMethod.Invoke(staffManager, new object[] { staffData });
                                    hireSuccess = result is bool b ? b : (result != null);
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Called {hireMethod.Name}(StaffStats) - Result: {hireSuccess}");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Check if staff was actually created despite exception
                            int finalCount = staffManager.CurrentStaffCount;
                            // Uses the same message test as above. A grown count marks success,
                            // with a warning only when the message is not a known serialization
                            // one. Without a grown count, only non-serialization errors are
                            // logged.
                            bool isSerializationError = ex.InnerException != null &&
                                (ex.InnerException.Message.Contains("NullReferenceException") ||
                                 ex.InnerException.Message.Contains("WriteValueSafe")) ||
                                ex.Message.Contains("NullReferenceException") ||
                                ex.Message.Contains("WriteValueSafe");

                            if (finalCount > currentStaffCount)
                            {
                                // Staff was created despite exception - this is normal for netcode serialization errors
                                if (!isSerializationError)
                                {
                                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: {hireMethod.Name} threw exception but staff was created: {ex.Message}");
                                }
                                hireSuccess = true;
                            }
                            else if (!isSerializationError)
                            {
                                // Only log if it's not a known harmless serialization error
                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Failed to call {hireMethod.Name}: {ex.Message}");
                                if (ex.InnerException != null)
                                {
                                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Inner exception: {ex.InnerException.Message}");
                                }
                            }
                        }
                    }

                    // If no hire method found, list the candidates and give up
                    if (hireMethod == null && jobTypeMethod == null)
                    {
                        // Neither a hire method nor a job-type method exists. The public methods
                        // with hire-related names are listed in the log, and the attempt ends with
                        // null and no queued hire.
                        CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: No hire method found on StaffManager. Available methods:");
                        var availableMethods = staffManager.GetType()
                            .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                            .Where(m => m.Name.Contains("Hire") || m.Name.Contains("Staff") || m.Name == "evo");
                        foreach (var m in availableMethods)
                        {
                            CrowdControlMod.Instance.Logger.Error($"  - {m.Name}({string.Join(", ", m.GetParameters().Select(p => p.ParameterType.Name))})");
                        }
                        return null;
                    }

                    // Log final hire status before registration
                    if (hireMethod != null)
                    {
                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: hireMethod found: {hireMethod.Name}, Success: {hireSuccess}");
                    }
                    else
                    {
                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: hireMethod is null! jobTypeMethod: {jobTypeMethod?.Name}, hireSuccess: {hireSuccess}");
                    }

                    // Special case: bbsb is known to succeed but might not create staff
                    // This happens asynchronously, so we should handle it gracefully
                    if (jobTypeMethod != null && jobTypeMethod.Name == "bbsb" && hireSuccess)
                    {
                        // If hireMethod wasn't found or didn't work, check if staff count increased anyway
                        if (hireMethod == null || !hireSuccess)
                        {
                            // hireMethod is never set together with jobTypeMethod, so this runs
                            // whenever the job-type method was bbsb and reported success.
                            // hireSuccess is already true on entry, so the count comparison only
                            // chooses which line is logged.
                            int newCount = staffManager.CurrentStaffCount;
                            if (newCount > currentStaffCount)
                            {
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: bbsb succeeded and staff count increased ({currentStaffCount} -> {newCount}), hire was successful");
                                hireSuccess = true;
                            }
                            else
                            {
                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: bbsb succeeded but staff count didn't increase and hireMethod wasn't called");
                            }
                        }
                    }

                    // Special logging for paramedic when hire fails
                    if (jobType == EStaffJobType.Paramedic && !hireSuccess)
                    {
                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: [PARAMEDIC] Hire failed. jobTypeMethod: {jobTypeMethod?.Name}, hireMethod: {hireMethod?.Name}, staffData: {staffData != null}, staffDataType: {staffDataType?.Name}");
                    }

                    // Try other methods as fallback
                    if (!hireSuccess)
                    {
                        // Up to five StaffManager methods whose names contain Hire, Add, Create or
                        // Spawn are considered, leaving out evo and the two already tried. Only
                        // methods taking exactly one EStaffJobType are called, but the others
                        // still count toward the five. With six candidates where only the sixth
                        // fits, nothing is called.
                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Primary hire method returned false. Trying alternative approaches...");

                        // Try other methods that might work
                        var alternativeMethods = staffManager.GetType()
                            .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                            .Where(m => m.Name.Contains("Hire") || m.Name.Contains("Add") || m.Name.Contains("Create") || m.Name.Contains("Spawn"))
                            .Where(m => m.Name != "evo" && m.Name != hireMethod?.Name && m.Name != jobTypeMethod?.Name)
                            .Take(5);

                        foreach (var method in alternativeMethods)
                        {
                            var methodParams = method.GetParameters();
                            try
                            {
                                // Try with just job type
                                if (methodParams.Length == 1 && methodParams[0].ParameterType == typeof(EStaffJobType))
                                {
                                    var result = method.Invoke(staffManager, new object[] { jobType });
                                    bool methodSuccess = result is bool b ? b : (result != null);
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Tried alternative method {method.Name} - Result: {methodSuccess}");
                                    if (methodSuccess)
                                    {
                                        hireSuccess = true;
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Alternative method {method.Name} failed: {ex.Message}");
                            }
                        }

                        // Every strategy failed, so return null with _hireQueued false. Start then
                        // reports a failure.
                        if (!hireSuccess)
                        {
                            CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: Failed to hire staff - all methods returned false or failed");
                            return null;
                        }
                    }
                }

                // After hiring, find the newly created staff member
                AIBrain? hiredStaffBrain = null;
                // The brain search starts here and runs after every route that did not return
                // early. It first looks on AINetManager for a staff list property under four
                // names, then falls back to filtering AIBrains.
                System.Collections.Generic.List<AIBrain>? allStaff = null;

                // Try to find the staff list property (obfuscated as 'baql')
                foreach (string propName in new[] { "baql", "StaffBrains", "StaffList", "AllStaff" })
                {
                    // Non-public properties are included. The first value that is an IL2CPP
                    // List<AIBrain> is copied into a C# list.
                    PropertyInfo? allBrainsProp = gameManager.AINetManager.GetType()
                        .GetProperty(propName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (allBrainsProp != null)
                    {
                        var allStaffObj = allBrainsProp.GetValue(gameManager.AINetManager);
                        if (allStaffObj != null)
                        {
                            // Convert IL2CPP list to C# list
                            allStaff = new System.Collections.Generic.List<AIBrain>();
                            // The file imports Il2CppSystem.Collections.Generic, so the bare
                            // List<AIBrain> here is the IL2CPP list type. C# lists in this file
                            // are always written out as System.Collections.Generic.List.
                            if (allStaffObj is List<AIBrain> list)
                            {
                                for (int i = 0; i < list.Count; i++)
                                {
                                    allStaff.Add(list[i]);
                                }
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found staff list using property {propName}");
                                break;
                            }
                        }
                    }
                }

                // If still not found, try to get from AIBrains and filter
                if (allStaff == null && gameManager.AINetManager.AIBrains != null)
                {
                    // AIBrains is IL2CPP generic list, iterate and cast to AIBrain
                    allStaff = new System.Collections.Generic.List<AIBrain>();
                    // A brain is kept when its type exposes a public StaffInfo property. The
                    // snapshot used the same test, so both sides of the id comparison are filtered
                    // alike.
                    for (int i = 0; i < gameManager.AINetManager.AIBrains.Count; i++)
                    {
                        AIBrain brain = gameManager.AINetManager.AIBrains[i];
                        // Filter to only staff (those with StaffInfo)
                        try
                        {
                            var staffInfoProp = brain.GetType().GetProperty("StaffInfo", BindingFlags.Public | BindingFlags.Instance);
                            if (staffInfoProp != null)
                            {
                                allStaff.Add(brain);
                            }
                        }
                        catch { }
                    }
                    if (allStaff.Count > 0)
                    {
                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found {allStaff.Count} staff members by filtering AIBrains");
                    }
                }

                if (allStaff != null && allStaff.Count > 0)
                {
                    // Brains whose StaffInfo cannot be read are dropped instead of failing the
                    // search.
                    System.Collections.Generic.List<AIBrain> staffOfJobType = allStaff
                        .Where(s =>
                        {
                            try { return s.StaffInfo.Value.JobType == jobType; }
                            catch { return false; }
                        })
                        .ToList();

                    // New staff are the job's brains missing from the snapshot. Among them,
                    // unnamed ones (empty or "Unknown") win, and the highest NetworkObjectId
                    // breaks ties. Example: snapshot {3, 5} and healers with ids 3, 5, 9 and 12,
                    // both new ones named, gives 12.
                    if (staffOfJobType.Count > 0)
                    {
                        // Find newly created staff: exclude existing ones and prioritize unnamed staff
                        System.Collections.Generic.List<AIBrain> newStaff = staffOfJobType
                            .Where(s => !existingStaffIds.Contains(s.NetworkObjectId))
                            .ToList();

                        if (newStaff.Count > 0)
                        {
                            // Prefer unnamed staff (likely the newly created one), then highest NetworkObjectId
                            System.Collections.Generic.List<AIBrain> unnamedNewStaff = newStaff
                                .Where(s =>
                                {
                                    try
                                    {
                                        string? name = s.StaffInfo.Value.Name;
                                        return string.IsNullOrEmpty(name) || name == "Unknown";
                                    }
                                    catch { return false; }
                                })
                                .ToList();

                            if (unnamedNewStaff.Count > 0)
                            {
                                hiredStaffBrain = unnamedNewStaff.OrderByDescending(s => s.NetworkObjectId).FirstOrDefault();
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found newly created {jobType} staff member (not in existing list, unnamed)");
                            }
                            else
                            {
                                hiredStaffBrain = newStaff.OrderByDescending(s => s.NetworkObjectId).FirstOrDefault();
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found newly created {jobType} staff member (not in existing list, NetworkObjectId: {hiredStaffBrain?.NetworkObjectId})");
                            }
                        }
                        else
                        {
                            // All staff of this type already existed before hiring
                            CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: All {jobType} staff members were already in existing list - cannot identify newly hired staff. Staff will appear later.");
                            // Every brain of the job type was in the snapshot, so the new one has
                            // not appeared yet. If hireSuccess is set, the null result is later
                            // reported as a queued hire.
                            hiredStaffBrain = null;
                        }
                    }
                    else
                    {
                        // List all job types found for debugging
                        var allJobTypes = allStaff
                            .Select(s =>
                            {
                                // Only used to list in the log the job types actually present.
                                // Unreadable entries show as "Unknown".
                                try { return s.StaffInfo.Value.JobType.ToString(); }
                                catch { return "Unknown"; }
                            })
                            .Distinct()
                            .ToList();
                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: No {jobType} staff found. Available job types: {string.Join(", ", allJobTypes)}");
                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Staff of type {jobType} not found yet - may need to wait for network sync");
                    }
                }

                if (hireSuccess)
                {
                    if (hiredStaffBrain != null)
                    {
                        // Set staff name immediately if we have the brain
                        try
                        {
                            // A name is written only when the brain's current name is empty or
                            // "Unknown". The viewer name comes first and a random name for the job
                            // otherwise, made unique in both cases. A name already set, for
                            // example one carried over from the generated data, is left alone.
                            string currentName = hiredStaffBrain.StaffInfo.Value.Name;
                            if (string.IsNullOrEmpty(currentName) || currentName == "Unknown")
                            {
                                string? nameToSet = viewerName;
                                if (string.IsNullOrEmpty(nameToSet))
                                {
                                    nameToSet = GetRandomStaffName(jobType);
                                }
                                if (!string.IsNullOrEmpty(nameToSet))
                                {
                                    nameToSet = EnsureUniqueStaffNameStatic(gameManager, nameToSet);
                                }
                                if (!string.IsNullOrEmpty(nameToSet))
                                {
                                    // Use NetworkVariable.Value setter to update the staff info using reflection
                                    var staffInfo = hiredStaffBrain.StaffInfo;
                                    // The name is changed on the Staff value read from the network
                                    // variable, and that value is assigned back through the
                                    // variable's Value setter. Name is set only when it is
                                    // writable, and the value is written back only when Value has
                                    // a setter.
                                    var staffValue = staffInfo.Value;
                                    var staffValueType = staffValue.GetType();
                                    var nameProp = staffValueType.GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                                    if (nameProp != null && nameProp.CanWrite)
                                    {
                                        nameProp.SetValue(staffValue, nameToSet);
                                        // Use reflection to set the NetworkVariable Value property
                                        var valueProp = staffInfo.GetType().GetProperty("Value", BindingFlags.Public | BindingFlags.Instance);
                                        if (valueProp != null && valueProp.CanWrite)
                                        {
                                            valueProp.SetValue(staffInfo, staffValue);
                                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Set staff name to: {nameToSet}");
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception nameEx)
                        {
                            CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Failed to set staff name: {nameEx.Message}");
                        }

                        // Manually register staff in HiredStaff list if hire method didn't do it
                        try
                        {
                            // A registration failure is logged but does not change the result; the
                            // brain is still returned.
                            RegisterStaffInHiredStaffList(hiredStaffBrain, staffData, jobType);
                        }
                        catch (Exception regEx)
                        {
                            CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Failed to register staff in HiredStaff list: {regEx.Message}");
                        }

                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully hired {jobType} staff member and found them");
                    }
                    else
                    {
                        // Staff was hired successfully but brain not immediately available
                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully hired {jobType} staff member but couldn't find them immediately - staff should appear in UI automatically");

                        // Try to manually register the staff if we can find them
                        if (allStaff != null && allStaff.Count > 0)
                        {
                            // Try to find the newly hired staff one more time
                            AIBrain? foundStaff = allStaff
                                .Where(s =>
                                {
                                    try
                                    {
                                        return s.StaffInfo.Value.JobType == jobType &&
                                               !existingStaffIds.Contains(s.NetworkObjectId);
                                    }
                                    catch { return false; }
                                })
                                .OrderByDescending(s => s.NetworkObjectId)
                                .FirstOrDefault();

                            if (foundStaff != null)
                            {
                                try
                                {
                                    RegisterStaffInHiredStaffList(foundStaff, staffData, jobType);
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found and registered newly hired {jobType} staff member (NetworkObjectId: {foundStaff.NetworkObjectId})");
                                }
                                catch (Exception regEx)
                                {
                                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Could not register newly hired {jobType} staff member: {regEx.Message}");
                                }
                            }
                            else
                            {
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Could not identify newly hired {jobType} staff - they should still appear in UI if the hire method registered them");
                            }
                        }
                    }
                }
                else
                {
                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Hire was not successful for {jobType}");
                }
                // Null here despite a successful hire means the brain was not visible yet, so the
                // hire is reported as queued.
                if (hireSuccess && hiredStaffBrain == null) _hireQueued = true;
                return hiredStaffBrain;
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: Error creating staff member: {ex}");
                return null;
            }
        }

        /// <summary>
        /// A random name comes first from the game's own list. The chain is the static settings
        /// property "balr", then its NamesSO or Names property, then that object's Names
        /// collection, read through Count and get_Item. Any missing link or exception falls through
        /// to small per-job lists, and a job without a list gets "Staff Member".
        /// </summary>
        private string GetRandomStaffName(EStaffJobType jobType)
        {
            // Try to get from NamesSO first
            try
            {
                Type gameSettingsType = typeof(GameSettings);
                PropertyInfo? prop = gameSettingsType.GetProperty("balr", BindingFlags.Public | BindingFlags.Static);
                object? gameSettings = null;
                if (prop != null)
                {
                    gameSettings = prop.GetValue(null, null);
                }
                if (gameSettings != null)
                {
                    PropertyInfo? namesSOProp = gameSettings.GetType().GetProperty("NamesSO", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (namesSOProp == null)
                    {
                        namesSOProp = gameSettings.GetType().GetProperty("Names", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    }

                    if (namesSOProp != null)
                    {
                        var namesSO = namesSOProp.GetValue(gameSettings, null);
                        if (namesSO != null)
                        {
                            PropertyInfo? namesProp = namesSO.GetType().GetProperty("Names", BindingFlags.Public | BindingFlags.Instance);
                            if (namesProp != null)
                            {
                                var namesList = namesProp.GetValue(namesSO, null);
                                if (namesList != null)
                                {
                                    var countProp = namesList.GetType().GetProperty("Count", BindingFlags.Public | BindingFlags.Instance);
                                    if (countProp != null)
                                    {
                                        // An empty name list skips the random pick.
                                        // System.Random.Next(0, count) excludes count, so with 40
                                        // names the index runs from 0 to 39.
                                        int count = (int)countProp.GetValue(namesList, null);
                                        if (count > 0)
                                        {
                                            var randomIndex = new System.Random().Next(0, count);
                                            var itemMethod = namesList.GetType().GetMethod("get_Item", BindingFlags.Public | BindingFlags.Instance);
                                            if (itemMethod != null)
                                            {
                                                // `as string` yields null for an item that is not a
                                                // managed string. Null and empty results also fall
                                                // through to the per-job lists.
                                                var name = itemMethod.Invoke(namesList, new object[] { randomIndex }) as string;
                                                if (!string.IsNullOrEmpty(name))
                                                {
                                                    return name;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Failed to get random name from NamesSO: {ex.Message}");
            }

            // Only six job types have fallback lists. Builder, Healer and JackOfAllTrades fall
            // through to "Staff Member".
            var fallbackNames = new System.Collections.Generic.Dictionary<EStaffJobType, string[]>
            {
                { EStaffJobType.Cleaning, new[] { "Janice", "Bob", "Alice", "Charlie", "Diana" } },
                { EStaffJobType.Maintenance, new[] { "Mike", "Sarah", "Tom", "Emma", "David" } },
                { EStaffJobType.SecurityGuard, new[] { "Lisa", "John", "Maria", "James", "Anna" } },
                { EStaffJobType.Paramedic, new[] { "Dr. Smith", "Dr. Jones", "Nurse Amy", "Dr. Brown", "Nurse Pat" } },
                { EStaffJobType.Vendor, new[] { "Sam", "Kelly", "Ryan", "Jordan", "Casey" } },
                { EStaffJobType.Restocker, new[] { "Alex", "Taylor", "Morgan", "Jamie", "Riley" } }
            };

            if (fallbackNames.ContainsKey(jobType))
            {
                var names = fallbackNames[jobType];
                // Each call creates a new System.Random. Each list holds five names, so Next(0, 5)
                // picks indexes 0 to 4.
                var random = new System.Random();
                return names[random.Next(0, names.Length)];
            }

            return "Staff Member";
        }

        /// <summary>
        /// Collects names from the given staff brains, or from brains it looks up itself when none
        /// are given, plus names from the list named eon. It then appends a random number when
        /// baseName is taken. Names are compared ignoring case, and blanks or "Unknown" are never
        /// collected.
        /// </summary>
        private string EnsureUniqueStaffName(string baseName, System.Collections.Generic.List<AIBrain>? allStaff)
        {
            // Null or empty names come back unchanged, without any lookup.
            if (string.IsNullOrEmpty(baseName))
            {
                return baseName;
            }

            System.Collections.Generic.HashSet<string> existingNames = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // The staff list is looked up only when the caller passed none. The baql property
            // comes first, and AIBrains, filtered by a public StaffInfo property, is used only if
            // that gave nothing.
            if (allStaff == null)
            {
                try
                {
                    GameManager? gameManager = ReflectionEx.GetGameManager();
                    if (gameManager != null && gameManager.AINetManager != null)
                    {
                        PropertyInfo? allBrainsProp = gameManager.AINetManager.GetType()
                           .GetProperty("baql", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (allBrainsProp != null)
                        {
                            var allStaffObj = allBrainsProp.GetValue(gameManager.AINetManager);
                            if (allStaffObj != null)
                            {
                                // Convert to C# list
                                allStaff = new System.Collections.Generic.List<AIBrain>();
                                if (allStaffObj is List<AIBrain> list)
                                {
                                    for (int i = 0; i < list.Count; i++)
                                    {
                                        allStaff.Add(list[i]);
                                    }
                                }
                            }
                        }

                        if (allStaff == null && gameManager.AINetManager.AIBrains != null)
                        {
                            allStaff = new System.Collections.Generic.List<AIBrain>();
                            for (int i = 0; i < gameManager.AINetManager.AIBrains.Count; i++)
                            {
                                AIBrain brain = gameManager.AINetManager.AIBrains[i];
                                try
                                {
                                    var staffInfoProp = brain.GetType().GetProperty("StaffInfo", BindingFlags.Public | BindingFlags.Instance);
                                    if (staffInfoProp != null)
                                    {
                                        allStaff.Add(brain);
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch { }
            }

            if (allStaff != null)
            {
                foreach (var staff in allStaff)
                {
                    try
                    {
                        // A brain whose StaffInfo cannot be read is skipped.
                        string name = staff.StaffInfo.Value.Name;
                        if (!string.IsNullOrEmpty(name) && name != "Unknown")
                        {
                            existingNames.Add(name);
                        }
                    }
                    catch { }
                }
            }

            // Also check HiredStaff list if we can find it
            try
            {
                // The eon member is tried first as a method of any visibility, then as a property.
                // Whichever yields an enumerable adds more names, read from each item's public
                // Name property.
                GameManager? gameManager = ReflectionEx.GetGameManager();
                if (gameManager != null && gameManager.AINetManager != null)
                {
                    MethodInfo? getHiredStaffMethod = gameManager.AINetManager.GetType()
                        .GetMethod("eon", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (getHiredStaffMethod == null)
                    {
                        getHiredStaffMethod = gameManager.AINetManager.GetType()
                            .GetMethod("eon", BindingFlags.Public | BindingFlags.Instance);
                    }

                    object? hiredStaffList = null;
                    if (getHiredStaffMethod != null)
                    {
                        // Invoke passes no arguments. A method named eon that expects parameters
                        // throws, and the empty catch abandons this extra name source.
                        hiredStaffList = getHiredStaffMethod.Invoke(gameManager.AINetManager, null);
                    }

                    if (hiredStaffList == null)
                    {
                        PropertyInfo? hiredStaffProp = gameManager.AINetManager.GetType()
                            .GetProperty("eon", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (hiredStaffProp != null)
                        {
                            hiredStaffList = hiredStaffProp.GetValue(gameManager.AINetManager);
                        }
                    }

                    System.Collections.IEnumerable? hiredIterable = hiredStaffList as System.Collections.IEnumerable;
                    if (hiredIterable != null)
                    {
                        foreach (var hiredItem in hiredIterable)
                        {
                            if (hiredItem != null)
                            {
                                PropertyInfo? nameProp = hiredItem.GetType().GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                                string? name = nameProp?.GetValue(hiredItem)?.ToString();
                                if (!string.IsNullOrEmpty(name) && name != "Unknown")
                                {
                                    existingNames.Add(name);
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            // When baseName is free, it is returned as it is.
            if (!existingNames.Contains(baseName))
            {
                return baseName;
            }

            System.Random random = new System.Random();
            string uniqueName = baseName;
            int attempts = 0;
            const int maxAttempts = 100;

            // Each try appends a random 1 to 9999, since Next excludes its upper bound, so
            // "Viewer" might become "Viewer4821". Up to 100 tries are made.
            while (existingNames.Contains(uniqueName) && attempts < maxAttempts)
            {
                int suffix = random.Next(1, 10000);
                uniqueName = $"{baseName}{suffix}";
                attempts++;
            }

            // After 100 tries the last four digits of DateTime.Now.Ticks, 0 to 9999, are appended
            // instead, with no further check against existing names.
            if (attempts >= maxAttempts)
            {
                uniqueName = $"{baseName}{DateTime.Now.Ticks % 10000}";
            }

            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Name '{baseName}' already exists, using unique name: '{uniqueName}'");
            return uniqueName;
        }

        /// <summary>
        /// Makes sure a found brain is in the game's hired-staff list. It searches for that list
        /// under several names, and fires spawn and remote-hire events when none is found. It skips
        /// brains already listed; otherwise it builds a HiredStaff entry and adds it, or hands the
        /// brain to a register method found by name. Every exception is caught and logged, so a
        /// failure here never interrupts the caller.
        /// </summary>
        private void RegisterStaffInHiredStaffList(AIBrain staffBrain, object? staffData, EStaffJobType jobType)
        {
            try
            {
                GameManager? gameManager = ReflectionEx.GetGameManager();
                if (gameManager == null || gameManager.AINetManager == null)
                {
                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Cannot register staff - GameManager or AINetManager is null");
                    return;
                }

                // Try to find HiredStaff list (eon in obfuscated code)
                object? hiredStaffList = null;

                // Try method first
                MethodInfo? getHiredStaffMethod = gameManager.AINetManager.GetType()
                    .GetMethod("eon", BindingFlags.Public | BindingFlags.Instance);
                // The method named eon is looked up among public members first, then with
                // non-public members included.
                if (getHiredStaffMethod == null)
                {
                    getHiredStaffMethod = gameManager.AINetManager.GetType()
                        .GetMethod("eon", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                }

                if (getHiredStaffMethod != null)
                {
                    // Invoke passes no arguments. A method named eon with parameters throws here,
                    // and the outer catch ends the whole registration with a warning.
                    hiredStaffList = getHiredStaffMethod.Invoke(gameManager.AINetManager, null);
                    if (hiredStaffList != null)
                    {
                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found HiredStaff list via eon() method");
                    }
                }

                // Try property if method didn't work
                if (hiredStaffList == null)
                {
                    PropertyInfo? hiredStaffProp = gameManager.AINetManager.GetType()
                        .GetProperty("eon", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (hiredStaffProp == null)
                    {
                        hiredStaffProp = gameManager.AINetManager.GetType()
                            .GetProperty("eon", BindingFlags.Public | BindingFlags.Instance);
                    }

                    if (hiredStaffProp != null)
                    {
                        hiredStaffList = hiredStaffProp.GetValue(gameManager.AINetManager);
                        if (hiredStaffList != null)
                        {
                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found HiredStaff list via eon property");
                        }
                    }
                }

                // Try other common names
                if (hiredStaffList == null)
                {
                    // These names are accepted only when their value is enumerable. The eon
                    // lookups above accept any non-null value.
                    foreach (string propName in new[] { "HiredStaff", "StaffList", "AllHiredStaff", "HiredStaffList" })
                    {
                        // Try both public and non-public properties
                        PropertyInfo? prop = gameManager.AINetManager.GetType()
                            .GetProperty(propName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (prop == null)
                        {
                            prop = gameManager.AINetManager.GetType()
                                .GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
                        }

                        if (prop != null)
                        {
                            object? value = prop.GetValue(gameManager.AINetManager);
                            if (value != null && value is System.Collections.IEnumerable)
                            {
                                hiredStaffList = value;
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found HiredStaff list via property: {propName}");
                                break;
                            }
                        }
                    }
                }

                // Try to find any property that returns a list of HiredStaff objects
                if (hiredStaffList == null)
                {
                    // The wide scan takes the first generic property whose first type argument has
                    // "Staff" in its name and whose value is enumerable. Getters that throw are
                    // skipped.
                    var properties = gameManager.AINetManager.GetType()
                        .GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    foreach (var prop in properties)
                    {
                        Type propType = prop.PropertyType;
                        if (propType.IsGenericType)
                        {
                            Type[] genericArgs = propType.GetGenericArguments();
                            if (genericArgs.Length > 0)
                            {
                                Type itemType = genericArgs[0];
                                if (itemType.Name.Contains("HiredStaff") || itemType.Name.Contains("Staff"))
                                {
                                    try
                                    {
                                        object? value = prop.GetValue(gameManager.AINetManager);
                                        if (value != null && value is System.Collections.IEnumerable)
                                        {
                                            hiredStaffList = value;
                                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found potential HiredStaff list via property: {prop.Name} (type: {propType.Name})");
                                            break;
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }

                // Also check if we can find it through SaveData.HiredStaff
                if (hiredStaffList == null)
                {
                    // SaveData.HiredStaff is accepted as any non-null value.
                    PropertyInfo? saveDataProp = gameManager.AINetManager.GetType()
                        .GetProperty("SaveData", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (saveDataProp == null)
                    {
                        saveDataProp = gameManager.AINetManager.GetType()
                            .GetProperty("SaveData", BindingFlags.Public | BindingFlags.Instance);
                    }

                    if (saveDataProp != null)
                    {
                        object? saveData = saveDataProp.GetValue(gameManager.AINetManager);
                        if (saveData != null)
                        {
                            PropertyInfo? hiredStaffProp = saveData.GetType().GetProperty("HiredStaff", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            if (hiredStaffProp == null)
                            {
                                hiredStaffProp = saveData.GetType().GetProperty("HiredStaff", BindingFlags.Public | BindingFlags.Instance);
                            }

                            if (hiredStaffProp != null)
                            {
                                hiredStaffList = hiredStaffProp.GetValue(saveData);
                                if (hiredStaffList != null)
                                {
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found HiredStaff list via SaveData.HiredStaff");
                                }
                            }
                        }
                    }
                }

                // If we still can't find it, try triggering staff events to notify the UI
                if (hiredStaffList == null)
                {
                    // Runs only when no list was found. Two events on AINetManager are fired for
                    // the brain, each in its own try so a failure in one does not stop the other.
                    // Execution then continues to the registration steps.
                    try
                    {
                        try
                        {
                            // Try to trigger OnStaffSpawnedEvent to notify UI
                            PropertyInfo? onStaffSpawnedProp = gameManager.AINetManager.GetType()
                                .GetProperty("OnStaffSpawnedEvent", BindingFlags.Public | BindingFlags.Instance);
                            if (onStaffSpawnedProp != null)
                            {
                                var onStaffSpawned = onStaffSpawnedProp.GetValue(gameManager.AINetManager);
                                if (onStaffSpawned != null)
                                {
                                    // Invoke is looked up with an exact AIBrain parameter. An
                                    // event whose Invoke takes another type is left alone.
                                    MethodInfo? invokeMethod = onStaffSpawned.GetType().GetMethod("Invoke", new Type[] { typeof(AIBrain) });
                                    if (invokeMethod != null)
                                    {
                                        invokeMethod.Invoke(onStaffSpawned, new object[] { staffBrain });
                                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Triggered OnStaffSpawnedEvent for staff");
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Event might not be accessible, that's okay
                        }

                        // Try OnStaffRemoteHired which takes a Staff object
                        try
                        {
                            PropertyInfo? onRemoteHiredProp = gameManager.AINetManager.GetType()
                                .GetProperty("OnStaffRemoteHired", BindingFlags.Public | BindingFlags.Instance);
                            if (onRemoteHiredProp != null)
                            {
                                var onRemoteHired = onRemoteHiredProp.GetValue(gameManager.AINetManager);
                                if (onRemoteHired != null)
                                {
                                    MethodInfo? invokeMethod = onRemoteHired.GetType().GetMethod("Invoke", new Type[] { typeof(AIBrain) });
                                    if (invokeMethod != null)
                                    {
                                        invokeMethod.Invoke(onRemoteHired, new object[] { staffBrain });
                                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Triggered OnStaffRemoteHired for staff");
                                    }
                                    else
                                    {
                                        // Try with Staff object
                                        Type staffType = typeof(Il2Cpp.Staff);
                                        // If the remote-hire event takes a Staff instead, one is
                                        // built from staffData the same way as elsewhere in this
                                        // file: a constructor taking the data type, else a default
                                        // instance with Stats and JobType set. Without staffData
                                        // the event is not fired.
                                        invokeMethod = onRemoteHired.GetType().GetMethod("Invoke", new Type[] { staffType });
                                        if (invokeMethod != null && staffData != null)
                                        {
                                            // Create Staff object from staffData
                                            object? staffObj = null;
                                            var staffConstructor = staffType.GetConstructor(new Type[] { staffData.GetType() });
                                            if (staffConstructor != null)
                                            {
                                                staffObj = staffConstructor.Invoke(new object[] { staffData });
                                            }
                                            else
                                            {
                                                staffObj = Activator.CreateInstance(staffType);
                                                var statsProp = staffType.GetProperty("Stats");
                                                if (statsProp != null && statsProp.CanWrite)
                                                {
                                                    statsProp.SetValue(staffObj, staffData);
                                                }
                                                var jobTypeProp = staffType.GetProperty("JobType");
                                                if (jobTypeProp != null && jobTypeProp.CanWrite)
                                                {
                                                    jobTypeProp.SetValue(staffObj, jobType);
                                                }
                                            }

                                            if (staffObj != null)
                                            {
                                                invokeMethod.Invoke(onRemoteHired, new object[] { staffObj });
                                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Triggered OnStaffRemoteHired with Staff object");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Event might not be accessible, that's okay
                        }
                    }
                    catch (Exception eventEx)
                    {
                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Could not trigger staff events: {eventEx.Message}");
                    }
                }

                // The fallback list is a local List<object> that nothing else references, so no
                // entry is added to it; the register methods below are tried instead.
                bool hiredStaffListFound = hiredStaffList != null;
                if (hiredStaffList == null)
                {
                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Cannot find HiredStaff list - staff may not appear in UI. The bbsb method hires staff but may not register them automatically.");
                    // Create a new list and add it (last resort)
                    hiredStaffList = new System.Collections.Generic.List<object>();
                }

                // Check if staff is already registered
                Staff staffInfo = staffBrain.StaffInfo.Value;
                bool alreadyRegistered = false;
                // The id is boxed as a ulong for the Equals checks below. A boxed value of another
                // integer type never equals it; a boxed long 7 compared with ulong 7 gives false.
                ulong staffNetworkId = staffBrain.NetworkObjectId;

                // Check if this staff is already in the list
                var listIterable = hiredStaffList as System.Collections.IEnumerable;
                if (listIterable != null)
                {
                    // An entry counts as this brain when any of four tests matches, tried in
                    // order: the same object reference, a StaffData whose NetworkObjectId equals
                    // the brain's, an entry NetworkObjectId equal to it, or the same name and job
                    // type.
                    foreach (var item in listIterable)
                    {
                        if (item != null)
                        {
                            // Try direct reference comparison first (most reliable for same instance)
                            if (item == staffBrain || item == staffBrain)
                            {
                                alreadyRegistered = true;
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Staff already registered in HiredStaff list (direct reference match)");
                                break;
                            }

                            // Try to access StaffData and check NetworkObjectId
                            var staffDataProp = item?.GetType().GetProperty("StaffData");
                            object? itemStaffData = staffDataProp?.GetValue(item);

                            if (itemStaffData != null)
                            {
                                var networkIdProp = itemStaffData.GetType().GetProperty("NetworkObjectId", BindingFlags.Public | BindingFlags.Instance);
                                if (networkIdProp != null)
                                {
                                    var itemNetworkId = networkIdProp.GetValue(itemStaffData);
                                    if (itemNetworkId != null && itemNetworkId.Equals(staffNetworkId))
                                    {
                                        alreadyRegistered = true;
                                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Staff already registered in HiredStaff list (NetworkObjectId: {staffNetworkId})");
                                        break;
                                    }
                                }
                            }

                            // Also check if item itself has NetworkObjectId
                            var itemNetworkIdProp = item?.GetType().GetProperty("NetworkObjectId", BindingFlags.Public | BindingFlags.Instance);
                            if (itemNetworkIdProp != null)
                            {
                                var itemNetworkId = itemNetworkIdProp.GetValue(item);
                                if (itemNetworkId != null && itemNetworkId.Equals(staffNetworkId))
                                {
                                    alreadyRegistered = true;
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Staff already registered in HiredStaff list (NetworkObjectId direct: {staffNetworkId})");
                                    break;
                                }
                            }

                            // Check by name as last resort
                            string itemName = item?.GetType().GetProperty("Name")?.GetValue(item)?.ToString() ?? "";
                            var itemStaffDataType = itemStaffData?.GetType().GetProperty("JobType")?.GetValue(itemStaffData);
                            // The name test needs a non-empty name that is not "Unknown" on both
                            // sides, plus an equal job type from the entry's StaffData, so two
                            // unnamed workers never match each other.
                            if (!string.IsNullOrEmpty(itemName) && itemName == staffInfo.Name &&
                                itemStaffDataType != null && itemStaffDataType.Equals(jobType) &&
                                !string.IsNullOrEmpty(staffInfo.Name) && staffInfo.Name != "Unknown")
                            {
                                alreadyRegistered = true;
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Staff already registered in HiredStaff list (Name: {staffInfo.Name})");
                                break;
                            }
                        }
                    }
                }

                // Only add if not already registered
                if (alreadyRegistered)
                {
                    // A brain already listed needs nothing more. Returning also keeps the register
                    // methods below from being tried.
                    return;
                }

                // Try to add to the list using Add method
                MethodInfo? addMethod = hiredStaffList.GetType().GetMethod("Add", BindingFlags.Public | BindingFlags.Instance);
                // Registration needs the game's list with an Add method. Without one, the named
                // register methods below are tried instead.
                if (addMethod != null && hiredStaffListFound)
                {
                    // Try to find HiredStaff type
                    Type? hiredStaffType = typeof(Il2Cpp.HiredStaff);
                    if (hiredStaffType == null)
                    {
                        // Try to find it via reflection
                        var allTypes = new System.Collections.Generic.List<Type>();
                        foreach (var assembly in System.AppDomain.CurrentDomain.GetAssemblies())
                        {
                            try
                            {
                                allTypes.AddRange(assembly.GetTypes());
                            }
                            catch { }
                        }
                        hiredStaffType = allTypes.FirstOrDefault(t => t.Name == "HiredStaff" || t.Name.Contains("HiredStaff"));
                    }

                    // Public constructors are tried in declared order. (Staff, AIBrain) needs a
                    // Staff built from staffData and is skipped by continue when there is none;
                    // (AIBrain) takes the brain directly. A constructor that throws is skipped.
                    if (hiredStaffType != null)
                    {
                        // Try to create HiredStaff(Staff, AIBrain) constructor
                        object? hiredStaffObj = null;
                        foreach (var constructor in hiredStaffType.GetConstructors(BindingFlags.Public | BindingFlags.Instance))
                        {
                            var parameters = constructor.GetParameters();
                            try
                            {
                                if (parameters.Length == 2 &&
                                    parameters[0].ParameterType.Name == "Staff" &&
                                    parameters[1].ParameterType == typeof(AIBrain))
                                {
                                    // Create Staff object from staffData
                                    object? staffObj = null;
                                    if (staffData != null)
                                    {
                                        Type staffType = typeof(Il2Cpp.Staff);
                                        var staffConstructor = staffType.GetConstructor(new Type[] { staffData.GetType() });
                                        if (staffConstructor != null)
                                        {
                                            staffObj = staffConstructor.Invoke(new object[] { staffData });
                                        }
                                        else
                                        {
                                            staffObj = Activator.CreateInstance(staffType);
                                            // Set properties
                                            var statsProp = staffType.GetProperty("Stats");
                                            if (statsProp != null && statsProp.CanWrite)
                                            {
                                                statsProp.SetValue(staffObj, staffData);
                                            }
                                            var jobTypeProp = staffType.GetProperty("JobType");
                                            if (jobTypeProp != null && jobTypeProp.CanWrite)
                                            {
                                                jobTypeProp.SetValue(staffObj, jobType);
                                            }
                                        }
                                    }

                                    if (staffObj == null) continue;
                                    hiredStaffObj = constructor.Invoke(new object[] { staffObj, staffBrain });
                                    break;
                                }
                                else if (parameters.Length == 1 && parameters[0].ParameterType == typeof(AIBrain))
                                {
                                    // Try with just AIBrain
                                    hiredStaffObj = constructor.Invoke(new object[] { staffBrain });
                                    break;
                                }
                            }
                            catch (Exception) { continue; }
                        }

                        // The entry is added to the game's own list and the method returns.
                        // Without an entry, the named register methods below are tried.
                        if (hiredStaffObj != null)
                        {
                            addMethod.Invoke(hiredStaffList, new object[] { hiredStaffObj });
                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully registered staff in HiredStaff list");
                            return;
                        }
                    }
                }

                // Alternative: Try calling RegisterHiredStaff or similar method on AINetManager
                string[] registerMethodNames = { "RegisterHiredStaff", "AddHiredStaff", "AddToHiredStaff", "RegisterStaff" };
                // For each name, AINetManager is asked first and StaffManager second. Only a
                // method with a single AIBrain parameter is called, and the first call ends the
                // method.
                foreach (string methodName in registerMethodNames)
                {
                    MethodInfo? registerMethod = gameManager.AINetManager.GetType()
                        .GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (registerMethod != null)
                    {
                        var parameters = registerMethod.GetParameters();
                        if (parameters.Length == 1 && parameters[0].ParameterType == typeof(AIBrain))
                        {
                            registerMethod.Invoke(gameManager.AINetManager, new object[] { staffBrain });
                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully registered staff using {methodName}");
                            return;
                        }
                    }

                    // Also try on StaffManager
                    if (gameManager.StaffManager != null)
                    {
                        registerMethod = gameManager.StaffManager.GetType()
                            .GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (registerMethod != null)
                        {
                            var parameters = registerMethod.GetParameters();
                            if (parameters.Length == 1 && parameters[0].ParameterType == typeof(AIBrain))
                            {
                                registerMethod.Invoke(gameManager.StaffManager, new object[] { staffBrain });
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully registered staff using StaffManager.{methodName}");
                                return;
                            }
                        }
                    }
                }

                // Reached when no entry could be added and no register method fits; only a warning
                // is logged.
                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Could not register staff in HiredStaff list - no suitable method found");
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Error registering staff in HiredStaff list: {ex.Message}");
            }
        }

        /// <summary>
        /// Collects the current staff brains and returns one chosen uniformly at random, or null
        /// when there are none or anything throws. Start treats null as "No staff members to
        /// fire.", so a lookup exception reads the same as an empty roster.
        /// </summary>
        private AIBrain? GetRandomStaffMember()
        {
            try
            {
                GameManager? gameManager = ReflectionEx.GetGameManager();

                // Try to access all staff through alternative properties
                string[] possibleMethodNames = { "baql", "StaffBrains", "StaffList", "AllStaff" };
                System.Collections.Generic.List<AIBrain>? allStaff = null;

                // Try property first
                foreach (string methodName in possibleMethodNames)
                {
                    // The null-conditional chain makes prop null when the game or AI manager is
                    // missing, so the GetValue below only runs with both present.
                    PropertyInfo? prop = gameManager?.AINetManager?.GetType().GetProperty(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (prop != null)
                    {
                        var value = prop.GetValue(gameManager.AINetManager);
                        if (value != null)
                        {
                            allStaff = new System.Collections.Generic.List<AIBrain>();
                            // Try direct cast first
                            if (value is List<AIBrain> list)
                            {
                                for (int i = 0; i < list.Count; i++)
                                {
                                    allStaff.Add(list[i]);
                                }
                                break;
                            }
                        }
                    }
                }

                // If still not found, try to get from AIBrains and filter
                if (allStaff == null)
                {
                    // Brains are kept by the same StaffInfo property test used in CreateNewStaff.
                    if (gameManager?.AINetManager?.AIBrains != null)
                    {
                        // AIBrains is IL2CPP generic list, iterate and cast to AIBrain
                        allStaff = new System.Collections.Generic.List<AIBrain>();
                        for (int i = 0; i < gameManager.AINetManager.AIBrains.Count; i++)
                        {
                            AIBrain brain = gameManager.AINetManager.AIBrains[i];
                            // Filter to only staff (those with StaffInfo)
                            try
                            {
                                var staffInfoProp = brain.GetType().GetProperty("StaffInfo", BindingFlags.Public | BindingFlags.Instance);
                                if (staffInfoProp != null)
                                {
                                    allStaff.Add(brain);
                                }
                            }
                            catch { }
                        }
                    }
                }

                if (allStaff == null || allStaff.Count == 0)
                {
                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: No staff members found");
                    return null;
                }

                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found {allStaff.Count} total staff members");

                // Range(0, count) excludes count, so with 4 staff the index is 0 to 3.
                AIBrain staffToFire = allStaff[UnityEngine.Random.Range(0, allStaff.Count)];
                // Reading StaffInfo for the log can throw. The catch below then returns null, and
                // the request fails as if nobody could be fired.
                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Selected random staff member: '{staffToFire.StaffInfo.Value.Name}' ({staffToFire.StaffInfo.Value.JobType})");
                // Log detailed staff info for debugging
                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: AIBrain details - Name: '{staffToFire.StaffInfo.Value.Name}', JobType: {staffToFire.StaffInfo.Value.JobType}, Sex: {staffToFire.StaffInfo.Value.Sex}");
                return staffToFire;
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: Error getting random staff member: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Builds the same staff list as GetRandomStaffMember, keeps only brains whose StaffInfo
        /// job type equals jobType, and picks one at random. Null covers an empty roster, no staff
        /// of that job, and any exception.
        /// </summary>
        private AIBrain? GetRandomStaffMemberOfJob(EStaffJobType jobType)
        {
            try
            {
                GameManager? gameManager = ReflectionEx.GetGameManager();

                // Get all staff (using same properties as GetRandomStaffMember)
                string[] possibleMethodNames = { "baql", "StaffBrains", "StaffList", "AllStaff" };
                System.Collections.Generic.List<AIBrain>? allStaff = null;

                // Try property first
                foreach (string methodName in possibleMethodNames)
                {
                    PropertyInfo? prop = gameManager?.AINetManager?.GetType().GetProperty(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (prop != null)
                    {
                        var value = prop.GetValue(gameManager.AINetManager);
                        if (value != null)
                        {
                            allStaff = new System.Collections.Generic.List<AIBrain>();
                            // Try direct cast first
                            if (value is List<AIBrain> list)
                            {
                                for (int i = 0; i < list.Count; i++)
                                {
                                    allStaff.Add(list[i]);
                                }
                                break;
                            }
                        }
                    }
                }

                // If still not found, try to get from AIBrains and filter
                if (allStaff == null)
                {
                    if (gameManager?.AINetManager?.AIBrains != null)
                    {
                        // AIBrains is IL2CPP generic list, iterate and cast to AIBrain
                        allStaff = new System.Collections.Generic.List<AIBrain>();
                        for (int i = 0; i < gameManager.AINetManager.AIBrains.Count; i++)
                        {
                            AIBrain brain = gameManager.AINetManager.AIBrains[i];
                            // Filter to only staff (those with StaffInfo)
                            try
                            {
                                var staffInfoProp = brain.GetType().GetProperty("StaffInfo", BindingFlags.Public | BindingFlags.Instance);
                                if (staffInfoProp != null)
                                {
                                    allStaff.Add(brain);
                                }
                            }
                            catch { }
                        }
                    }
                }

                if (allStaff == null || allStaff.Count == 0)
                {
                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: No staff members found");
                    return null;
                }

                // The job filter below reads StaffInfo without a local catch. One unreadable brain
                // throws into the method's catch, and the whole lookup returns null.
                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found {allStaff.Count} total staff members");

                // Filter to only staff of the specified job type
                var staffOfJobType = allStaff.Where(s => s.StaffInfo.Value.JobType == jobType).ToList();

                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found {staffOfJobType.Count} staff members of job type {jobType}");

                if (staffOfJobType.Count == 0)
                {
                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: No staff members found of job type {jobType}");
                    return null;
                }

                // The pick is uniform: with 3 cleaners, Range(0, 3) gives 0, 1 or 2.
                AIBrain staffToFire = staffOfJobType[UnityEngine.Random.Range(0, staffOfJobType.Count)];
                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Selected random {jobType} staff member: {staffToFire.StaffInfo.Value.Name}");
                return staffToFire;
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: Error getting random {jobType} staff member: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Removes one staff member, matched against the brain that was picked. It first looks for
        /// the game's hired-staff list. Without one, it calls StaffManager fire methods by name and
        /// then despawns the brain's NetworkObject. With a list, it picks an entry by name, then by
        /// job type, then the first entry, and passes that entry's StaffData to a fire method.
        /// Results reach only the log; callers get no return value.
        /// </summary>
        private void FireStaffMember(AIBrain staffToFire)
        {
            try
            {
                // Prepare Staff object for RPC
                Staff? staffToRemove = staffToFire.StaffInfo.Value;
                // staffToRemove is read from the brain before any other lookup, so an unreadable
                // StaffInfo throws at once into the catch at the end.
                GameManager? gameManager = ReflectionEx.GetGameManager();

                if (gameManager == null)
                {
                    CrowdControlMod.Instance.Logger.Error("StaffHiringEffects: GameManager is null");
                    return;
                }

                // Access AINetManager and use the HiredStaff list to fire staff
                AINetManager? aiNetMgr = gameManager.AINetManager;
                if (aiNetMgr == null)
                {
                    CrowdControlMod.Instance.Logger.Error("StaffHiringEffects: AINetManager is null");
                    return;
                }

                // Get the HiredStaff list
                // HiredStaff has Name and StaffData (Staff object)
                object? hiredStaffObj = null;

                // Try method first (eon)
                MethodInfo? getHiredStaffMethod = aiNetMgr.GetType()
                    .GetMethod("eon", BindingFlags.Public | BindingFlags.Instance);
                if (getHiredStaffMethod == null)
                {
                    getHiredStaffMethod = aiNetMgr.GetType()
                        .GetMethod("eon", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                }

                if (getHiredStaffMethod != null)
                {
                    // Any non-null value from the eon method or property is taken as the list
                    // here. Later, a value that is not enumerable ends the fire with an error.
                    hiredStaffObj = getHiredStaffMethod.Invoke(aiNetMgr, null);
                    if (hiredStaffObj != null)
                    {
                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found HiredStaff list via eon() method (original code method)");
                    }
                }

                // Try property if method didn't work
                if (hiredStaffObj == null)
                {
                    PropertyInfo? hiredStaffProp = aiNetMgr.GetType()
                        .GetProperty("eon", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (hiredStaffProp == null)
                    {
                        hiredStaffProp = aiNetMgr.GetType()
                            .GetProperty("eon", BindingFlags.Public | BindingFlags.Instance);
                    }

                    if (hiredStaffProp != null)
                    {
                        hiredStaffObj = hiredStaffProp.GetValue(aiNetMgr);
                        if (hiredStaffObj != null)
                        {
                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found HiredStaff list via eon property");
                        }
                    }
                }

                // Try other common names
                if (hiredStaffObj == null)
                {
                    // Unlike RegisterStaffInHiredStaffList, this list of names starts with baql,
                    // and a value is taken only when it is enumerable.
                    foreach (string propName in new[] { "baql", "HiredStaff", "StaffList", "AllHiredStaff", "HiredStaffList" })
                    {
                        // Try both public and non-public properties
                        PropertyInfo? prop = aiNetMgr.GetType()
                            .GetProperty(propName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (prop == null)
                        {
                            prop = aiNetMgr.GetType()
                                .GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
                        }

                        if (prop != null)
                        {
                            object? value = prop.GetValue(aiNetMgr);
                            if (value != null && value is System.Collections.IEnumerable)
                            {
                                hiredStaffObj = value;
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found HiredStaff list via property: {propName}");
                                break;
                            }
                        }
                    }
                }

                // Also check if we can find it through SaveData.HiredStaff
                if (hiredStaffObj == null)
                {
                    // A throw while reading SaveData is swallowed. The list stays null, which
                    // sends the fire to the StaffManager methods below.
                    try
                    {
                        PropertyInfo? saveDataProp = aiNetMgr.GetType()
                            .GetProperty("SaveData", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (saveDataProp == null)
                        {
                            saveDataProp = aiNetMgr.GetType()
                                .GetProperty("SaveData", BindingFlags.Public | BindingFlags.Instance);
                        }

                        if (saveDataProp != null)
                        {
                            object? saveDataValue = saveDataProp.GetValue(aiNetMgr);
                            if (saveDataValue != null)
                            {
                                PropertyInfo? hiredStaffProp = saveDataValue.GetType().GetProperty("HiredStaff", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                                if (hiredStaffProp == null)
                                {
                                    hiredStaffProp = saveDataValue.GetType().GetProperty("HiredStaff", BindingFlags.Public | BindingFlags.Instance);
                                }

                                if (hiredStaffProp != null)
                                {
                                    hiredStaffObj = hiredStaffProp.GetValue(saveDataValue);
                                    if (hiredStaffObj != null)
                                    {
                                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found HiredStaff list via SaveData.HiredStaff");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // SaveData access failed, that's okay
                    }
                }

                bool fireSuccess = false;
                // With no hired-staff list, fire methods are tried by name on StaffManager. Each
                // overload is handled by its single parameter type (an AIBrain, a Staff or a ulong
                // id) or called with no parameters.
                if (hiredStaffObj == null)
                {
                    // List doesn't exist - try StaffManager fire methods directly instead
                    StaffManager? staffManager = gameManager.StaffManager;
                    if (staffManager != null)
                    {
                        string[] fireMethodNames = { "FireStaff", "FireStaffServerRpc", "RemoveStaff", "RemoveStaffServerRpc", "dismiss", "dismissStaff" };
                        foreach (string methodName in fireMethodNames)
                        {
                            var method = staffManager.GetType()
                                .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                                .Where(m => m.Name == methodName);

                            foreach (var fireMethod in method)
                            {
                                var parameters = fireMethod.GetParameters();
                                try
                                {
                                    // A parameter that is AIBrain, or any base type of it, takes
                                    // the brain. Success means a null return (as from a void
                                    // method), a non-bool return, or true.
                                    if (parameters.Length == 1 && (
                                        parameters[0].ParameterType == typeof(AIBrain) ||
                                        parameters[0].ParameterType.IsAssignableFrom(typeof(AIBrain))))
                                    {
                                        // Pass AIBrain to FireStaff
                                        try
                                        {
                                            var result = fireMethod.Invoke(staffManager, new object[] { staffToFire });
                                            if (result == null || !(result is bool) || (bool)result)
                                            {
                                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully fired staff using {methodName}(AIBrain)");
                                                fireSuccess = true;
                                                break;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            // `continue` moves on to the next overload of the same
                                            // name.
                                            continue;
                                        }
                                    }
                                    else if (parameters.Length == 1 && (parameters[0].ParameterType.Name == "Staff" || parameters[0].ParameterType == typeof(Il2Cpp.Staff)))
                                    {
                                        // Get Staff object for staffToFire
                                        object? staffData = null;

                                        // Try to get from HiredStaff list first (HiredStaff has Name and StaffData properties)
                                        object? hiredStaffList = null;
                                        // The list is searched again under five property names. An
                                        // entry is used when its Brain property is the same object
                                        // as the brain being fired.
                                        foreach (string propName in new[] { "HiredStaff", "StaffList", "AllHiredStaff", "HiredStaffList", "baql" })
                                        {
                                            PropertyInfo? prop = aiNetMgr.GetType()
                                                .GetProperty(propName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                                            if (prop != null)
                                            {
                                                hiredStaffList = prop.GetValue(aiNetMgr);
                                                if (hiredStaffList != null)
                                                {
                                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found HiredStaff list via property: {propName}");
                                                    break;
                                                }
                                            }
                                        }

                                        if (hiredStaffList != null)
                                        {
                                            var hiredIterable = hiredStaffList as System.Collections.IEnumerable;
                                            if (hiredIterable != null)
                                            {
                                                // Try to access StaffData and Brain properties directly
                                                foreach (var hired in hiredIterable)
                                                {
                                                    PropertyInfo? staffDataProp = hired?.GetType().GetProperty("StaffData", BindingFlags.Public | BindingFlags.Instance);
                                                    PropertyInfo? staffBrainProp = hired?.GetType().GetProperty("Brain", BindingFlags.Public | BindingFlags.Instance);

                                                    // Check if this HiredStaff entry relates to our staffToFire
                                                    if (staffBrainProp != null)
                                                    {
                                                        var brainValue = staffBrainProp.GetValue(hired);
                                                        // `==` on two object values compares references.
                                                        if (brainValue == staffToFire)
                                                        {
                                                            // Found it - get StaffData
                                                            if (staffDataProp != null)
                                                            {
                                                                staffData = staffDataProp.GetValue(hired);
                                                            }
                                                            else
                                                            {
                                                                // The entry itself might be the Staff object
                                                                var hiredType = hired.GetType();
                                                                if (hiredType.Name == "Staff" || hiredType == typeof(Il2Cpp.Staff))
                                                                {
                                                                    staffData = hired;
                                                                }
                                                            }

                                                            if (staffData != null)
                                                            {
                                                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Found Staff object from HiredStaff list");
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // If we didn't find it in HiredStaff list, try to create from our staffToRemove
                                        if (staffData == null)
                                        {
                                            // Without a list entry, the StaffInfo value itself
                                            // becomes the argument when its type is Staff.
                                            // Otherwise a Staff is built from it, by constructor
                                            // or by setting Stats and JobType.
                                            if (staffToRemove != null)
                                            {
                                                // Check if staffToRemove is already a Staff object
                                                if (staffToRemove.GetType().Name == "Staff" || staffToRemove.GetType() == typeof(Il2Cpp.Staff))
                                                {
                                                    staffData = staffToRemove;
                                                }
                                                else
                                                {
                                                    // Try to create Staff object
                                                    Type staffType = typeof(Il2Cpp.Staff);
                                                    try
                                                    {
                                                        var staffConstructor = staffType.GetConstructor(new Type[] { staffToRemove.GetType() });
                                                        if (staffConstructor != null)
                                                        {
                                                            staffData = staffConstructor.Invoke(new object[] { staffToRemove });
                                                        }
                                                        else
                                                        {
                                                            staffData = Activator.CreateInstance(staffType);
                                                            // Try to set properties
                                                            PropertyInfo? statsProp = staffType.GetProperty("Stats", BindingFlags.Public | BindingFlags.Instance);
                                                            if (statsProp != null && statsProp.CanWrite)
                                                            {
                                                                statsProp.SetValue(staffData, staffToRemove);
                                                            }
                                                            PropertyInfo? jobTypeProp = staffType.GetProperty("JobType", BindingFlags.Public | BindingFlags.Instance);
                                                            if (jobTypeProp != null && jobTypeProp.CanWrite)
                                                            {
                                                                jobTypeProp.SetValue(staffData, staffToRemove.JobType);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception staffCreateEx)
                                                    {
                                                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Could not create Staff object: {staffCreateEx.Message}");
                                                    }
                                                }
                                            }
                                        }

                                        if (staffData != null)
                                        {
                                            try
                                            {
                                                // Here a null or non-bool return counts as success,
                                                // and only an explicit false is logged as a failure.
                                                var result = fireMethod.Invoke(staffManager, new object[] { staffData });
                                                bool methodSuccess = true;
                                                if (result != null && result is bool b)
                                                {
                                                    methodSuccess = b;
                                                }
                                                if (methodSuccess)
                                                {
                                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully fired staff using {methodName}(Staff)");
                                                    fireSuccess = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: {methodName}(Staff) returned false");
                                                }
                                            }
                                            catch (Exception invokeEx)
                                            {
                                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Exception calling {methodName}(Staff): {invokeEx.Message}");
                                                if (invokeEx.InnerException != null)
                                                {
                                                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Inner exception: {invokeEx.InnerException.Message}");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Could not get or create Staff object for {methodName}");
                                        }
                                    }
                                    else if (parameters.Length == 1 && (parameters[0].ParameterType == typeof(ulong) || parameters[0].ParameterType == typeof(ulong)))
                                    {
                                        // Method expects NetworkObjectId
                                        try
                                        {
                                            // The id overload receives the brain's
                                            // NetworkObjectId. Success follows the same rule as
                                            // the AIBrain overload: null, non-bool or true.
                                            var idResult = fireMethod.Invoke(staffManager, new object[] { staffToFire.NetworkObjectId });
                                            if (idResult == null || !(idResult is bool) || (bool)idResult)
                                            {
                                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully fired staff using {methodName}(NetworkObjectId)");
                                                fireSuccess = true;
                                                break;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            continue;
                                        }
                                    }
                                    else if (parameters.Length == 0)
                                    {
                                        // Method takes no parameters
                                        var result = fireMethod.Invoke(staffManager, null);
                                        // A parameterless fire method is called and counted as a
                                        // success whatever it returns.
                                        CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Called {methodName}() - Result: {result}");
                                        fireSuccess = true;
                                        break;
                                    }
                                }
                                catch (Exception methodEx)
                                {
                                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Fire method {methodName} failed: {methodEx.Message}");
                                    if (methodEx.InnerException != null)
                                    {
                                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Inner exception: {methodEx.InnerException.Message}");
                                    }
                                }
                            }

                            // Leaves the name loop once any overload succeeded, so at most one
                            // fire method is called.
                            if (fireSuccess)
                            {
                                break;
                            }
                        }

                        if (fireSuccess)
                        {
                            // Despawn the NetworkObject
                            try
                            {
                                // After a successful fire call, the brain's NetworkObject is
                                // despawned with destroy set to true, which in Netcode for
                                // GameObjects also destroys the GameObject. A failure here is only
                                // logged.
                                NetworkObject networkObject = staffToFire.GetComponent<NetworkObject>();
                                if (networkObject != null)
                                {
                                    networkObject.Despawn(true);
                                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Despawned staff NetworkObject");
                                }
                            }
                            catch (Exception despawnEx)
                            {
                                CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Could not despawn staff NetworkObject: {despawnEx.Message}");
                            }

                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully fired staff via StaffManager method");
                            return;
                        }
                        else
                        {
                            CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: All fire methods failed - staff may not have been fired");
                        }
                    }

                    if (!fireSuccess)
                    {
                        CrowdControlMod.Instance.Logger.Error("StaffHiringEffects: Could not fire staff - no HiredStaff list found and StaffManager fire methods failed");
                    }
                    return;
                }

                // Convert IL2CPP list to C# list
                System.Collections.Generic.List<object>? hiredStaffEntries = null;
                // The entries are copied into a C# list so they can be walked several times and
                // indexed for the first-entry fallback. A value that is not enumerable ends the
                // fire with an error.
                var hiredStaffEnumerable = hiredStaffObj as System.Collections.IEnumerable;
                if (hiredStaffEnumerable != null)
                {
                    hiredStaffEntries = new System.Collections.Generic.List<object>();
                    foreach (var item in hiredStaffEnumerable)
                    {
                        hiredStaffEntries.Add(item);
                    }
                }

                if (hiredStaffEntries == null)
                {
                    CrowdControlMod.Instance.Logger.Error("StaffHiringEffects: Could not convert HiredStaff list to enumerable");
                    return;
                }

                // Log all HiredStaff entries for debugging
                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: HiredStaff list contains {hiredStaffEntries.Count} entries:");
                // Every entry is logged with its Name and the JobType of its StaffData, each shown
                // as "Unknown" when it cannot be read.
                foreach (var hired in hiredStaffEntries)
                {
                    string name = hired?.GetType().GetProperty("Name")?.GetValue(hired)?.ToString() ?? "Unknown";
                    var staffData = hired?.GetType().GetProperty("StaffData")?.GetValue(hired);
                    string jobType = staffData?.GetType().GetProperty("JobType")?.GetValue(staffData)?.ToString() ?? "Unknown";
                    CrowdControlMod.Instance.Logger.Msg($"  - {name} ({jobType})");
                }

                // Find the HiredStaff entry that matches our staffToFire
                // HiredStaff has Name property and StaffData (Staff object) property
                object? hiredStaffToRemove = null;
                // Name matching is exact and case-sensitive. An entry without a readable Name
                // compares as "", so a brain with an empty name matches the first such entry.
                foreach (var hired in hiredStaffEntries)
                {
                    string hiredName = hired?.GetType().GetProperty("Name")?.GetValue(hired)?.ToString() ?? "";
                    if (hiredName == staffToRemove.Name)
                    {
                        hiredStaffToRemove = hired;
                        break;
                    }
                }

                // If name is empty or didn't match, try by job type as fallback
                if (hiredStaffToRemove == null)
                {
                    // An entry of the brain's job type is fired before the first-entry fallback,
                    // so a job-specific request removes someone of that job.
                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: No entry named '{staffToRemove.Name}', trying to match by job type: {staffToRemove.JobType}");
                    // The job comparison uses Equals on boxed values, so it matches only when the
                    // entry's JobType is the same enum type with the same value.
                    foreach (var hired in hiredStaffEntries)
                    {
                        var staffData = hired?.GetType().GetProperty("StaffData")?.GetValue(hired);
                        var hiredJobType = staffData?.GetType().GetProperty("JobType")?.GetValue(staffData);
                        if (hiredJobType != null && hiredJobType.Equals(staffToRemove.JobType))
                        {
                            hiredStaffToRemove = hired;
                            break;
                        }
                    }
                }

                // Last resort: if still not found, fire the first staff of any type
                if (hiredStaffToRemove == null)
                {
                    // With entries present, the first one is fired even if its job differs from
                    // the brain's, and a warning is logged. An empty list ends without firing.
                    if (hiredStaffEntries.Count > 0)
                    {
                        hiredStaffToRemove = hiredStaffEntries[0];
                        string foundName = hiredStaffToRemove?.GetType().GetProperty("Name")?.GetValue(hiredStaffToRemove)?.ToString() ?? "Unknown";
                        var foundStaffData = hiredStaffToRemove?.GetType().GetProperty("StaffData")?.GetValue(hiredStaffToRemove);
                        string foundJobType = foundStaffData?.GetType().GetProperty("JobType")?.GetValue(foundStaffData)?.ToString() ?? "Unknown";
                        CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Could not find exact match for '{staffToRemove.Name}' ({staffToRemove.JobType}), firing first available staff: '{foundName}' ({foundJobType})");
                    }
                    else
                    {
                        CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: Could not find HiredStaff for staff member '{staffToRemove.Name}' ({staffToRemove.JobType}) and no staff available to fire. Available entries:");
                        // Log all for debugging
                        foreach (var hired in hiredStaffEntries)
                        {
                            string hiredName = hired?.GetType().GetProperty("Name")?.GetValue(hired)?.ToString() ?? "Unknown";
                            var staffData = hired?.GetType().GetProperty("StaffData")?.GetValue(hired);
                            string hiredJobType = staffData?.GetType().GetProperty("JobType")?.GetValue(staffData)?.ToString() ?? "Unknown";
                            CrowdControlMod.Instance.Logger.Error($"  - Name: '{hiredName}', JobType: {hiredJobType}");
                        }
                        return;
                    }
                }

                // Get the Staff object (stored in StaffData property)
                var staffDataProperty = hiredStaffToRemove?.GetType().GetProperty("StaffData");
                // StaffData may be missing or null. Then no fire method below receives an
                // argument, and the direct call is skipped too.
                object? staffDataToFire = staffDataProperty?.GetValue(hiredStaffToRemove!);

                // Log staff count before firing for debugging
                StaffManager? staffMgr = gameManager.StaffManager;
                if (staffMgr == null)
                {
                    CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: StaffManager is null");
                    return;
                }
                // The count before firing is kept for comparison afterwards. The comparison only
                // decides which log line is written.
                int staffCountBefore = staffMgr.CurrentStaffCount;
                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Before firing - Staff count: {staffCountBefore}, Staff to fire: {staffToFire.StaffInfo.Value.Name} ({staffToFire.StaffInfo.Value.JobType})");

                // Call StaffManager.FireStaff with the Staff object
                string[] staffFireMethodNames = { "FireStaff", "FireStaffServerRpc", "RemoveStaff", "RemoveStaffServerRpc", "DismissStaff", "DismissStaffServerRpc" };
                bool staffFired = false;

                // Each name is looked up once. A parameter of type Il2Cpp.Staff takes the entry's
                // Staff. Any other single parameter takes the StaffData object as it is, but only
                // when that object is not a Staff. The first call that does not throw ends the
                // search.
                foreach (string methodName in staffFireMethodNames)
                {
                    MethodInfo? fireMethod = staffMgr.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (fireMethod != null)
                    {
                        ParameterInfo[] fireParams = fireMethod.GetParameters();
                        try
                        {
                            // Try Staff object first
                            Il2Cpp.Staff? staffObj = staffDataToFire as Il2Cpp.Staff;
                            if (staffObj != null && fireParams.Length == 1 && fireParams[0].ParameterType == typeof(Il2Cpp.Staff))
                            {
                                fireMethod.Invoke(staffMgr, new object[] { staffObj });
                                staffFired = true;
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Called {methodName} with Staff object");
                                break;
                            }
                            // Fallback: try with staffDataToFire as-is
                            else if (staffObj == null && staffDataToFire != null && fireParams.Length == 1)
                            {
                                fireMethod.Invoke(staffMgr, new object[] { staffDataToFire });
                                staffFired = true;
                                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Called {methodName} with staffToFireData");
                                break;
                            }
                        }
                        catch (Exception methodEx)
                        {
                            CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: {methodName} failed: {methodEx.Message}");
                        }
                    }
                }

                // Also try direct FireStaff call if method search failed
                if (!staffFired)
                {
                    // If no named method worked, StaffManager.FireStaff is called directly with
                    // the Staff object. Without a Staff object, up to ten available Fire, Remove
                    // and Dismiss methods are logged.
                    Il2Cpp.Staff? staffObj = staffDataToFire as Il2Cpp.Staff;
                    if (staffObj != null)
                    {
                        try
                        {
                            staffMgr.FireStaff(staffObj);
                            staffFired = true;
                        }
                        catch (Exception directEx)
                        {
                            CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: Direct FireStaff call failed: {directEx.Message}");
                        }
                    }

                    if (!staffFired)
                    {
                        CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: Could not find or call any FireStaff method");
                        // Log available methods for debugging
                        var availableMethods = staffMgr.GetType()
                            .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                            .Where(m => m.Name.Contains("Fire") || m.Name.Contains("Remove") || m.Name.Contains("Dismiss"));
                        foreach (var m in availableMethods.Take(10))
                        {
                            CrowdControlMod.Instance.Logger.Error($"  - {m.Name}({string.Join(", ", m.GetParameters().Select(p => p.ParameterType.Name))})");
                        }
                        return;
                    }
                }

                // Check staff count after firing
                int staffCountAfter = staffMgr.CurrentStaffCount;
                CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: After firing - Staff count: {staffCountBefore} -> {staffCountAfter}");

                // An unchanged count only logs a warning. It does not retry or report a failure to
                // the caller.
                if (staffCountAfter == staffCountBefore)
                {
                    CrowdControlMod.Instance.Logger.Warning($"StaffHiringEffects: Staff count didn't change! FireStaff may have failed silently.");
                }
                else
                {
                    CrowdControlMod.Instance.Logger.Msg($"StaffHiringEffects: Successfully fired staff member: {staffToFire.StaffInfo.Value.Name} ({staffToFire.StaffInfo.Value.JobType})");
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error($"StaffHiringEffects: Error firing staff member: {ex}");
            }
        }

        /// <summary>
        /// Gathers the current staff names from AINetManager.AIBrains, reading StaffInfo, its Value
        /// and its Name by reflection, so any missing link just skips that brain. Names are trimmed
        /// and stored ignoring case, and a missing manager or list gives an empty set. Unlike
        /// EnsureUniqueStaffName, this keeps the name "Unknown".
        /// </summary>
        internal static System.Collections.Generic.HashSet<string> CollectExistingStaffNames(GameManager gameManager)
        {
            System.Collections.Generic.HashSet<string> names = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // The null-conditional chain also covers a null gameManager, which
                // SetStaffViewerName can pass in.
                if (gameManager?.AINetManager?.AIBrains == null)
                {
                    return names;
                }

                for (int i = 0; i < gameManager.AINetManager.AIBrains.Count; i++)
                {
                    AIBrain brain = gameManager.AINetManager.AIBrains[i];
                    if (brain == null) continue;

                    try
                    {
                        PropertyInfo staffInfoProp = brain.GetType().GetProperty("StaffInfo", BindingFlags.Public | BindingFlags.Instance);
                        if (staffInfoProp == null) continue;

                        object staffInfo = staffInfoProp.GetValue(brain);
                        if (staffInfo == null) continue;

                        PropertyInfo valueProp = staffInfo.GetType().GetProperty("Value");
                        // When StaffInfo has no Value property, the object itself is searched for
                        // Name.
                        object staffData = valueProp != null ? valueProp.GetValue(staffInfo) : staffInfo;
                        if (staffData == null) continue;

                        object nameValue = staffData.GetType().GetProperty("Name")?.GetValue(staffData);
                        string name = nameValue as string;
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            // Whitespace-only names are skipped and others are stored trimmed. The
                            // case-insensitive set treats " Viewer " and "viewer" as the same
                            // name.
                            names.Add(name.Trim());
                        }
                    }
                    catch { }
                }
            }
            catch { }

            return names;
        }

        /// <summary>
        /// Returns baseName when it is blank or not among the current names. Otherwise it appends a
        /// four-digit random suffix, retrying up to ten times. Example: "Viewer" taken and suffix
        /// 427 gives "Viewer0427". After ten collisions the last candidate is returned without
        /// another check.
        /// </summary>
        internal static string EnsureUniqueStaffNameStatic(GameManager gameManager, string baseName)
        {
            if (string.IsNullOrWhiteSpace(baseName))
            {
                return baseName;
            }

            System.Collections.Generic.HashSet<string> existingNames = CollectExistingStaffNames(gameManager);
            if (!existingNames.Contains(baseName))
            {
                return baseName;
            }

            string uniqueName = baseName;
            int attempts = 0;
            const int maxAttempts = 10;

            do
            {
                // Range(0, 10000) yields 0 to 9999, and "D4" pads to four digits, so 7 becomes
                // "0007" and every suffix has the same length.
                int suffix = UnityEngine.Random.Range(0, 10000);
                uniqueName = baseName + suffix.ToString("D4");
                attempts++;
            }
            while (existingNames.Contains(uniqueName) && attempts < maxAttempts);

            return uniqueName;
        }

        /// <summary>
        /// Gives a generated staff object the viewer's name, made unique, and sets
        /// NameIsFromExternalSource. An Il2Cpp.Staff is set through its typed properties; any other
        /// object is set only through writable properties of the right type, each checked
        /// separately. A null object or a blank name leaves everything unchanged.
        /// </summary>
        private static void SetStaffViewerName(ref object staffObj, string? name)
        {
            if (staffObj == null || string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            // The game manager may be null here. CollectExistingStaffNames then returns an empty
            // set, and the name is used as given.
            GameManager gameManager = ReflectionEx.GetGameManager();
            string assignedName = EnsureUniqueStaffNameStatic(gameManager, name);
            if (staffObj is Il2Cpp.Staff staffIl2Cpp)
            {
                staffIl2Cpp.Name = assignedName;
                staffIl2Cpp.NameIsFromExternalSource = true;
                // Assigning through ref puts the renamed object in the caller's variable.
                staffObj = staffIl2Cpp;
                return;
            }

            Type staffType = staffObj.GetType();
            PropertyInfo nameProp = staffType.GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
            if (nameProp != null && nameProp.CanWrite && nameProp.PropertyType == typeof(string))
            {
                nameProp.SetValue(staffObj, assignedName);
            }

            PropertyInfo externalProp = staffType.GetProperty("NameIsFromExternalSource", BindingFlags.Public | BindingFlags.Instance);
            if (externalProp != null && externalProp.CanWrite && externalProp.PropertyType == typeof(bool))
            {
                externalProp.SetValue(staffObj, true);
            }
        }

        /// <summary>
        /// Gets default staff stats from GameSettings StaffGenerationSettings by job type
        /// </summary>
        internal static StaffStats? GetStaffStatsFromGenerationSettings(object staffGenSettings, EStaffJobType jobType)
        {
            // Candidate methods are tried in order. One qualifies with a single enum parameter and
            // is called with jobType, and only a StaffStats result is returned. Throws are
            // swallowed. When nothing qualifies the result is null, which callers turn into an
            // empty or null stats argument.
            string[] possibleMethodNames = { "eiw", "GetStaffStats", "GetStaffStat", "GetStats" };

            foreach (string methodName in possibleMethodNames)
            {
                MethodInfo? method = staffGenSettings.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
                if (method != null)
                {
                    ParameterInfo[] methodParams = method.GetParameters();
                    if (methodParams.Length == 1)
                    {
                        if (methodParams[0].ParameterType == typeof(EStaffJobType) ||
                            methodParams[0].ParameterType.IsEnum)
                        {
                            try
                            {
                                object? result = method.Invoke(staffGenSettings, new object[] { jobType });
                                if (result is StaffStats)
                                {
                                    return (StaffStats)result;
                                }
                            }
                            catch { }
                        }
                    }
                }
            }

            return null;
        }
    }
}
