using UnityEngine;

namespace VolumetricSkyboxes.Components.SkyboxPipeline;

/// <summary>
/// One step run on a skybox object with its owning container.
/// </summary>
public interface ISkyboxPipelineStep
{
    void Execute(VolumetricSkyboxContainer container, GameObject skybox);
}
