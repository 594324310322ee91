/*
 * Drives park-wide effects through Run and asserts the game state each one changes. When a limit
 * or precondition blocks an effect, it also asserts the refusal message and that the state is
 * unchanged. Each test starts from NewPark, so the balance, star count and staff cap begin from
 * the same fresh park.
 */
using Il2Cpp;
using Xunit;
using static Tests.Harness;
using Object = UnityEngine.Object;

namespace Tests;

public class ParkTests
{
    [Fact]
    public void MoneyMovesAndATakeBeyondTheBalanceFails()
    {
        // The money value object is captured once, so each later read sees what the effects left.
        // The medium gift reaches 1500, the large take leaves 500 and the small take leaves 400.
        var money = NewPark().FinanceSystem.CurrentMoney;
        Succeeded(Run("givemoney_medium"));
        Assert.Equal(1500f, money.Value);
        Succeeded(Run("takemoney_large"));
        Assert.Equal(500f, money.Value);
        Succeeded(Run("takemoney_small"));
        Assert.Equal(400f, money.Value);

        // A medium take is more than the remaining 400, so it is refused and the balance is left
        // at 400.
        Failed(Run("takemoney_medium"), "Not enough money to take.");
        Assert.Equal(400f, money.Value);
    }

    [Fact]
    public void ExperienceMovesAndRemovalCountsResearchPoints()
    {
        var research = NewPark().ResearchSystem;
        Succeeded(Run("addxp_small"));
        Assert.Equal(200f, research.CurrentExperience.Value);

        // A medium removal takes the 200 experience to 0, and 2 research points are counted
        // afterwards.
        Succeeded(Run("removexp_medium"));
        Assert.Equal(0f, research.CurrentExperience.Value);
        Assert.Equal(2f, research.CurrentResearchPoints.Value);

        Failed(Run("removexp_large"), "Player has lost enough XP already.");
        // After the large removal is refused, another medium removal still succeeds with
        // experience already at 0, and it takes the research points from 2 to 0.
        Succeeded(Run("removexp_medium"));
        Assert.Equal(0f, research.CurrentExperience.Value);
        Assert.Equal(0f, research.CurrentResearchPoints.Value);
    }

    [Fact]
    public void StarsMoveByOneWithinOneToFive()
    {
        var prestige = NewPark().ParkPrestige;
        Succeeded(Run("add_star"));
        Assert.Equal(4f, prestige.Value);
        Succeeded(Run("remove_star"));
        Assert.Equal(3f, prestige.Value);

        // Setting the edges by hand checks both bounds: at 5 an add is refused, and at 1 a remove
        // is refused and the value stays 1.
        prestige.Value = 5f;
        Failed(Run("add_star"), "Park already has maximum 5 stars.");
        prestige.Value = 1f;
        Failed(Run("remove_star"), "Park already has minimum 1 star.");
        Assert.Equal(1f, prestige.Value);
    }

    [Fact]
    public void ParkClosesWithItsVisitorsAndReopensClosedAttractions()
    {
        var game = NewPark();
        var attractions = game.AttractionManager.ParkAttractions;
        Succeeded(Run("park_close"));
        Assert.Equal(EGameStage.Closed, game.GameStage.Value);
        Assert.All(attractions, a => Assert.False(a.IsOpen));
        // Closing also removes every AI brain, so no visitors remain in the park.
        Assert.Equal(0, game.AINetManager.AIBrains.Count);
        Failed(Run("park_close"), "Park is already closed.");

        Succeeded(Run("park_open"));
        Assert.Equal(EGameStage.Open, game.GameStage.Value);
        Assert.All(attractions, a => Assert.True(a.IsOpen));

        // With the park open, one closed attraction is enough for park_open to succeed and reopen
        // it. Only when nothing is closed is the effect refused.
        attractions[1].IsOpen = false;
        Succeeded(Run("park_open"));
        Assert.True(attractions[1].IsOpen);
        Failed(Run("park_open"), "Park and all attractions are already open.");
    }

    [Fact]
    public void StaffCapsChangeByOneAndNeverBelowOne()
    {
        var staff = NewPark().StaffManager;
        Succeeded(Run("increase_employee_cap"));
        // Both cap codes raise the cap by one from the fresh park's 10.
        Assert.Equal(11, staff.CurrentMaxStaffCapacity);
        Succeeded(Run("increase_staff_capacity"));
        Assert.Equal(12, staff.CurrentMaxStaffCapacity);
        Succeeded(Run("decrease_employee_cap"));
        Assert.Equal(11, staff.CurrentMaxStaffCapacity);

        staff.CurrentMaxStaffCapacity = 1;
        Failed(Run("decrease_employee_cap"), "Cannot decrease employee cap below 1.");
        Assert.Equal(1, staff.CurrentMaxStaffCapacity);
    }

    [Fact]
    public void WaterContaminationChangesOnEveryPool()
    {
        NewPark();
        // The pools are found once before the effects, so the same surfaces are checked each time:
        // 50 after contaminating, 0 after cleaning and 100 after the extreme effect.
        var pools = Object.FindObjectsOfType<WaterSurface>();
        Succeeded(Run("contaminate_all_water"));
        Assert.All(pools, p => Assert.Equal(50f, p.Contamination));
        Succeeded(Run("clean_all_water"));
        Assert.All(pools, p => Assert.Equal(0f, p.Contamination));
        Succeeded(Run("extreme_water_contamination"));
        Assert.All(pools, p => Assert.Equal(100f, p.Contamination));
    }

    [Fact]
    public void WaterIsRefusedBelowTwoStarsAndWithoutPools()
    {
        NewPark().ParkPrestige.Value = 1.9f;
        Failed(Run("contaminate_all_water"), "Park must have at least 2 stars to pee in the pool.");
        Assert.All(Object.FindObjectsOfType<WaterSurface>(), p => Assert.Equal(0f, p.Contamination));

        // With every surface destroyed, the clean effect is refused with the no-surfaces message.
        foreach (var pool in Object.FindObjectsOfType<WaterSurface>()) Object.Destroy(pool);
        Failed(Run("clean_all_water"), "No water surfaces found.");
    }
}
