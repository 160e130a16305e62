// Stand-in for the Unity engine: cameras, lights, render settings, materials, textures, renderers
// and a plain ray cast against box colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Depth = 3 }
    public enum LightType { Directional = 1, Point = 2 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point }
    public enum QueryTriggerInteraction { Ignore = 1 }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreRender;

        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public RenderTexture targetTexture { get; set; }
        internal RenderBuffer[] colorBuffers;

        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Engine.FindAll(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled).ToArray();

        public void SetTargetBuffers(RenderBuffer[] colorBuffer, RenderBuffer depthBuffer)
        {
            // The depth buffer argument is ignored here, while Unity renders into both buffers.
            colorBuffers = colorBuffer;
        }

        /// <summary>OnPreCull on the camera's scripts, Camera.onPreRender, then OnPostRender.</summary>
        public void Render()
        {
            gameObject.components.ToList().ForEach(c => Engine.Send(c, "OnPreCull"));
            onPreRender?.Invoke(this);
            gameObject.components.ToList().ForEach(c => Engine.Send(c, "OnPostRender"));
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public int cullingMask { get; set; } = -1;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Material skybox { get; set; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetTexture(string property, Texture texture) => _textures[property] = texture;
        public Texture GetTexture(string property) => _textures.TryGetValue(property, out Texture t) ? t : null;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Texture2D() { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the size from a PNG header; false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also accepts JPG data and decodes the pixels; this stub keeps only
            // the width and height.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderBuffer colorBuffer => new RenderBuffer();
        public RenderBuffer depthBuffer => new RenderBuffer();
    }

    public struct RenderBuffer
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect, pivot and pixelsPerUnit arguments are ignored here; Unity's sprite keeps them
        /// and exposes them as its own properties.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture };
    }

    public class Renderer : Component
    {
        public bool isPartOfStaticBatch { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>An axis-aligned box of the given size around its object's position.</summary>
    public class Collider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);
        public bool isTrigger;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public struct ContactPoint
    {
        public Vector3 normal { get; set; }
        public Collider otherCollider { get; set; }
    }

    public class Collision
    {
        public ContactPoint[] contacts { get; set; }
    }

    public struct RaycastHit
    {
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask,
            QueryTriggerInteraction query)
        {
            hit = default;
            hit.distance = float.MaxValue;
            foreach (Collider c in Engine.FindAll(typeof(Collider), false).Cast<Collider>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && query == QueryTriggerInteraction.Ignore) continue;
                Vector3 min = c.transform.position - c.size / 2, max = c.transform.position + c.size / 2;
                // Because near starts at 0, an origin inside a box hits it at distance 0: with
                // origin (0,0,0) in a unit box, t1 = -0.5 and t2 = 0.5 on the moving axis. Unity's
                // Raycast does not detect colliders that contain the origin.
                float near = 0, far = maxDistance;
                for (int axis = 0; axis < 3; axis++)
                {
                    float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                    float d = axis == 0 ? direction.x : axis == 1 ? direction.y : direction.z;
                    float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z, hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                    if (Math.Abs(d) < 1e-6f) { if (o < lo || o > hi) far = -1; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < hit.distance) hit = new RaycastHit { distance = near, collider = c };
            }
            return hit.collider != null;
        }
    }
}
