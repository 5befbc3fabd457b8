/*
 * Holds each player's own look settings for blood: whether the effect is on, its timing values,
 * particle counts and sizes (with separate values while running), spread, colour, special colour
 * modes and reactions to water, rain and running. Core reads it from the client settings file in
 * StartPre. The constructor either keeps the defaults or copies every property from an earlier
 * instance.
 */
using System.Numerics;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace BloodTrail.src.Config;

public class ConfigClient : IModConfig
{
    // Bleed effect
    public bool BleedEffect { get; set; } = true;
    public int BleedTickInMS { get; set; } = 80;
    public float BloodDuration { get; set; } = 10f;
    public float BleedDurationAfterDeath { get; set; } = 3f;
    public float BloodDurationUnderRain { get; set; } = 5f;

    // Blood particles
    public int MinBloodParticlesAmount { get; set; } = 1;
    /// <summary>
    /// The minimum and maximum pairs are not checked against each other, so a minimum set above its
    /// maximum stays as written.
    /// </summary>
    public int MinBloodParticleAmountRunning { get; set; } = 3;
    public int MaxBloodParticlesAmount { get; set; } = 3;
    public int MaxBloodParticlesAmountRunning { get; set; } = 7;
    public float MinBloodParticlesSize { get; set; } = 0.3f;
    public float MaxBloodParticlesSize { get; set; } = 0.6f;
    public float MaxBloodParticlesSizeRunning { get; set; } = 0.8f;
    public float BloodSpread { get; set; } = 0.05f;
    public bool DisappearInWater { get; set; } = true;
    public bool AffectedByRain { get; set; } = true;
    public bool AffectedByRunning { get; set; } = true;

    public Vector4 BloodParticlesColor { get; set; } = new Vector4(1, 0, 0, 13);
    public bool ConfettiBlood { get; set; }
    public bool RainbowBlood { get; set; }

    /// <summary>
    /// With no previous config every property keeps its initializer default; otherwise each
    /// property is copied. A property added to the class must also be added to this list, or
    /// copying resets it to its default.
    /// </summary>
    public ConfigClient(ICoreAPI api, ConfigClient previousConfig = null)
    {
        if (previousConfig == null) return;
        BleedEffect                    = previousConfig.BleedEffect;
        BleedTickInMS                  = previousConfig.BleedTickInMS;
        BloodDuration                  = previousConfig.BloodDuration;
        BleedDurationAfterDeath        = previousConfig.BleedDurationAfterDeath;
        BloodDurationUnderRain         = previousConfig.BloodDurationUnderRain;
        MinBloodParticlesAmount        = previousConfig.MinBloodParticlesAmount;
        MinBloodParticleAmountRunning  = previousConfig.MinBloodParticleAmountRunning;
        MaxBloodParticlesAmount        = previousConfig.MaxBloodParticlesAmount;
        MaxBloodParticlesAmountRunning = previousConfig.MaxBloodParticlesAmountRunning;
        MinBloodParticlesSize          = previousConfig.MinBloodParticlesSize;
        MaxBloodParticlesSize          = previousConfig.MaxBloodParticlesSize;
        MaxBloodParticlesSizeRunning   = previousConfig.MaxBloodParticlesSizeRunning;
        BloodSpread                    = previousConfig.BloodSpread;
        DisappearInWater               = previousConfig.DisappearInWater;
        AffectedByRain                 = previousConfig.AffectedByRain;
        AffectedByRunning              = previousConfig.AffectedByRunning;
        ConfettiBlood                  = previousConfig.ConfettiBlood;
        RainbowBlood                   = previousConfig.RainbowBlood;
        // Vector4 is a struct, so the colour is copied by value and later edits do not reach the
        // previous instance.
        BloodParticlesColor            = previousConfig.BloodParticlesColor;
    }
}
