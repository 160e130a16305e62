// Stand-in for the game (ULTRAKILL): portals, the portal manager that moves travellers through them,
// and portal-aware physics casts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ULTRAKILL.Portal
{
    [Flags]
    public enum PortalTravellerFlags { Player = 1, PlayerCopy = 2, Enemy = 4, Other = 8 }

    public enum PortalTravellerType { BackgroundCamera = 3 }

    public struct PortalHandle
    {
        private readonly Portal _portal;
        public PortalHandle(Portal portal) => _portal = portal;
        public GameObject GetPortalObject() => _portal.gameObject;
    }

    public struct PortalTravelDetails
    {
        public PortalHandle enterHandle;
        public Matrix4x4 enterToExit;
    }

    public interface IPortalTraveller
    {
        int id { get; }
        PortalTravellerType travellerType { get; }
        Vector3 travellerPosition { get; }
        Vector3 travellerVelocity { get; }
        bool? OnTravel(PortalTravelDetails details);
        void OnTeleportBlocked(PortalTravelDetails details);
    }

    public class PortalAwarePlayerCollider : MonoBehaviour
    {
    }

    /// <summary>A square portal: its transform is the entry plane (normal forward); travellers come out at exit.</summary>
    public class Portal : MonoBehaviour
    {
        public Transform exit;
        public float size = 4f;
        public PortalTravellerFlags entryTravelFlags = PortalTravellerFlags.Player | PortalTravellerFlags.Enemy | PortalTravellerFlags.Other;
        public PortalTravellerFlags exitTravelFlags = PortalTravellerFlags.Player | PortalTravellerFlags.Enemy | PortalTravellerFlags.Other;
        public bool passThroughNonTraversals;

        private void OnEnable() => MonoSingleton<PortalManagerV2>.Instance.AddPortal(this);

        internal Matrix4x4 EnterToExit => Matrix4x4.TRS(exit.position, exit.rotation) * Matrix4x4.TRS(transform.position, transform.rotation).inverse;

        /// <summary>Where the segment from a to b crosses the plane within the square, as a fraction of the segment.</summary>
        internal static bool Crosses(Vector3 center, Quaternion rotation, float size, Vector3 a, Vector3 b, out float fraction)
        {
            Vector3 normal = rotation * Vector3.forward;
            float da = Vector3.Dot(a - center, normal), db = Vector3.Dot(b - center, normal);
            fraction = da / (da - db);
            if (da * db > 0 || da == db) return false;
            Vector3 local = Quaternion.Inverse(rotation) * (a + (b - a) * fraction - center);
            return Math.Abs(local.x) <= size / 2 && Math.Abs(local.y) <= size / 2;
        }
    }

    /// <summary>The portals' poses as the manager last took them; travel is checked against these.</summary>
    public class PortalScene
    {
        internal List<Portal> portals = new List<Portal>();
        private List<(Portal portal, Vector3 position, Quaternion rotation, Matrix4x4 enterToExit)> _poses =
            new List<(Portal, Vector3, Quaternion, Matrix4x4)>();

        public void UpdateTransforms() => _poses = portals.Where(p => p != null)
            .Select(p => (p, p.transform.position, p.transform.rotation, p.EnterToExit)).ToList();

        internal bool Crossing(Vector3 from, Vector3 to, out PortalTravelDetails details)
        {
            details = default;
            foreach ((Portal portal, Vector3 position, Quaternion rotation, Matrix4x4 enterToExit) in _poses)
                if (portal != null && Portal.Crosses(position, rotation, portal.size, from, to, out _))
                {
                    details = new PortalTravelDetails { enterHandle = new PortalHandle(portal), enterToExit = enterToExit };
                    return true;
                }
            return false;
        }
    }

    public class PortalRender
    {
        /// <summary>
        /// Does nothing in this stub, so no portal view is drawn; the game's portal renderer
        /// prepares the portal views here.
        /// </summary>
        public void Setup(PortalScene scene, Camera main, Camera portal)
        {
        }
    }

    /// <summary>Keeps the portals and travellers; a traveller crossing a portal's plane gets OnTravel.</summary>
    public class PortalManagerV2 : MonoSingleton<PortalManagerV2>
    {
        public Camera mainCamera;
        public Camera portalCamera;
        public PortalRender render = new PortalRender();
        public PortalScene Scene { get; } = new PortalScene();
        private IPortalTraveller playerTraveller;
        private readonly List<IPortalTraveller> travellers = new List<IPortalTraveller>();
        private Dictionary<int, Vector3> lastTravellerPositions = new Dictionary<int, Vector3>();
        private bool initialized;
        private List<Portal> portalComponents = new List<Portal>();
        private Camera preRenderCamera;

        private void OnEnable() => Camera.onPreRender += OnPreRenderCallback;
        private void OnDisable() => Camera.onPreRender -= OnPreRenderCallback;

        public void AddPortal(Portal portal) => portalComponents.Add(portal);

        public void AddPlayer(IPortalTraveller traveller)
        {
            playerTraveller = traveller;
            lastTravellerPositions[traveller.id] = traveller.travellerPosition;
        }

        public void AddTraveller(IPortalTraveller traveller)
        {
            travellers.Add(traveller);
            lastTravellerPositions[traveller.id] = traveller.travellerPosition;
        }

        private void Update()
        {
            if (mainCamera == null) mainCamera = Camera.main;
            Scene.portals = portalComponents;
            if (initialized || portalComponents.Count == 0) return;
            Scene.UpdateTransforms();
            initialized = true;
        }

        private void FixedUpdate()
        {
            foreach (IPortalTraveller traveller in travellers.ToList())
                if (Check(traveller, out PortalTravelDetails details)) TraverseAndCallBack(traveller, details);
        }

        private void LateUpdate()
        {
            if (CheckPlayerTraversals(out (IPortalTraveller, PortalTravelDetails) result)) TraverseAndCallBack(result.Item1, result.Item2);
            UpdatePortalAwareRenderers();
            if (!initialized) return;
            Scene.UpdateTransforms();
            render.Setup(Scene, mainCamera, portalCamera);
        }

        private bool CheckPlayerTraversals(out (IPortalTraveller, PortalTravelDetails) result)
        {
            result = default;
            if (playerTraveller == null || !Check(playerTraveller, out PortalTravelDetails details)) return false;
            result = (playerTraveller, details);
            return true;
        }

        private bool Check(IPortalTraveller traveller, out PortalTravelDetails details)
        {
            Vector3 from = lastTravellerPositions[traveller.id];
            lastTravellerPositions[traveller.id] = traveller.travellerPosition;
            return Scene.Crossing(from, traveller.travellerPosition, out details);
        }

        private void TraverseAndCallBack(in IPortalTraveller traveller, in PortalTravelDetails details)
        {
            if (traveller.OnTravel(details) == false) traveller.OnTeleportBlocked(details);
        }

        /// <summary>Renderers seen through portals follow them; nothing is drawn here.</summary>
        private void UpdatePortalAwareRenderers()
        {
        }

        /// <summary>The portal view is prepared from the post-process handler's main camera.</summary>
        private void OnPreRenderCallback(Camera cam)
        {
            PostProcessV2_Handler handler = MonoSingleton<PostProcessV2_Handler>.Instance;
            Camera viewCamera = handler.mainCam;
            if (cam == viewCamera) preRenderCamera = viewCamera;
        }
    }
}

