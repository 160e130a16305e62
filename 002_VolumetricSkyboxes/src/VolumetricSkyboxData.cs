/*
 * Asset type, made from the Volumetric Skyboxes/Skybox create menu, that bundles a skybox's
 * prefab, terminal display info, material, optional lighting and fog overrides, grid textures and
 * camera values; it holds data only and has no methods.
 */
using UnityEngine;

namespace VolumetricSkyboxes
{
    [CreateAssetMenu(menuName = "Volumetric Skyboxes/Skybox")]
    public class VolumetricSkyboxData : ScriptableObject
    {
        [Tooltip("Skybox prefab")]
        public GameObject prefab;

        [Tooltip("Skybox name shown in the terminal")]
        public string title;

        [Tooltip("Skybox author")]
        public string author;

        [Tooltip("Skybox icon shown in the terminal")]
        public Sprite skyboxIcon;

        [Tooltip("A regular skybox used in the scene")]
        public Material skyboxMaterial;

        [Space(height: 10)]
        [Header("Arena lighting settings")]
        [Tooltip("Enable custom arena lighting")]
        public bool customLighting;

        [Tooltip("Arena lighting color")]
        public Color lightingColor;

        [Tooltip("Arena lights intensity")]
        [Range(0f, 1f)]
        public float lightingIntensity;

        [Space(height: 10)]
        [Header("Fog settings")]
        [Tooltip("Enable custom arena fog")]
        public bool customFog;

        [Tooltip("Arena fog color")]
        public Color fogColor;

        /// <summary>
        /// Nothing here requires fogMinimum to stay at or below fogMaximum.
        /// </summary>
        public float fogMinimum;
        public float fogMaximum;

        [Space(height: 10)]
        [Header("Grid Textures")]
        public Texture2D baseGridTexture;
        public Texture2D topRowGridTexture;
        public Texture2D topGridTexture;

        [Space(height: 10)]
        [Header("Camera Settings")]
        [Tooltip("Defines how fast background moves relative to the player; 0 = background is static; 1 = background moves normally; 0.5 = background moves twice as slow; 2 = background moves twice as fast")]
        public float ParallaxCoefficient = 1f;
        /// <summary>
        /// New assets start at 0.1 and 4000; no attribute keeps the near plane below the far plane.
        /// </summary>
        public float NearClipPlane = 0.1f;
        public float FarClipPlane = 4000f;
    }
}
