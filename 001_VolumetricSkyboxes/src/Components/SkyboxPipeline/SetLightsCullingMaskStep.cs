/*
 * Reduces each light in the skybox, inactive ones included, to exactly one of two culling masks,
 * chosen from the mask it already has.
 */
using UnityEngine;
using VolumetricSkyboxes.Components;
using VolumetricSkyboxes.Utils;

namespace VolumetricSkyboxes.Components.SkyboxPipeline
{
    public class SetLightsCullingMaskStep : ISkyboxPipelineStep
    {
        public void Execute(VolumetricSkyboxContainer container, GameObject skybox)
        {
            foreach (var light in skybox.GetComponentsInChildren<Light>(true))
            {
                // A light that reaches the special lighting layer but not the sandbox grabbable
                // one keeps only the special layer. Any other light, including one with both or
                // neither, gets only the sandbox grabbable mask.
                light.cullingMask = (light.cullingMask & RenderingUtils.SpecialLightingLayerMask) != 0 &&
                                    (light.cullingMask & RenderingUtils.SandboxGrabbableMask) == 0
                    ? RenderingUtils.SpecialLightingLayerMask
                    : RenderingUtils.SandboxGrabbableMask;
            }
        }
    }
}
