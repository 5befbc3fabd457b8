/*
 * The start. It does the game's part and no more: it starts the stand-in game with the mod on a
 * server and a client, an administrator joins, a creature with 20 health stands on a ground block
 * and the player hits it once for each damage given. The game then runs until the bleeding has
 * ended, printing each second the bleeding flag on both sides, the creature's health and the
 * particles spawned so far, and shuts down.
 *
 *     dotnet run --project example -- <settings folder> <damage>...
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.StandIn;

if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- <settings folder> <damage>...");
    return 1;
}

var modFolder = Assembly.GetEntryAssembly().GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ModFolder").Value;
var game = new Game(modFolder, args[0]);
var player = game.Join(isAdmin: true);
game.Blocks[(0, 0, 0)] = new Block { Code = "game:soil", ParticleCollisionBoxes = [new Cuboidf(0, 0, 0, 1, 1, 1)] };
var creature = game.SpawnCreature(new Vec3d(0.5, 1, 0.5), 20, ["EntityBleedingBehavior"], ["EntityBleedingBehaviorParticles"]);
foreach (var damage in args.Skip(1))
{
    var hit = new DamageSource { Source = EnumDamageSource.Player, Type = EnumDamageType.Injury, SourceEntity = player.Entity, CauseEntity = player.Entity };
    creature.ReceiveDamage(hit, float.Parse(damage, CultureInfo.InvariantCulture));
}

static bool Bleeding(Entity entity) => entity.WatchedAttributes.GetBool("isBleeding");
var second = 0;
do
{
    game.RunFor(1);
    var health = creature.WatchedAttributes.GetTreeAttribute("health").GetFloat("currenthealth");
    Console.WriteLine($"{++second,3} s  server bleeding: {Bleeding(creature),-5}  client bleeding: {Bleeding(creature.ClientCopy),-5}  health: {health,4}  particles: {game.Client.Particles.Count}");
}
while (Bleeding(creature) || Bleeding(creature.ClientCopy));
game.Shutdown();
return 0;
