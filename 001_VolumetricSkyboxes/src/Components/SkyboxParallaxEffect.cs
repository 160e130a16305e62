/*
 * Creates parallax for a skybox scene by moving its root with the camera by a fraction of each
 * camera movement. Every physics step compares the camera position with the one last seen,
 * translates the root and its separately placed children by the scaled offset, and then
 * resynchronises the portals.
 */
using UnityEngine;
using VolumetricSkyboxes.Utils;

namespace VolumetricSkyboxes.Components;

/// <summary>
/// The negative order makes Awake and FixedUpdate run before scripts at the default order.
/// </summary>
[DefaultExecutionOrder(-100)]
public class SkyboxParallaxEffect : MonoBehaviour {
  public Follow[] followers;
  public MovingPlatform[] movingPlatforms;
  /// <summary>
  /// At 1 the root never moves and behaves like ordinary world geometry; at 0 it moves fully with
  /// the camera and appears infinitely far away.
  /// </summary>
  public float parallaxCoefficient = 1f;
  private CameraController _cameraController;
  private Vector3 _playerPosition;
  private Transform _transform;

  private void Awake() {
    _transform = transform;
    _cameraController = MonoSingleton<CameraController>.Instance;
    _playerPosition = _cameraController.transform.position;
    // Followers include inactive children, while moving platforms are collected only from active
    // ones.
    followers = gameObject.GetComponentsInChildren<Follow>(true);
    movingPlatforms = gameObject.GetComponentsInChildren<MovingPlatform>();
  }

  public void FixedUpdate() {
    AdjustPosition();
    PortalUtils.SyncPortals();
  }

  public void AdjustPosition() {
    Vector3 currentCameraPosition = _cameraController.transform.position;
    Vector3 offset = currentCameraPosition - _playerPosition;

    if (offset == Vector3.zero) return;

    float parallaxComplement = 1 - parallaxCoefficient;
    
    // With a coefficient of 0.9 and the camera moving 10 units, the root moves 1 unit along the
    // same direction.
    Matrix4x4 moveMatrix = Matrix4x4.Translate(offset * parallaxComplement);

    _transform.position = moveMatrix.MultiplyPoint3x4(_transform.position);
    this.FixComponentsPositioning(moveMatrix);

    // The reference point is only updated after a real move, so a frame with no movement leaves it
    // unchanged.
    _playerPosition = currentCameraPosition;
  }
}
