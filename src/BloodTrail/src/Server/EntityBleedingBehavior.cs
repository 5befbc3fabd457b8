/*
 * Holds the server-side bleeding state of one creature. A hit above the damage threshold
 * (optionally only from a player) queues StartBleeding on the main thread. StartBleeding rolls the
 * chance, records the start time, sets the watched isBleeding flag that reaches clients, arms a
 * tick listener whose interval equals the bleed duration, and joins BloodTrailTickManager, whose
 * shared tick calls GlobalBleedTick for damage over time. StopBleeding ends the state once the
 * duration has passed. Despawn forces a teardown and death only leaves the manager. Loading or
 * spawning clears a saved flag that has no live bleed behind it.
 */
using BloodTrail.src.managers;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace BloodTrail.src.Server;

/// <summary>
/// Passed to the start and stop events with Unix millisecond times; StopTime is null for start
/// events.
/// </summary>
public class BleedingEventArgs : EventArgs
{
    public Entity Entity { get; }
    public long StartTime { get; }
    public long? StopTime { get; }

    public BleedingEventArgs(Entity entity, long startTime, long? stopTime = null)
    {
        Entity = entity;
        StartTime = startTime;
        StopTime = stopTime;
    }
}


public class EntityBleedingBehavior : EntityBehavior
{
    /// <summary>
    /// Key of the watched attribute that carries the flag to clients and is saved with the entity.
    /// </summary>
    public static string WA_isBleeding = "isBleeding";
    /// <summary>
    /// This live flag exists only in memory, so after a load it can disagree with the saved
    /// attribute; ResetStaleBleedState resolves that.
    /// </summary>
    private bool isBleeding = false;
    private long? bleedingStartTime;
    private static Random random = new Random();
    /// <summary>
    /// Seconds of tick time that have not yet been turned into damage.
    /// </summary>
    private float bleedDamageAccumulator = 0f;
    /// <summary>
    /// Id of the listener that ends bleeding; it is null whenever no such listener is armed.
    /// </summary>
    private long? timerID;

    public EntityBleedingBehavior(Entity entity) : base(entity)
    {
    }

    public override string PropertyName()
    {
        return "isBleeding";
    }

    public override void Initialize(EntityProperties properties, JsonObject attributes)
    {
        base.Initialize(properties, attributes);
        ResetStaleBleedState();
    }

    public event EventHandler<BleedingEventArgs> OnStartBleeding;

    public event EventHandler<BleedingEventArgs> OnStopBleeding;

    public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
    {
        base.OnEntityReceiveDamage(damageSource, ref damage);
        // The comparison is strict, so damage exactly equal to DamageThreshold does not start
        // bleeding.
        if (damage > Core.ConfigServer.DamageThreshold)
        {
            // When CausedByPlayer is on, a player as either the direct source entity or the cause
            // entity qualifies; when it is off, every hit over the threshold qualifies. In both
            // cases the start is queued rather than run inside the damage call.
            if (Core.ConfigServer.CausedByPlayer && (damageSource.SourceEntity is EntityPlayer || damageSource.CauseEntity is EntityPlayer))
                entity.Api.Event.EnqueueMainThreadTask(StartBleeding, "bloodtrail-startbleeding");
            else if (!Core.ConfigServer.CausedByPlayer)
                entity.Api.Event.EnqueueMainThreadTask(StartBleeding, "bloodtrail-startbleeding");
        }
    }

    public void GlobalBleedTick(float dt)
    {
        // Nothing happens while damage over time is off, between bleeds or after death; any
        // leftover accumulator time is kept.
        if (!Core.ConfigServer.BleedDamageEnabled || !isBleeding || !entity.Alive) return;

        bleedDamageAccumulator += dt;
        if (bleedDamageAccumulator >= Core.ConfigServer.BleedDamageTick)
        {
            // Subtracting the interval instead of resetting keeps the remainder: 1.05 against an
            // interval of 1 leaves 0.05. At most one interval is applied per call, even if dt
            // covers several.
            bleedDamageAccumulator -= Core.ConfigServer.BleedDamageTick;

            var healthAttr = entity.WatchedAttributes.GetTreeAttribute("health");
            if (healthAttr == null) return;

            float currentHealth = healthAttr.GetFloat("currenthealth", 0f);
            float bleedAmount = Core.ConfigServer.BleedDamage;

            // A bleed that would kill goes through ReceiveDamage with a Bleed source so that
            // normal death handling runs. Otherwise health is lowered directly and ReceiveDamage
            // is skipped: at health 3 with bleed 1 the value is set to 2, and at health 1
            // ReceiveDamage(1) is called.
            if (currentHealth <= bleedAmount)
            {
                entity.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Bleed, Type = EnumDamageType.Injury, SourceEntity = null, CauseEntity = null }, bleedAmount);
                return;
            }

