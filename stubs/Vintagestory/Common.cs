/*
 * Stand-in for the game's API, Vintagestory.API.Common: the mod system that the game starts on each
 * side, the core API of a side with its events, world and block access, and the damage sources,
 * particles and asset locations that the mod uses. Only the members that the mod calls.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.API.Common;

/// <summary>
/// Server is 0 and Client 1 in this stub, unlike the game's flags enum, where Server is 1, Client 2
/// and Universal 3.
/// </summary>
public enum EnumAppSide { Server, Client }

public enum EnumHandling { PassThrough }

public delegate void EventBusListenerDelegate(string eventName, ref EnumHandling handling, IAttribute data);

public abstract class ModSystem
{
    public virtual void StartPre(ICoreAPI api) { }
    public virtual void Start(ICoreAPI api) { }
    public virtual void StartServerSide(ICoreServerAPI api) { }
    public virtual void StartClientSide(ICoreClientAPI api) { }
    public virtual void Dispose() { }
}

public interface ICoreAPI
{
    EnumAppSide Side { get; }
    IModLoader ModLoader { get; }
    IEventAPI Event { get; }
    IWorldAccessor World { get; }
    ILogger Logger { get; }
    void RegisterEntityBehaviorClass(string className, Type entityBehavior);
    T LoadModConfig<T>(string filename);
    void StoreModConfig<T>(T jsonSerializeableData, string filename);
}

public interface IModLoader
{
    bool IsModEnabled(string modID);
    T GetModSystem<T>() where T : ModSystem;
}

public interface IEventAPI
{
    void RegisterEventBusListener(EventBusListenerDelegate OnEvent, double priority, string filterByEventName);
    void UnregisterEventBusListener(EventBusListenerDelegate OnEvent);
    void EnqueueMainThreadTask(Action action, string code);
    long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval);
    void UnregisterGameTickListener(long listenerId);
    long RegisterCallback(Action<float> onDelayedCallback, int millisecondDelay);
}

public interface IWorldAccessor
{
    IBlockAccessor BlockAccessor { get; }
    long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval);
    void UnregisterGameTickListener(long listenerId);
    void SpawnParticles(SimpleParticleProperties particleProperties);
}

public interface IBlockAccessor
{
    Block GetBlock(BlockPos pos);
    ClimateCondition GetClimateAt(BlockPos pos, EnumGetClimateMode mode);
}

public interface ILogger
{
    void Error(string message);
}

public class Block
{
    public AssetLocation Code;
    public Cuboidf[] ParticleCollisionBoxes;

    public virtual Cuboidf[] GetParticleCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos) => ParticleCollisionBoxes;
}

public enum EnumGetClimateMode { NowValues }

public class ClimateCondition
{
    public float Rainfall;
}

/// <summary>
/// A domain and a path, written as domain:path; text without a domain is in the domain game.
/// </summary>
public class AssetLocation
{
    public readonly string Domain;
    public readonly string Path;

    public AssetLocation(string domainAndPath)
    {
        var colon = domainAndPath.IndexOf(':');
        Domain = colon < 0 ? "game" : domainAndPath[..colon];
        Path = domainAndPath[(colon + 1)..];
    }

    public override string ToString() => Domain + ":" + Path;
    public override bool Equals(object obj) => obj is AssetLocation other && other.Domain == Domain && other.Path == Path;
    public override int GetHashCode() => ToString().GetHashCode();
    public static bool operator ==(AssetLocation a, AssetLocation b) => Equals(a, b);
    public static bool operator !=(AssetLocation a, AssetLocation b) => !Equals(a, b);
    public static implicit operator AssetLocation(string domainAndPath) => domainAndPath == null ? null : new AssetLocation(domainAndPath);
    public static explicit operator string(AssetLocation location) => location?.ToString();
}

public enum EnumDamageSource { Player, Bleed }

public enum EnumDamageType { Injury }

public class DamageSource
{
    public EnumDamageSource Source;
    public EnumDamageType Type;
    public Entity SourceEntity;
    public Entity CauseEntity;
}

public class EntityPlayer : Entity
{
}

public enum EnumParticleModel { Cube }

/// <summary>
/// Keeps what it is given: quantities, colour, position and velocity ranges, life and sizes.
/// </summary>
public class SimpleParticleProperties
{
    public float MinQuantity, MaxQuantity, LifeLength, GravityEffect, MinSize, MaxSize;
    public int Color;
    public Vec3d MinPos, MaxPos;
    public Vec3f MinVelocity, MaxVelocity;
    public EnumParticleModel ParticleModel;
    public bool ShouldDieInLiquid;

    public SimpleParticleProperties(float minQuantity, float maxQuantity, int color, Vec3d minPos, Vec3d maxPos,
        Vec3f minVelocity, Vec3f maxVelocity, float lifeLength, float gravityEffect, float minSize, float maxSize,
        EnumParticleModel model)
    {
        MinQuantity = minQuantity;
        MaxQuantity = maxQuantity;
        Color = color;
        MinPos = minPos;
        MaxPos = maxPos;
        MinVelocity = minVelocity;
        MaxVelocity = maxVelocity;
        LifeLength = lifeLength;
        GravityEffect = gravityEffect;
        MinSize = minSize;
        MaxSize = maxSize;
        ParticleModel = model;
    }
}
