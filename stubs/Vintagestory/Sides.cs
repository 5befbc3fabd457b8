/*
 * The stand-in game's two sides, not the game's own classes. Each side answers the mod as its core
 * API, mod loader, event API, world, block accessor and logger: it keeps its mod systems, behaviour
 * classes, main-thread tasks, tick listeners and callbacks (the world's and the event API's are the
 * same), event bus listeners, network channels and, for the renderer, the particles spawned on it.
 * Settings files are read and written with Newtonsoft.Json in the game's settings folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.StandIn;

public abstract class GameSide : ICoreAPI, IModLoader, IEventAPI, IWorldAccessor, IBlockAccessor, ILogger
{
    private static readonly Block Air = new() { Code = "game:air" };
    protected readonly Game game;
    public readonly List<ModSystem> Systems = new();
    public readonly Dictionary<string, Type> BehaviorClasses = new();
    public readonly Dictionary<string, Channel> Channels = new();
    public readonly List<SimpleParticleProperties> Particles = new();
    private readonly Queue<Action> tasks = new();
    private readonly Dictionary<long, Listener> listeners = new();
    private readonly List<(EventBusListenerDelegate Listener, string EventName)> busListeners = new();

    private sealed record Listener(Action<float> Handler, int Milliseconds, bool Once)
    {
        public long Last = Game.Now;
    }

    protected GameSide(Game game)
    {
        this.game = game;
    }

    public abstract EnumAppSide Side { get; }
    public IModLoader ModLoader => this;
    public IEventAPI Event => this;
    public IWorldAccessor World => this;
    public IBlockAccessor BlockAccessor => this;
    public ILogger Logger => this;

    internal abstract void StartSide(ModSystem system);

    public void RegisterEntityBehaviorClass(string className, Type entityBehavior) => BehaviorClasses[className] = entityBehavior;

    /// <summary>
    /// The settings file, or the default where it is missing; a broken file throws.
    /// </summary>
    public T LoadModConfig<T>(string filename)
    {
        var path = Path.Combine(game.SettingsFolder, filename);
        return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
    }

    public void StoreModConfig<T>(T jsonSerializeableData, string filename)
    {
        Directory.CreateDirectory(game.SettingsFolder);
        File.WriteAllText(Path.Combine(game.SettingsFolder, filename), JsonConvert.SerializeObject(jsonSerializeableData, Formatting.Indented));
    }

    public bool IsModEnabled(string modID) => game.EnabledMods.Contains(modID);

    /// <summary>
    /// This side's instance of T; the mod system of another enabled mod, whose id is its
    /// assembly's name, is created at the first request.
    /// </summary>
    public T GetModSystem<T>() where T : ModSystem
    {
        var system = Systems.OfType<T>().FirstOrDefault();
        if (system == null && IsModEnabled(typeof(T).Assembly.GetName().Name.ToLowerInvariant()))
        {
            Systems.Add(system = Activator.CreateInstance<T>());
        }
        return system;
    }

    public void RegisterEventBusListener(EventBusListenerDelegate OnEvent, double priority, string filterByEventName) => busListeners.Add((OnEvent, filterByEventName));
    public void UnregisterEventBusListener(EventBusListenerDelegate OnEvent) => busListeners.RemoveAll(entry => entry.Listener == OnEvent);

    /// <summary>
    /// What another mod sends on the event bus: each listener whose filter lets the name through
    /// gets it.
    /// </summary>
    public void PushEvent(string eventName, IAttribute data = null)
    {
        var handling = EnumHandling.PassThrough;
        foreach (var (listener, filter) in busListeners.ToList())
        {
            if (filter == null || filter == eventName) listener(eventName, ref handling, data);
        }
    }

    public void EnqueueMainThreadTask(Action action, string code) => tasks.Enqueue(action);
    public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval) => AddListener(new Listener(onGameTick, millisecondInterval, false));
    public long RegisterCallback(Action<float> onDelayedCallback, int millisecondDelay) => AddListener(new Listener(onDelayedCallback, millisecondDelay, true));
    public void UnregisterGameTickListener(long listenerId) => listeners.Remove(listenerId);

    private long AddListener(Listener listener)
    {
        var id = game.NextListenerId();
        listeners[id] = listener;
        return id;
    }

    public void RunTasks()
    {
        while (tasks.TryDequeue(out var task)) task();
    }

    /// <summary>
    /// Runs the queued tasks, then each listener whose interval has passed with dt in seconds, and
    /// each callback that is due, once.
    /// </summary>
    internal void Tick()
    {
        RunTasks();
        var now = Game.Now;
        foreach (var (id, listener) in listeners.ToList())
        {
            if (!listeners.ContainsKey(id) || now - listener.Last < listener.Milliseconds) continue;
            if (listener.Once) listeners.Remove(id);
            var dt = (now - listener.Last) / 1000f;
            listener.Last = now;
            listener.Handler(dt);
        }
    }

    public void SpawnParticles(SimpleParticleProperties particleProperties) => Particles.Add(particleProperties);
    public Block GetBlock(BlockPos pos) => game.Blocks.GetValueOrDefault((pos.X, pos.Y, pos.Z), Air);
    public ClimateCondition GetClimateAt(BlockPos pos, EnumGetClimateMode mode) => new() { Rainfall = game.Rainfall };
    public void Error(string message) => Console.Error.WriteLine(message);
}

public class ServerSide : GameSide, ICoreServerAPI, IServerEventAPI, IServerNetworkAPI
{
    public ServerSide(Game game) : base(game)
    {
    }

    public override EnumAppSide Side => EnumAppSide.Server;
    IServerEventAPI ICoreServerAPI.Event => this;
    public IServerNetworkAPI Network => this;
    public event PlayerDelegate PlayerJoin;

    internal override void StartSide(ModSystem system) => system.StartServerSide(this);
    internal void Join(IServerPlayer player) => PlayerJoin?.Invoke(player);
    public IServerNetworkChannel RegisterChannel(string channelName) => Channels[channelName] = new Channel(game, channelName);
    public IServerNetworkChannel GetChannel(string channelName) => Channels.GetValueOrDefault(channelName);
}

public class ClientSide : GameSide, ICoreClientAPI, IClientNetworkAPI
{
    public ClientSide(Game game) : base(game)
    {
    }

    public override EnumAppSide Side => EnumAppSide.Client;
    public IClientNetworkAPI Network => this;

    internal override void StartSide(ModSystem system) => system.StartClientSide(this);
    public IClientNetworkChannel RegisterChannel(string channelName) => Channels[channelName] = new Channel(game, channelName);
    public IClientNetworkChannel GetChannel(string channelName) => Channels.GetValueOrDefault(channelName);
}

/// <summary>
/// A channel of one side. A packet crosses to the channel of the same name on the other side,
/// serialized with protobuf-net, and is read there as the message type registered in the same place.
/// </summary>
public class Channel : IClientNetworkChannel, IServerNetworkChannel
{
    private readonly Game game;
    private readonly string name;
    private readonly List<Type> messageTypes = new();
    private readonly Dictionary<Type, Action<IServerPlayer, object>> handlers = new();

    public Channel(Game game, string name)
    {
        this.game = game;
        this.name = name;
    }

    IClientNetworkChannel IClientNetworkChannel.RegisterMessageType(Type type) => AddMessageType(type);
    IServerNetworkChannel IServerNetworkChannel.RegisterMessageType(Type type) => AddMessageType(type);
    IClientNetworkChannel IClientNetworkChannel.SetMessageHandler<T>(NetworkServerMessageHandler<T> handler) => SetHandler<T>((_, packet) => handler(packet));
    IServerNetworkChannel IServerNetworkChannel.SetMessageHandler<T>(NetworkClientMessageHandler<T> handler) => SetHandler<T>((player, packet) => handler(player, packet));

    private Channel AddMessageType(Type type)
    {
        messageTypes.Add(type);
        return this;
    }

    private Channel SetHandler<T>(Action<IServerPlayer, T> handler)
    {
        handlers[typeof(T)] = (player, packet) => handler(player, (T)packet);
        return this;
    }

    /// <summary>
    /// From the client to the server, as the client's player.
    /// </summary>
    public void SendPacket<T>(T message) => Send(message, game.Server, game.Player);

    public void SendPacket<T>(T message, params IServerPlayer[] players)
    {
        if (players.Contains(game.Player)) Send(message, game.Client, game.Player);
    }

    public void BroadcastPacket<T>(T message, params IServerPlayer[] exceptPlayers)
    {
        if (game.Player != null && !exceptPlayers.Contains(game.Player)) Send(message, game.Client, game.Player);
    }

    private void Send<T>(T message, GameSide to, IServerPlayer player)
    {
        using var stream = new MemoryStream();
        Serializer.Serialize(stream, message);
        stream.Position = 0;
        to.Channels[name].Receive(messageTypes.IndexOf(typeof(T)), stream, player);
    }

    private void Receive(int messageType, Stream stream, IServerPlayer player)
    {
        var type = messageTypes[messageType];
        handlers[type](player, Serializer.NonGeneric.Deserialize(type, stream));
    }
}
