/*
 * Shows skybox bundles from the skyboxes folder as a paged directory browser and lets the player
 * switch each one on or off. The selected GUIDs live in a VolumetricSkyboxesList that Awake reads
 * from disk. Start then hands those GUIDs to VolumetricSkyboxesManager and subscribes SaveSkyboxes
 * so later changes are written back to the same file. A click updates both the list and the
 * manager and rebuilds the page, where selected entries are tinted green. Icons are read from each
 * unpacked skybox folder and cached per GUID until ReloadSkyboxes clears the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using VolumetricSkyboxes.Collections;
using VolumetricSkyboxes.Components;
using VolumetricSkyboxes.Models;
using VolumetricSkyboxes.Utils;
using UObject = UnityEngine.Object;

namespace VolumetricSkyboxes.Components
{
    public class VolumetricSkyboxesBrowser : DirectoryTreeBrowser<VolumetricSkyboxBundleData>
    {
        protected override int maxPageLength => 6;
        /// <summary>
        /// Each read of this property builds a new file tree, so every access rescans through
        /// SkyboxesFileTree.
        /// </summary>
        protected override IDirectoryTree<VolumetricSkyboxBundleData> baseDirectory =>
            new SkyboxesFileTree(PathsUtils.SkyboxesPath);

        private VolumetricSkyboxesManager _skyboxesManager;
        /// <summary>
        /// Holds only icons that loaded without an exception. Failed GUIDs are retried on every
        /// rebuild.
        /// </summary>
        private readonly Dictionary<string, Sprite> _spriteCache = new();
        private VolumetricSkyboxesList _skyboxes = new();

        private void Awake()
        {
            // The current directory must be set before LoadSkyboxesList, because that method ends
            // with a Rebuild that renders it.
            currentDirectory = baseDirectory;
            _skyboxesManager = VolumetricSkyboxesManager.Instance;

            LoadSkyboxesList();
        }

        private void Start()
        {
            // LoadSkyboxesList may replace _skyboxes with the deserialized instance. Subscribing
            // here, after Awake, attaches the handler to the list that is actually kept.
            _skyboxes.OnChanged += SaveSkyboxes;
            // AddSkybox skips GUIDs it already holds, so passing the whole saved list is harmless
            // if some are already active.
            _skyboxesManager.AddSkyboxes(_skyboxes.Guids);
        }

        private void OnDestroy() => _skyboxes.OnChanged -= SaveSkyboxes;

        private void LoadSkyboxesList()
        {
            // OpenOrCreate leaves an empty file on first run. Its empty text deserializes to null,
            // and the default empty list is then kept.
            using (var reader = new StreamReader(File.Open(VolumetricSkyboxesList.CurrentPath, FileMode.OpenOrCreate)))
            {
                VolumetricSkyboxesList skyboxesList = JsonConvert.DeserializeObject<VolumetricSkyboxesList>(reader.ReadToEnd());

                if (skyboxesList != null)
                    _skyboxes = skyboxesList;
            }

            Rebuild(true);
        }

        /// <summary>
        /// Overwrites the list file with the current selection serialized as JSON, replacing any
        /// previous contents.
        /// </summary>
        public void SaveSkyboxesList()
        {
            File.WriteAllText(VolumetricSkyboxesList.CurrentPath, JsonConvert.SerializeObject(_skyboxes));
        }

        public void ReloadSkyboxes()
        {
            // Files are reloaded before the caches are cleared so the next icon and container loads
            // see the new files.
            _skyboxesManager.ReloadSkyboxes();
            _skyboxesManager.ClearCache();
            _spriteCache.Clear();
            Rebuild(true);
        }

        /// <summary>
        /// Builds one entry button from the template. The returned action destroys that button
        /// instance.
        /// </summary>
        protected override System.Action BuildLeaf(VolumetricSkyboxBundleData skybox, int indexInPage)
        {
            GameObject itemButtonInstance = UObject.Instantiate(itemButtonTemplate, itemParent, false);
            VolumetricSkyboxEntry skyboxEntry = itemButtonInstance.GetComponent<VolumetricSkyboxEntry>();
            // Entries already in the saved selection get a green button and a green icon inset.
            if (_skyboxes.Has(skybox.guid))
            {
                skyboxEntry.button.gameObject.GetComponent<Image>().color = Color.green;
                skyboxEntry.iconInset.color = Color.green;
            }
            // Each click toggles membership in both the saved list and the live manager. Rebuild
            // then redraws the page so the tint matches the new state.
            skyboxEntry.button.onClick.AddListener(() =>
            {
                if (!_skyboxes.Has(skybox.guid))
                {
                    _skyboxes.Add(skybox.guid);
                    _skyboxesManager.AddSkybox(skybox.guid);
                }
                else
                {
                    _skyboxes.Remove(skybox.guid);
                    _skyboxesManager.RemoveSkybox(skybox.guid);
                }
                Rebuild();
            });
            skyboxEntry.title.text = skybox.skyboxName;
            skyboxEntry.author.text = $"by {skybox.author}";
            // When no icon loads, the sprite the template already carries is left in place.
            Sprite icon = LoadIcon(skybox.guid);
            if (icon != null)
                skyboxEntry.icon.sprite = icon;
            itemButtonInstance.SetActive(true);
            return () => UObject.Destroy(itemButtonInstance);
        }

        protected override System.Action BuildDirectory(IDirectoryTree<VolumetricSkyboxBundleData> folder, int indexInPage)
        {
            GameObject btn = UObject.Instantiate(folderButtonTemplate, itemParent, false);
            // The handler is replaced rather than added to, so the cloned button only steps into
            // this folder.
            btn.GetComponent<Button>().onClick.RemoveAllListeners();
            btn.GetComponent<Button>().onClick.AddListener(() => StepDown(folder));
            btn.GetComponentInChildren<TMPro.TMP_Text>().text = folder.name;
            btn.SetActive(true);
            return () => UObject.Destroy(btn);
        }

        /// <summary>
        /// Returns the cached sprite when present. Otherwise it reads icon.png from the skybox's
        /// unpacked folder. A GUID for which GetSafeName returns null, or any read or decode
        /// exception, yields null without caching.
        /// </summary>
        private Sprite LoadIcon(string guid)
        {
            if (_spriteCache.TryGetValue(guid, out Sprite sprite))
                return sprite;
            
            string safeName = PathsUtils.GetSafeName(guid);
            if (safeName == null)
                return null;
            
            try
            {
                byte[] bytes = File.ReadAllBytes(Path.Combine(PathsUtils.UnpackedSkyboxesPath, safeName, "icon.png"));
                // The 0x0 size is a placeholder: LoadImage resizes the texture to the decoded
                // image. Point filtering keeps the icon's pixels sharp when scaled.
                var tex = new Texture2D(0, 0, TextureFormat.RGBA32, false)
                {
                    filterMode = FilterMode.Point
                };
                tex.LoadImage(bytes);
                // The sprite covers the whole texture, is pivoted at its centre and uses 100
                // pixels per unit.
                var icon = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                icon.texture.filterMode = FilterMode.Point;
                _spriteCache[guid] = icon;
                
                return icon;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Handler for the list's OnChanged event. It rewrites the whole file on each change.
        /// </summary>
        private void SaveSkyboxes()
        {
            File.WriteAllText(VolumetricSkyboxesList.CurrentPath, JsonConvert.SerializeObject(_skyboxes));
        }
    }
}
