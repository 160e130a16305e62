/*
 * Attaches a SkyboxParallaxEffect to the skybox root and gives it the container's parallax
 * coefficient. AddSkybox reads that component back from the root after the pipeline.
 */
using UnityEngine;
using VolumetricSkyboxes.Components;

namespace VolumetricSkyboxes.Components.SkyboxPipeline
{
    public class ApplyComponentsStep : ISkyboxPipelineStep
    {
        public void Execute(VolumetricSkyboxContainer container, GameObject skybox)
        {
            var parallax = skybox.AddComponent<SkyboxParallaxEffect>();
            parallax.parallaxCoefficient = container.Data.ParallaxCoefficient;
        }
    }
}
