/*
 * Stand-in for the game's API, Vintagestory.API.Config: the lang entries that the game loads from
 * each mod's lang file, and the chat group constant.
 */
using System.Collections.Generic;

namespace Vintagestory.API.Config;

public static class Lang
{
    /// <summary>
    /// Entries by domain:key, filled by the game when it loads a mod.
    /// </summary>
    public static readonly Dictionary<string, string> Entries = new();

    /// <summary>
    /// The loaded text of a domain:key, or the key itself where there is none.
    /// </summary>
    public static string Get(string key) => Entries.TryGetValue(key, out var text) ? text : key;
}

public static class GlobalConstants
{
    public const int CurrentChatGroup = 0;
}
