/*
 * Checks that loading the arena patches PortalManagerV2 through Harmony, sets IsCybergrind, and
 * creates the loader and exactly one bootstrap. A normal level clears the flag and the bootstrap
 * while the loader stays.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using VolumetricSkyboxes;
using ULTRAKILL.Portal;
using VolumetricSkyboxes.Components;
using Xunit;

public class StartTests
{
    [Fact]
    public void PluginPatchesAndBootstrapsOnlyTheArena()
    {
        Game.NewGame();
        Game.Load();
        Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.DeclaringType == typeof(PortalManagerV2));
        Assert.True(VolumetricSkyboxesPlugin.IsCybergrind);
        Assert.NotNull(VolumetricSkyboxesLoader.Instance);
        Assert.Single(Object.FindObjectsOfType<VolumetricSkyboxesBootstrap>());

        Game.Load("Level 0-1");
        Assert.False(VolumetricSkyboxesPlugin.IsCybergrind);
        Assert.Empty(Object.FindObjectsOfType<VolumetricSkyboxesBootstrap>());
        Assert.NotNull(VolumetricSkyboxesLoader.Instance);
    }
}
