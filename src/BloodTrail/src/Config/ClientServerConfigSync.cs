/*
 * Carries the server settings between server and clients as a JSON string inside a single protobuf
 * packet type. A client accepts any non-empty packet and replaces its server settings. The server
 * accepts changes only from players with the controlserver privilege, writes them to the settings
 * file and rebroadcasts the same packet to everyone. Core's start methods fill the channel fields
 * before any handler can run.
 */
using Newtonsoft.Json;
using ProtoBuf;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.Server;

namespace BloodTrail.src.Config
{
    internal class ClientServerConfigSync
    {
        /// <summary>
        /// ImplicitFields.AllFields lets protobuf-net serialize the public field without per-member
        /// attributes.
        /// </summary>
        [ProtoContract(ImplicitFields = ImplicitFields.AllFields)]
        public class NetworkApiConfigClientServerSync
        {
            public string ConfigData;
        }
        public static IServerNetworkChannel serverChannel;
        public static IClientNetworkChannel clientChannel;
        public static readonly string Channel = "bloodtrail_config";
        public static void OnClientReceivedConfig(NetworkApiConfigClientServerSync packet)
        {
            // An empty payload is ignored and the current settings are kept.
            if (string.IsNullOrEmpty(packet.ConfigData)) return;

            var config = JsonConvert.DeserializeObject<ConfigServer>(packet.ConfigData);
            if (config is null) return;

            Core.ConfigServer = config;
            // Deserializing a second time makes OriginalConfigServer a separate object, so edits
            // to ConfigServer leave it unchanged.
            Core.OriginalConfigServer = JsonConvert.DeserializeObject<ConfigServer>(packet.ConfigData) ?? config;
        }

        public static void OnServerReceivedConfig(IServerPlayer player, NetworkApiConfigClientServerSync packet)
        {
            if (string.IsNullOrEmpty(packet.ConfigData)) return;

            // enforce server-controlled config changes
            if (!player.HasPrivilege(Privilege.controlserver))
            {
                // A refused player gets a localized chat message, and the settings are not
                // touched.
                player.SendLocalisedMessage(GlobalConstants.CurrentChatGroup,
                    "bloodtrail:missing-permission");
                return;
            }

            var config = JsonConvert.DeserializeObject<ConfigServer>(packet.ConfigData);
            if (config is null) return;

            Core.ConfigServer = config;
            // The settings are saved before the broadcast, so the file matches what clients
            // receive.
            ModConfig.WriteConfig(Core.sApi, Core.ConfigServerName, Core.ConfigServer);

            // broadcast to all connected clients
            serverChannel.BroadcastPacket(packet, Array.Empty<IServerPlayer>());
        }
    }
}
