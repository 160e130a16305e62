/*
 * Harmony postfixes on CameraController that, in the Endless scene, split rendering between two
 * cameras. A clone of the virtual camera is parented to the main camera, draws only the background
 * layers and clears to the skybox. The main camera leaves out those layers and clears only depth,
 * so its image lands on top. Start builds the clone once and stores it as the plugin's
 * PortalCamera, and outside Endless it stores the main camera there instead. LateUpdate copies the
 * field of view every frame so both images line up.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using Logger = BepInEx.Logging.Logger;
using VolumetricSkyboxes.Components;
using VolumetricSkyboxes.Utils;
// ReSharper disable InconsistentNaming
// ReSharper disable PossibleNullReferenceException
namespace VolumetricSkyboxes.Patches;

[HarmonyPatch(typeof(CameraController))]
public class CameraControllerPatch
{
    /// <summary>
    /// Shared by Start and LateUpdate. Once it is set, later Start calls return before building
    /// another clone.
    /// </summary>
    private static Camera? _backgroundCam;
    [HarmonyPostfix]
    [HarmonyPatch(typeof(CameraController), "Start")]
    [HarmonyPriority(Priority.Normal)]
    public static void CameraController_Start_Postfix(CameraController __instance)
    {
        // Outside Endless no background camera is built, so portal rendering uses the main camera.
        if (SceneHelper.CurrentScene != "Endless")
        {
            VolumetricSkyboxesPlugin.PortalCamera = Camera.main;
            return;
        }
        
        if (__instance.tag != "MainCamera") return;
        SetupBackgroundCamera();
    }

    private static void SetupBackgroundCamera()
    {
        var cameras = Camera.allCameras;
        var mainCam = GetCamera("Main Camera");
        var virtualCam = GetCamera("Virtual Camera");
        
        if (_backgroundCam != null) return;
        // As a child of the main camera the clone follows its movement, and one depth lower it
        // renders before the main camera.
        _backgroundCam = UnityEngine.Object.Instantiate(virtualCam, mainCam.transform);
        _backgroundCam.name = "Background Camera";
        _backgroundCam.depth = mainCam.depth - 1;

        if (SceneHelper.CurrentScene != "Endless") return;
        _backgroundCam.gameObject.AddComponent<BackgroundCamera>();

        _backgroundCam.transform.position = mainCam.transform.position;
        _backgroundCam.transform.rotation = mainCam.transform.rotation;
        _backgroundCam.orthographic = false;
        
        // The main camera loses exactly the bits the clone gains, so each background layer is
        // drawn by one camera only.
        mainCam.cullingMask &= ~RenderingUtils.BackgroundLayersMask;
        _backgroundCam.cullingMask = RenderingUtils.BackgroundLayersMask;
        
        mainCam.clearFlags = CameraClearFlags.Depth;
        // The background clears to the skybox; the main camera clears only depth, so it draws
        // over the background's image instead of erasing it.
        _backgroundCam.clearFlags = CameraClearFlags.Skybox;
        
        VolumetricSkyboxesPlugin.PortalCamera = _backgroundCam;

        var playerObj = SceneManager.GetActiveScene().GetRootGameObjects()
            .Where(c => c.name == "Player")
            .First();
        
        Camera GetCamera(string name)
        {
            return cameras.Where(cam => cam.name == name).First();
        }
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(CameraController), "LateUpdate")]
    public static void CameraController_LateUpdate_Postfix(CameraController __instance)
    {
        if (_backgroundCam == null) return;
        _backgroundCam.fieldOfView = __instance.cam.fieldOfView;
    }
}
