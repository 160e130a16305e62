/*
 * A per-thread flag that the patches set around the calls they wrap.
 */
using System;
using HarmonyLib;

namespace VolumetricSkyboxes.Patches;

public static class PortalPatchCallerContext
{
    [ThreadStatic] public static bool FromPortalUnawareCaller;
}
