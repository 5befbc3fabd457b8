/*
 * Stand-in for the game's API, Vintagestory.API.Common.Entities: an entity with its side's API,
 * watched attributes, positions and behaviours, and the behaviour base class. ReceiveDamage hands
 * the damage to each behaviour, then lowers the health tree; at 0 the entity dies, and so does its
 * copy on the client.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common.Entities;

public class Entity
{
    public ICoreAPI Api;
    public bool Alive = true;
    public TreeAttribute WatchedAttributes = new();
    public EntityPos Pos = new();
    public EntityPos ServerPos = new();
    public readonly List<EntityBehavior> Behaviors = new();
    /// <summary>
    /// On the server, the copy of this entity on the client.
    /// </summary>
    public Entity ClientCopy;

    public IWorldAccessor World => Api.World;

    public virtual bool ReceiveDamage(DamageSource damageSource, float damage)
    {
        if (!Alive) return false;
        foreach (var behavior in Behaviors) behavior.OnEntityReceiveDamage(damageSource, ref damage);

        var health = WatchedAttributes.GetTreeAttribute("health");
        var currentHealth = Math.Max(0, health.GetFloat("currenthealth") - damage);
        health.SetFloat("currenthealth", currentHealth);
        WatchedAttributes.MarkPathDirty("health");
        if (currentHealth <= 0) Die(damageSource);
        return damage > 0;
    }

    public void Die(DamageSource damageSource)
    {
        Alive = false;
        foreach (var behavior in Behaviors) behavior.OnEntityDeath(damageSource);
        ClientCopy?.Die(damageSource);
    }
}

public abstract class EntityBehavior
{
    public Entity entity;

    protected EntityBehavior(Entity entity)
    {
        this.entity = entity;
    }

    public abstract string PropertyName();
    public virtual void Initialize(EntityProperties properties, JsonObject attributes) { }
    public virtual void OnEntityReceiveDamage(DamageSource damageSource, ref float damage) { }
    public virtual void OnEntitySpawn() { }
    public virtual void OnEntityLoaded() { }
    public virtual void OnEntityDespawn(EntityDespawnData despawn) { }
    public virtual void OnEntityDeath(DamageSource damageSourceForDeath) { }
}

public class EntityProperties
{
}

public class EntityDespawnData
{
}

public class EntityPos
{
    public double X, Y, Z;
    public Vec3d Motion = new(0, 0, 0);

    public Vec3d XYZ => new(X, Y, Z);
    public BlockPos AsBlockPos => new((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z));
}
