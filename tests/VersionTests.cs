/*
 * Checks the version text placed on the credits object and the delayed compatibility log line. It
 * then runs the compatibility diagnostics directly and matches their console report.
 */
using CrowdControl;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Harness;

namespace Tests;

public class VersionTests
{
    [Fact]
    public void CreditsShowTheVersionAndTheCheckPassesThreeSecondsLater()
    {
        NewPark();
        var credits = GameObject.Find("Credits_Codes");
        // SceneManager.LoadScene takes effect on a later frame, so the credits object found above
        // is still the live one when its components are counted. Exactly one version display must
        // be attached.
        SceneManager.LoadScene("Park");
        Assert.Single(credits.GetComponents<CrowdControlVersionDisplay>());

        var log = Log(() => Host.Loader.Frames(2));
        Assert.Equal("Crowd Control v1.7.0", credits.GetComponent<TextMeshProUGUI>().text);
        Assert.DoesNotContain("Compatibility check passed", log);
        // The pass line is absent after two frames and present after 180 more.
        log = Log(() => Host.Loader.Frames(180));
        Assert.Contains("Crowd Control Version Display: Compatibility check passed", log);
    }

    [Fact]
    public void DiagnosticsReportOnTheLoadedGameAssembly()
    {
        NewPark();
        var test = new GameObject("Diagnostics").AddComponent<CompatibilityTest>();
        var log = Log(test.TestAssemblyBasedCompatibility);
        Assert.Contains("- Assembly-CSharp v", log);
        Assert.Contains("✓ Assembly Loading: Assembly-CSharp", log);
        Assert.Contains("GameManager: Il2Cpp.GameManager", log);
        Assert.Contains("tos: Property ✓", log);
        Assert.Contains("Final Result: ✅ COMPATIBLE", log);

        log = Log(test.TestCompatibilityCheck);
        Assert.Contains("✅ Compatibility Check: PASSED", log);
        // After the reset, the checker still reports compatible.
        CompatibilityChecker.ResetCompatibilityCheck();
        Assert.True(CompatibilityChecker.IsCompatible);
    }
}
