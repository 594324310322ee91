// Stand-in for the game's own types (Il2Cpp, Il2CppCayplayAI): plain park state with the members
// that the mod calls, each making the real change on that state. Not the real game.
using System;
using Il2CppCayplayAI;
using Il2CppSystem.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace Il2Cpp
{
    public enum ENotificationType { Positive, Neutral, Negative }
    public enum EGameStage { Closed, Open, PlayAreaOpen }
    public enum MoneyChangeReason { None, Cheating }
    public enum EItemType { None, Broom, Mop, Plunger, Sponge }
    public enum EStaffJobType { Cleaning, Maintenance, SecurityGuard, Healer, Vendor, Restocker, Paramedic, Builder, JackOfAllTrades }
    public enum VisitorThoughtType { Satisfied, LikesTheAttraction, DislikesTheAttraction, Rejected, LovesPoint, PhotoOpportunity, Ignored, BadPriceQuality }

    public class GameManager
    {
        public static GameManager tos { get; set; }

        public CleaningSystem CleaningSystem { get; } = new();
        public AINetManager AINetManager { get; set; }
        public StaffManager StaffManager { get; } = new();
        public FinanceSystem FinanceSystem { get; } = new();
        public AttractionManager AttractionManager { get; } = new();
        public ResearchSystem ResearchSystem { get; } = new();
        public NetworkVariable<int> TotalAmountOfVisitors { get; } = new();
        public NetworkVariable<float> ParkPrestige { get; } = new(3f);
        public NetworkVariable<EGameStage> GameStage { get; } = new(EGameStage.PlayAreaOpen);
        public NetworkVariable<int> CurrentParkPlotLevel { get; } = new(1);

        /// <summary>Moves the park to the stage; closing closes every attraction, opening opens them.</summary>
        public void SetGameStage(EGameStage stage)
        {
            GameStage.Value = stage;
            foreach (var attraction in AttractionManager.ParkAttractions) attraction.IsOpen = stage != EGameStage.Closed;
        }
    }

    public class AINetManager : UnityEngine.Object
    {
        public AINetManager(params Transform[] visitorSpawnPositions)
        {
            foreach (var position in visitorSpawnPositions) VisitorSpawnPositions.Add(position);
        }

        /// <summary>The game's private field, as the interop wrapper shows it.</summary>
        public List<Transform> VisitorSpawnPositions { get; } = new();

        private readonly System.Collections.Generic.List<HiredStaff> hiredStaff = new();

        public List<AIBrain> AIBrains { get; } = new();
        public List<AIBrain> baql { get; } = new();
        public Transform StuckVisitorsRespawnPosition { get; set; }

        /// <summary>The hired-staff list.</summary>
        public System.Collections.Generic.List<HiredStaff> eon() => hiredStaff;

        /// <summary>Spawns a visitor at the position and adds it to the park's brains.</summary>
        public AIBrain ens(Vector3 position, AIStatsSO stats)
        {
            var brain = SpawnBrain("Visitor", position);
            AIBrains.Add(brain);
            return brain;
        }

        /// <summary>A networked character with its brain, at the position.</summary>
        internal static AIBrain SpawnBrain(string name, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<NetworkObject>();
            return go.AddComponent<AIBrain>();
        }

        /// <summary>Clears all visitors from the park.</summary>
        private void eoo()
        {
            foreach (var visitor in AIBrains.ToArray()) Destroy(visitor.gameObject);
            AIBrains.Clear();
        }
    }

    public class PlayerCharacter : MonoBehaviour
    {
        public static PlayerCharacter LocalPlayer { get; set; }

        public PlayerRagdollSystem RagdollSystem { get; } = new();
        public InventorySystem InventorySystem { get; } = new();
        public PlayerMovementController PlayerMovementController { get; } = new();
        public UISystem UISystem { get; set; }

        public void EnableTempRagdollServerRpc(Vector3 force) => RagdollSystem.cwd(force);
    }

    /// <summary>Keeps every notification it shows and prints it as the game's UI line.</summary>
    public class UISystem : UnityEngine.Object
    {
        public System.Collections.Generic.List<(string message, ENotificationType type)> Notifications { get; } = new();

        public void ees(string message, ENotificationType type, float duration)
        {
            Notifications.Add((message, type));
            Console.WriteLine($"[UI {type}] {message}");
        }
    }

    public class NotificationUI : UnityEngine.Object { }

    public class StaffManager
    {
        public int CurrentMaxStaffCapacity { get; set; } = 10;
        public int CurrentStaffCount => GameManager.tos.AINetManager.eon().Count;

        /// <summary>The staff member joins the park: its brain is spawned and it is listed as hired.</summary>
        public void HireStaff_Rpc(Staff staff)
        {
            var aiNet = GameManager.tos.AINetManager;
            var brain = AINetManager.SpawnBrain(staff.Name, Vector3.zero);
            brain.StaffInfo = new NetworkVariable<Staff>(staff);
            brain.Nameplate.text = staff.Name;
            aiNet.baql.Add(brain);
            aiNet.eon().Add(new HiredStaff(staff, brain));
        }

        /// <summary>The staff member leaves the park.</summary>
        public void FireStaff(Staff staff)
        {
            var aiNet = GameManager.tos.AINetManager;
            var entry = aiNet.eon().Find(h => h.StaffData == staff);
            if (entry == null) return;
            aiNet.eon().Remove(entry);
            aiNet.baql.Remove(entry.Brain);
            UnityEngine.Object.Destroy(entry.Brain.gameObject);
        }
    }

    public class Staff
    {
        public string Name { get; set; } = "";
        public EStaffJobType JobType { get; set; }
        public StaffStats Stats { get; set; }
        public string Sex { get; set; } = "None";
        public bool NameIsFromExternalSource { get; set; }
    }

    public struct StaffStats
    {
        public EStaffJobType JobType { get; set; }
    }

    /// <summary>An entry of the park's hired-staff list.</summary>
    public class HiredStaff
    {
        public HiredStaff(Staff staff, AIBrain brain) { StaffData = staff; Brain = brain; }

        public Staff StaffData { get; }
        public AIBrain Brain { get; }
        public string Name => StaffData.Name;
    }

    public class StaffGenerationSettingsSO
    {
        public StaffStats eiw(EStaffJobType jobType) => new() { JobType = jobType };

        /// <summary>A new staff member of the job, with the given stats or the job's default ones.</summary>
        public Staff eje(EStaffJobType jobType, Il2CppSystem.Nullable<StaffStats> stats, bool generateName) =>
            new() { JobType = jobType, Stats = stats?.Value ?? eiw(jobType), Name = generateName ? $"{jobType} worker" : "" };
    }

    public class GameSettings
    {
        public static VisitorSettings yil { get; set; }
        public static GameSettings yis { get; set; }

        public StaffGenerationSettingsSO StaffGenerationSettings { get; } = new();
    }

    public class VisitorSettings : UnityEngine.Object
    {
        public AIStatsSO yla { get; set; } = new();
    }

    public class AIStatsSO { }

    public class InventorySystem
    {
        public int CurrentIndex { get; set; }
        public List<InventorySlot> PlayerInventory { get; } = new();

        public void SelectItem(int index) => CurrentIndex = index;

        /// <summary>Drops the item in the slot: the slot is left empty.</summary>
        public void dwu(bool sync, int slotIndex) => PlayerInventory[slotIndex].ItemSO = null;
    }

    public class InventorySlot
    {
        public ItemSO ItemSO { get; set; }
    }

    public class ItemSO
    {
        public EItemType Type { get; set; }
    }

    public class AttractionInteraction : MonoBehaviour
    {
        public bool IsOpen { get; set; } = true;
        public float DurabilityDropInGameHour { get; set; } = 0.01f;
        public NetworkVariable<float> CurrentDurabilityLevel { get; } = new(1f);
        public GameEvent OnAttractionFullyBrokenEvent { get; } = new();
        public Building Building { get; set; }
    }

    public class AttractionInteractable : MonoBehaviour
    {
        public bool ShowsBroken { get; private set; }

        public void UpdateVisualState() => ShowsBroken = GetComponent<AttractionInteraction>().CurrentDurabilityLevel.Value <= 0f;
    }

    public class Building { }

    public class GameEvent
    {
        public event Action Raised;
        public void Invoke() => Raised?.Invoke();
    }

    public class WaterSurface : UnityEngine.Object
    {
        /// <summary>0 (clean) to 100.</summary>
        public float Contamination { get; private set; }

        public void AddContamination(float amount) => Contamination = Math.Clamp(Contamination + amount, 0f, 100f);
    }

    public class ResearchSystem
    {
        public NetworkVariable<float> CurrentExperience { get; } = new();
        public NetworkVariable<float> CurrentResearchPoints { get; } = new();

        /// <summary>Adds experience; a negative amount takes it away.</summary>
        public void ebj(float amount) => CurrentExperience.Value += amount;
    }

    public class FinanceSystem
    {
        public NetworkVariable<float> CurrentMoney { get; } = new();

        public void ChangeMoney(float amount, MoneyChangeReason reason) => CurrentMoney.Value += amount;
    }

    public class AttractionManager
    {
        public List<AttractionInteraction> ParkAttractions { get; } = new();
    }

    public class CleaningSystem
    {
        public List<CleanableItem> Trash { get; } = new();
        public List<CleanableItem> Puddles { get; } = new();
        public List<CleanableItem> Dirt { get; } = new();
    }

    /// <summary>A mess on the ground, kept in one of the cleaning system's lists until cleaned.</summary>
    public class CleanableItem : UnityEngine.Object
    {
        private readonly List<CleanableItem> owner;

        public CleanableItem(List<CleanableItem> owner)
        {
            this.owner = owner;
            owner.Add(this);
        }

        public bool Cleaned { get; private set; }

        public void sjo() => Cleaned = true;

        public void mhf()
        {
            owner.Remove(this);
            Destroy(this);
        }
    }

    public class PlayerRagdollSystem
    {
        public bool RagdollEnabled { get; private set; }
        public Vector3 LastForce { get; private set; }

        public void cwd(Vector3 force) { RagdollEnabled = true; LastForce = force; }
        public void cbv() => RagdollEnabled = false;
    }

    public class PlayerMovementController
    {
        public float MoveSpeed { get; set; } = 5f;
        public float SprintSpeed { get; set; } = 8f;
    }

    public class ThoughtsSystem
    {
        public System.Collections.Generic.List<VisitorThoughtType> Thoughts { get; } = new();

        public System.Collections.Generic.List<string> Bubbles { get; } = new();

        public void cmy(VisitorThoughtType thought) => Thoughts.Add(thought);

        /// <summary>Shows the text in a thought bubble over the visitor.</summary>
        public void cqw(string text, bool show)
        {
            if (!show) return;
            Bubbles.Add(text);
            Console.WriteLine($"[Thought] {text}");
        }
    }

    public class AIRagdollSystem
    {
        public bool RagdollEnabled { get; private set; }
        public Vector3 Force { get; private set; }

        public void Enable(Vector3 force) { RagdollEnabled = true; Force = force; }
    }

    public class VisitorData
    {
        public NetworkVariable<float> HygieneNeed { get; } = new(1f);
        public NetworkVariable<bool> _DoesHaveTicket { get; } = new();
        public NetworkVariable<bool> _DoesHaveClothes { get; } = new(true);
        public bool BodyLayered { get; private set; }

        public void beck(bool layered) => BodyLayered = layered;
    }

    public class CharacterCustomiserUtility
    {
        public Color? Tint { get; private set; }

        public void fny(bool tinted, Color color) => Tint = tinted ? color : null;
    }

    public class Nameplate
    {
        public string text { get; set; } = "";
    }
}

namespace Il2CppCayplayAI
{
    using Il2Cpp;

    public class AIBrain : MonoBehaviour
    {
        public ThoughtsSystem ThoughtsSystem { get; } = new();
        public VisitorData Data { get; } = new();
        public AIRagdollSystem AIRagdollSystem { get; } = new();
        public NetworkVariable<Staff> StaffInfo { get; set; }
        public Nameplate Nameplate { get; } = new();
        public CharacterCustomiserUtility CharacterCustomiserUtility { get; } = new();
        public ulong NetworkObjectId => GetComponent<NetworkObject>()?.NetworkObjectId ?? 0;

        public void EnableTempRagdollServerRpc(Vector3 force) => AIRagdollSystem.Enable(force);
    }
}
