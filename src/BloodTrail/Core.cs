/*
 * Loads the settings and connects the add-on to the game on both sides. StartPre reads the server
 * settings file on the server and the client file on a client, then hooks the optional config mods
 * if they are loaded. Start stores the API and registers both entity behaviours; the side-specific
 * starts open one shared channel whose handlers are in ClientServerConfigSync. The server sends
 * each joining player its current settings as JSON. The settings live in static properties that
 * the behaviours read directly.
 */
using BloodTrail.src.Client;
using BloodTrail.src.Config;
using BloodTrail.src.managers;
using BloodTrail.src.Server;
using Newtonsoft.Json;
using ProtoBuf;
using System.Numerics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using static BloodTrail.src.Config.ClientServerConfigSync;

namespace BloodTrail;

public class Core : ModSystem
{
    public const string ConfigServerName = "BloodTrail-Server.json";
    public const string ConfigClientName = "BloodTrail-Client.json";
    /// <summary>
    /// Filled here only on a client, as a separate object deserialized from each sync packet.
    /// </summary>
    public static ConfigServer OriginalConfigServer { get; set; }
    /// <summary>
    /// On the server this is read from the file in StartPre; each sync packet replaces the client's
    /// copy.
    /// </summary>
    public static ConfigServer ConfigServer { get; set; }
    public static ConfigClient ConfigClient { get; set; }
    /// <summary>
    /// Set in Start; BloodTrailTickManager uses it to register and remove its shared tick listener.
    /// </summary>
    public static ICoreAPI Api;
    public static ICoreServerAPI sApi;
    /// <summary>
    /// Kept so that Dispose can unregister the same delegate instance.
    /// </summary>
    private EventBusListenerDelegate _immListener;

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

        // ConfigLibCompatibility is constructed only for what its constructor does; the instance
        // is not stored.
        if (api.ModLoader.IsModEnabled("configlib")) new ConfigLibCompatibility(api);
        if (api.ModLoader.IsModEnabled("integratedmodmanager"))
        {
            // The lambda passes the captured API to the reload handler together with the bus
            // arguments.
            _immListener = (string eventName, ref EnumHandling handling, IAttribute data) =>
                BloodTrail.src.Config.IMMCompatibility.OnLiveConfigReload(api, eventName, ref handling, data);
            api.Event.RegisterEventBusListener(_immListener, 0.5, "imm.bloodtrail");
        }
    }

    public override void Start(ICoreAPI api)
    {
        Api = api;
        base.Start(api);

        api.RegisterEntityBehaviorClass(nameof(EntityBleedingBehaviorParticles), typeof(EntityBleedingBehaviorParticles));
        // Each behaviour is registered under its own class name through nameof, so renaming a
        // class changes its registered code.
        api.RegisterEntityBehaviorClass(nameof(EntityBleedingBehavior), typeof(EntityBleedingBehavior));
    }

    public override void StartClientSide(ICoreClientAPI capi)
    {
        // Both sides register the same channel name and message type, which lets packets from one
        // side decode on the other.
        capi.Network.RegisterChannel(Channel)
            .RegisterMessageType(typeof(NetworkApiConfigClientServerSync));

        clientChannel = capi.Network.GetChannel(Channel);

        clientChannel.SetMessageHandler<NetworkApiConfigClientServerSync>(OnClientReceivedConfig);
    }

    public override void StartServerSide(ICoreServerAPI api)
    {
        sApi = api;
        api.Network.RegisterChannel(Channel)
            .RegisterMessageType(typeof(NetworkApiConfigClientServerSync));

        serverChannel = api.Network.GetChannel(Channel);

        serverChannel.SetMessageHandler<NetworkApiConfigClientServerSync>(OnServerReceivedConfig);

        api.Event.PlayerJoin += _ =>
        {
            // The settings are serialized at the moment a player joins, so a player who joins
            // after an administrator edit receives the edited values.
            serverChannel.SendPacket(new NetworkApiConfigClientServerSync()
            {
                ConfigData = JsonConvert.SerializeObject(ConfigServer)
            }, _);
        };
    }

    public override void Dispose()
    {
        // The tick manager is static, so its list and listener would outlive this instance unless
        // they are reset here.
        BloodTrailTickManager.Dispose();

        // Unregister IMM listener on the main thread. The listener is copied before the field is
        // cleared, so the queued task unregisters it rather than null.
        if (_immListener != null && Api != null)
        {
            var immListener = _immListener;
            Api.Event.EnqueueMainThreadTask(
                () => Api.Event.UnregisterEventBusListener(immListener),
                "Unregister IMM listener");
            _immListener = null;
        }
    }
}
