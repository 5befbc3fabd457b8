/*
 * Stand-in for the game's API, Vintagestory.API.Client: a client side's API and its network
 * channels. Only the members that the mod calls.
 */
using System;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client;

public interface ICoreClientAPI : ICoreAPI
{
    IClientNetworkAPI Network { get; }
}

public interface IClientNetworkAPI
{
    IClientNetworkChannel RegisterChannel(string channelName);
    IClientNetworkChannel GetChannel(string channelName);
}

public delegate void NetworkServerMessageHandler<T>(T packet);

public interface IClientNetworkChannel
{
    IClientNetworkChannel RegisterMessageType(Type type);
    IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler);
    void SendPacket<T>(T message);
}
