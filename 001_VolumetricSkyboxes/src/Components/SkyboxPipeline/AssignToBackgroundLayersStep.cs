/*
 * Passes the whole skybox to RenderingUtils.MoveToBackgroundLayer. It runs after component
 * stripping and before the light culling masks are set.
 */
using UnityEngine;
using VolumetricSkyboxes.Utils;
using VolumetricSkyboxes.Components;

namespace VolumetricSkyboxes.Components.SkyboxPipeline
{
    public class AssignToBackgroundLayersStep : ISkyboxPipelineStep
    {
        public void Execute(VolumetricSkyboxContainer container, GameObject skybox)
        {
            RenderingUtils.MoveToBackgroundLayer(skybox);
        }
    }
}
