/*
 * Raises PortalPatchCallerContext.FromPortalUnawareCaller around Zapper's FixedUpdate and
 * TryMigrateToAdjacentPortal, and lowers it in finalizers, which run even when the original
 * throws.
 */
using HarmonyLib;

namespace VolumetricSkyboxes.Patches;

[HarmonyPatch]
public static class ZapperPatch
{
    [HarmonyPatch(typeof(Zapper), "FixedUpdate")]
    public static class ZapperFixedUpdatePatch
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
    /// This pair mirrors the pair on FixedUpdate, so the flag is true while either method is
    /// running.
    /// </summary>
    [HarmonyPatch(typeof(Zapper), "TryMigrateToAdjacentPortal")]
    public static class ZapperTryMigrateToAdjacentPortalPatch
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
