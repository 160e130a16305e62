/*
 * Caches skybox containers by GUID as a persistent singleton. The first Load builds the container
 * from its GUID, and later calls return that same instance. A null result is not cached, so it is
 * tried again next time.
 */
using System.Collections.Generic;
using ULTRAKILL.Portal;
using UnityEngine;
using VolumetricSkyboxes.Collections;
using VolumetricSkyboxes.Utils;
using VolumetricSkyboxes.Components.SkyboxPipeline;

namespace VolumetricSkyboxes.Components
{
    [ConfigureSingleton(SingletonFlags.NoAutoInstance | SingletonFlags.PersistAutoInstance | SingletonFlags.DestroyDuplicates)]
    public class VolumetricSkyboxesLoader : MonoSingleton<VolumetricSkyboxesLoader>
    {
        private readonly Dictionary<string, VolumetricSkyboxContainer> _cache = new ();

        public VolumetricSkyboxContainer Load(string guid)
        {
            if (_cache.TryGetValue(guid, out var cachedEntry))
                return cachedEntry;

            var skyboxContainer = VolumetricSkyboxContainer.FromGuid(guid);
            if (skyboxContainer == null)
                return null;
            
            // The template is deactivated, so copies made from it start inactive and the pipeline
            // runs before their components activate.
            skyboxContainer.SkyboxGameObject.SetActive(false);
            _cache.Add(guid, skyboxContainer);

            return _cache[guid];
        }
    }
}
