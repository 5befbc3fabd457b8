/*
 * A plain stand-in of the game, not the game itself. It runs a server side and a client side in one
 * process on one thread, as single-player does, and loads a mod into both: it reads modinfo.json
 * and the mod's English lang file, creates each ModSystem of the mod once per side and starts it,
 * the server first. One loop in real time runs both sides' main-thread tasks, tick listeners and
 * callbacks, and sends what the server marks dirty in a creature's watched attributes to its copy
 * on the client. One player joins; creatures stand in a world of blocks. It answers the mod's calls
 * and knows nothing of what the mod does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.StandIn;

public class Game
{
    public readonly ServerSide Server;
    public readonly ClientSide Client;
    public readonly string SettingsFolder;
    public readonly HashSet<string> EnabledMods;
    /// <summary>
    /// Blocks by position; where none is set there is air.
    /// </summary>
    public readonly Dictionary<(int X, int Y, int Z), Block> Blocks = new();
    public float Rainfall;
    /// <summary>
    /// The creatures on the server; each has its copy on the client.
    /// </summary>
    public readonly List<Entity> Creatures = new();
    public Player Player;
    private long lastListenerId;

    public static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    /// <param name="modFolder">The mod as the game loads it: its DLL, modinfo.json and assets/.</param>
    /// <param name="enabledMods">The ids of the other mods that are enabled.</param>
    public Game(string modFolder, string settingsFolder, params string[] enabledMods)
    {
        SettingsFolder = settingsFolder;
        var modId = (string)JObject.Parse(File.ReadAllText(Path.Combine(modFolder, "modinfo.json")))["modid"];
        EnabledMods = new HashSet<string>(enabledMods) { modId };
        var langFile = Path.Combine(modFolder, "assets", modId, "lang", "en.json");
        if (File.Exists(langFile))
        {
            foreach (var (key, text) in JObject.Parse(File.ReadAllText(langFile))) Lang.Entries[$"{modId}:{key}"] = (string)text;
        }

        var systemTypes = Directory.GetFiles(modFolder, "*.dll").Select(LoadAssembly).SelectMany(assembly => assembly.GetTypes())
            .Where(type => type.IsSubclassOf(typeof(ModSystem)) && !type.IsAbstract).ToList();
        Server = new ServerSide(this);
        Client = new ClientSide(this);
        foreach (var side in new GameSide[] { Server, Client })
        {
            side.Systems.AddRange(systemTypes.Select(type => (ModSystem)Activator.CreateInstance(type)));
            var systems = side.Systems.ToList();
            foreach (var system in systems) system.StartPre(side);
            foreach (var system in systems) system.Start(side);
            foreach (var system in systems) side.StartSide(system);
        }
    }

    /// <summary>
    /// The assembly that the process already knows by that name, else the one in the mod's folder.
    /// </summary>
    private static Assembly LoadAssembly(string dll)
    {
        try
        {
            return Assembly.Load(AssemblyName.GetAssemblyName(dll));
        }
        catch (FileNotFoundException)
        {
            return Assembly.LoadFrom(dll);
        }
    }

    internal long NextListenerId() => ++lastListenerId;

    public Player Join(bool isAdmin)
    {
        Player = new Player(isAdmin);
        Server.Join(Player);
        return Player;
    }

    /// <summary>
    /// Spawns a creature on the server, or loads it when saved watched attributes are given, and
    /// mirrors it on the client. The codes are the behaviours that the creature's type lists for
    /// each side.
    /// </summary>
    public Entity SpawnCreature(Vec3d pos, float health, string[] serverBehaviors, string[] clientBehaviors, TreeAttribute savedAttributes = null)
    {
        var attributes = savedAttributes ?? new TreeAttribute();
        var healthTree = new TreeAttribute();
        healthTree.SetFloat("currenthealth", health);
        attributes.SetAttribute("health", healthTree);

        var creature = Create(Server, pos, attributes, serverBehaviors, savedAttributes != null);
        creature.ClientCopy = Create(Client, pos, creature.WatchedAttributes.Clone(), clientBehaviors, savedAttributes != null);
        Creatures.Add(creature);
        return creature;
    }

    private static Entity Create(GameSide side, Vec3d pos, TreeAttribute attributes, string[] behaviorCodes, bool loaded)
    {
        var entity = new Entity { Api = side, WatchedAttributes = attributes };
        (entity.Pos.X, entity.Pos.Y, entity.Pos.Z) = (pos.X, pos.Y, pos.Z);
        (entity.ServerPos.X, entity.ServerPos.Y, entity.ServerPos.Z) = (pos.X, pos.Y, pos.Z);
        entity.Behaviors.AddRange(behaviorCodes.Select(code => (EntityBehavior)Activator.CreateInstance(side.BehaviorClasses[code], entity)));
        foreach (var behavior in entity.Behaviors) behavior.Initialize(new EntityProperties(), new JsonObject(null));
        foreach (var behavior in entity.Behaviors)
        {
            if (loaded) behavior.OnEntityLoaded();
            else behavior.OnEntitySpawn();
        }
        return entity;
    }

    public void Despawn(Entity creature)
    {
        Creatures.Remove(creature);
        foreach (var entity in new[] { creature, creature.ClientCopy })
        {
            foreach (var behavior in entity.Behaviors) behavior.OnEntityDespawn(new EntityDespawnData());
        }
    }

    /// <summary>
    /// One pass of the main thread: each side's tasks, due listeners and callbacks, then the paths
    /// marked dirty on the server reach the client's copies.
    /// </summary>
    public void Tick()
    {
        Server.Tick();
        Client.Tick();
        foreach (var creature in Creatures)
        {
            foreach (var path in creature.WatchedAttributes.DirtyPaths) creature.ClientCopy.WatchedAttributes.Receive(creature.WatchedAttributes, path);
            creature.WatchedAttributes.DirtyPaths.Clear();
        }
    }

    /// <summary>
    /// Runs the game in real time until done answers true or the seconds have passed, and tells
    /// whether done answered true.
    /// </summary>
    public bool RunUntil(Func<bool> done, double seconds)
    {
        var end = Now + (long)(seconds * 1000);
        while (true)
        {
            Tick();
            if (done()) return true;
            if (Now >= end) return false;
            Thread.Sleep(5);
        }
    }

    public void RunFor(double seconds) => RunUntil(() => false, seconds);

    public void Shutdown()
    {
        foreach (var side in new GameSide[] { Server, Client })
        {
            foreach (var system in side.Systems) system.Dispose();
        }
        Server.RunTasks();
        Client.RunTasks();
    }
}

/// <summary>
/// The one player: an administrator or not, with its client's chat and an entity that can hit.
/// </summary>
public class Player : IServerPlayer
{
    public bool IsAdmin;
    public readonly EntityPlayer Entity = new();
    public readonly List<string> Chat = new();

    public Player(bool isAdmin)
    {
        IsAdmin = isAdmin;
    }

    public bool HasPrivilege(string privilegeCode) => privilegeCode != Privilege.controlserver || IsAdmin;
    public void SendLocalisedMessage(int groupId, string message, params object[] args) => Chat.Add(Lang.Get(message));
}
