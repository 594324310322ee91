// Stand-in for the MelonLoader mod loader: finds a mod by its [assembly: MelonInfo], creates it, calls
// its lifecycle methods, runs coroutines and writes the log. Not the real loader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
        public string DownloadLink { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            SystemType = type; Name = name; Version = version; Author = author; DownloadLink = downloadLink;
        }
    }

    public abstract class MelonMod
    {
        public MelonInfoAttribute Info { get; internal set; }
        public MelonLogger.Instance LoggerInstance { get; internal set; }

        public virtual void OnInitializeMelon() { }
        public virtual void OnApplicationLateStart() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnApplicationQuit() { }
    }

    public static class MelonCoroutines
    {
        public static object Start(IEnumerator routine)
        {
            Coroutines.Start(routine);
            return routine;
        }
    }

    public class MelonLogger
    {
        public static void Msg(string txt) => Write(NameOf(Assembly.GetCallingAssembly()), txt);
        public static void Warning(string txt) => Write(NameOf(Assembly.GetCallingAssembly()), "[WARNING] " + txt);
        public static void Error(string txt) => Write(NameOf(Assembly.GetCallingAssembly()), "[ERROR] " + txt);

        private static string NameOf(Assembly asm) => asm.GetCustomAttribute<MelonInfoAttribute>()?.Name;

        /// <summary>
        /// This stub writes only to the console; MelonLoader also writes its log to a file.
        /// </summary>
        private static void Write(string mod, string txt)
        {
            var prefix = $"[{DateTime.Now:HH:mm:ss.fff}] ";
            Console.WriteLine(mod == null ? prefix + txt : $"{prefix}[{mod}] {txt}");
        }

        public class Instance
        {
            private readonly string name;
            public Instance(string name) { this.name = name; }
            public void Msg(string txt) => Write(name, txt);
            public void Warning(string txt) => Write(name, "[WARNING] " + txt);
            public void Error(string txt) => Write(name, "[ERROR] " + txt);
            public void Error(object obj) => Write(name, "[ERROR] " + obj);
        }
    }

    /// <summary>The loader's side: holds the mods and drives them and the engine frame by frame.</summary>
    public static class MelonHandler
    {
        public static string ModsDirectory { get; set; } = "Mods";
        public static List<MelonMod> Mods { get; } = new();

        /// <summary>Creates the mod named by the assembly's MelonInfo and initializes it.</summary>
        public static MelonMod LoadMod(Assembly assembly)
        {
            var info = assembly.GetCustomAttribute<MelonInfoAttribute>() ?? throw new InvalidOperationException($"{assembly.GetName().Name} has no MelonInfo");
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.Info = info;
            mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            Mods.Add(mod);
            mod.OnInitializeMelon();
            return mod;
        }

        public static void LateStart() => Mods.ForEach(m => m.OnApplicationLateStart());

        internal static void SceneWasLoaded(int buildIndex, string sceneName) => Mods.ForEach(m => m.OnSceneWasLoaded(buildIndex, sceneName));

        /// <summary>One frame: time advances, behaviours and coroutines run, then each mod's OnUpdate.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            MonoBehaviour.RunFrame();
            Coroutines.RunFrame();
            Mods.ForEach(m => m.OnUpdate());
        }

        public static void Quit()
        {
            MonoBehaviour.Quit();
            Mods.ForEach(m => m.OnApplicationQuit());
        }
    }
}
