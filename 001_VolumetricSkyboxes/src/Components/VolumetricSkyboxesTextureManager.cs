using System;
using System.Linq;
using UnityEngine;

namespace VolumetricSkyboxes.Components;

/// <summary>
/// Puts the active skyboxes' panorama and grid textures on the arena while the settings allow it,
/// and the saved ones back where no skybox supplies them.
/// </summary>
public class VolumetricSkyboxesTextureManager
{
    private Material _skyMaterial;
    // The game's grid materials in its order: base, top, top row.
    private Material[] _gridMaterials = [];
    private readonly Texture[] _originalGridTextures = new Texture[3];

    public void SaveSkyboxMaterial(Material material)
    {
        _skyMaterial = material;
    }

    public void SaveOriginalGridTextures(Material[] materials)
    {
        _gridMaterials = materials;
        for (int i = 0; i < materials.Length; i++)
            _originalGridTextures[i] = materials[i].mainTexture;
    }

    /// <summary>
    /// The user's own textures become the ones that come back when no skybox supplies them.
    /// </summary>
    public void ChangeOriginalGridTextures(Texture2D texture, bool baseTex, bool top, bool topRow)
    {
        if (baseTex) _originalGridTextures[0] = texture;
        if (top) _originalGridTextures[1] = texture;
        if (topRow) _originalGridTextures[2] = texture;
        ChangeGridTextures();
    }

    public void ChangePanorama()
    {
        Material panorama = Supplied("cyberGrind.volumetricSkyboxes.arenaLighting.useSkyboxesPanorama", data => data.skyboxMaterial);
        RenderSettings.skybox = panorama != null ? panorama : _skyMaterial;
    }

    public void ChangeGridTextures()
    {
        const string key = "cyberGrind.volumetricSkyboxes.useSkyboxesGridTextures";
        Texture[] supplied =
        [
            Supplied(key, data => data.baseGridTexture),
            Supplied(key, data => data.topGridTexture),
            Supplied(key, data => data.topRowGridTexture)
        ];

        for (int i = 0; i < _gridMaterials.Length; i++)
            _gridMaterials[i].mainTexture = supplied[i] != null ? supplied[i] : _originalGridTextures[i];
    }

    /// <summary>
    /// The last active skybox's asset of this kind, while the setting is on (it defaults to on).
    /// </summary>
    private static T Supplied<T>(string settingKey, Func<VolumetricSkyboxData, T> asset) where T : UnityEngine.Object
    {
        if (!MonoSingleton<PrefsManager>.Instance.GetBoolLocal(settingKey, true))
            return null;

        return VolumetricSkyboxesManager.Instance.Skyboxes.Select(skybox => asset(skybox.Data)).LastOrDefault(a => a != null);
    }
}
