/*
 * After RandomInstantiate creates its objects in the Cybergrind, moves each created object to the
 * background layer. It also routes every AudioSource in them to the mod's skybox mixer group.
 */
using System.Linq;
using Randomness;
using HarmonyLib;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;
using VolumetricSkyboxes.Components;
using VolumetricSkyboxes.Utils;
namespace VolumetricSkyboxes.Patches;

[HarmonyPatch(typeof(RandomInstantiate))]
public class RandomInstantiatePatch
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(RandomInstantiate), "PerformTheAction")]
    public static void RandomInstantiate_PerformTheAction_Postfix(RandomInstantiate __instance)
    {
        if (!VolumetricSkyboxesPlugin.IsCybergrind) return;
        
        // createdObjects is read through GetPrivate after the original method has run.
        var createdObjects = __instance.GetPrivate<System.Collections.Generic.List<GameObject>>("createdObjects");

        foreach (var createdObject in createdObjects)
        {
            createdObject.MoveToBackgroundLayer();
        }

        // The true argument includes inactive children, so sources enabled later still play
        // through the skybox mixer.
        foreach (var audioSource in createdObjects.SelectMany(go => go.GetComponentsInChildren<AudioSource>(true)))
        {
            audioSource.outputAudioMixerGroup = VolumetricSkyboxesBootstrap.Instance.skyboxesMixerGroup;
        }
    }
}
