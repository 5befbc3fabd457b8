using BloodTrail.src.Client;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace BloodTrail.src.Server
{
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
        public static string WA_isBleeding = "isBleeding";

        private static Random random = new();

        private bool isBleeding = false;
        private long? bleedingStartTime;
        private long? timerID;

        public EntityBleedingBehavior(Entity entity) : base(entity) { }

        public override string PropertyName()
        {
            return "isBleeding";
        }

        public event EventHandler<BleedingEventArgs> OnStartBleeding;
        public event EventHandler<BleedingEventArgs> OnStopBleeding;

        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
        {
            base.OnEntityReceiveDamage(damageSource, ref damage);

            if (damage > Core.ConfigServer.DamageThreshold)
            {
                if (!Core.ConfigServer.CausedByPlayer || (Core.ConfigServer.CausedByPlayer && (damageSource.SourceEntity is EntityPlayer || damageSource.CauseEntity is EntityPlayer)))
                {
                    StartBleeding();
                }
            }
        }

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            StopBleeding();
        }

        public override void OnEntityDeath(DamageSource damageSourceForDeath)
        {
            StopBleeding();
        }

        private void StartBleeding()
        {
            if (Core.ConfigServer.BleedingChance < 100)
            {
                if (random.Next(0, 101) >= Core.ConfigServer.BleedingChance)
                {
                    return;
                }
            }

            bleedingStartTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            if (!isBleeding)
            {
                isBleeding = true;
                entity.WatchedAttributes.SetBool(WA_isBleeding, true);
                entity.WatchedAttributes.MarkPathDirty(WA_isBleeding);
                OnStartBleeding?.Invoke(this, new BleedingEventArgs(entity, bleedingStartTime.Value, null));
            }

            if (timerID != null)
            {
                entity.Api.World.UnregisterGameTickListener(timerID.Value);
                timerID = null;
            }

            timerID = entity.Api.World.RegisterGameTickListener(StopBleeding, Core.ConfigServer.BleedingDuration * 1000);
        }

        private void StopBleeding(float gameTick_ignored = -1)
        {
            if (!isBleeding) return;

            long currentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long stopTime = bleedingStartTime != null ? bleedingStartTime.Value + (Core.ConfigServer.BleedingDuration * 1000) : currentTime;

            if (currentTime >= stopTime)
            {
                isBleeding = false;
                if (timerID != null)
                {
                    entity.Api.World.UnregisterGameTickListener(timerID.Value);
                    timerID = null;
                }
                entity.WatchedAttributes.SetBool(WA_isBleeding, false);
                entity.WatchedAttributes.MarkPathDirty(WA_isBleeding);
                OnStopBleeding?.Invoke(this, new BleedingEventArgs(entity, bleedingStartTime.GetValueOrDefault(), stopTime));
            }
        }
    }
}
