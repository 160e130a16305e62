/*
 * Postfixes on EndlessGrid that keep scene lights off the background layers and fire the mod's
 * event components. OnNextWave components run after each wave advance. OnCybergrindStart
 * components run when the player enters the grid trigger, which also shows or hides the score
 * panel according to a local preference.
 */
using HarmonyLib;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;
using VolumetricSkyboxes.Utils;
namespace VolumetricSkyboxes.Patches;

[HarmonyPatch(typeof(EndlessGrid))]
public class EndlessGridPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(EndlessGrid), "Start")]
    public static void EndlessGrid_Start_Postfix(EndlessGrid __instance)
    {
        // Inactive lights are included, so lights enabled later also skip the background layers.
        var lights = Object.FindObjectsByType<Light>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        foreach (var light in lights)
        {
            light.cullingMask &= ~RenderingUtils.BackgroundLayersMask;
        }
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(EndlessGrid), "NextWave")]
    public static void EndlessGrid_NextWave_Postfix(EndlessGrid __instance)
    {
        // The true argument includes inactive objects, so handlers on disabled objects still run.
        var events = Object.FindObjectsOfType<OnNextWave>(true);
        foreach (var  cybergrindEvent in events)
        {
            cybergrindEvent.Execute();
        }
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(EndlessGrid), "OnTriggerEnter")]
    public static void EndlessGrid_OnTriggerEnter_Postfix(EndlessGrid __instance, Collider other)
    {
        if (!other.CompareTag("Player")) return;
        // The panel is hidden when the disableScorePanel preference is true and shown otherwise.
        __instance.waveNumberText.transform.parent.parent.gameObject.SetActive(!MonoSingleton<PrefsManager>.Instance.GetBoolLocal("cyberGrind.volumetricSkyboxes.disableScorePanel"));
        var events = Object.FindObjectsOfType<OnCybergrindStart>(true);
        foreach (var  cybergrindEvent in events)
        {
            cybergrindEvent.Execute();
        }
    }
}
