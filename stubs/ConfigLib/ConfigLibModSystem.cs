/*
 * Stand-in for the ConfigLib mod, not ConfigLib itself: it keeps each settings page that a mod
 * registers under its title. ConfigLib's window, which draws the pages with ImGui, is not built
 * here; it calls a page's draw action each frame with the state of the page's buttons.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace ConfigLib;

public class ControlButtons
{
    public bool Save;
    public bool Restore;
    public bool Defaults;
}

public class ConfigLibModSystem : ModSystem
{
    public readonly Dictionary<string, Action<string, ControlButtons>> Pages = new();

    public void RegisterCustomConfig(string title, Action<string, ControlButtons> draw) => Pages[title] = draw;
}
