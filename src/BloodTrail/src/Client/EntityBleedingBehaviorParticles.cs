/*
 * Client-side entity behavior that drops blood particles while the entity's watched bleeding flag
 * is set and the client config enables the effect. A listener on that flag starts or stops a game
 * tick timer. Each tick either puts particles on top of a partial-height block found below the
 * entity (snow layers, or blocks whose particle collision box is lower than a full block) or sends
 * a falling trail from the entity's feet. Drop positions are kept in a list so that new drops
 * within 0.12 blocks of an earlier one are skipped. Amount, size, lifetime and color come from the
 * client config and change with rain, movement speed and time since death.
 */
using System;
using System.Collections.Generic;
using BloodTrail.src.Server;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace BloodTrail.src.Client;

internal class EntityBleedingBehaviorParticles(Entity entity) : EntityBehavior(entity)
{
    /// <summary>
    /// Handle of the registered tick listener. Zero means no listener is running, and both
    /// StartBleeding and StopBleeding use that as their guard.
    /// </summary>
    private long particleTimer;
    /// <summary>
    /// Counts every tick, including ticks that return early. It is reset to -1 on start so the
    /// first tick sees 0, and it drives the rainbow color.
    /// </summary>
    private int timerTickCounter = 0;
    private System.Random RAND = new System.Random();
    private float minDistanceBetweenParticles = 0.12f;
    /// <summary>
    /// Every full-mode drop position since the last start. It is only cleared in StartBleeding, so
    /// it grows for the whole bleeding period and HasParticleClose scans all of it.
    /// </summary>
    private List<Vec3d> bloodDropPos = [];
    private bool isBleeding;
    /// <summary>
    /// Number of ticks counted while the entity was not alive.
    /// </summary>
    private int deadTickDuration;

    public override string PropertyName() => "bleedingParticles";

    public override void Initialize(EntityProperties properties, JsonObject attributes)
    {
        // The listener is only registered on the client, because particles are only spawned there.
        if (entity.Api is ICoreClientAPI)
        {
            entity.WatchedAttributes.RegisterModifiedListener(EntityBleedingBehavior.WA_isBleeding, OnBleedingStateChanged);
        }
    }

    public override void OnEntityDespawn(EntityDespawnData despawn)
    {
        base.OnEntityDespawn(despawn);
        // Removes the tick listener so it stops firing for a despawned entity.
        StopBleeding();
    }

    private void OnBleedingStateChanged()
    {
        isBleeding = entity.WatchedAttributes.GetBool(EntityBleedingBehavior.WA_isBleeding, false);

        // If the flag is true but the effect is disabled in config, this still goes to
        // StopBleeding.
        if (isBleeding && Core.ConfigClient.BleedEffect)
        {
            StartBleeding();
        }
        else
        {
            StopBleeding();
        }
    }

    private void StartBleeding()
    {
        // The zero-handle check stops repeated start signals from registering a second listener.
        // The list and counters are only reset when a new listener actually starts.
        if (particleTimer == 0 && entity != null)
        {
            bloodDropPos = new List<Vec3d>();
            timerTickCounter = -1;
            deadTickDuration = 0;
            particleTimer = entity.Api.World.RegisterGameTickListener(bloodTick, Core.ConfigClient.BleedTickInMS);
        }
    }

    private void StopBleeding()
    {
        if (particleTimer != 0 && entity != null)
        {
            entity.Api.World.UnregisterGameTickListener(particleTimer);
            particleTimer = 0;
            isBleeding = false;
        }
    }

    private void bloodTick(float gameTick)
    {
        timerTickCounter++;
        // The counter is incremented before this check, so the rainbow color keeps advancing on
        // ticks that do nothing.
        if (!isBleeding || entity == null) return;

        if (!entity.Alive)
        {
            deadTickDuration++;
            var duration = Core.ConfigClient.BleedDurationAfterDeath * 1000f;
            // Example: 10 seconds after death with a 250 ms tick gives 10000 / 250 = 40 ticks.
            // Stopping does not return, so this tick still spawns particles.
            if (deadTickDuration >= duration / Core.ConfigClient.BleedTickInMS)
            {
                StopBleeding();
            }
        }

        var floatingBlockPos = ShouldSpawnFloatingParticles(entity.Pos);
        if (floatingBlockPos != null)
        {
            SpawnFloatingParticles(floatingBlockPos);
        }
        else
        {
            SpawnBloodParticles();
        }
    }

