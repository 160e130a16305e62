/*
 * Patches every public static non-generic Object.Instantiate overload. In the Cybergrind, each new
 * object's lights, inactive children included, stop lighting the background layers. Objects under
 * a SkyboxParallaxEffect are left unchanged.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using JetBrains.Annotations;
using VolumetricSkyboxes.Components;
using VolumetricSkyboxes.Utils;
using Logger = BepInEx.Logging.Logger;
using Object = UnityEngine.Object;
// ReSharper disable InconsistentNaming
namespace VolumetricSkyboxes.Patches;

[HarmonyPatch]
public static class LayeringPatch
{
    /// <summary>
    /// Harmony needs concrete method bodies, so generic overloads and those with open generic
    /// parameters are filtered out.
    /// </summary>
    private static MethodBase[] TargetMethods()
    {
        return typeof(UnityEngine.Object)
            .GetMethods(BindingFlags.Static | BindingFlags.Public)
            .Where(m =>
                m.Name == "Instantiate"
                && !m.IsGenericMethod
                && !m.ContainsGenericParameters
            )
            .Cast<MethodBase>()
            .ToArray();
    }

    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public static void Postfix(Object __result)
    {
        Handle(__result);
    }

    private static void Handle(Object obj)
    {
        if (!VolumetricSkyboxesPlugin.IsCybergrind) return;

        // A null result, for example from a failed clone, is skipped before any type check.
        if (obj == null) return;

        // Instantiate returns either a GameObject or a Component clone, and both are resolved to
        // the owning GameObject.
        if (obj is GameObject go)
        {
            Process(go);
        }

        else if (obj is Component comp)
        {
            Process(comp.gameObject);
        }
    }


    private static void Process(GameObject go)
    {
        if (go.transform.GetComponentInParent<SkyboxParallaxEffect>() != null) return;

        var lights = go.GetComponentsInChildren<Light>(true);

        foreach (var light in lights)
        {
            light.cullingMask &= ~RenderingUtils.BackgroundLayersMask;
        }
    }
}
