/*
 * Holds the server-side bleeding settings with their default values and can copy them from an
 * existing instance. ModConfig depends on the (api, previous) constructor to create defaults when
 * previous is null and copies otherwise.
 */
using System;
using Vintagestory.API.Common;

namespace BloodTrail.src.Config
{
    public class ConfigServer : IModConfig
    {
        public int BleedingDuration { get; set; } = 13;
        public bool CausedByPlayer { get; set; } = true;
        public float DamageThreshold { get; set; } = 1;

        /// <summary>
        /// Every write through the setter is clamped to 0 to 100, so -5 becomes 0 and 250 becomes
        /// 100.
        /// </summary>
        private int _bleedingChance = 100;
        public int BleedingChance
        {
            get { return _bleedingChance; }
            set { _bleedingChance = Math.Clamp(value, 0, 100); }
        }

        public bool BleedDamageEnabled { get; set; } = true;
        /// <summary>
        /// Seconds between two bleed damages.
        /// </summary>
        public float BleedDamageTick { get; set; } = 1;
        /// <summary>
        /// Health taken at each bleed damage.
        /// </summary>
        public float BleedDamage { get; set; } = 1;

        public ConfigServer(ICoreAPI api, ConfigServer previousConfig = null)
        {
            // With no previous instance the property initializers remain as the defaults.
            if (previousConfig == null)
            {
                return;
            }

            // Values are copied through the setters, so BleedingChance is clamped again on the way
            // in.
            BleedingDuration = previousConfig.BleedingDuration;
            CausedByPlayer = previousConfig.CausedByPlayer;
            DamageThreshold = previousConfig.DamageThreshold;
            BleedingChance = previousConfig.BleedingChance;
            BleedDamageEnabled = previousConfig.BleedDamageEnabled;
            BleedDamageTick = previousConfig.BleedDamageTick;
            BleedDamage = previousConfig.BleedDamage;
        }
    }
}
