using UnityEngine;

namespace VolumetricSkyboxes.Utils;

/// <summary>
/// Skyboxes live on the background layers: the sandbox-grabbable layer and the special-lighting
/// layer.
/// </summary>
public static class RenderingUtils
{
    public const int SandboxGrabbableLayer = 30;
    public const int SpecialLightingLayer = 31;
    public const int SandboxGrabbableMask = 1 << SandboxGrabbableLayer;
    public const int SpecialLightingLayerMask = 1 << SpecialLightingLayer;
    public const int BackgroundLayersMask = SandboxGrabbableMask | SpecialLightingLayerMask;

    /// <summary>
    /// Objects on the special-lighting layer stay there; every other object of the tree goes to the
    /// sandbox-grabbable layer.
    /// </summary>
    public static void MoveToBackgroundLayer(this GameObject go)
    {
        foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
            if (child.gameObject.layer != SpecialLightingLayer)
                child.gameObject.layer = SandboxGrabbableLayer;
    }
}
