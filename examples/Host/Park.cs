/*
 * Destroys every existing object, then assembles a park in code and stores its GameManager in
 * GameManager.tos and its player in PlayerCharacter.LocalPlayer. The park holds spawn points, a
 * player inventory, three visitors, three attractions with different wear, two hired staff,
 * cleanable items, research values, two pools, a credits object and a font asset. Status later
 * reads all of this back through those two static entries and through FindObjectsOfType, producing
 * one line of text.
 */
using Il2Cpp;
using Il2CppCayplayAI;
using Il2CppTMPro;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host;

/// <summary>Builds the small park of the host example in code, and reports its state in one line.</summary>
public static class Park
{
    public static GameManager Build()
    {
        // Clears whatever a previous Build or scene left, so a second call does not leave two
        // parks side by side.
        foreach (var old in Object.FindObjectsOfType<Object>()) Object.Destroy(old);

        var spawns = new[] { Point("Spawn North", new Vector3(0, 0, 40)), Point("Spawn South", new Vector3(0, 0, -40)) };
        // The two spawn transforms made here are handed to the AI net manager, which AddVisitor
        // uses to place visitors.
        var game = new GameManager { AINetManager = new AINetManager(spawns) { name = "AINetManager" } };
        game.AINetManager.StuckVisitorsRespawnPosition = Point("Stuck Respawn", new Vector3(100, 0, 0));
        // Status and other code find the park through this static, not through the returned value.
        GameManager.tos = game;
        game.FinanceSystem.CurrentMoney.Value = 1000f;

        var player = new GameObject("Player").AddComponent<PlayerCharacter>();
        PlayerCharacter.LocalPlayer = player;
        player.UISystem = new UISystem { name = "UISystem" };
        // EItemType.None stands for an empty slot with a null ItemSO, so the inventory has three
        // slots but only two items; Status skips the empty one.
        foreach (var item in new[] { EItemType.Broom, EItemType.Mop, EItemType.None })
            player.InventorySystem.PlayerInventory.Add(new InventorySlot { ItemSO = item == EItemType.None ? null : new ItemSO { Type = item } });

        // Places Visitor 1 to 3 at x = 0, 2 and 4, each at z = 10.
        for (int i = 0; i < 3; i++) AddVisitor(game, $"Visitor {i + 1}", new Vector3(i * 2, 0, 10));

        // Wear is set per game hour; the fountain's 0 means its durability never drops.
        foreach (var (name, wear) in new[] { ("Attraction_RollerCoaster(Clone)", 0.01f), ("Attraction_WaterSlide 2(Clone)", 0.02f), ("Attraction_Fountain(Clone)", 0f) })
        {
            var attraction = new GameObject(name).AddComponent<AttractionInteraction>();
            attraction.DurabilityDropInGameHour = wear;
            attraction.gameObject.AddComponent<NetworkObject>();
            attraction.gameObject.AddComponent<AttractionInteractable>();
            game.AttractionManager.ParkAttractions.Add(attraction);
        }

        GameSettings.yil = new VisitorSettings { name = "VisitorSettings" };
        GameSettings.yis = new GameSettings();
        foreach (var (name, job) in new[] { ("Sam", EStaffJobType.Cleaning), ("Max", EStaffJobType.Maintenance) })
            game.StaffManager.HireStaff_Rpc(new Staff { Name = name, JobType = job });
        var cleaning = game.CleaningSystem;
        // Creates 3 trash items, 2 puddles and 2 dirt items, named like "Trash 1", each
        // constructed with the list it belongs to; Status reports these lists' counts.
        foreach (var (list, name, count) in new[] { (cleaning.Trash, "Trash", 3), (cleaning.Puddles, "Puddle", 2), (cleaning.Dirt, "Dirt", 2) })
            for (int i = 0; i < count; i++) new CleanableItem(list) { name = $"{name} {i + 1}" };

        game.ResearchSystem.CurrentExperience.Value = 150f;
        game.ResearchSystem.CurrentResearchPoints.Value = 2f;
        // The pools are not stored anywhere; Status finds them again with FindObjectsOfType.
        new WaterSurface { name = "Wave Pool" };
        new WaterSurface { name = "Kids Pool" };

        // This name is what the mod's OnSceneWasLoaded looks for with GameObject.Find before
        // adding its version display.
        new GameObject("Credits_Codes").AddComponent<TextMeshProUGUI>();
        new TMP_FontAsset { name = "NotoSerifCJKjp-Regular Large v3 SDF" };
        return game;
    }

    private static Transform Point(string name, Vector3 position)
    {
        var point = new GameObject(name).transform;
        point.position = position;
        return point;
    }

    public static AIBrain AddVisitor(GameManager game, string name, Vector3 position)
    {
        // The same name goes on the brain object and its nameplate; Status lists visitors by the
        // nameplate text.
        var brain = game.AINetManager.ens(position, null);
        brain.name = name;
        brain.Nameplate.text = name;
        return brain;
    }

    public static string Status()
    {
        var game = GameManager.tos;
        // Before Build has run there is no GameManager, and the rest would fail on null.
        if (game == null) return "no park";
        var player = PlayerCharacter.LocalPlayer;
        var items = player.InventorySystem.PlayerInventory.Where(s => s.ItemSO != null).Select(s => s.ItemSO.Type);
        var pools = Object.FindObjectsOfType<WaterSurface>().Select(w => $"{w.name} {w.Contamination:0}");
        // Durability uses the format 0.##, so 0.5 shows as "0.5" and 1 as "1". Open or closed is
        // taken from IsOpen.
        var attractions = game.AttractionManager.ParkAttractions.ToArray().Select(a => $"{a.name} {(a.IsOpen ? "open" : "closed")} {a.CurrentDurabilityLevel.Value:0.##}");
        var visitors = game.AINetManager.AIBrains.ToArray().Select(v => v.Nameplate.text + (v.AIRagdollSystem.RagdollEnabled ? " (ragdoll)" : ""));
        // Sections are joined with " | " into one line so the host can print it with a single
        // WriteLine.
        return $"player at {player.transform.position} ragdoll {player.RagdollSystem.RagdollEnabled} speed {player.PlayerMovementController.MoveSpeed} items [{string.Join(", ", items)}]"
            + $" | money {game.FinanceSystem.CurrentMoney.Value:0} | visitors [{string.Join(", ", visitors)}] total {game.TotalAmountOfVisitors.Value} | stage {game.GameStage.Value} | stars {game.ParkPrestige.Value:0.#}"
            + $" | xp {game.ResearchSystem.CurrentExperience.Value:0} rp {game.ResearchSystem.CurrentResearchPoints.Value:0}"
            + $" | trash {game.CleaningSystem.Trash.Count} puddles {game.CleaningSystem.Puddles.Count} dirt {game.CleaningSystem.Dirt.Count}"
            + $" | staff [{string.Join(", ", game.AINetManager.eon().Select(h => $"{h.Name} ({h.StaffData.JobType})"))}] cap {game.StaffManager.CurrentMaxStaffCapacity} | pools [{string.Join(", ", pools)}] | attractions [{string.Join(", ", attractions)}]";
    }
}
