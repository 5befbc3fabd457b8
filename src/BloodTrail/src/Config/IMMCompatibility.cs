/*
 * Live reload for the Integrated Mod Manager: Core registers OnLiveConfigReload for its
 * imm.bloodtrail event. It reads the settings file of the api's side again, as Core.StartPre does,
 * and on the server sends the new settings to every player in the packet form of the join sync.
 */
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using static BloodTrail.src.Config.ClientServerConfigSync;

namespace BloodTrail.src.Config;

public static class IMMCompatibility
{
    public static void OnLiveConfigReload(ICoreAPI api, string eventName, ref EnumHandling handling, IAttribute data)
    {
        switch (api.Side)
        {
            case EnumAppSide.Server:
                Core.ConfigServer = ModConfig.ReadConfig<ConfigServer>(api, Core.ConfigServerName);
                serverChannel.BroadcastPacket(new NetworkApiConfigClientServerSync()
                {
                    ConfigData = JsonConvert.SerializeObject(Core.ConfigServer)
                });
                break;
            case EnumAppSide.Client:
                Core.ConfigClient = ModConfig.ReadConfig<ConfigClient>(api, Core.ConfigClientName);
                break;
        }
    }
}
