/*
 * Forwards CustomFogController's fog state to the BackgroundCamera component, so the background
 * image gets the same fog as the main view. Each of the six postfixes runs after a fog-changing
 * method and passes one shared helper the same set of values: the private colour channels, the
 * start and end distances, the levelStarted flag and the value read under the name fogDisabled.
 * The helper does nothing until the level has started. It then finds the BackgroundCamera, caches
 * it and packs the channels into a Color.
 */
using HarmonyLib;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;
using VolumetricSkyboxes.Components;
using VolumetricSkyboxes.Utils;
namespace VolumetricSkyboxes.Patches;

[HarmonyPatch(typeof(CustomFogController))]
public class CustomFogControllerPatch
{
    /// <summary>
    /// Cached on first lookup. Because Unity's overloaded null check treats a destroyed component
    /// as null, the search runs again after it is destroyed.
    /// </summary>
    private static BackgroundCamera? _backgroundCam;
    private static void NotifyBackgroundCamera(bool disabled, bool levelStarted, float r, float g, float b, float min, float max)
    {
        // Changes made before the level starts are dropped, not queued. Every call sends the full
        // current state, so the first call after start catches up.
        if (!levelStarted) return;
        if (_backgroundCam == null) _backgroundCam = Object.FindObjectOfType<BackgroundCamera>();
        // If no BackgroundCamera is in the scene the update is skipped, and the next fog change
        // searches again.
        if (_backgroundCam == null) return;
        // For example, red 0.5, green 0.2 and blue 0.1 become Color(0.5, 0.2, 0.1) with alpha 1.
        _backgroundCam.SetCurrentEnvironmentalFog(disabled, new Color(r, g, b), min, max);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(CustomFogController), "SetState")]
    public static void CustomFogController_SetState_Postfix(CustomFogController __instance, float ___redAmount, float ___greenAmount, float ___blueAmount, float ___startDistance, float ___endDistance, bool ___levelStarted)
    { NotifyBackgroundCamera(GetDisabled(__instance), ___levelStarted, ___redAmount, ___greenAmount, ___blueAmount, ___startDistance, ___endDistance); }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(CustomFogController), "UpdateColor")]
    public static void CustomFogController_UpdateColor_Postfix(CustomFogController __instance, float ___redAmount, float ___greenAmount, float ___blueAmount, float ___startDistance, float ___endDistance, bool ___levelStarted)
    { NotifyBackgroundCamera(GetDisabled(__instance), ___levelStarted, ___redAmount, ___greenAmount, ___blueAmount, ___startDistance, ___endDistance); }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(CustomFogController), "SetFogStartDistance")]
    public static void CustomFogController_SetFogStartDistance_Postfix(CustomFogController __instance, float ___redAmount, float ___greenAmount, float ___blueAmount, float ___startDistance, float ___endDistance, bool ___levelStarted)
    { NotifyBackgroundCamera(GetDisabled(__instance), ___levelStarted, ___redAmount, ___greenAmount, ___blueAmount, ___startDistance, ___endDistance); }
    
    [HarmonyPostfix]
    [HarmonyPatch(typeof(CustomFogController), "SetFogEndDistance")]
    public static void CustomFogController_SetFogEndDistance_Postfix(CustomFogController __instance, float ___redAmount, float ___greenAmount, float ___blueAmount, float ___startDistance, float ___endDistance, bool ___levelStarted)
    { NotifyBackgroundCamera(GetDisabled(__instance), ___levelStarted, ___redAmount, ___greenAmount, ___blueAmount, ___startDistance, ___endDistance); }
    
    [HarmonyPostfix]
    [HarmonyPatch(typeof(CustomFogController), "SetPreset")]
    public static void CustomFogController_SetPreset_Postfix(CustomFogController __instance, float ___redAmount, float ___greenAmount, float ___blueAmount, float ___startDistance, float ___endDistance, bool ___levelStarted)
    { NotifyBackgroundCamera(GetDisabled(__instance), ___levelStarted, ___redAmount, ___greenAmount, ___blueAmount, ___startDistance, ___endDistance); }
    
    [HarmonyPostfix]
    [HarmonyPatch(typeof(CustomFogController), "ResetValues")]
    public static void CustomFogController_ResetValues_Postfix(CustomFogController __instance, float ___redAmount, float ___greenAmount, float ___blueAmount, float ___startDistance, float ___endDistance, bool ___levelStarted)
    { NotifyBackgroundCamera(GetDisabled(__instance), ___levelStarted, ___redAmount, ___greenAmount, ___blueAmount, ___startDistance, ___endDistance); }

    /// <summary>
    /// Read through ReflectionUtils under the name fogDisabled, not injected as a ___ parameter
    /// like the other values.
    /// </summary>
    private static bool GetDisabled(CustomFogController instance)
    {
        return ReflectionUtils.GetPrivateProperty<bool>(instance, "fogDisabled");
    }
}
