// Stand-in for the game (ULTRAKILL): weapons that cast through portals, movers, layer masks, and the
// plain component types a skybox may carry.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A weapon's cast from its transform forward; it keeps what it hit and the portals it went through.</summary>
public abstract class PortalCaster : MonoBehaviour
{
    public PhysicsCastResult hit;
    public PortalTraversalV2[] traversals;

    protected void CastRay() =>
        PortalPhysicsV2.Raycast(transform.position, transform.forward, 1000f, -1, out hit, out traversals, out _, QueryTriggerInteraction.Ignore);

    protected void CastAll() => PortalPhysicsV2.PortalCastAll(new Raycast(), new PortalCastStateV2
    {
        origin = transform.position, direction = transform.forward, maxDistance = 1000f, layerMask = -1,
        queryTriggerInteraction = QueryTriggerInteraction.Ignore
    }, out traversals);
}

public class Coin : PortalCaster
{
    public void ReflectRevolver() => CastRay();
    public void Punchflection() => CastRay();
    public void EnemyReflect() => CastRay();
}

public class RevolverBeam : PortalCaster
{
    public void Shoot() => CastRay();
}

public class Nailgun : PortalCaster
{
    public void Shoot() => CastAll();
    public void BurstFire() => CastAll();
    public void SuperSaw() => CastAll();
}

public class HookArm : PortalCaster
{
    public void TryMigrateToAdjacentPortal() => CastRay();
    private void FixedUpdate() => CastRay();
}

public class Zapper : PortalCaster
{
    public void TryMigrateToAdjacentPortal() => CastAll();
    private void FixedUpdate() => CastAll();
}

/// <summary>Keeps its object at the target's position plus a world offset.</summary>
public class Follow : MonoBehaviour
{
    public Transform target;
    public Vector3 offset;

    private void LateUpdate()
    {
        if (target != null) transform.position = target.position + offset;
    }
}

/// <summary>Moves between world points at a steady speed.</summary>
public class MovingPlatform : MonoBehaviour
{
    public Vector3[] points = new Vector3[0];
    public float speed = 1f;
    private int _next;

    private void FixedUpdate()
    {
        if (points.Length == 0) return;
        Vector3 toTarget = points[_next] - transform.position;
        float step = speed * Time.fixedDeltaTime;
        transform.position = toTarget.magnitude <= step ? points[_next] : transform.position + toTarget.normalized * step;
        if (transform.position == points[_next]) _next = (_next + 1) % points.Length;
    }
}

public enum LMD { Environment }

public static class LayerMaskDefaults
{
    /// <summary>Environment: layers 8 and 24.</summary>
    public static bool IsMatchingLayer(int layer, LMD mask) => mask == LMD.Environment && (layer == 8 || layer == 24);
}

public class HurtZone : MonoBehaviour { }
public class Enemy : MonoBehaviour { }
public class EnemyIdentifier : MonoBehaviour { }
public class AddForce : MonoBehaviour { }
public class PortalTravelFlagsSetter : MonoBehaviour { }
public class GoreZone : MonoBehaviour { }
public class StencilValuesByLayer : MonoBehaviour { }

namespace Gravity
{
    public class GravityVolume : MonoBehaviour { }
}

namespace Randomness
{
    /// <summary>Creates one of its objects, at its own place and under it, each time it acts.</summary>
    public class RandomInstantiate : MonoBehaviour
    {
        public GameObject[] objects = new GameObject[0];
        private List<GameObject> createdObjects = new List<GameObject>();

        public void PerformTheAction() =>
            createdObjects.Add(Instantiate(objects[Random.Range(0, objects.Length)], transform.position, transform.rotation, transform));
    }
}
