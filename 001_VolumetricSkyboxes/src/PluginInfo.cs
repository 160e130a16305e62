/*
 * Constant identity for the plugin: its unique id, display name and version.
 */
namespace VolumetricSkyboxes;

internal static class PluginInfo
{
    public const string Guid = "dev.melrolio.volumetric-skyboxes";
    public const string Name = "Volumetric Skyboxes";
    public const string Version = "1.1.1";
}