public struct PhysicsCastResult
{
    public float distance;
    public Collider collider;
}

/// <summary>
/// Carries no data in this stub, so a cast's traversals tell only how many portals it went through;
/// the game's struct records each crossing.
/// </summary>
public struct PortalTraversalV2
{
}

public class PortalCastStateV2
{
    public Vector3 origin;
    public Vector3 direction;
    public float maxDistance;
    public int layerMask;
    public QueryTriggerInteraction queryTriggerInteraction;
}

public interface ICastable
{
    bool Cast(PortalCastStateV2 state, out PhysicsCastResult hit);
    PhysicsCastResult[] CastAll(PortalCastStateV2 state);
}

public class Raycast : ICastable
{
    public bool Cast(PortalCastStateV2 state, out PhysicsCastResult hit)
    {
        bool found = Physics.Raycast(state.origin, state.direction, out RaycastHit raycastHit, state.maxDistance, state.layerMask,
            state.queryTriggerInteraction);
        hit = new PhysicsCastResult { distance = raycastHit.distance, collider = raycastHit.collider };
        return found;
    }

    public PhysicsCastResult[] CastAll(PortalCastStateV2 state) =>
        Cast(state, out PhysicsCastResult hit) ? new[] { hit } : Array.Empty<PhysicsCastResult>();
}

