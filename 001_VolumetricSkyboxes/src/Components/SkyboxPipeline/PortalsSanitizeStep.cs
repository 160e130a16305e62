/*
 * Rewrites every Portal under the skybox, inactive ones included. Entry and exit travel flags are
 * both set to PlayerCopy alone, and non-traversal objects pass through.
 */
using UnityEngine;
using ULTRAKILL.Portal;
using VolumetricSkyboxes.Components;

namespace VolumetricSkyboxes.Components.SkyboxPipeline
{
    public class PortalsSanitizeStep : ISkyboxPipelineStep
    {
        public void Execute(VolumetricSkyboxContainer container, GameObject skybox)
        {
            foreach (Portal portal in skybox.GetComponentsInChildren<Portal>(true))
            {
                portal.entryTravelFlags = PortalTravellerFlags.PlayerCopy;
                portal.exitTravelFlags = PortalTravellerFlags.PlayerCopy;
                portal.passThroughNonTraversals = true;
            }
        }
    }
}
