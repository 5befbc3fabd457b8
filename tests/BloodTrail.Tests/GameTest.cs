/*
 * The tests' start: the stand-in game loads the built mod from its output folder with a fresh
 * settings folder, an administrator joins and a creature with 20 health stands on a ground block,
 * as in the README's example; the game is shut down after each test. The tests share the mod's
 * static state, so they run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BloodTrail.src.Client;
using BloodTrail.src.Server;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BloodTrail.Tests;

public abstract class GameTest : IDisposable
{
    private static readonly string ModFolder = typeof(GameTest).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ModFolder").Value;
    private readonly string settings = Directory.CreateTempSubdirectory("bloodtrail-").FullName;
    protected Game Game;
    protected Player Player;
    protected Entity Creature;

    protected string ServerFile => Path.Combine(settings, Core.ConfigServerName);
    protected string ClientFile => Path.Combine(settings, Core.ConfigClientName);
    protected float Health => Creature.WatchedAttributes.GetTreeAttribute("health").GetFloat("currenthealth");
    protected EntityBleedingBehavior Bleed => Creature.Behaviors.OfType<EntityBleedingBehavior>().Single();

    /// <summary>
    /// Writes the settings files given (after shutting down a game already started) and starts the
    /// game with the other mods named.
    /// </summary>
    protected void Start(string server = null, string client = null, params string[] mods)
    {
        Game?.Shutdown();
        if (server != null) File.WriteAllText(ServerFile, server);
        if (client != null) File.WriteAllText(ClientFile, client);
        Game = new Game(ModFolder, settings, mods);
        Player = Game.Join(isAdmin: true);
        Game.Blocks[(0, 0, 0)] = new Block { Code = "game:soil", ParticleCollisionBoxes = [new Cuboidf(0, 0, 0, 1, 1, 1)] };
        Creature = Spawn();
    }

    protected Entity Spawn(TreeAttribute savedAttributes = null) =>
        Game.SpawnCreature(new Vec3d(0.5, 1, 0.5), 20, [nameof(EntityBleedingBehavior)], [nameof(EntityBleedingBehaviorParticles)], savedAttributes);

    protected void Hit(float damage, bool byPlayer = true) =>
        Creature.ReceiveDamage(new DamageSource { SourceEntity = byPlayer ? Player.Entity : null }, damage);

    protected static bool Bleeding(Entity entity) => entity.WatchedAttributes.GetBool(EntityBleedingBehavior.WA_isBleeding);

    /// <summary>
    /// Runs the game while the creature moves 0.2 blocks along x on both sides every 20 ms.
    /// </summary>
    protected void Walk(double seconds)
    {
        for (var end = Game.Now + seconds * 1000; Game.Now < end; Game.RunFor(0.02))
        {
            Creature.Pos.X += 0.2;
            Creature.ClientCopy.Pos.X += 0.2;
        }
    }

    public void Dispose()
    {
        Game?.Shutdown();
        Directory.Delete(settings, true);
    }
}
