/*
 * In the Endless scene, waits one second after FinalDoorOpener is enabled. It then runs every
 * OnDoorsOpen component, inactive ones included, in ascending priority order.
 */
using System.Collections;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;
namespace VolumetricSkyboxes.Patches;

[HarmonyPatch(typeof(FinalDoorOpener))]
public class FinalDoorOpenerPatch
{
    [HarmonyPrefix]
    [HarmonyPatch(typeof(FinalDoorOpener), "OnEnable")]
    public static void FinalDoorOpener_OnEnable_Prefix(FinalDoorOpener __instance)
    {
        if (SceneHelper.CurrentScene != "Endless") return;
        // The coroutine runs on the door opener, so deactivating or destroying its GameObject
        // cancels the pending actions.
        __instance.StartCoroutine(Execute());
    }
    
    private static IEnumerator Execute()
    {
        yield return new WaitForSeconds(1f);
        foreach (var action in Object.FindObjectsOfType<OnDoorsOpen>(true).OrderBy(e => e.priority))
        {
            action.Execute();
        }
    }
}
