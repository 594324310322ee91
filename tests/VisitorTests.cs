/*
 * Spawns, launches, ragdolls, changes the moods of and cleans up after park visitors through Run,
 * then checks the AI brains and the cleaning lists. A fresh park holds three AI brains. Newest
 * reads the last brain in the list, so the spawn checks rely on new brains being appended.
 */
using Il2Cpp;
using Il2CppCayplayAI;
using UnityEngine;
using Xunit;
using static Tests.Harness;
using Object = UnityEngine.Object;

namespace Tests;

public class VisitorTests
{
    private static readonly Vector3[] SpawnPositions = { new(0, 0, 40), new(0, 0, -40) };

    private static AIBrain Newest(GameManager game) => game.AINetManager.AIBrains[game.AINetManager.AIBrains.Count - 1];

    [Fact]
    public void SpawnedVisitorsBearTheViewersNameAndOnlyPaidOnesHaveTickets()
    {
        var game = NewPark();
        Succeeded(Run("spawnvisitor_paid", "alice"));
        var paid = Newest(game);
        Assert.Equal(4, game.AINetManager.AIBrains.Count);
        Assert.Equal("alice", paid.Nameplate.text);
        Assert.Contains(paid.transform.position, SpawnPositions);
        // Only the paid visitor has a ticket and raises the visitor total to 1. It is also tinted
        // blue and has no clothes.
        Assert.True(paid.Data._DoesHaveTicket.Value);
        Assert.False(paid.Data._DoesHaveClothes.Value);
        Assert.Equal(Color.blue, paid.CharacterCustomiserUtility.Tint);
        Assert.Equal(1, game.TotalAmountOfVisitors.Value);

        Succeeded(Run("spawnvisitor_new", "bob"));
        Assert.Equal("bob", Newest(game).Nameplate.text);
        Assert.False(Newest(game).Data._DoesHaveTicket.Value);

        Succeeded(Run("spawnvisitor_sneak", "carol"));
        var sneaker = Newest(game);
        // Three spawns bring the brains from 3 to 6, while the visitor total stays at 1 after the
        // two unpaid spawns.
        Assert.Equal(6, game.AINetManager.AIBrains.Count);
        Assert.Equal("carol", sneaker.Nameplate.text);
        Assert.False(sneaker.Data._DoesHaveTicket.Value);
        Assert.Equal(1, game.TotalAmountOfVisitors.Value);
        Assert.Contains(("Sneaky Visitor spawned by carol!", ENotificationType.Positive), PlayerCharacter.LocalPlayer.UISystem.Notifications);
    }

    [Fact]
    public void SpawningNeedsTheParksPlayStage()
    {
        var game = NewPark();
        // With the stage set to Open, the spawn is refused and the brain count stays at 3. This
        // means the fresh park's own stage is one that the spawn accepts.
        game.GameStage.Value = EGameStage.Open;
        Failed(Run("spawnvisitor_paid"), "Park isn't open!");
        Assert.Equal(3, game.AINetManager.AIBrains.Count);
    }

    [Fact]
    public void LaunchAndRagdollSkipRagdolledVisitorsAndFailWithNoneLeft()
    {
        var visitors = NewPark().AINetManager.AIBrains;
        Succeeded(Run("launch_random_customer"));
        // The launched visitor is found by its ragdoll state, so its force can be compared after
        // the next effect. A launch gives an upward force between 10 and 250.
        var launched = visitors.Where(v => v.AIRagdollSystem.RagdollEnabled).ToList();
        Assert.Single(launched);
        var force = launched[0].AIRagdollSystem.Force;
        Assert.InRange(force.y, 10f, 250f);

        Succeeded(Run("ragdoll_random_customer"));
        // The random ragdoll picks a second visitor and leaves the launched one's force unchanged,
        // so visitors already ragdolled are skipped.
        Assert.Equal(2, visitors.Count(v => v.AIRagdollSystem.RagdollEnabled));
        Assert.Equal(force, launched[0].AIRagdollSystem.Force);

        Succeeded(Run("launch_all_customers"));
        Assert.All(visitors, v => Assert.True(v.AIRagdollSystem.RagdollEnabled));
        Failed(Run("launch_all_customers"), "No customers available to launch.");
        Failed(Run("ragdoll_all_customers"), "No customers available to ragdoll.");
    }

    [Fact]
    public void MoodsGiveThoughtsAndHygieneToSomeOrAllVisitors()
    {
        var visitors = NewPark().AINetManager.AIBrains;
        Succeeded(Run("customers_happy_some"));
        // SequenceEqual over the whole list means the happy visitor had no thoughts before. The
        // mad effect is checked only on the last four thoughts.
        Assert.Single(visitors, v => v.ThoughtsSystem.Thoughts.SequenceEqual(new[] { VisitorThoughtType.Satisfied, VisitorThoughtType.LikesTheAttraction }));

        Succeeded(Run("customers_mad_all"));
        Assert.All(visitors, v => Assert.Equal(
            new[] { VisitorThoughtType.DislikesTheAttraction, VisitorThoughtType.Rejected, VisitorThoughtType.Ignored, VisitorThoughtType.BadPriceQuality },
            v.ThoughtsSystem.Thoughts.TakeLast(4)));

        Succeeded(Run("customers_smelly_all"));
        // The smelly effect sets hygiene to 0.1 on every visitor, and the random clean restores
        // exactly one visitor to 1.0.
        Assert.All(visitors, v => Assert.Equal(0.1f, v.Data.HygieneNeed.Value));
        Succeeded(Run("clean_customers_random"));
        Assert.Single(visitors, v => v.Data.HygieneNeed.Value == 1.0f);
    }

    [Fact]
    public void CleaningRemovesEveryMessOfTheListsAndFailsOnEmptyOnes()
    {
        var cleaning = NewPark().CleaningSystem;
        // The trash is copied first because the list is empty after cleaning. Each item must be
        // marked cleaned and compare false as a destroyed Unity object.
        var trash = cleaning.Trash.ToArray();
        Succeeded(Run("clean_all_trash"));
        Assert.Equal(0, cleaning.Trash.Count);
        Assert.All(trash, t => Assert.True(t.Cleaned && !t));
        Failed(Run("clean_all_poop"), "No poop to clean.");

        Succeeded(Run("clean_all_bird_poop"));
        Assert.Equal(0, cleaning.Dirt.Count);
        Succeeded(Run("clean_all_everything"));
        Assert.Equal(0, cleaning.Puddles.Count);
        Failed(Run("clean_all_everything"), "Park is already clean.");
    }
}
