/*
 * Reroutes the portal manager in the Cybergrind so portals are rendered from the background
 * camera. Delegates are bound once to three private PortalManagerV2 methods. The LateUpdate prefix
 * uses them to update parallax, to handle traversal only when the player traveller is a
 * BackgroundCamera, to refresh portal-aware renderers, and then to sync portals and set up
 * rendering. Update gets the background camera as mainCamera, AddTraveller is blocked, and
 * FixedUpdate resyncs portals. A transpiler makes the pre-render callback read the plugin's
 * PortalCamera instead of the handler's mainCam.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using ULTRAKILL.Portal;
using Logger = BepInEx.Logging.Logger;
using VolumetricSkyboxes.Components;
using VolumetricSkyboxes.Utils;
namespace VolumetricSkyboxes.Patches;

[HarmonyPatch(typeof(PortalManagerV2))]
public class PortalManagerV2Patch
{
    /// <summary>
    /// An open-instance delegate takes the PortalManagerV2 as its first argument, so each call
    /// reaches the private method without reflection per frame.
    /// </summary>
    private delegate bool CheckPlayerTraversalsDelegate(PortalManagerV2 instance, out (IPortalTraveller, PortalTravelDetails) result);
    private static readonly CheckPlayerTraversalsDelegate CheckPlayerTraversals = 
        AccessTools.MethodDelegate<CheckPlayerTraversalsDelegate>(
            AccessTools.Method(typeof(PortalManagerV2), "CheckPlayerTraversals"));

    private delegate void TraverseAndCallBackDelegate(PortalManagerV2 instance, in IPortalTraveller traveller, in PortalTravelDetails details);
    private static readonly TraverseAndCallBackDelegate TraverseAndCallBack = 
        AccessTools.MethodDelegate<TraverseAndCallBackDelegate>(
            AccessTools.Method(typeof(PortalManagerV2), "TraverseAndCallBack"));

    private delegate void UpdatePortalAwareRenderersDelegate(PortalManagerV2 instance);
    private static readonly UpdatePortalAwareRenderersDelegate UpdatePortalAwareRenderers = 
        AccessTools.MethodDelegate<UpdatePortalAwareRenderersDelegate>(
            AccessTools.Method(typeof(PortalManagerV2), "UpdatePortalAwareRenderers"));
    
    /// <summary>
    /// Cached after the first successful lookup. While the lookup finds nothing, it is retried on
    /// each call.
    /// </summary>
    private static Camera? m_backgroundCam;
    
    [HarmonyPrefix]
    [HarmonyPatch(typeof(PortalManagerV2), "AddTraveller")]
    public static bool PortalManagerV2_AddTraveller_Prefix(PortalManagerV2 __instance)
    {
        // Returning false skips the original, so no traveller is added while in the Cybergrind.
        return !VolumetricSkyboxesPlugin.IsCybergrind;
    }
    
    [HarmonyPrefix]
    [HarmonyPatch(typeof(PortalManagerV2), "Update")]
    public static bool PortalManagerV2_Update_Prefix(PortalManagerV2 __instance)
    {
        if (!VolumetricSkyboxesPlugin.IsCybergrind || GetBackgroundCamera() == null)
            return true;

        // Set before the original Update runs, so that run already uses the background camera.
        __instance.mainCamera = GetBackgroundCamera();
        return true;
    }
    
    [HarmonyPrefix]
    [HarmonyPatch(typeof(PortalManagerV2), "LateUpdate")]
    public static bool PortalManagerV2_LateUpdate_Prefix(PortalManagerV2 __instance, IPortalTraveller ___playerTraveller, ref Dictionary<int, Vector3> ___lastTravellerPositions, bool ___initialized, List<Portal> ___portalComponents)
    {
        if (!VolumetricSkyboxesPlugin.IsCybergrind || VolumetricSkyboxesManager.Instance == null) return true;
        VolumetricSkyboxesManager.Instance.UpdateParallax();
        
        // The out result is used only when CheckPlayerTraversals returns true. After traversing,
        // the traveller's current position is stored under its id as its last position.
        if (___playerTraveller is BackgroundCamera && CheckPlayerTraversals(__instance, out var result))
        {
            TraverseAndCallBack(__instance, result.Item1, result.Item2);
            ___lastTravellerPositions[___playerTraveller.id] = ___playerTraveller.travellerPosition;
        }
        
        UpdatePortalAwareRenderers(__instance);
        // Before initialization, traversal and renderer updates still run, but portal sync and
        // render setup are skipped.
        if (!___initialized)
        {
            return false;
        }
        PortalUtils.SyncPortals();
        
        __instance.render.Setup(__instance.Scene, __instance.mainCamera, __instance.portalCamera);
        // Whenever the game is in the Cybergrind and the manager exists, the original LateUpdate
        // is skipped on both paths.
        return false;
    }
    
    [HarmonyPostfix]
    [HarmonyPatch(typeof(PortalManagerV2), "FixedUpdate")]
    public static void PortalManagerV2_FixedUpdate_Postfix(PortalManagerV2 __instance)
    {
        if (!VolumetricSkyboxesPlugin.IsCybergrind) return;
        
        PortalUtils.SyncPortals();
    }
    
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(PortalManagerV2), "OnPreRenderCallback")]
    private static System.Collections.Generic.IEnumerable<CodeInstruction> PortalManagerV2_OnPreRenderCallback_Transpiler(System.Collections.Generic.IEnumerable<CodeInstruction> instructions)
    {
        var mainCamField = AccessTools.Field(typeof(PostProcessV2_Handler), "mainCam");
        var portalCamField = AccessTools.Field(typeof(VolumetricSkyboxesPlugin), "PortalCamera");

        // Finds the first ldloc.0 followed by a load of mainCam and replaces that pair with a load
        // of the static PortalCamera. The stack still ends up holding one Camera, as before.
        return new CodeMatcher(instructions)
            .MatchStartForward(
                new CodeMatch(OpCodes.Ldloc_0),
                new CodeMatch(OpCodes.Ldfld, mainCamField)
            )
            .RemoveInstructions(2)
            .Insert(
                new CodeInstruction(OpCodes.Ldsfld, portalCamField)
            )
            .InstructionEnumeration();
    }
    
    private static Camera? GetBackgroundCamera()
    {
        if (m_backgroundCam != null) return m_backgroundCam;
        
        // The null-conditional chain yields null, instead of throwing, when the controller, its
        // camera or the named child is missing.
        m_backgroundCam = MonoSingleton<CameraController>.Instance?.cam?
            .transform.Find("Background Camera")
            ?.GetComponent<Camera>();
        
        return m_backgroundCam;
    }
}
