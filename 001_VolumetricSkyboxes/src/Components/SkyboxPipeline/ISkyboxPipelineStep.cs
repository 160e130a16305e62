using UnityEngine;
using VolumetricSkyboxes.Components;

namespace VolumetricSkyboxes.Components.SkyboxPipeline
{
    /// <summary>
    /// One stage of preparing a freshly instantiated skybox; the stages run in the manager's fixed
    /// order.
    /// </summary>
    public interface ISkyboxPipelineStep
    {
        void Execute(VolumetricSkyboxContainer container, GameObject skybox);
    }
}
