using System.Numerics;
using Vintagestory.API.Common;

namespace BloodTrail.src.Config
{
    public class ConfigClient : IModConfig
    {
        public bool BleedEffect { get; set; } = true;
        public int BleedTickInMS { get; set; } = 80;
        public float BloodDuration { get; set; } = 10.0f;
        public float BleedDurationAfterDeath { get; set; } = 3.0f;
        public float BloodDurationUnderRain { get; set; } = 5.0f;

        public int MinBloodParticlesAmount { get; set; } = 1;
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

        public bool ConfettiBlood { get; set; }

        public bool RainbowBlood { get; set; }

        public Vector4 BloodParticlesColor { get; set; } = new Vector4(1f, 0f, 0f, 13f);

        public ConfigClient(ICoreAPI api, ConfigClient previousConfig = null)
        {
            if (previousConfig == null)
            {
                return;
            }

            BleedEffect = previousConfig.BleedEffect;
            BleedTickInMS = previousConfig.BleedTickInMS;
            BloodDuration = previousConfig.BloodDuration;
            BleedDurationAfterDeath = previousConfig.BleedDurationAfterDeath;
            BloodDurationUnderRain = previousConfig.BloodDurationUnderRain;
            MinBloodParticlesAmount = previousConfig.MinBloodParticlesAmount;
            MinBloodParticleAmountRunning = previousConfig.MinBloodParticleAmountRunning;
            MaxBloodParticlesAmount = previousConfig.MaxBloodParticlesAmount;
            MaxBloodParticlesAmountRunning = previousConfig.MaxBloodParticlesAmountRunning;
            MinBloodParticlesSize = previousConfig.MinBloodParticlesSize;
            MaxBloodParticlesSize = previousConfig.MaxBloodParticlesSize;
            MaxBloodParticlesSizeRunning = previousConfig.MaxBloodParticlesSizeRunning;
            BloodSpread = previousConfig.BloodSpread;
            DisappearInWater = previousConfig.DisappearInWater;
            AffectedByRain = previousConfig.AffectedByRain;
            AffectedByRunning = previousConfig.AffectedByRunning;
            ConfettiBlood = previousConfig.ConfettiBlood;
            RainbowBlood = previousConfig.RainbowBlood;
            BloodParticlesColor = previousConfig.BloodParticlesColor;
        }
    }
}
