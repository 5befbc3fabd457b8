/*
 * The blood trail that a client draws under a bleeding creature: its interval, colour and place,
 * amounts and sizes when running, life in rain, snow and low blocks, rainbow and confetti, and its
 * end after death or with the effect off.
 */
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Xunit;

namespace BloodTrail.Tests;

/// <summary>
/// Checks the particles a client emits under a bleeding creature as it walks: their count, colour,
/// height, size and lifetime. It covers running and rain, snow layers and slabs, rainbow and
/// confetti colouring, the stop after death, and the effect switched off. Each test starts a game
/// with the client settings given, hits the creature, walks it with Walk, then reads the client's
/// particle list.
/// </summary>
public class TrailTests : GameTest
{
    /// <summary>
    /// Unchecked cast so that ARGB constants with alpha FF compare equal to the signed colour ints.
    /// </summary>
    private static int Argb(uint value) => unchecked((int)value);

    [Fact]
    public void BleedingCreatureLeavesATrailOnTheClient()
    {
        // A 50 ms emit interval and a green colour vector (R 0, G 1, B 0, A 1).
        Start(client: "{\"BleedTickInMS\": 50, \"BloodParticlesColor\": {\"X\": 0, \"Y\": 1, \"Z\": 0, \"W\": 1}}");
        Hit(5);
        Walk(1);

        var trail = Game.Client.Particles;
        // One second of walking at about one particle per 50 ms lands between 14 and 21 particles.
        // The server draws none.
        Assert.InRange(trail.Count, 14, 21);
        Assert.Empty(Game.Server.Particles);
        Assert.All(trail, particle => Assert.Equal(Argb(0xFF00FF00), particle.Color));
        // Particles sit at 1.1, just above the soil block whose top is at 1, and each has life 10
        // and one particle per emit.
        Assert.All(trail, particle => Assert.Equal(1.1, particle.MinPos.Y, 6));
        Assert.All(trail, particle => Assert.Equal(10f, particle.LifeLength));
        Assert.All(trail, particle => Assert.Equal(1f, particle.MaxQuantity));
    }

    [Fact]
    public void RunningEnlargesTheTrailAndRainShortensIt()
    {
        Start();
        Game.Rainfall = 1;
        // The motion is set on the client copy's server position, since the client reads it there
        // to decide the creature is running.
        Creature.ClientCopy.ServerPos.Motion.X = 0.1;
        Hit(5);
        Walk(0.3);

        var drop = Game.Client.Particles.Last();
        // Under full rain and running, a drop holds 3 to 7 particles of size up to 0.8 and lives
        // 5, against the walking trail's 1 and 10.
        Assert.Equal((3f, 7f, 0.8f), (drop.MinQuantity, drop.MaxQuantity, drop.MaxSize));
        Assert.Equal(5f, drop.LifeLength);
    }

    [Theory]
    [InlineData("game:snowlayer-3", 1.375)]
    [InlineData("game:slab", 1.5)]
    public void TrailLiesOnTopOfASnowLayerOrALowBlock(string code, double top)
    {
        Start();
        // The snow layer has no collision boxes, and the slab has one 0.5 tall, so their tops are
        // 1.375 and 1.5.
        Game.Blocks[(0, 1, 0)] = new Block { Code = code, ParticleCollisionBoxes = code == "game:slab" ? [new Cuboidf(0, 0, 0, 1, 0.5f, 1)] : null };
        Creature.ClientCopy.Pos.Y = top;
        Hit(5);
        Game.RunFor(0.3);
        // At least one particle rests exactly on the top with no gravity.
        Assert.Contains(Game.Client.Particles, particle => particle.MinPos.Y == top && particle.GravityEffect == 0);
    }

    [Fact]
    public void RainbowAndConfettiColourTheTrail()
    {
        Start(client: "{\"RainbowBlood\": true}");
        Hit(5);
        Walk(0.3);
        // With rainbow on, the first particle is opaque red.
        Assert.Equal(Argb(0xFFFF0000), Game.Client.Particles[0].Color);

        Start(client: "{\"ConfettiBlood\": true}");
        Hit(5);
        Walk(0.5);
        // Confetti gives more than one colour over 0.5 s, and each is opaque.
        Assert.True(Game.Client.Particles.Select(particle => particle.Color).Distinct().Count() > 1);
        Assert.All(Game.Client.Particles, particle => Assert.Equal(0xFF, particle.Color >> 24 & 0xFF));
    }

    [Fact]
    public void TrailEndsAfterDeath()
    {
        // Bleeding lasts 1 s on the server, and the client keeps drawing 0.3 s after death at one
        // particle per 50 ms.
        Start("{\"BleedingDuration\": 1}", "{\"BleedDurationAfterDeath\": 0.3, \"BleedTickInMS\": 50}");
        Hit(5);
        Walk(0.3);
        Hit(20);
        Walk(0.6);
        // By 0.6 s after death the trail has stopped, so walking 0.3 s more adds nothing.
        var trail = Game.Client.Particles.Count;
        Walk(0.3);
        Assert.Equal(trail, Game.Client.Particles.Count);

        // Brought back to life and wounded again, it leaves the full trail after its next death.
        Assert.True(Game.RunUntil(() => !Bleeding(Creature.ClientCopy), 2));
        // Life is restored on both sides and health reset to 20, so the next 20-damage hit kills
        // again.
        Creature.Alive = Creature.ClientCopy.Alive = true;
        Creature.WatchedAttributes.GetTreeAttribute("health").SetFloat("currenthealth", 20);
        Hit(5);
        Walk(0.3);
        Hit(20);
        Walk(0.1);
        trail = Game.Client.Particles.Count;
        Walk(0.1);
        // Particles still appear 0.1 to 0.2 s after the second death, so the after-death window
        // starts again from this death.
        Assert.True(Game.Client.Particles.Count > trail);
    }

    [Fact]
    public void NoTrailWithTheEffectOff()
    {
        Start(client: "{\"BleedEffect\": false}");
        Hit(5);
        Walk(0.3);
        // The flag still reaches the client with the effect off, but no particle is drawn.
        Assert.True(Bleeding(Creature.ClientCopy));
        Assert.Empty(Game.Client.Particles);
    }
}
