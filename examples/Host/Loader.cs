using System.Reflection;
using MelonLoader;
using Unity.Netcode;
using UnityEngine;

namespace Host;

/// <summary>The host's part: loads both mods as the loader does, starts the server and drives frames.</summary>
public static class Loader
{
    private static bool started;

    public static void Start()
    {
        if (started) return;
        started = true;
        MelonHandler.ModsDirectory = Path.Combine(AppContext.BaseDirectory, "Mods");
        foreach (var name in new[] { "CrowdControl", "KrFont" })
            MelonHandler.LoadMod(Assembly.Load(name));
        MelonHandler.LateStart();
    }

    /// <summary>A fresh park with a server network manager.</summary>
    public static void NewPark()
    {
        Park.Build();
        new GameObject("NetworkManager").AddComponent<NetworkManager>().StartServer();
    }

    public static void Frames(int count, float deltaTime = 1f / 60f)
    {
        for (int i = 0; i < count; i++) MelonHandler.Step(deltaTime);
    }
}
