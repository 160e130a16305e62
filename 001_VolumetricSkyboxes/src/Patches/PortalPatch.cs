/*
 * Before each PortalManagerV2.Update, replaces the private portal list with a new list that holds
 * only non-null entries. Destroyed portals compare equal to null in Unity, so they are dropped
 * before the original Update runs.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;
using ULTRAKILL.Portal;
namespace VolumetricSkyboxes.Patches;

[HarmonyPatch]
public static class PortalPatch
{
    [HarmonyPrefix]
    [HarmonyPatch(typeof(PortalManagerV2), "Update")]
    public static bool PortalManagerV2_Update_Patch(PortalManagerV2 __instance, ref List<Portal> ___portalComponents)
    {
        ___portalComponents = ___portalComponents
            .Where(portal => portal != null)
            .ToList();
        
        return true;
    }
}