/// <summary>Casts that go on through the portals they cross (up to four), reporting each traversal.</summary>
public static class PortalPhysicsV2
{
    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out PhysicsCastResult hitInfo,
        out PortalTraversalV2[] portalTraversals, out Vector3 endPoint, QueryTriggerInteraction queryTriggerInteraction)
    {
        var state = new PortalCastStateV2
        {
            origin = origin, direction = direction.normalized, maxDistance = maxDistance, layerMask = layerMask,
            queryTriggerInteraction = queryTriggerInteraction
        };
        PhysicsCastResult[] hits = Trace(new Raycast(), state, out portalTraversals, out endPoint);
        hitInfo = hits.FirstOrDefault();
        return hits.Length > 0;
    }

    public static PhysicsCastResult[] PortalCastAll(ICastable castable, PortalCastStateV2 state, out PortalTraversalV2[] portalTraversals) =>
        Trace(castable, state, out portalTraversals, out _);

    private static PhysicsCastResult[] Trace(ICastable castable, PortalCastStateV2 state, out PortalTraversalV2[] portalTraversals, out Vector3 endPoint)
    {
        var traversals = new List<PortalTraversalV2>();
        var segment = new PortalCastStateV2
        {
            origin = state.origin, direction = state.direction, maxDistance = state.maxDistance, layerMask = state.layerMask,
            queryTriggerInteraction = state.queryTriggerInteraction
        };
        while (true)
        {
            PhysicsCastResult[] hits = castable.CastAll(segment);
            float limit = hits.Length > 0 ? hits.Min(h => h.distance) : segment.maxDistance;
            Vector3 end = segment.origin + segment.direction * limit;
            ULTRAKILL.Portal.Portal portal = traversals.Count >= 4 ? null : UnityEngine.Object.FindObjectsOfType<ULTRAKILL.Portal.Portal>()
                .Where(p => !p.passThroughNonTraversals)
                .Select(p => (p, crosses: ULTRAKILL.Portal.Portal.Crosses(p.transform.position, p.transform.rotation, p.size, segment.origin, end, out float f), f))
                .Where(c => c.crosses && c.f > 1e-4f).OrderBy(c => c.f).Select(c => c.p).FirstOrDefault();
            if (portal == null)
            {
                portalTraversals = traversals.ToArray();
                endPoint = end;
                return hits;
            }
            ULTRAKILL.Portal.Portal.Crosses(portal.transform.position, portal.transform.rotation, portal.size, segment.origin, end, out float fraction);
            Vector3 entrance = segment.origin + (end - segment.origin) * fraction;
            traversals.Add(new PortalTraversalV2());
            Matrix4x4 enterToExit = portal.EnterToExit;
            segment.maxDistance -= limit * fraction;
            segment.direction = enterToExit.MultiplyVector(segment.direction);
            segment.origin = enterToExit.MultiplyPoint3x4(entrance) + segment.direction * 1e-3f;
        }
    }
}
