/*
 * Checks that the Korean font mod keeps its font as the fallback of the Japanese TextMeshPro font
 * across a scene change, an F2 reload and a repeated late start. Each phase steps frames inside
 * Log so that its console lines can be matched. The fallback table is read again after each phase.
 */
using MelonLoader;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Harness;
using Object = UnityEngine.Object;

namespace Tests;

public class FontTests
{
    /// <summary>
    /// Looked up anew on each read. Single throws unless exactly one loaded font asset has this
    /// name.
    /// </summary>
    private static TMP_FontAsset JapaneseFont =>
        Object.FindObjectsOfType<TMP_FontAsset>().Single(f => f.name == "NotoSerifCJKjp-Regular Large v3 SDF");

    [Fact]
    public void KoreanFontBecomesTheJapaneseFontsFallback()
    {
        NewPark();
        Host.Loader.Frames(4 * 60 + 2); // past the delayed start of the host's own launch
        var log = Log(() => NewPark());
        Assert.Equal("NotoSansKR-Medium SDF", Assert.Single(JapaneseFont.fallbackFontAssetTable).name);
        Assert.Contains("Scene changed... Add fallback font again.", log);
        Assert.Contains("Done!", log);

        Input.PressKey(KeyCode.F2);
        log = Log(() => Host.Loader.Frames(1));
        Assert.Contains("[KrFont] Load external font...", log);
        Assert.Contains("[KrFont] Done!", log);
        // F2 adds a second entry rather than replacing the first, and the repeated late start
        // below keeps the count at two.
        Assert.Equal(2, JapaneseFont.fallbackFontAssetTable.Count);

        NewPark();
        MelonHandler.Mods.OfType<KrFont.KrFont>().Single().OnApplicationLateStart();
        log = Log(() => Host.Loader.Frames(4 * 60 + 2));
        Assert.Contains("[KrFont] Wait :", log);
        Assert.Contains("[KrFont] Done!", log);
        Assert.All(JapaneseFont.fallbackFontAssetTable, f => Assert.Equal("NotoSansKR-Medium SDF", f.name));
        Assert.Equal(2, JapaneseFont.fallbackFontAssetTable.Count);
    }
}
