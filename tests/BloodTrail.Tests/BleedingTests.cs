/*
 * Bleeding on the server: a hit starts bleeding by the settings' rules, bleeding ends a duration
 * after the latest hit, bleed damage over time, and despawn, death and load.
 */
using System.Collections;
using System.Reflection;
using BloodTrail.src.managers;
using BloodTrail.src.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.StandIn;
using Xunit;

namespace BloodTrail.Tests;

public class BleedingTests : GameTest
{
    /// <summary>
    /// Reads the private static field activeBehaviors of BloodTrailTickManager by reflection, so
    /// tests can count which creatures the damage tick currently visits.
    /// </summary>
    private static IList DamageTicked => (IList)typeof(BloodTrailTickManager).GetField("activeBehaviors", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    [Fact]
    public void PlayerHitStartsBleedingOnBothSides()
    {
        Start();
        var started = 0;
        Bleed.OnStartBleeding += (_, _) => started++;
        Hit(5);

        // The client copy only sees the flag once watched attributes sync, so this waits up to one
        // second for it before checking the server entity directly.
        Assert.True(Game.RunUntil(() => Bleeding(Creature.ClientCopy), 1));
        Assert.True(Bleeding(Creature));
        Assert.Equal(1, started);
    }

    /// <summary>
    /// A 1-damage player hit stays under the threshold, and a 5-damage hit with no player source
    /// does not bleed by default. With CausedByPlayer off, that same hit bleeds. A chance of 0
    /// stops even a player hit over the threshold.
    /// </summary>
    [Theory]
    [InlineData("{}", 1f, true, false)]
    [InlineData("{}", 5f, false, false)]
    [InlineData("{\"CausedByPlayer\": false}", 5f, false, true)]
    [InlineData("{\"BleedingChance\": 0}", 5f, true, false)]
    public void HitBleedsOverTheThresholdFromAPlayerByChance(string server, float damage, bool byPlayer, bool bleeds)
    {
        Start(server);
        Hit(damage, byPlayer);
        // Running 0.2 s gives the flag time to reach the client copy, which is the side asserted.
        Game.RunFor(0.2);
        Assert.Equal(bleeds, Bleeding(Creature.ClientCopy));
    }

    [Fact]
    public void BleedingEndsADurationAfterTheLatestHit()
    {
        Start("{\"BleedingDuration\": 1}");
        BleedingEventArgs stop = null;
        Bleed.OnStopBleeding += (_, e) => stop = e;
        Hit(5);
        Game.RunFor(0.6);
        var latestHit = Game.Now;
        Hit(5);
        // Worked case: with a 1 s duration, the first hit is at 0 s and the second at 0.6 s, so
        // the creature is still bleeding at 1.3 s with no stop event. The timer therefore runs
        // from the latest hit.
        Game.RunFor(0.7);
        Assert.True(Bleeding(Creature.ClientCopy));
        Assert.Null(stop);

        Assert.True(Game.RunUntil(() => !Bleeding(Creature.ClientCopy), 1.5));
        Assert.False(Bleeding(Creature));
        // The stop event's span is 1000 for a 1 s duration, so its times are in milliseconds, and
        // it starts no earlier than the second hit.
        Assert.True(stop.StartTime >= latestHit);
        Assert.Equal(1000, stop.StopTime - stop.StartTime);
    }

    [Fact]
    public void BleedDamageLowersHealthEveryTick()
    {
        Start("{\"BleedDamageTick\": 0.2, \"BleedDamage\": 2}");
        Hit(5);
        // From 20 health, the hit leaves 15, and each 0.2 s tick takes 2, giving 13, 11 and so on.
        // Health stays odd, so it only ever drops in whole steps of 2.
        Assert.True(Game.RunUntil(() => Health <= 11, 2));
        Assert.Equal(1, Health % 2);
    }

    [Fact]
    public void DamageTickKeepsItsRemainderAndABleedThatKillsGoesThroughReceiveDamage()
    {
        Start();
        Hit(18);
        // One tick lets the hit start bleeding before the damage tick is driven by hand. The
        // 18-damage hit leaves 2 health.
        Game.Tick();
        Bleed.GlobalBleedTick(0.6f);
        Assert.Equal(2, Health);
        // 0.6 + 0.6 = 1.2 s crosses the default 1 s tick once and health goes from 2 to 1, so the
        // first 0.6 s was kept rather than dropped.
        Bleed.GlobalBleedTick(0.6f);
        Assert.Equal(1, Health);
        Core.ConfigServer.BleedDamageEnabled = false;
        Bleed.GlobalBleedTick(5f);
        Assert.Equal(1, Health);

        Core.ConfigServer.BleedDamageEnabled = true;
        Bleed.GlobalBleedTick(0.8f);
        Assert.Equal(0, Health);
        // The killing bleed leaves both sides dead, as damage through ReceiveDamage does.
        Assert.False(Creature.Alive);
        Assert.False(Creature.ClientCopy.Alive);
    }

    [Fact]
    public void DespawnEndsBleedingAtOnce()
    {
        Start();
        var stops = 0;
        Bleed.OnStopBleeding += (_, _) => stops++;
        Hit(5);
        Walk(0.3);
        // The particle count taken before despawn is the baseline that later walking must not
        // raise.
        var trail = Game.Client.Particles.Count;
        Game.Despawn(Creature);

        // No game time passes here, so despawn clears the flag and fires exactly one stop event on
        // its own.
        Assert.False(Bleeding(Creature));
        Assert.Equal(1, stops);
        Walk(0.3);
        Assert.Equal(trail, Game.Client.Particles.Count);
    }

    [Fact]
    public void DeathLeavesTheDamageTickAndALoadedCreatureHasNoStaleFlag()
    {
        Start();
        Hit(5);
        Game.RunFor(0.2);
        Assert.Single(DamageTicked);
        Hit(20);
        Game.Tick();
        // The 20-damage hit kills a creature left at 15 health, and after one tick the damage tick
        // drops it. The dead creature still carries the bleeding flag.
        Assert.Empty(DamageTicked);
        Assert.True(Bleeding(Creature));

        // A saved tree with the flag set stands for a creature loaded from a save. After one tick,
        // neither side of it reports bleeding.
        var saved = new TreeAttribute();
        saved.SetBool(EntityBleedingBehavior.WA_isBleeding, true);
        var loaded = Spawn(saved);
        Game.Tick();
        Assert.False(Bleeding(loaded));
        Assert.False(Bleeding(loaded.ClientCopy));
    }
}
