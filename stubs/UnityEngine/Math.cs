// Stand-in for the Unity engine: vectors, quaternions, matrices, colours and rectangles.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            double half = degrees * Math.PI / 360;
            Vector3 n = axis.normalized * (float)Math.Sin(half);
            return new Quaternion(n.x, n.y, n.z, (float)Math.Cos(half));
        }

        /// <summary>Unity's order: z, then x, then y.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, Vector3.forward);

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        /// <summary>
        /// A zero forward vector gives (0, 0, 0.5, 0) here: every basis vector becomes zero, so the
        /// last branch of rotation runs with t = 2. Unity returns identity for a zero viewing
        /// vector.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            Vector3 f = forward.normalized, r = Vector3.Cross(up, f).normalized, u = Vector3.Cross(f, r);
            return Matrix4x4.Basis(r, u, f).rotation;
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            return 2f * Vector3.Dot(u, v) * u + (q.w * q.w - Vector3.Dot(u, u)) * v + 2f * q.w * Vector3.Cross(u, v);
        }
    }

    public struct Matrix4x4
    {
        /// <summary>
        /// Once this array exists, copies of the matrix share it, so writing through one copy
        /// changes the others; Unity's Matrix4x4 holds its sixteen floats by value.
        /// </summary>
        private float[,] _m;
        private float[,] M => _m ??= new float[4, 4];

        public float this[int row, int column] { get => M[row, column]; set => M[row, column] = value; }

        internal static Matrix4x4 Basis(Vector3 r, Vector3 u, Vector3 f)
        {
            var m = new Matrix4x4();
            for (int i = 0; i < 3; i++)
            {
                m[i, 0] = i == 0 ? r.x : i == 1 ? r.y : r.z;
                m[i, 1] = i == 0 ? u.x : i == 1 ? u.y : u.z;
                m[i, 2] = i == 0 ? f.x : i == 1 ? f.y : f.z;
            }
            m[3, 3] = 1;
            return m;
        }

        /// <summary>
        /// This takes no scale argument, unlike Unity's TRS(position, rotation, scale), so every
        /// matrix it builds has unit scale.
        /// </summary>
        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation)
        {
            Matrix4x4 m = Basis(rotation * new Vector3(1, 0, 0), rotation * Vector3.up, rotation * Vector3.forward);
            m[0, 3] = position.x; m[1, 3] = position.y; m[2, 3] = position.z;
            return m;
        }

        public static Matrix4x4 Translate(Vector3 v) => TRS(v, Quaternion.identity);

        public Quaternion rotation
        {
            get
            {
                float trace = this[0, 0] + this[1, 1] + this[2, 2];
                if (trace > 0)
                {
                    float s = (float)Math.Sqrt(trace + 1) * 2;
                    return new Quaternion((this[2, 1] - this[1, 2]) / s, (this[0, 2] - this[2, 0]) / s, (this[1, 0] - this[0, 1]) / s, s / 4);
                }
                if (this[0, 0] > this[1, 1] && this[0, 0] > this[2, 2])
                {
                    float s = (float)Math.Sqrt(1 + this[0, 0] - this[1, 1] - this[2, 2]) * 2;
                    return new Quaternion(s / 4, (this[0, 1] + this[1, 0]) / s, (this[0, 2] + this[2, 0]) / s, (this[2, 1] - this[1, 2]) / s);
                }
                if (this[1, 1] > this[2, 2])
                {
                    float s = (float)Math.Sqrt(1 + this[1, 1] - this[0, 0] - this[2, 2]) * 2;
                    return new Quaternion((this[0, 1] + this[1, 0]) / s, s / 4, (this[1, 2] + this[2, 1]) / s, (this[0, 2] - this[2, 0]) / s);
                }
                float t = (float)Math.Sqrt(1 + this[2, 2] - this[0, 0] - this[1, 1]) * 2;
                return new Quaternion((this[0, 2] + this[2, 0]) / t, (this[1, 2] + this[2, 1]) / t, t / 4, (this[1, 0] - this[0, 1]) / t);
            }
        }

        /// <summary>The inverse of a rigid transform (rotation and translation).</summary>
        public Matrix4x4 inverse
        {
            // Unity's inverse handles any invertible matrix, including scaled ones; here the
            // rotation block is only transposed, so a matrix with scale or shear gives a different
            // result.
            get
            {
                var m = new Matrix4x4();
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++) m[i, j] = this[j, i];
                for (int i = 0; i < 3; i++) m[i, 3] = -(m[i, 0] * this[0, 3] + m[i, 1] * this[1, 3] + m[i, 2] * this[2, 3]);
                m[3, 3] = 1;
                return m;
            }
        }

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            this[0, 0] * v.x + this[0, 1] * v.y + this[0, 2] * v.z,
            this[1, 0] * v.x + this[1, 1] * v.y + this[1, 2] * v.z,
            this[2, 0] * v.x + this[2, 1] * v.y + this[2, 2] * v.z);

        public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(this[0, 3], this[1, 3], this[2, 3]);

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var m = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++) m[i, j] += a[i, k] * b[k, j];
            return m;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color green => new Color(0, 1, 0);
        public static Color white => new Color(1, 1, 1);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }
}

namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random Source = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => Source.Next(minInclusive, maxExclusive);
    }
}
