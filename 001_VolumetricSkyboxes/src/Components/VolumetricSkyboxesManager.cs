/*
 * Tracks the active skyboxes by GUID. Each added skybox is fetched from VolumetricSkyboxesLoader,
 * instantiated from its inactive template, run through the fixed step pipeline and then activated.
 * After every add or remove, the manager refits the background camera's clip planes, refreshes the
 * panorama and grid textures and recomputes portalsArePresent. It raises OnSkyboxesListChanged on
 * every add and remove. Texture work is forwarded to VolumetricSkyboxesTextureManager and file
 * reloading to SkyboxFileUtility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gravity;
using ULTRAKILL.Portal;
using UnityEngine;
using UnityEngine.Audio;
using VolumetricSkyboxes.Collections;
using VolumetricSkyboxes.Utils;
using VolumetricSkyboxes.Components.SkyboxPipeline;

namespace VolumetricSkyboxes.Components
{
    public class VolumetricSkyboxesManager : MonoSingleton<VolumetricSkyboxesManager>
    {
        public ICollection<VolumetricSkyboxContainer> Skyboxes => _skyboxes.Values;
        public Action<ICollection<VolumetricSkyboxContainer>> OnSkyboxesListChanged;

        /// <summary>
        /// Steps run in list order on every new instance. The position step must come first, while
        /// the ArenaAnchor child still exists. ApplyComponentsStep adds the parallax component that
        /// AddSkybox reads back after the loop.
        /// </summary>
        private static readonly List<ISkyboxPipelineStep> SkyboxesPipeline = new ()
        {
            new AdjustSkyboxPositionStep(),
            new RemoveUndesiredComponentsStep(),
            new PortalsSanitizeStep(),
            new ApplyComponentsStep(),
            new SetAudioMixerStep(),
            new AssignToBackgroundLayersStep(),
            new SetLightsCullingMaskStep()
        };

        private readonly Dictionary<string, VolumetricSkyboxContainer> _skyboxes = new();
        /// <summary>
        /// Keyed by the same GUIDs as _skyboxes. Presence here is what marks a skybox as active and
        /// blocks duplicate adds.
        /// </summary>
        private readonly Dictionary<string, GameObject> _skyboxObjects = new();
        private readonly Dictionary<string, SkyboxParallaxEffect> _parallaxComponents = new();
        
        /// <summary>
        /// True when any active skybox's template has a Portal anywhere below it, inactive objects
        /// included.
        /// </summary>
        public bool portalsArePresent;
        private VolumetricSkyboxesTextureManager _textureManager;

        private void Awake()
        {
            _textureManager = new VolumetricSkyboxesTextureManager();
        }

        public void AddSkyboxes(ICollection<string> guids)
        {
            foreach (string guid in guids)
                AddSkybox(guid);
        }

        public void AddSkybox(string guid)
        {
            if (_skyboxObjects.ContainsKey(guid))
                return;
            
            VolumetricSkyboxContainer entry = VolumetricSkyboxesLoader.Instance.Load(guid);

            if (entry == null)
                return;
            
            var skyboxGO = entry.SkyboxGameObject;
            
            // Without this check, AdjustSkyboxPositionStep would get a null anchor and throw when
            // reading its position.
            if (skyboxGO == null || skyboxGO.transform.Find("ArenaAnchor") == null)
            {
                Debug.LogError("Invalid skybox: GameObject is null or doesn't have an ArenaAnchor object in its root");
                return;
            }

            // The copy is inactive like its template, so every pipeline step edits it before any
            // of its components wake.
            GameObject skyboxInstance = Instantiate(skyboxGO);
            _skyboxObjects.Add(guid, skyboxInstance);
            _skyboxes.Add(guid, entry);
            foreach (ISkyboxPipelineStep step in SkyboxesPipeline)
                step.Execute(entry, skyboxInstance);
            
            skyboxInstance.SetActive(true);
            // The SkyboxParallaxEffect read here is the one ApplyComponentsStep added to the root.
            // UpdateParallax later drives it.
            _parallaxComponents.Add(guid, skyboxInstance.GetComponent<SkyboxParallaxEffect>());
            // At least one entry was just added, so the Min and Max in SetClipPlanes have data.
            SetClipPlanes();
            _textureManager.ChangePanorama();
            _textureManager.ChangeGridTextures();
            OnSkyboxesListChanged?.Invoke(_skyboxes.Values);
            UpdatePortals();
        }

        /// <summary>
        /// Does nothing for a GUID that is not active. Listeners are notified before the instance
        /// is destroyed. Clip planes are left as they are when the last skybox goes, since Min and
        /// Max need at least one entry.
        /// </summary>
        public void RemoveSkybox(string guid)
        {
            if (!_skyboxObjects.TryGetValue(guid, out GameObject go))
                return;
            
            _skyboxes.Remove(guid);
            OnSkyboxesListChanged?.Invoke(_skyboxes.Values);
            
            Destroy(go);
            _parallaxComponents.Remove(guid);
            _skyboxObjects.Remove(guid);
            if (_skyboxes.Count > 0)
                SetClipPlanes();
            
            _textureManager.ChangePanorama();
            _textureManager.ChangeGridTextures();
            UpdatePortals();
        }

        /// <summary>
        /// The reload is delegated to SkyboxFileUtility, with forced passed straight through and
        /// false by default.
        /// </summary>
        public void ReloadSkyboxes(bool forced = false)
        {
            SkyboxFileUtility.ReloadSkyboxes(forced);
        }

        public void ClearCache()
        {
            SkyboxFileUtility.ClearCache();
        }

        public void ChangePanorama()
        {
            _textureManager.ChangePanorama();
        }
        
        public void ChangeGridTextures()
        {
            _textureManager.ChangeGridTextures();
        }

        /// <summary>
        /// Repositions every active skybox through its parallax component, then syncs portals
        /// through PortalUtils.
        /// </summary>
        public void UpdateParallax()
        {
            foreach (SkyboxParallaxEffect parallax in _parallaxComponents.Values)
            {
                parallax.AdjustPosition();
            }
            PortalUtils.SyncPortals();
        }

        public void SaveSkyboxMaterial(Material mat)
        {
            _textureManager.SaveSkyboxMaterial(mat);
        }

        public void SaveOriginalGridTextures(Material[] mats)
        {
            _textureManager.SaveOriginalGridTextures(mats);
        }

        public void ChangeOriginalGridTextures(Texture2D tex, bool baseTex, bool top, bool topRow)
        {
            _textureManager.ChangeOriginalGridTextures(tex, baseTex, top, topRow);
        }
        
        /// <summary>
        /// Checks each container's template object rather than the live instance.
        /// </summary>
        private void UpdatePortals()
        {
            portalsArePresent = _skyboxes.Any(skybox => 
                skybox.Value.SkyboxGameObject.transform.GetComponentInChildren<Portal>(true) != null);
        }

        private void SetClipPlanes()
        {
            // Without a BackgroundCamera in the scene, the clip planes are left untouched.
            Camera cam = FindObjectOfType<BackgroundCamera>()?.camera;
            if (cam == null)
                return;
            
            // Min and Max throw on an empty sequence; callers make sure at least one skybox is
            // active.
            cam.nearClipPlane = _skyboxes.Values.Min((entry) => entry.Data.NearClipPlane);
            // The span covers every active skybox. Example: near planes 1 and 5 with far planes
            // 500 and 2000 give near 1 and far 2000.
            cam.farClipPlane = _skyboxes.Values.Max((entry) => entry.Data.FarClipPlane);
        }
    }
}
