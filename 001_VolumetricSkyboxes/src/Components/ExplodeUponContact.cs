/*
 * Turns an object into a one-shot projectile that explodes against environment geometry once it
 * has been thrown enough times. Each Throw lowers a counter, and the first environment collision
 * after the counter drops below zero hides the children, spawns the explosion and schedules both
 * objects to be destroyed a second later.
 */
using UnityEngine;

namespace VolumetricSkyboxes.Components;

public class ExplodeUponContact : MonoBehaviour {
  /// <summary>
  /// With the default of 0, a single Throw brings this to -1, which is enough to arm the explosion.
  /// </summary>
  public int throwsLeft = 0;
  public GameObject thatExplosionTemplate;
  private GameObject _thatExplosion;
  private bool _collided;
  
  public void Throw() {
    throwsLeft--;
  }

  private void OnCollisionEnter(Collision collision) {
    ContactPoint contactPoint = collision.contacts[0];
    int collidedLayer = contactPoint.otherCollider.gameObject.layer;
    
    // _collided keeps further contacts during the one-second delay from spawning more explosions.
    if (!_collided && throwsLeft < 0 && LayerMaskDefaults.IsMatchingLayer(collidedLayer, LMD.Environment)) {
      foreach (Transform child in transform) {
        child.gameObject.SetActive(false);
      }
      
      _collided = true;
      Vector3 linearVelocity = GetComponent<Rigidbody>().velocity;
      var rotation = Quaternion.LookRotation(contactPoint.normal);
      // The explosion is set back two physics steps along the velocity so it sits outside the
      // surface: at a velocity of (0, -10, 0) and a step of 0.02 it appears 0.4 units above the
      // hit point.
      _thatExplosion = Instantiate(
        thatExplosionTemplate, transform.position - (linearVelocity * Time.fixedDeltaTime * 2),
        rotation);
      
      // The method is called by its string name, so renaming DestroyPlushie breaks this call
      // without a compile error.
      Invoke("DestroyPlushie", 1);
    }
  }

  private void DestroyPlushie() {
    Destroy(_thatExplosion);
    Destroy(gameObject);
  }
}
