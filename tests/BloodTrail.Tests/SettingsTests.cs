/*
 * J1 and J2: the settings files read at start on each side, and the server's settings sent to a
 * joining player.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BloodTrail.Tests;

public class SettingsTests : GameTest
{
    private static JObject Read(string file) => JObject.Parse(File.ReadAllText(file));

    [Fact]
    public void SettingsFilesAreWrittenCompletedAndRepaired()
    {
        Start();
        Assert.Equal(13, (int)Read(ServerFile)["BleedingDuration"]);
        Assert.Equal(80, (int)Read(ClientFile)["BleedTickInMS"]);

        Start(server: "{\"BleedingDuration\": 2}", client: "{\"BleedTickInMS\": 50}");
        Assert.Equal(2, Core.ConfigServer.BleedingDuration);
        Assert.Equal(50, Core.ConfigClient.BleedTickInMS);
        Assert.Equal(2, (int)Read(ServerFile)["BleedingDuration"]);
        Assert.Equal(1f, (float)Read(ServerFile)["BleedDamageTick"]);
        Assert.False((bool)Read(ClientFile)["RainbowBlood"]);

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

        Assert.NotSame(onServer, Core.ConfigServer);
        Assert.NotSame(Core.ConfigServer, Core.OriginalConfigServer);
        Assert.Equal(7, Core.ConfigServer.BleedingDuration);
        Assert.Equal(40, Core.OriginalConfigServer.BleedingChance);
    }
}
