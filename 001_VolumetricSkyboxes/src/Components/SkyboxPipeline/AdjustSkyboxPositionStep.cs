/*
 * Places a freshly instantiated skybox so that its ArenaAnchor child lines up with the fixed arena
 * point, shifted by a parallax share of the camera's offset. It then takes the anchor's rotation
 * and destroys the anchor.
 */
using UnityEngine;
using VolumetricSkyboxes.Components;

namespace VolumetricSkyboxes.Components.SkyboxPipeline
{
    public class AdjustSkyboxPositionStep : ISkyboxPipelineStep
    {
        private static readonly Vector3 ArenaPosition = new (0f, 25f, 60f);

        public void Execute(VolumetricSkyboxContainer container, GameObject skybox)
        {
            Transform anchor = GetAnchor(skybox);
            Vector3 anchorDelta = anchor.position - ArenaPosition;

            Vector3 cameraDelta  = CameraController.Instance.transform.position - ArenaPosition;
            
            skybox.transform.rotation = anchor.rotation;
            // Example: with coefficient 0.25, a camera 4 units right of the arena point and an
            // anchor 10 units right, the skybox moves by (3 - 10) = 7 units left.
            skybox.transform.position += cameraDelta * (1f - container.Data.ParallaxCoefficient) - anchorDelta;
            
            UnityEngine.Object.Destroy(anchor.gameObject);
        }

        private static Transform GetAnchor(GameObject go)
        {
            return go.transform.Find("ArenaAnchor");
        }
    }
}
