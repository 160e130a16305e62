/*
 * Routes every AudioSource in the skybox, inactive ones included, into the skyboxes mixer group
 * held by VolumetricSkyboxesBootstrap.
 */
using UnityEngine;
using VolumetricSkyboxes.Components;

namespace VolumetricSkyboxes.Components.SkyboxPipeline
{
    public class SetAudioMixerStep : ISkyboxPipelineStep
    {
        public void Execute(VolumetricSkyboxContainer container, GameObject skybox)
        {
            var audioMixerGroup = VolumetricSkyboxesBootstrap.Instance.skyboxesMixerGroup;

            foreach (var source in skybox.GetComponentsInChildren<AudioSource>(true))
                source.outputAudioMixerGroup = audioMixerGroup;
        }
    } 
}
