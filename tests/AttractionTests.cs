using Il2Cpp;
using Xunit;
using static Tests.Harness;

namespace Tests;

public class AttractionTests
{
    /// <summary>
    /// The tests index this list by position and expect three attractions, of which only the first
    /// two lose durability.
    /// </summary>
    private static List<AttractionInteraction> Attractions(GameManager game) => game.AttractionManager.ParkAttractions.ToList();

    [Fact]
    public void RandomBrokenBreaksOneDurableAttractionAndRaisesItsEvent()
    {
        var all = Attractions(NewPark());
        int raised = 0;
        // Subscribing on every attraction before the run lets the count show that exactly one
        // attraction raised the event, and only once.
        all.ForEach(a => a.OnAttractionFullyBrokenEvent.Raised += () => raised++);
        Succeeded(Run("random_broken", "alice"));

        var broken = Assert.Single(all, a => a.CurrentDurabilityLevel.Value == 0f);
        // Only an attraction whose durability drops over time can be picked for breaking.
        Assert.NotEqual(0f, broken.DurabilityDropInGameHour);
        Assert.Equal(1, raised);
        Assert.True(broken.GetComponent<AttractionInteractable>().ShowsBroken);
        // Any broken attraction not named "Roller" is expected to be announced as the water slide.
        var name = broken.name.Contains("Roller") ? "Roller Coaster" : "Water Slide";
        Assert.Contains(($"{name} broke by alice!", ENotificationType.Neutral), PlayerCharacter.LocalPlayer.UISystem.Notifications);
    }

    [Fact]
    public void AllBrokenBreaksEveryDurableAttractionOnce()
    {
        var all = Attractions(NewPark());
        Succeeded(Run("all_broken"));
        // The third attraction stays at 1 because its durability never drops, so a second run has
        // nothing left to break.
        Assert.Equal(new[] { 0f, 0f, 1f }, all.Select(a => a.CurrentDurabilityLevel.Value));
        Failed(Run("all_broken"), "All attractions are already broken.");
    }

    [Fact]
    public void RandomRepairedRepairsOnlyAnAttractionAtZero()
    {
        var all = Attractions(NewPark());
        Failed(Run("random_repaired"), "No attractions are broken.");
        // At 0.5 an attraction is worn but not broken, so it is not picked for repair and keeps
        // 0.5.
        all[0].CurrentDurabilityLevel.Value = 0.5f;
        all[1].CurrentDurabilityLevel.Value = 0f;
        Succeeded(Run("random_repaired"));
        Assert.Equal(new[] { 0.5f, 1f }, all.Take(2).Select(a => a.CurrentDurabilityLevel.Value));
    }

    [Fact]
    public void AllRepairedRepairsEveryWornAttraction()
    {
        var all = Attractions(NewPark());
        // A fresh park has every attraction at full durability.
        Failed(Run("all_repaired"), "All attractions are already in good condition.");
        all[0].CurrentDurabilityLevel.Value = 0.5f;
        all[1].CurrentDurabilityLevel.Value = 0f;
        Succeeded(Run("all_repaired"));
        Assert.All(all, a => Assert.Equal(1f, a.CurrentDurabilityLevel.Value));
    }
}