    private void SpawnFloatingParticles(BlockPos pos)
    {
        // Measured from the block's corner to the entity. It is only used below to delay the
        // spawn.
        var distance = pos.ToVec3d().DistanceTo(entity.Pos.XYZ);

        var block = entity.World.BlockAccessor.GetBlock(pos);
        var blockRenderHeight = GetBlockRenderHeight(block, pos);
        var posX = entity.Pos.X;
        // Puts the drop on the visible top surface of the block under the entity instead of at the
        // entity's own height.
        var posY = pos.Y + blockRenderHeight;
        var posZ = entity.Pos.Z + (RAND.NextDouble() * 0.4);

        var bloodDropPosVec = new Vec3d(posX, posY, posZ);

        if (HasParticleClose(bloodDropPosVec)) return;

        bloodDropPos.Add(bloodDropPosVec);

        var bloodDuration = GetBloodDuration();
        var minBloodAmount = GetMinBloodAmount();
        var maxBloodAmount = GetMaxBloodAmount();
        var minBloodSize = GetMinBloodSize();
        var maxBloodSize = GetMaxBloodSize();
        var bloodSpread = Core.ConfigClient.BloodSpread;

        var particleProperties = new SimpleParticleProperties(
            minBloodAmount,
            maxBloodAmount,
            GetColor(),
            bloodDropPosVec.SubCopy(RAND.NextDouble() * 0.2 * bloodSpread, 0, RAND.NextDouble() * 0.2 * bloodSpread),
            bloodDropPosVec.AddCopy(RAND.NextDouble() * 0.2 * bloodSpread, 0, RAND.NextDouble() * 0.2 * bloodSpread),
            Vec3f.Zero,
            Vec3f.Zero,
            bloodDuration,
            0.0F,
            minBloodSize,
            maxBloodSize,
            EnumParticleModel.Cube
        );
        particleProperties.ShouldDieInLiquid = Core.ConfigClient.DisappearInWater;

        // Beyond 3 blocks the spawn is delayed by 150 ms per rounded block, e.g. 5.4 blocks gives
        // 5 × 150 = 750 ms. Within 3 blocks it spawns at once.
        if (distance > 3)
        {
            entity.Api.Event.RegisterCallback(dt =>
            {
                entity.Api.World.SpawnParticles(particleProperties);
            }, (int)Math.Round(distance) * 150);
        }
        else
        {
            entity.Api.World.SpawnParticles(particleProperties);
        }

        // Also sends a reduced falling burst from the entity itself.
        SpawnBloodParticles(true);
    }

    private void SpawnBloodParticles(bool liteMode = false)
    {
        var bloodDropPosVec = entity.Pos.XYZ.Add(RAND.NextDouble() * 0.2, 0.1, RAND.NextDouble() * 0.2);

        // Lite bursts skip the spacing check and are not recorded, so they never block later
        // drops.
        if (!liteMode && HasParticleClose(bloodDropPosVec)) return;

        var bloodDuration = GetBloodDuration();
        var minBloodAmount = GetMinBloodAmount();
        var maxBloodAmount = GetMaxBloodAmount();
        var minBloodSize = GetMinBloodSize();
        var maxBloodSize = GetMaxBloodSize();
        var bloodSpread = Core.ConfigClient.BloodSpread;

        if (liteMode)
        {
            bloodDuration = 1;
            // Halves and rounds the amounts with a floor of 1, e.g. 6 becomes 3 and 1 becomes 0.5,
            // which rounds to 0 and is raised to 1.
            minBloodAmount = Math.Max(1, (int)Math.Round(minBloodAmount / 2f));
            maxBloodAmount = Math.Max(1, (int)Math.Round(maxBloodAmount / 2f));
        }
        else
        {
            bloodDropPos.Add(bloodDropPosVec);
        }

        // The downward Y velocity and gravity of 0.5 make these particles fall. Sideways velocity
        // ranges from -spread to +spread.
        var particleProperties = new SimpleParticleProperties(
            minBloodAmount,
            maxBloodAmount,
            GetColor(),
            bloodDropPosVec,
            bloodDropPosVec.AddCopy(0, 0.2, 0),
            new Vec3f(-1 * bloodSpread, -0.02f, -1 * bloodSpread),
            new Vec3f(1 * bloodSpread, -0.1f, 1 * bloodSpread),
            bloodDuration,
            0.5f,
            minBloodSize,
            maxBloodSize,
            EnumParticleModel.Cube
        );
        particleProperties.ShouldDieInLiquid = Core.ConfigClient.DisappearInWater;
        entity.Api.World.SpawnParticles(particleProperties);
    }

    private bool IsRaining() => entity.Api.World.BlockAccessor.GetClimateAt(entity.Pos.AsBlockPos, EnumGetClimateMode.NowValues).Rainfall > 0.1f;
    /// <summary>
    /// Movement speed decides the case: below 0.015 is neither walking nor running, 0.015 up to
    /// 0.08 is walking, and 0.08 or more is running.
    /// </summary>
    private bool IsEntityWalking() => entity.ServerPos.Motion.Length() > 0.015 && entity.ServerPos.Motion.Length() < 0.08;

    private bool IsEntityRunning() => entity.ServerPos.Motion.Length() >= 0.08;

    private bool HasParticleClose(Vec3d pos)
    {
        foreach (var aPos in bloodDropPos)
        {
            if (pos.DistanceTo(aPos) <= minDistanceBetweenParticles) return true;
        }

        return false;
    }

    private float GetBloodDuration()
    {
        if (Core.ConfigClient.AffectedByRain && IsRaining()) return Core.ConfigClient.BloodDurationUnderRain;

        return Core.ConfigClient.BloodDuration;
    }

