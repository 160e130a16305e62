using System.Linq;
using ULTRAKILL.Portal;
using UnityEngine;
using VolumetricSkyboxes.Components;

namespace VolumetricSkyboxes.Utils;

public static class PortalUtils
{
    /// <summary>
    /// Gives the portal system the current poses of the portals that moved with a skybox; nothing
    /// to do while no skybox holds portals.
    /// </summary>
    public static void SyncPortals()
    {
        if (!VolumetricSkyboxesManager.Instance.portalsArePresent)
            return;

        MonoSingleton<PortalManagerV2>.Instance.Scene.UpdateTransforms();
    }

    /// <summary>
    /// Applies the skybox's move to the world positions that its followers and moving platforms
    /// move by.
    /// </summary>
    public static void FixComponentsPositioning(this SkyboxParallaxEffect effect, Matrix4x4 move)
    {
        foreach (Follow follower in effect.followers.Where(follower => follower != null && follower.target != null))
            follower.offset = move.MultiplyPoint3x4(follower.target.position + follower.offset) - follower.target.position;

        foreach (MovingPlatform platform in effect.movingPlatforms.Where(platform => platform != null))
            platform.points = platform.points.Select(move.MultiplyPoint3x4).ToArray();
    }
}
