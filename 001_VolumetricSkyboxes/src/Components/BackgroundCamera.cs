/*
 * Lets the background camera act as a portal traveller and gives it skybox fog of its own. Instead
 * of moving the camera when it crosses a portal, OnTravel moves the parallax root that owns the
 * portal by the inverse of the portal transform, so the skybox scene shifts around a camera that
 * stays put. OnPreCull swaps the scene fog for the last loaded skybox that defines fog, and
 * OnPostRender puts back the values stored through SetCurrentEnvironmentalFog, so the change lasts
 * only while this camera renders.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using ULTRAKILL.Portal;
using VolumetricSkyboxes.Utils;

namespace VolumetricSkyboxes.Components;

[RequireComponent(typeof(Camera))]
public class BackgroundCamera : MonoBehaviour, IPortalTraveller {
  public Camera camera;
  private bool _origFogState;
  private Color _origFogColor;
  private float _origFogMin;
  private float _origFogMax;
  private VolumetricSkyboxContainer _fogSource;
  private VolumetricSkyboxesManager _manager;

  private void Awake() {
    camera = GetComponent<Camera>();
  }

  private void Start() {
    _manager = MonoSingleton<VolumetricSkyboxesManager>.Instance;
    MonoSingleton<PortalManagerV2>.Instance.AddPlayer(this);
    _manager.OnSkyboxesListChanged += UpdateFogSource;
    UpdateFogSource(_manager.Skyboxes);
  }

  private void OnDestroy() {
    _manager.OnSkyboxesListChanged -= UpdateFogSource;
  }

  public bool? OnTravel(PortalTravelDetails details) {
    // The portal must sit under a SkyboxParallaxEffect; without one, travel is refused with false.
    SkyboxParallaxEffect parent = details.enterHandle.GetPortalObject().GetComponentInParent<SkyboxParallaxEffect>();

    if (parent == null) {
      Debug.LogWarning("No parent skybox found for portal");

      return false;
    }

    Transform parentTransform = parent.transform;
    Vector3 origPosition = parentTransform.position;
    // The inverse matrix moves the skybox the opposite way to the traveller, which has the same
    // visual effect as moving the camera through the portal.
    Matrix4x4 exitToEnter = details.enterToExit.inverse;

    // The rotation is rebuilt from the transformed forward and up axes, and normalising them keeps
    // LookRotation valid if the matrix carries scale.
    parentTransform.rotation = Quaternion.LookRotation(
      exitToEnter.MultiplyVector(parentTransform.rotation * Vector3.forward).normalized,
      exitToEnter.MultiplyVector(parentTransform.rotation * Vector3.up).normalized
    );
    parentTransform.position = exitToEnter.MultiplyPoint3x4(origPosition);
    // Children positioned separately from the root are given the same transform so they stay in
    // step with it.
    parent.FixComponentsPositioning(exitToEnter);
    Utils.PortalUtils.SyncPortals();

    return true;
  }

  public void OnTeleportBlocked(PortalTravelDetails details) {
  }

  public void SetCurrentEnvironmentalFog(bool fogDisabled, Color fogColor, float fogStartDistance, float fogEndDistance) {
    // The argument is inverted: true means fog was off, so the stored state keeps whether fog
    // should be on.
    _origFogState = !fogDisabled;
    _origFogColor = fogColor;
    _origFogMin = fogStartDistance;
    _origFogMax = fogEndDistance;
  }

  private void OnPreCull() {
    // Fog is enabled for this camera only when the current source asks for it; otherwise only the
    // on or off state is changed before rendering.
    RenderSettings.fog = _fogSource != null && _fogSource.Data.customFog;
    
    if (!RenderSettings.fog) return;
    
    RenderSettings.fogColor = _fogSource.Data.fogColor;
    RenderSettings.fogStartDistance = _fogSource.Data.fogMinimum;
    RenderSettings.fogEndDistance = _fogSource.Data.fogMaximum;
  }
  
  /// <summary>
  /// Restores the scene values whether or not OnPreCull changed them, so other cameras render with
  /// the fog last passed to SetCurrentEnvironmentalFog.
  /// </summary>
  private void OnPostRender() {
    RenderSettings.fog = _origFogState;
    RenderSettings.fogColor = _origFogColor;
    RenderSettings.fogStartDistance = _origFogMin;
    RenderSettings.fogEndDistance = _origFogMax;
  }
  
  private void UpdateFogSource(System.Collections.Generic.ICollection<VolumetricSkyboxContainer> containers) {
    _fogSource = containers.LastOrDefault(t => t.Data.customFog);
  }

  public int id => GetInstanceID();
  public PortalTravellerType travellerType => PortalTravellerType.BackgroundCamera;
  public Vector3 travellerPosition => transform.position;
  /// <summary>
  /// Reports zero velocity, since the camera is carried by other code rather than moving on its
  /// own.
  /// </summary>
  public Vector3 travellerVelocity => Vector3.zero;
}
