/*
 * Harmony patches set PortalPatchCallerContext.FromPortalUnawareCaller to true before Coin's
 * ReflectRevolver, Punchflection and EnemyReflect run, and clear it afterward. The flag therefore
 * reads true only while one of those calls is running on that thread. The clearing is done in
 * finalizers because Harmony runs them even when the original method throws, so an exception
 * cannot leave the flag set.
 */
using HarmonyLib;

namespace VolumetricSkyboxes.Patches;

[HarmonyPatch]
public static class CoinPatch
{
    [HarmonyPatch(typeof(Coin), "ReflectRevolver")]
    public static class CoinReflectRevolverPatch
    {
        private static void Prefix()
        {
            PortalPatchCallerContext.FromPortalUnawareCaller = true;
        }

        /// <summary>
        /// This void finalizer does not take the exception, so any exception is still passed on to
        /// the caller.
        /// </summary>
        private static void Finalizer()
        {
            PortalPatchCallerContext.FromPortalUnawareCaller = false;
        }
    }

    [HarmonyPatch(typeof(Coin), "Punchflection")]
    public static class CoinPunchflectionPatch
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

    [HarmonyPatch(typeof(Coin), "EnemyReflect")]
    public static class CoinEnemyReflectPatch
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
