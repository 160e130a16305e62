/*
 * Replaces SpaceSkybox.UpdateCamera in the Endless scene. OnEnable records whether the current
 * scene is Endless. UpdateCamera then picks the player camera, preferring a passed camera over the
 * controller's. It copies that camera's rotation and field of view to the fake camera, limits the
 * fake camera to the background layers and renders it into the skybox texture, skipping the
 * original.
 */
using HarmonyLib;
using Logger = BepInEx.Logging.Logger;
using UnityEngine;
using VolumetricSkyboxes.Utils;

namespace VolumetricSkyboxes.Patches;

[HarmonyPatch(typeof(SpaceSkybox))]
public class SpaceSkyboxPatch
{
    private static bool isCybergrind;
    
    [HarmonyPrefix]
    [HarmonyPatch(typeof(SpaceSkybox), "OnEnable")]
    public static void SpaceSkybox_OnEnable_Prefix(SpaceSkybox __instance)
    {
        isCybergrind = SceneHelper.CurrentScene == "Endless";
    }
    
    [HarmonyPrefix]
    [HarmonyPatch(typeof(SpaceSkybox), "UpdateCamera")]
    public static bool SpaceSkybox_UpdateCamera_Prefix(SpaceSkybox __instance, Camera cam, ref Camera ___playerCam, ref Camera ___fakeCam, CameraController ___cc, RenderTexture ___skybox)
    {
        // The flag changes only in OnEnable, so it reflects the scene at the time this skybox was
        // last enabled.
        if (!isCybergrind) return true;
        if (!__instance.isActiveAndEnabled)
        {
            return false;
        }
        if (Application.isPlaying)
        {
            ___playerCam = ___cc.cam;
        }
        if (cam != null)
        {
            ___playerCam = cam;
        }	
        // With neither a passed camera nor a controller camera there is nothing to align to, so
        // the update is skipped without rendering.
        if (___playerCam == null)
        {
            return false;
        }
        ___fakeCam.transform.rotation = ___playerCam.transform.rotation;
        ___fakeCam.cullingMask = RenderingUtils.BackgroundLayersMask;
        ___fakeCam.fieldOfView = ___playerCam.fieldOfView;
        ___fakeCam.targetTexture = ___skybox;
        ___fakeCam.Render();
        return false;
    }
}
