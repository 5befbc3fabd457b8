/*
 * Marks the settings classes (ConfigServer, ConfigClient) that ModConfig reads, writes and clones.
 */
namespace BloodTrail.src.Config;

public interface IModConfig
{
}
