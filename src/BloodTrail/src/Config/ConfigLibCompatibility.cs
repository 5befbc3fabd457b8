/*
 * Adds two in-game editing pages through ConfigLib, one for the server settings and one for the
 * client settings, both held in static fields on Core. Each page callback first applies the Save,
 * Restore or Defaults button to that Core object and then draws an ImGui widget for every editable
 * property, writing each widget's result straight back to the property. The On* helpers share one
 * pattern: translate a label and a tooltip from the property name, draw the widget under an ID
 * that is unique per page, and return the possibly edited value.
 */
using ConfigLib;
using ImGuiNET;
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace BloodTrail.src.Config
{
    public class ConfigLibCompatibility
    {
        /// <summary>
        /// Lang keys are built by appending the property name, so BleedingDuration takes its label
        /// from bloodtrail:Config.Setting.BleedingDuration and its tooltip from
        /// bloodtrail:Config.Hint.BleedingDuration.
        /// </summary>
        private const string settingPrefix = "bloodtrail:" + "Config.Setting.";
        private const string hintPrefix = "bloodtrail:" + "Config.Hint.";

        public ConfigLibCompatibility(ICoreAPI api)
        {
            // Each lambda captures api so the callbacks can read and write config files later,
            // while ConfigLib supplies the page id and the pressed buttons.
            api.ModLoader.GetModSystem<ConfigLibModSystem>().RegisterCustomConfig(Lang.Get("bloodtrail:bloodtrail-server"), (id, buttons) => EditConfigServer(id, buttons, api));
            api.ModLoader.GetModSystem<ConfigLibModSystem>().RegisterCustomConfig(Lang.Get("bloodtrail:bloodtrail-client"), (id, buttons) => EditConfigClient(id, buttons, api));
        }

        /// <summary>
        /// Buttons are handled before drawing, so a restored or default object is the one shown in
        /// the same call.
        /// </summary>
        private void EditConfigServer(string id, ControlButtons buttons, ICoreAPI api)
        {
            if (buttons.Save)
            {
                ModConfig.WriteConfig(api, Core.ConfigServerName, Core.ConfigServer);
                // On a client, saving writes the local file and also sends the whole server config
                // as JSON over the sync channel; on a server only the file is written.
                if (api.Side == EnumAppSide.Client)
                    ClientServerConfigSync.clientChannel.SendPacket(new ClientServerConfigSync.NetworkApiConfigClientServerSync() { ConfigData = JsonConvert.SerializeObject(Core.ConfigServer) });
            }

            if (buttons.Restore)
            {
                // Restore rereads the file through ReadConfig, which falls back to a default file
                // if loading yields nothing or fails.
                Core.ConfigServer = ModConfig.ReadConfig<ConfigServer>(api, Core.ConfigServerName);
            }

            if (buttons.Defaults)
            {
                // No previous config is passed, so the constructor returns early and only the
                // property initializers apply.
                Core.ConfigServer = new ConfigServer(api);
            }

            // Drawing is skipped while no server config object exists.
            if (Core.ConfigServer != null)
            {
                BuildSettingsServer(Core.ConfigServer, id);
            }
        }

        private void EditConfigClient(string id, ControlButtons buttons, ICoreAPI api)
        {
            if (buttons.Save)
            {
                // Unlike the server page, saving client settings only writes the local file and
                // sends nothing.
                ModConfig.WriteConfig(api, Core.ConfigClientName, Core.ConfigClient);
            }

            if (buttons.Restore)
            {
                Core.ConfigClient = ModConfig.ReadConfig<ConfigClient>(api, Core.ConfigClientName);
            }

            if (buttons.Defaults)
            {
                Core.ConfigClient = new ConfigClient(api);
            }

            if (Core.ConfigClient != null)
            {
                BuildSettingsClient(Core.ConfigClient, id);
            }
        }

        private void BuildSettingsServer(ConfigServer config, string id)
        {
            ImGui.Indent();
            // Bleeding duration is the one field here with a floor of 1 instead of 0; typing 0
            // gives 1.
            config.BleedingDuration = OnInputInt(id, config.BleedingDuration, nameof(config.BleedingDuration), 1);
            config.CausedByPlayer = OnCheckBox(id, config.CausedByPlayer, nameof(config.CausedByPlayer));
            config.DamageThreshold = OnInputFloat(id, config.DamageThreshold, nameof(config.DamageThreshold));
            // Only the floor of 0 is enforced here; values above 100 are capped by the
            // BleedingChance setter, so 150 is stored as 100.
            config.BleedingChance = OnInputInt(id, config.BleedingChance, nameof(config.BleedingChance));
            ImGui.Unindent();
        }

        private void BuildSettingsClient(ConfigClient config, string id)
        {
            ImGui.Indent();
            config.BleedEffect = OnCheckBox(id, config.BleedEffect, nameof(config.BleedEffect));
            ImGui.Unindent();

            // The remaining client settings are grouped under collapsing headers, and their
            // widgets are drawn only while the header is open.
            if (ImGui.CollapsingHeader(Lang.Get("bloodtrail:Config.Setting.Tab.Duration")))
            {
                ImGui.Indent();
                config.BleedTickInMS = OnInputInt(id, config.BleedTickInMS, nameof(config.BleedTickInMS));
                config.BloodDuration = OnInputFloat(id, config.BloodDuration, nameof(config.BloodDuration));
                config.BleedDurationAfterDeath = OnInputFloat(id, config.BleedDurationAfterDeath, nameof(config.BleedDurationAfterDeath));
                config.BloodDurationUnderRain = OnInputFloat(id, config.BloodDurationUnderRain, nameof(config.BloodDurationUnderRain));
                ImGui.Unindent();
            }

            if (ImGui.CollapsingHeader(Lang.Get("bloodtrail:Config.Setting.Tab.Amount")))
            {
                ImGui.Indent();
                config.MinBloodParticlesAmount = OnInputInt(id, config.MinBloodParticlesAmount, nameof(config.MinBloodParticlesAmount));
                config.MinBloodParticleAmountRunning = OnInputInt(id, config.MinBloodParticleAmountRunning, nameof(config.MinBloodParticleAmountRunning));
                config.MaxBloodParticlesAmount = OnInputInt(id, config.MaxBloodParticlesAmount, nameof(config.MaxBloodParticlesAmount));
                config.MaxBloodParticlesAmountRunning = OnInputInt(id, config.MaxBloodParticlesAmountRunning, nameof(config.MaxBloodParticlesAmountRunning));
                ImGui.Unindent();
            }

            if (ImGui.CollapsingHeader(Lang.Get("bloodtrail:Config.Setting.Tab.Size")))
            {
                ImGui.Indent();
                config.MinBloodParticlesSize = OnInputFloat(id, config.MinBloodParticlesSize, nameof(config.MinBloodParticlesSize));
                config.MaxBloodParticlesSize = OnInputFloat(id, config.MaxBloodParticlesSize, nameof(config.MaxBloodParticlesSize));
                config.MaxBloodParticlesSizeRunning = OnInputFloat(id, config.MaxBloodParticlesSizeRunning, nameof(config.MaxBloodParticlesSizeRunning));
                ImGui.Unindent();
            }

            if (ImGui.CollapsingHeader(Lang.Get("bloodtrail:Config.Setting.Tab.Extra")))
            {
                ImGui.Indent();
                config.BloodSpread = OnInputFloat(id, config.BloodSpread, nameof(config.BloodSpread));
                config.DisappearInWater = OnCheckBox(id, config.DisappearInWater, nameof(config.DisappearInWater));
                config.AffectedByRain = OnCheckBox(id, config.AffectedByRain, nameof(config.AffectedByRain));
                config.AffectedByRunning = OnCheckBox(id, config.AffectedByRunning, nameof(config.AffectedByRunning));
                config.ConfettiBlood = OnCheckBox(id, config.ConfettiBlood, nameof(config.ConfettiBlood));
                config.RainbowBlood = OnCheckBox(id, config.RainbowBlood, nameof(config.RainbowBlood));
                // The colour is a four-component float vector edited with a full RGBA picker.
                config.BloodParticlesColor = OnColorPicker(id, config.BloodParticlesColor, nameof(config.BloodParticlesColor));
                ImGui.Unindent();
            }
        }

        private bool OnCheckBox(string id, bool value, string name)
        {
            // ImGui hides the text after ## and uses it as the widget ID, so name-id keeps IDs
            // unique across properties and pages, e.g. BleedEffect on page p gets the ID part
            // BleedEffect-p.
            ImGui.Checkbox($"{Lang.Get($"{settingPrefix}{name}")}##{name}-{id}", ref value);
            ImGui.SetItemTooltip($"{Lang.Get($"{hintPrefix}{name}")}");
            return value;
        }

        private int OnInputInt(string id, int value, string name, int minValue = 0)
        {
            // The small step is 1 and the fast step is 10; the result is floored at minValue, so
            // -3 becomes 0.
            ImGui.InputInt($"{Lang.Get($"{settingPrefix}{name}")}##{name}-{id}", ref value, 1, 10);
            ImGui.SetItemTooltip($"{Lang.Get($"{hintPrefix}{name}")}");
            return value >= minValue ? value : minValue;
        }

        private float OnInputFloat(string id, float value, string name, float minValue = 0f)
        {
            // Steps are 0.01 and 1; negative input such as -0.5 is returned as 0 with the default
            // floor.
            ImGui.InputFloat($"{Lang.Get($"{settingPrefix}{name}")}##{name}-{id}", ref value, 0.01f, 1f);
            ImGui.SetItemTooltip($"{Lang.Get($"{hintPrefix}{name}")}");
            return value >= minValue ? value : minValue;
        }

        private System.Numerics.Vector4 OnColorPicker(string id, System.Numerics.Vector4 value, string name)
        {
            ImGui.ColorPicker4($"{Lang.Get($"{settingPrefix}{name}")}##{name}-{id}", ref value);
            ImGui.SetItemTooltip($"{Lang.Get($"{hintPrefix}{name}")}");
            return value;
        }
    }
}
