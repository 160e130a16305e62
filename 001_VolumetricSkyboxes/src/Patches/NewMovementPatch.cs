/*
 * In the Endless scene, clears the player's PortalAwarePlayerCollider reference right after
 * NewMovement.Awake. Harmony's ref field access is used, so later code on that instance sees null
 * in place of the collider.
 */
using HarmonyLib;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;
using ULTRAKILL.Portal;
using VolumetricSkyboxes.Utils;
using VolumetricSkyboxes.Components;
namespace VolumetricSkyboxes.Patches;

[HarmonyPatch(typeof(NewMovement))]
public class NewMovementPatch
{
    private static bool isCybergrind;
    
    [HarmonyPostfix]
    [HarmonyPatch(typeof(NewMovement), "Awake")]
    public static void NewMovement_Awake_Postfix(NewMovement __instance, ref PortalAwarePlayerCollider ___portalAwareCollider)
    {
        if (SceneHelper.CurrentScene != "Endless") return;
        ___portalAwareCollider = null;
    }
}