    /// <summary>
    /// A running entity with AffectedByRunning off is not counted as walking (speed ≥ 0.08), so it
    /// falls through to the amount of 1, the same as an idle entity.
    /// </summary>
    private int GetMinBloodAmount()
    {
        if (Core.ConfigClient.AffectedByRunning && IsEntityRunning()) return Core.ConfigClient.MinBloodParticleAmountRunning;
        if (IsEntityWalking()) return Core.ConfigClient.MinBloodParticlesAmount;
        return 1;
    }

    private int GetMaxBloodAmount()
    {
        if (Core.ConfigClient.AffectedByRunning && IsEntityRunning()) return Core.ConfigClient.MaxBloodParticlesAmountRunning;
        if (IsEntityWalking()) return Core.ConfigClient.MaxBloodParticlesAmount;
        return 1;

    }

    private float GetMinBloodSize()
    {
        return Core.ConfigClient.MinBloodParticlesSize;
    }
    private float GetMaxBloodSize()
    {
        if (Core.ConfigClient.AffectedByRunning && IsEntityRunning()) return Core.ConfigClient.MaxBloodParticlesSizeRunning;

        return Core.ConfigClient.MaxBloodParticlesSize;
    }

    private int GetColor()
    {
        if (Core.ConfigClient.ConfettiBlood) return MyColorUtil.ConfettiColor();
        if (Core.ConfigClient.RainbowBlood) return MyColorUtil.GetRainbowColor(timerTickCounter, !IsEntityRunning());

        return Vector4ToARGB32(Core.ConfigClient.BloodParticlesColor);

    }

    /// <summary>
    /// Packs config RGBA floats into an ARGB int. Example: (1, 0.5, 0, 1) gives r=255, g=127
    /// (truncated), b=0 and alpha 255.
    /// </summary>
    private int Vector4ToARGB32(System.Numerics.Vector4 v)
    {
        float x = Math.Clamp(v.X, 0, 1);
        float y = Math.Clamp(v.Y, 0, 1);
        float z = Math.Clamp(v.Z, 0, 1);
        byte w = (byte)Math.Clamp((Math.Clamp(v.W, 0, 1)*255),0,255);

        byte r = (byte)(x * 255);
        byte g = (byte)(y * 255);
        byte b = (byte)(z * 255);

        // An alpha of 128 or more sets the sign bit, so the packed result is negative. Only the
        // bit pattern matters here.
        return ((w << 24) | (r << 16) | (g << 8) | b);
    }

    /// <summary>
    /// Checks the entity's own block and up to seven blocks below it, skipping air. The first
    /// non-air block decides: a snow layer or a block with a partial particle box returns its
    /// position; anything else returns null. If all eight are air, the result is null.
    /// </summary>
    private BlockPos ShouldSpawnFloatingParticles(EntityPos ePos)
    {
        var bPos = ePos.AsBlockPos;
        for (var i = 0; i < 8; i++)
        {
            var downPos = bPos.DownCopy(i);
            var downBlock = entity.World.BlockAccessor.GetBlock(downPos);
            if (downBlock.Code == "game:air") continue;

            // Snow Layers are weird and should be handled differently
            if (downBlock.Code.ToString().StartsWith("game:snowlayer") || HasParticlePassThroughBlock(downBlock, downPos)) return downPos;

            break;
        }

        return null;
    }

    private bool HasParticlePassThroughBlock(Block block, BlockPos pos)
    {
        return GetBlockHitboxHeight(block, pos) > 0;
    }

    /// <summary>
    /// Returns the MaxY of the first box whose top is not exactly 1. It returns -1 for a null
    /// block, for no boxes, or when every box is full height. A box topping out at 0 returns 0,
    /// which HasParticlePassThroughBlock treats as not passable.
    /// </summary>
    private float GetBlockHitboxHeight(Block block, BlockPos pos)
    {
        if (block == null) return -1f;

        var hitboxes = block.GetParticleCollisionBoxes(entity.World.BlockAccessor, pos);
        if (hitboxes == null) return -1f;

        foreach (var box in hitboxes)
        {
            if (box.MaxY != 1.0f) return box.MaxY;
        }
        return -1f; // Default return if no suitable hitbox height is found
    }

    private float GetBlockRenderHeight(Block block, BlockPos pos)
    {
        // Snow layers map to eighths of a block by their numeric suffix, e.g. snowlayer-3 gives
        // 3/8 = 0.375. A snow block is treated as full height.
        return ((string)block.Code) switch
        {
            "game:snowblock" => 1.0f,
            "game:snowlayer-1" => 0.125f,
            "game:snowlayer-2" => 0.25f,
            "game:snowlayer-3" => 0.375f,
            "game:snowlayer-4" => 0.5f,
            "game:snowlayer-5" => 0.625f,
            "game:snowlayer-6" => 0.75f,
            "game:snowlayer-7" => 0.875f,
            _ => GetBlockHitboxHeight(block, pos) // Default to hitbox height for other blocks
        };
    }

}
