/*
 * Stand-in for the game's API, Vintagestory.API.Server: the server side's API with its join event,
 * its network channels, the players and their privileges. Only the members that the mod calls.
 */
using System;
using Vintagestory.API.Common;

namespace Vintagestory.API.Server;

public interface ICoreServerAPI : ICoreAPI
{
    new IServerEventAPI Event { get; }
    IServerNetworkAPI Network { get; }
}

public delegate void PlayerDelegate(IServerPlayer byPlayer);

public interface IServerEventAPI : IEventAPI
{
    event PlayerDelegate PlayerJoin;
}

public interface IServerNetworkAPI
{
    IServerNetworkChannel RegisterChannel(string channelName);
    IServerNetworkChannel GetChannel(string channelName);
}

public delegate void NetworkClientMessageHandler<T>(IServerPlayer fromPlayer, T packet);

public interface IServerNetworkChannel
{
    IServerNetworkChannel RegisterMessageType(Type type);
    IServerNetworkChannel SetMessageHandler<T>(NetworkClientMessageHandler<T> handler);
    void SendPacket<T>(T message, params IServerPlayer[] players);
    void BroadcastPacket<T>(T message, params IServerPlayer[] exceptPlayers);
}

public interface IServerPlayer
{
    bool HasPrivilege(string privilegeCode);
    void SendLocalisedMessage(int groupId, string message, params object[] args);
}

public static class Privilege
{
    public const string controlserver = "controlserver";
}
