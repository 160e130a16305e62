using UnityEngine;
using VolumetricSkyboxes.Components;

namespace VolumetricSkyboxes.Components.SkyboxPipeline
{
    /// <summary>
    /// One step run on a skybox object with its owning container.
    /// One stage of preparing a freshly instantiated skybox; the stages run in the manager's fixed
    /// order.
    /// </summary>
    public interface ISkyboxPipelineStep
    {
        void Execute(VolumetricSkyboxContainer container, GameObject skybox);
    }
}
