/*
 * Wraps HookArm's TryMigrateToAdjacentPortal and FixedUpdate so that
 * PortalPatchCallerContext.FromPortalUnawareCaller is true on this thread while they run. Each
 * finalizer clears the flag when the call ends, even when the call throws.
 */
using HarmonyLib;

namespace VolumetricSkyboxes.Patches;

[HarmonyPatch]
public static class HookArmPatch
{
    [HarmonyPatch(typeof(HookArm), "TryMigrateToAdjacentPortal")]
    public static class HookArmTryMigrateToAdjacentPortalPatch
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

    /// <summary>
    /// FixedUpdate runs once per physics step, so the flag is set and cleared on every step.
    /// </summary>
    [HarmonyPatch(typeof(HookArm), "FixedUpdate")]
    public static class HookArmFixedUpdatePatch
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
