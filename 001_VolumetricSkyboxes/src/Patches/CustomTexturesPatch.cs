/*
 * Keeps VolumetricSkyboxesManager in step with CustomTextures. After Start it hands over the sky
 * material and the grid materials. After each SetTexture it passes the chosen cached texture along
 * with the base, top and top-row flags, but only in one edit mode.
 */
using HarmonyLib;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;
using System.Collections.Generic;
using VolumetricSkyboxes.Components;
using VolumetricSkyboxes.Resources;
using VolumetricSkyboxes.Utils;
using System.IO;
namespace VolumetricSkyboxes.Patches;

[HarmonyPatch(typeof(CustomTextures))]
public class CustomTexturesPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(CustomTextures), "Start")]
    public static void CustomTextures_Start_Postfix(CustomTextures __instance, Material ___skyMaterial, Material[] ___gridMaterials)
    {
        VolumetricSkyboxesManager.Instance.SaveSkyboxMaterial(___skyMaterial);
        VolumetricSkyboxesManager.Instance.SaveOriginalGridTextures(___gridMaterials);
    }
    
    [HarmonyPostfix]
    [HarmonyPatch(typeof(CustomTextures), "SetTexture")]
    public static void CustomTextures_SetTexture_Postfix(CustomTextures __instance, Dictionary<string, Texture2D> ___imageCache, string key, bool ___editBase, bool ___editTop, bool ___editTopRow)
    {
        // currentEditMode is unboxed as an int, and any value other than 1 leaves the grid
        // textures unchanged.
        if ((int)Traverse.Create(__instance).Field("currentEditMode").GetValue() != 1)
        {
            return;
        }
        // key indexes the image cache directly, so the texture must already be cached under that
        // key.
        VolumetricSkyboxesManager.Instance.ChangeOriginalGridTextures(___imageCache[key], ___editBase, ___editTop, ___editTopRow);
    }
}
