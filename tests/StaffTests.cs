/*
 * Hires and fires staff through Run, then checks the hired list from eon(), the staff count and
 * baql on the park's AINetManager. A fresh park starts with two staff, which sets the counts
 * asserted after each hire and fire.
 */
using Il2Cpp;
using Xunit;
using static Tests.Harness;

namespace Tests;

public class StaffTests
{
    private static IEnumerable<HiredStaff> Hired(GameManager game) => game.AINetManager.eon();

    [Fact]
    public void HireAddsAStaffMemberOfTheJobBearingTheViewersName()
    {
        var game = NewPark();
        Succeeded(Run("hire_paramedic", "alice"));
        // Exactly one paramedic exists afterwards. Its name, its nameplate and its external-name
        // flag all carry the viewer.
        var hired = Assert.Single(Hired(game), h => h.StaffData.JobType == EStaffJobType.Paramedic);
        Assert.Equal("alice", hired.Name);
        Assert.Equal("alice", hired.Brain.Nameplate.text);
        Assert.True(hired.StaffData.NameIsFromExternalSource);
        Assert.Equal(3, game.StaffManager.CurrentStaffCount);
        Assert.Contains(hired.Brain, game.AINetManager.baql);
    }

    [Fact]
    public void HireRandomHiresOneOfThePooledJobs()
    {
        var game = NewPark();
        Succeeded(Run("hire_random", "bob"));
        var hired = Assert.Single(Hired(game), h => h.Name == "bob");
        // Whichever job is drawn, it is asserted not to be JackOfAllTrades.
        Assert.NotEqual(EStaffJobType.JackOfAllTrades, hired.StaffData.JobType);
    }

    [Fact]
    public void BuilderAndJackOfAllTradesAreHiredAndFired()
    {
        var game = NewPark();
        Succeeded(Run("hire_builder", "carol"));
        Succeeded(Run("hire_jack_of_all_trades", "dave"));
        Assert.Contains(Hired(game), h => h.Name == "carol" && h.StaffData.JobType == EStaffJobType.Builder);
        Assert.Contains(Hired(game), h => h.Name == "dave" && h.StaffData.JobType == EStaffJobType.JackOfAllTrades);

        Succeeded(Run("fire_builder"));
        Succeeded(Run("fire_jack_of_all_trades"));
        // Two hires and two fires bring the count back to the starting 2.
        Assert.Equal(2, game.StaffManager.CurrentStaffCount);
        Failed(Run("fire_builder"), "No builder staff members to fire.");
    }

    [Fact]
    public void HireFailsAtFullCapacityOrWhenNobodyCanBeHired()
    {
        var game = NewPark();
        // A cap equal to the current two staff blocks hiring, and the message shows both numbers
        // as 2/2.
        game.StaffManager.CurrentMaxStaffCapacity = 2;
        Failed(Run("hire_cleaner"), "Cannot hire - at max capacity (StaffManager: 2/2)");
        Assert.Equal(2, game.StaffManager.CurrentStaffCount);

        game.StaffManager.CurrentMaxStaffCapacity = 10;
        // Clearing GameSettings.yis makes the hire fail with a generic message, and the count
        // stays at 2.
        GameSettings.yis = null;
        Failed(Run("hire_cleaner"), "Unable to hire staff.");
        Assert.Equal(2, game.StaffManager.CurrentStaffCount);
    }

    [Fact]
    public void FireRemovesAStaffMemberOfTheJobAndFailsWithNoneLeft()
    {
        var game = NewPark();
        Succeeded(Run("fire_cleaner"));
        Assert.DoesNotContain(Hired(game), h => h.StaffData.JobType == EStaffJobType.Cleaning);
        // After the cleaner is fired, one of the two starting staff remains in baql. The
        // fire_worker effect then removes that one, which brings the count to 0.
        Assert.Single(game.AINetManager.baql);
        Failed(Run("fire_cleaner"), "No cleaning staff members to fire.");

        Succeeded(Run("fire_worker"));
        Assert.Equal(0, game.StaffManager.CurrentStaffCount);
        Failed(Run("fire_worker"), "No staff members to fire.");
    }
}
