/*
 * Sets PortalPatchCallerContext.FromPortalUnawareCaller for the duration of Nailgun's Shoot,
 * BurstFire and SuperSaw calls, and clears it in a Harmony finalizer. The flag is reset whether
 * the original returns normally or throws, so code reading it outside these calls sees false.
 */
using HarmonyLib;

namespace VolumetricSkyboxes.Patches;

[HarmonyPatch]
public static class NailgunPatch
{
    [HarmonyPatch(typeof(Nailgun), "Shoot")]
    public static class NailgunShootPatch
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
    /// Each of the three methods has its own prefix and finalizer pair, so each call sets and
    /// clears the flag on its own.
    /// </summary>
    [HarmonyPatch(typeof(Nailgun), "BurstFire")]
    public static class NailgunBurstFirePatch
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

    [HarmonyPatch(typeof(Nailgun), "SuperSaw")]
    public static class NailgunSuperSawPatch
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
