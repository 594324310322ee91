using MelonLoader;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Harness;
using Object = UnityEngine.Object;

namespace Tests;

public class FontTests
{
    /// <summary>A Mods folder of its own, so that its bundle is not loaded yet.</summary>
    private static string FreshModsFolder()
    {
        var folder = Directory.CreateTempSubdirectory("Mods").FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Mods", "notosansbund"), Path.Combine(folder, "notosansbund"));
        return folder;
    }

    private static TMP_FontAsset JapaneseFont =>
        Object.FindObjectsOfType<TMP_FontAsset>().Single(f => f.name == "NotoSerifCJKjp-Regular Large v3 SDF");

    [Fact]
    public void KoreanFontBecomesTheJapaneseFontsFallback()
    {
        var modsDirectory = MelonHandler.ModsDirectory;
        try
        {
            MelonHandler.ModsDirectory = FreshModsFolder();
            var log = Log(() => NewPark());
            Assert.Equal("NotoSansKR-Medium SDF", Assert.Single(JapaneseFont.fallbackFontAssetTable).name);
            Assert.Contains("Scene changed... Add fallback font again.", log);
            Assert.Contains("Done!", log);

            Input.PressKey(KeyCode.F2);
            log = Log(() => Host.Loader.Frames(1));
            Assert.Contains("[KrFont] Exception! Did you already add the fallback font?", log);
            Assert.Single(JapaneseFont.fallbackFontAssetTable);

            NewPark();
            MelonHandler.ModsDirectory = FreshModsFolder();
            MelonHandler.Mods.OfType<KrFont.KrFont>().Single().OnApplicationLateStart();
            log = Log(() => Host.Loader.Frames(4 * 60 + 2));
            Assert.Contains("[KrFont] Wait :", log);
            Assert.Contains("[KrFont] Done!", log);
            Assert.Equal("NotoSansKR-Medium SDF", Assert.Single(JapaneseFont.fallbackFontAssetTable).name);
        }
        finally
        {
            MelonHandler.ModsDirectory = modsDirectory;
        }
    }
}
