using BloodTrail.src.Client;
using BloodTrail.src.Config;
using BloodTrail.src.Server;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace BloodTrail
{
    public class Core : ModSystem
    {
        public const string ConfigServerName = "BloodTrail-Server.json";
        public const string ConfigClientName = "BloodTrail-Client.json";

        public static ConfigServer ConfigServer { get; set; }
        public static ConfigClient ConfigClient { get; set; }

        public override void StartPre(ICoreAPI api)
        {
            switch (api.Side)
            {
                case EnumAppSide.Server:
                    ConfigServer = ModConfig.ReadConfig<ConfigServer>(api, ConfigServerName);
                    break;
                case EnumAppSide.Client:
                    ConfigClient = ModConfig.ReadConfig<ConfigClient>(api, ConfigClientName);
                    break;
            }

            if (api.ModLoader.IsModEnabled("configlib"))
            {
                _ = new ConfigLibCompatibility(api);
            }
        }

        public override void Start(ICoreAPI api)
        {
            base.Start(api);

            api.RegisterEntityBehaviorClass(nameof(EntityBleedingBehaviorParticles), typeof(EntityBleedingBehaviorParticles));
            api.RegisterEntityBehaviorClass(nameof(EntityBleedingBehavior), typeof(EntityBleedingBehavior));
        }
    }
}
