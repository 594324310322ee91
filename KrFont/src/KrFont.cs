/*
 * A MelonLoader mod that loads a TextMeshPro font asset from a bundle file in the mods folder and
 * adds it to the fallback table of one game font, so text in that font can show Korean characters.
 * It runs four seconds after late start through a coroutine, again on each F2 press, and after
 * each scene load once per font asset found. The manual and scene-load paths share the cached
 * bundle field, so the file is read from disk at most once while loading succeeds.
 */
using MelonLoader;
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using System.IO;
using Object = UnityEngine.Object;

[assembly: MelonInfo(typeof(KrFont.KrFont), KrFont.BuildInfo.Name, KrFont.BuildInfo.Version, KrFont.BuildInfo.Author, KrFont.BuildInfo.DownloadLink)]

namespace KrFont;
public class KrFont : MelonMod
{
    /// <summary>Loaded once and kept: loading an already loaded bundle again gives null.</summary>
    private AssetBundle _fontBundle;

    public override void OnApplicationLateStart()
    {
        Start();
    }

    private void Start()
    {
        try
        {
            // WaitForSeconds counts scaled time, so while Time.timeScale is 0 the delayed load
            // waits until time runs again.
            MelonCoroutines.Start(WaitAndPrint(4.0f));
        }
        catch (Exception)
        {
            MelonLogger.Msg("Exception! Did you already add the fallback font?");
            MelonLogger.Msg("----------------------");
        }
    }

    private IEnumerator WaitAndPrint(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        // Time.time is seconds since the game started, which shows when the delayed load really
        // ran.
        MelonLogger.Msg("Wait :" + Time.time.ToString());

        LoadFontBundle_manual();
    }
    public override void OnUpdate()
    {
        // GetKeyDown is true only in the frame the key goes down, so holding F2 triggers one load
        // per press.
        if (Input.GetKeyDown(KeyCode.F2))
        {
            try {
                LoadFontBundle_manual();
            }
            catch (Exception)
            {
                MelonLogger.Msg("Exception! Did you already add the fallback font?");
                MelonLogger.Msg("----------------------");
            }
        }
    }

    public override void OnSceneWasLoaded(int buildIndex, string sceneName)
    {
        // The search only runs to choose a loop count: the fallback is added once per font asset
        // found, and each failure is logged.
        var FontsInGame = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
        foreach (var Font in FontsInGame)
        {
            try { 
                LoadFontBundle_auto();
            }
            catch (Exception e) { 
                MelonLogger.Msg("Could not add the fallback font: " + e.Message);
            }
        }
    }
    
    public void LoadFontBundle_manual()
    {
        MelonLogger.Msg("----------------------");
        MelonLogger.Msg("Load external font...");

        string modsDirectory = MelonHandler.ModsDirectory;
        // The bundle file must be named exactly notosansbund, with no extension, directly inside
        // the Mods folder.
        string bundlePath = Path.Combine(modsDirectory, "notosansbund");

        // LoadFromFile returns null when the file is missing, so the next line throws; a bundle
        // already loaded here or on a scene load is used again.
        AssetBundle fontbundle = _fontBundle ??= AssetBundle.LoadFromFile(bundlePath);
        MelonLogger.Msg("BundlePath: " + bundlePath);

        // The asset name must match the name stored in the bundle, otherwise LoadAsset gives null
        // and the log line below throws.
        TMP_FontAsset KoFont = fontbundle.LoadAsset<TMP_FontAsset>("NotoSansKR-Medium SDF");
        MelonLogger.Msg("KRFont: " + KoFont.name);

        var FontsInGame = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
        // FirstOrDefault gives null when no loaded font asset has this exact name, so the next log
        // line throws and the caller's catch logs it.
        TMP_FontAsset JpFontInGame = FontsInGame.FirstOrDefault((TMP_FontAsset x) => x.name == "NotoSerifCJKjp-Regular Large v3 SDF");
        MelonLogger.Msg("CNFont: " + JpFontInGame.name);
        // TextMeshPro looks in this table for characters missing from the game font, so Korean
        // glyphs come from KoFont.
        JpFontInGame.fallbackFontAssetTable.Add(KoFont);
        
        MelonLogger.Msg("Done!");
        MelonLogger.Msg("----------------------");
    }

    /// <summary>
    /// Does the same steps as the manual load with fewer log lines; OnSceneWasLoaded calls it once
    /// per font asset it finds.
    /// </summary>
    public void LoadFontBundle_auto()
    {
        string modsDirectory = MelonHandler.ModsDirectory;
        string bundlePath = Path.Combine(modsDirectory, "notosansbund");

        // Whichever path runs first reads the file; later calls reuse the same bundle.
        AssetBundle fontbundle = _fontBundle ??= AssetBundle.LoadFromFile(bundlePath);

        TMP_FontAsset KoFont = fontbundle.LoadAsset<TMP_FontAsset>("NotoSansKR-Medium SDF");

        var FontsInGame = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
        TMP_FontAsset JpFontInGame = FontsInGame.FirstOrDefault((TMP_FontAsset x) => x.name == "NotoSerifCJKjp-Regular Large v3 SDF");

        MelonLogger.Msg("----------------------");
        MelonLogger.Msg("Scene changed... Add fallback font again.");
        JpFontInGame.fallbackFontAssetTable.Add(KoFont);

        MelonLogger.Msg("Done!");
        MelonLogger.Msg("----------------------");
    }
}    
