using System.IO;
using UnityEngine;

namespace VolumetricSkyboxes.Resources;

/// <summary>
/// The mod's own UI bundle, shipped beside the plug-in's assembly.
/// </summary>
public static class ModResources
{
    public static GameObject BootstrapPrefab { get; private set; }

    public static void Load(string folder)
    {
        AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(folder, "ui.bundle"));
        BootstrapPrefab = bundle.LoadAsset<GameObject>("VolumetricSkyboxesBootstrap");
    }
}
