/*
 * In the Cybergrind, and only when PortalPatchCallerContext marks the caller as portal-unaware,
 * replaces PortalPhysicsV2's raycast and cast-all with plain casts that report no portal
 * traversals. Every other call runs the original methods unchanged. Both prefixes fill the result
 * and all out values themselves and return false.
 */
using System.Linq;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;
using HarmonyLib;
namespace VolumetricSkyboxes.Patches;

[HarmonyPatch]
public static class PortalPhysicsPatch
{
    /// <summary>
    /// One shared empty array is handed to every redirected caller instead of allocating a new one
    /// each time.
    /// </summary>
    private static readonly PortalTraversalV2[] EmptyTraversals = System.Array.Empty<PortalTraversalV2>();
    /// <summary>
    /// A single Raycast castable instance is reused for every redirected single raycast.
    /// </summary>
    private static readonly ICastable RaycastCastable = new Raycast();
    
    /// <summary>
    /// The type list selects the eight-parameter overload. hitInfo, portalTraversals and endPoint
    /// are out in the original and arrive here as ref, so all three are assigned before returning
    /// false.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(PortalPhysicsV2), "Raycast",
        new[]
        {
            typeof(Vector3),
            typeof(Vector3),
            typeof(float),
            typeof(int),
            typeof(PhysicsCastResult),
            typeof(PortalTraversalV2[]),
            typeof(Vector3),
            typeof(QueryTriggerInteraction)
        },
        new[]
        {
            ArgumentType.Normal,      // origin
            ArgumentType.Normal,      // direction
            ArgumentType.Normal,      // maxDistance
            ArgumentType.Normal,      // layerMask
            ArgumentType.Out,         // hitInfo
            ArgumentType.Out,         // portalTraversals
            ArgumentType.Out,         // endPoint
            ArgumentType.Normal       // queryTriggerInteraction
        })]
    public static bool PortalPhysicsV2_Raycast_Prefix(
        ref bool __result,
        Vector3 origin,
        Vector3 direction,
        float maxDistance,
        int layerMask,
        ref PhysicsCastResult hitInfo,
        ref PortalTraversalV2[] portalTraversals,
        ref Vector3 endPoint,
        QueryTriggerInteraction queryTriggerInteraction
    )
    {
        if (!VolumetricSkyboxesPlugin.IsCybergrind || !PortalPatchCallerContext.FromPortalUnawareCaller)
        {
            return true;
        }

        // The direction is normalized so the end point lies exactly maxDistance from the origin.
        // For example, origin (0,0,0), direction (0,0,2) and maxDistance 10 give an end point of
        // (0,0,10).
        var state = new PortalCastStateV2
        {
            layerMask = layerMask,
            queryTriggerInteraction = queryTriggerInteraction,
            origin = origin,
            direction = direction.normalized,
            maxDistance = maxDistance
        };

        endPoint = state.origin + state.direction * state.maxDistance;
        __result = RaycastCastable.Cast(state, out hitInfo);
        portalTraversals = EmptyTraversals;
        return false;
    }


    [HarmonyPrefix]
    [HarmonyPatch(typeof(PortalPhysicsV2), "PortalCastAll")]
    public static bool PortalPhysicsV2_PortalCastAll_Prefix(
        ICastable castable,
        PortalCastStateV2 state,
        ref PortalTraversalV2[] portalTraversals,
        ref PhysicsCastResult[] __result
    )
    {
        if (!VolumetricSkyboxesPlugin.IsCybergrind || !PortalPatchCallerContext.FromPortalUnawareCaller)
        {
            return true;
        }

        // The caller's own castable and state are cast directly, so no portal is followed.
        __result = castable.CastAll(state);
        portalTraversals = EmptyTraversals;
        return false;
    }
}
