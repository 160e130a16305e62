/*
 * Sets up the mod when the plug-in starts: it applies the assembly's Harmony patches, loads the UI
 * bundle from the plug-in's folder, creates a loader object kept across scene loads and passes the
 * assembly to AssetsManager.RegisterPrefabs. After each scene load it records whether the scene is
 * the arena and, only then, spawns the bootstrap prefab.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using VolumetricSkyboxes.Assets;
using VolumetricSkyboxes.Components;
using VolumetricSkyboxes.Resources;

namespace VolumetricSkyboxes;

[BepInPlugin(PluginInfo.Guid, PluginInfo.Name, PluginInfo.Version)]
public class VolumetricSkyboxesPlugin : BaseUnityPlugin
{
    /// <summary>
    /// The camera that portals render from: the background camera in the arena, the main camera
    /// elsewhere (set by CameraControllerPatch).
    /// </summary>
    public static Camera PortalCamera;
    public static bool IsCybergrind;

    private void Awake()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        new Harmony(PluginInfo.Guid).PatchAll(assembly);
        ModResources.Load(Path.GetDirectoryName(assembly.Location));
        DontDestroyOnLoad(new GameObject(nameof(VolumetricSkyboxesLoader)).AddComponent<VolumetricSkyboxesLoader>());
        AssetsManager.Instance.RegisterPrefabs(assembly);
        SceneManager.sceneLoaded += (_, _) => OnSceneLoaded();
        Logger.LogInfo($"{PluginInfo.Name} {PluginInfo.Version} loaded");
    }

    private static void OnSceneLoaded()
    {
        // Set before the bootstrap is instantiated, so code run during its creation already sees
        // the new scene's flag.
        IsCybergrind = SceneHelper.CurrentScene == "Endless";
        if (IsCybergrind)
            Instantiate(ModResources.BootstrapPrefab);
    }
}
