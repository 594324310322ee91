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
        foreach (var old in Object.FindObjectsOfType<Object>()) Object.Destroy(old);

        var game = new GameManager { AINetManager = new AINetManager { name = "AINetManager" } };
        GameManager.tos = game;
        game.FinanceSystem.CurrentMoney.Value = 1000f;

        var player = new GameObject("Player").AddComponent<PlayerCharacter>();
        player.UISystem = new UISystem { name = "UISystem" };

        for (int i = 0; i < 3; i++) AddVisitor(game, $"Visitor {i + 1}", new Vector3(i * 2, 0, 10));

        foreach (var name in new[] { "Roller Coaster", "Water Slide" })
        {
            var attraction = new GameObject(name).AddComponent<AttractionInteraction>();
            attraction.gameObject.AddComponent<NetworkObject>();
            game.AttractionManager.ParkAttractions.Add(attraction);
        }

        new GameObject("Credits_Codes").AddComponent<TextMeshProUGUI>();
        new TMP_FontAsset { name = "NotoSerifCJKjp-Regular Large v3 SDF" };
        return game;
    }

    public static AIBrain AddVisitor(GameManager game, string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<NetworkObject>();
        var brain = go.AddComponent<AIBrain>();
        game.AINetManager.AIBrains.Add(brain);
        return brain;
    }

    public static string Status()
    {
        var game = GameManager.tos;
        if (game == null) return "no park";
        return $"money {game.FinanceSystem.CurrentMoney.Value:0} | visitors {game.AINetManager.AIBrains.Count} | stage {game.GameStage.Value} | stars {game.ParkPrestige.Value:0.#}";
    }
}