            float newHealth = currentHealth - bleedAmount;
            healthAttr.SetFloat("currenthealth", newHealth);
            // Marking the path dirty sends the new health to clients.
            entity.WatchedAttributes.MarkPathDirty("health");
        }
    }


    public override void OnEntityLoaded()
    {
        base.OnEntityLoaded();
        ResetStaleBleedState();
    }

    public override void OnEntitySpawn()
    {
        base.OnEntitySpawn();
        ResetStaleBleedState();
    }

    private void StartBleeding()
    {
        // random.Next(0, 101) returns 0..100 and bleeding proceeds only when the roll is below the
        // chance. A chance of 30 passes on 30 of 101 values, a chance of 0 never passes and 100 or
        // more always bleeds.
        if (Core.ConfigServer.BleedingChance < 100 && random.Next(0, 101) >= Core.ConfigServer.BleedingChance)
            return;

        // Every qualifying hit resets the start time, so bleeding lasts a full duration from the
        // latest hit; the start event fires only on the first hit.
        bleedingStartTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        if (!isBleeding)
        {
            isBleeding = true;
            entity.WatchedAttributes.SetBool(WA_isBleeding, true);
            entity.WatchedAttributes.MarkPathDirty(WA_isBleeding);
            OnStartBleeding?.Invoke(this, new BleedingEventArgs(entity, bleedingStartTime.Value));
        }

        // Any earlier listener is removed so that each entity has at most one stop listener.
        if (timerID != null)
        {
            entity.Api.World.UnregisterGameTickListener(timerID.Value);
            timerID = null;
        }
        // The interval is in milliseconds, so a BleedingDuration of 5 gives 5000. The listener
        // repeats until StopBleeding unregisters it.
        timerID = entity.Api.World.RegisterGameTickListener(StopBleeding, Core.ConfigServer.BleedingDuration * 1000);

        BloodTrailTickManager.Register(this);
    }

    private void StopBleeding(float gameTick_ignored = -1)
    {
        if (!isBleeding) return;

        var currentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // The stop time counts from the latest start. If the listener fires before that time,
        // bleeding continues until a later firing, and changing BleedingDuration in between moves
        // the stop time.
        long stopTime = bleedingStartTime == null ? currentTime
            : bleedingStartTime.Value + Core.ConfigServer.BleedingDuration * 1000;
        if (currentTime >= stopTime)
        {
            isBleeding = false;
            if (timerID != null)
            {
                entity.Api.World.UnregisterGameTickListener(timerID.Value);
                // Removal from the manager happens inside the timer check, so it runs only when a
                // stop listener was armed.
                BloodTrailTickManager.Unregister(this);
                timerID = null;
            }

            entity.WatchedAttributes.SetBool(WA_isBleeding, false);
            entity.WatchedAttributes.MarkPathDirty(WA_isBleeding);
            // StartTime is reported as 0 when no start time was recorded.
            OnStopBleeding?.Invoke(this, new BleedingEventArgs(entity, bleedingStartTime ?? 0, stopTime));
        }
    }

    // Defensive teardown: clears the bleed flag and saved attribute and unregisters the per-tick
    // timer/manager on the main thread. Fires OnStopBleeding only if bleeding was actually in progress.
    private void ForceStopBleeding()
    {
        bool wasBleeding = isBleeding;
        isBleeding = false;
        if (entity.WatchedAttributes.GetBool(WA_isBleeding, false))
        {
            entity.WatchedAttributes.SetBool(WA_isBleeding, false);
            entity.WatchedAttributes.MarkPathDirty(WA_isBleeding);
        }

        // The id is copied before the field is cleared, so the queued task removes this listener
        // even if a new bleed arms another one first.
        var timerToUnregister = timerID;
        timerID = null;

        var sapi = entity.Api;
        sapi.Event.EnqueueMainThreadTask(() =>
        {
            if (timerToUnregister != null)
                sapi.World.UnregisterGameTickListener(timerToUnregister.Value);
            BloodTrailTickManager.Unregister(this);
        }, "bloodtrail-force-stop-cleanup");

        if (wasBleeding)
            OnStopBleeding?.Invoke(this, new BleedingEventArgs(entity, bleedingStartTime ?? 0, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
    }

    private void ResetStaleBleedState()
    {
        // Only the server corrects the flag, because clients just mirror the watched attribute.
        if (entity.Api?.Side != EnumAppSide.Server) return;
        // A saved true flag with no live bleed would never be cleared, because no stop listener is
        // armed; it is reset here.
        if (!isBleeding && entity.WatchedAttributes.GetBool(WA_isBleeding, false))
        {
            entity.WatchedAttributes.SetBool(WA_isBleeding, false);
            entity.WatchedAttributes.MarkPathDirty(WA_isBleeding);
        }
    }

    public override void OnEntityDespawn(EntityDespawnData despawn)
    {
        base.OnEntityDespawn(despawn);
        ForceStopBleeding();
    }

    public override void OnEntityDeath(DamageSource damageSourceForDeath)
    {
        base.OnEntityDeath(damageSourceForDeath);
        // Death only leaves the shared damage tick; the stop listener stays armed and still clears
        // the flag once the duration ends.
        entity.Api.Event.EnqueueMainThreadTask(() => BloodTrailTickManager.Unregister(this), "bloodtrail-death-cleanup");
    }

    public void Dispose()
    {
        // Removes the behaviour from the shared tick list and leaves the stop listener and the
        // flag as they are.
        BloodTrailTickManager.Unregister(this);
    }
}
