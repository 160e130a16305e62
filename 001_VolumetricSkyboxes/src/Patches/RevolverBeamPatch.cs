/*
 * While RevolverBeam.Shoot runs, PortalPatchCallerContext.FromPortalUnawareCaller is true on this
 * thread. The finalizer clears the flag when the call ends, even when it throws.
 */
using HarmonyLib;

namespace VolumetricSkyboxes.Patches;

[HarmonyPatch]
public static class RevolverBeamPatch
{
    [HarmonyPatch(typeof(RevolverBeam), "Shoot")]
    public static class RevolverBeamShootPatch
    {
        private static void Prefix()
        {
            PortalPatchCallerContext.FromPortalUnawareCaller = true;
        }

        private static void Finalizer()
        {
            PortalPatchCallerContext.FromPortalUnawareCaller = false;
        }
    }
}
