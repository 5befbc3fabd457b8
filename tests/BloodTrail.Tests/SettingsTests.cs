/*
 * The settings files read at start on each side, the server's settings sent to a
 * joining player and sent back from a client's server settings page, ConfigLib's pages, the live
 * reload, and the shutdown of the reload listener and the damage tick.
 */
using System.IO;
using System.Linq;
using BloodTrail.src.Config;
using ConfigLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Config;
using Vintagestory.StandIn;
using Xunit;

namespace BloodTrail.Tests;

public class SettingsTests : GameTest
{
    /// <summary>
    /// Reads a settings file back from disk as JSON, to check what was written rather than what was
    /// loaded.
    /// </summary>
    private static JObject Read(string file) => JObject.Parse(File.ReadAllText(file));

    [Fact]
    public void SettingsFilesAreWrittenCompletedAndRepaired()
    {
        Start();
        // With no files present, defaults are written to disk: 13 for the server duration and 80
        // for the client tick.
        Assert.Equal(13, (int)Read(ServerFile)["BleedingDuration"]);
        Assert.Equal(80, (int)Read(ClientFile)["BleedTickInMS"]);

        Start(server: "{\"BleedingDuration\": 2}", client: "{\"BleedTickInMS\": 50}");
        Assert.Equal(2, Core.ConfigServer.BleedingDuration);
        Assert.Equal(50, Core.ConfigClient.BleedTickInMS);
        Assert.Equal(2, (int)Read(ServerFile)["BleedingDuration"]);
        // Partial files keep their given values and gain the missing keys on disk, such as
        // BleedDamageTick 1 and RainbowBlood false.
        Assert.Equal(1f, (float)Read(ServerFile)["BleedDamageTick"]);
        Assert.False((bool)Read(ClientFile)["RainbowBlood"]);

        // Broken JSON on either side falls back to the defaults and rewrites the file with them.
        Start(server: "{ broken", client: "[1,");
        Assert.Equal(13, Core.ConfigServer.BleedingDuration);
        Assert.Equal(80, Core.ConfigClient.BleedTickInMS);
        Assert.Equal(13, (int)Read(ServerFile)["BleedingDuration"]);
        Assert.Equal(80, (int)Read(ClientFile)["BleedTickInMS"]);
    }

    [Fact]
    public void JoiningPlayerGetsTheServerSettingsAsSeparateObjects()
    {
        Start(server: "{\"BleedingDuration\": 7, \"BleedingChance\": 40}");
        var onServer = Core.ConfigServer;
        Game.Join(isAdmin: false);

        // Receiving the server settings on join replaces Core.ConfigServer with a new object that
        // is also separate from OriginalConfigServer, yet both carry the server's values 7 and 40.
        Assert.NotSame(onServer, Core.ConfigServer);
        Assert.NotSame(Core.ConfigServer, Core.OriginalConfigServer);
        Assert.Equal(7, Core.ConfigServer.BleedingDuration);
        Assert.Equal(40, Core.OriginalConfigServer.BleedingChance);
    }

    [Fact]
    public void ServerSettingsSavedOnAClientReachTheServerOnlyFromAnAdministrator()
    {
        Start();
        // Sends settings over the client channel in the way a client's server settings page would.
        static void Save(string settings) => ClientServerConfigSync.clientChannel.SendPacket(new ClientServerConfigSync.NetworkApiConfigClientServerSync { ConfigData = settings });
        // An administrator's full serialized settings update both server copies and the file on
        // disk.
        Save(JsonConvert.SerializeObject(new ConfigServer(null) { BleedingDuration = 5 }));
        Assert.Equal(5, Core.ConfigServer.BleedingDuration);
        Assert.Equal(5, Core.OriginalConfigServer.BleedingDuration);
        Assert.Equal(5, (int)Read(ServerFile)["BleedingDuration"]);

        var settings = Core.ConfigServer;
        Player.IsAdmin = false;
        Save("{\"BleedingDuration\": 9}");
        // A non-administrator gets one chat line. It equals the translation but not the raw key,
        // so the language entry exists.
        Assert.Equal(Lang.Get("bloodtrail:missing-permission"), Player.Chat.Single());
        Assert.NotEqual("bloodtrail:missing-permission", Player.Chat.Single());
        Player.IsAdmin = true;
        Save("");
        // The same object after both saves shows that neither the refused 9 nor the empty payload
        // replaced the settings, and the file still holds 5.
        Assert.Same(settings, Core.ConfigServer);
        Assert.Equal(5, (int)Read(ServerFile)["BleedingDuration"]);
    }

    [Fact]
    public void ConfigLibHasTwoPagesTitledWithALabelAndHintForEachField()
    {
        Start(mods: "configlib");
        foreach (var side in new GameSide[] { Game.Server, Game.Client })
        {
            // Both sides register exactly these two page titles, in this order.
            Assert.Equal(["Blood Trail: server settings", "Blood Trail: client settings"], side.GetModSystem<ConfigLibModSystem>().Pages.Keys);
        }

        // Every client property name, plus these four server names, needs a setting label and a
        // hint key whose translation differs from the key itself.
        var fields = typeof(ConfigClient).GetProperties().Select(property => property.Name)
            .Concat(["BleedingDuration", "CausedByPlayer", "DamageThreshold", "BleedingChance"]);
        foreach (var key in fields.SelectMany(name => new[] { "bloodtrail:Config.Setting." + name, "bloodtrail:Config.Hint." + name }))
        {
            Assert.NotEqual(key, Lang.Get(key));
        }
    }

    [Fact]
    public void LiveReloadPutsTheEditedFilesInForce()
    {
        Start(mods: "integratedmodmanager");
        File.WriteAllText(ServerFile, "{\"BleedingDuration\": 4}");
        File.WriteAllText(ClientFile, "{\"BleedTickInMS\": 60}");
        // The event is pushed on each side after both files are edited, and each side then reloads
        // its own file.
        Game.Server.PushEvent("imm.bloodtrail");
        Game.Client.PushEvent("imm.bloodtrail");

        Assert.Equal(4, Core.ConfigServer.BleedingDuration);
        Assert.Equal(4, Core.OriginalConfigServer.BleedingDuration);
        Assert.Equal(60, Core.ConfigClient.BleedTickInMS);
    }

    [Fact]
    public void ShutdownStopsTheDamageTickAndTheReloadListener()
    {
        Start("{\"BleedDamageTick\": 0.1}", mods: "integratedmodmanager");
        Hit(5);
        // With a 0.1 s tick, losing more than 5 health within a second shows the tick was running
        // before shutdown.
        Assert.True(Game.RunUntil(() => Health < 15, 1));
        Game.Shutdown();
        var health = Health;
        Game.RunFor(0.3);
        // Health is unchanged 0.3 s after shutdown, so the damage tick no longer runs.
        Assert.Equal(health, Health);

        File.WriteAllText(ClientFile, "{\"BleedTickInMS\": 60}");
        Game.Client.PushEvent("imm.bloodtrail");
        // The reload event after shutdown leaves the default 80 in place, so the listener is gone.
        Assert.Equal(80, Core.ConfigClient.BleedTickInMS);
    }
}
