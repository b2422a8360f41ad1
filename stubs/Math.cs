// Stand-in for Unity's math types, written from what the scripts in src/ call; System.Numerics does the work.
using System.Globalization;
using N3 = System.Numerics.Vector3;
using NQuaternion = System.Numerics.Quaternion;
using NMatrix = System.Numerics.Matrix4x4;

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
        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * System.Math.Clamp(t, 0f, 1f);

        public static implicit operator N3(Vector3 v) => new N3(v.x, v.y, v.z);
        public static implicit operator Vector3(N3 v) => new Vector3(v.X, v.Y, v.Z);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector3Int
    {
        public int x, y, z;
        public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0);
        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct Quaternion
    {
        NQuaternion q;

        public static Quaternion identity => new Quaternion { q = NQuaternion.Identity };

        // Unity turns about z, then x, then y: numerics' roll, pitch, yaw
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion { q = NQuaternion.CreateFromYawPitchRoll(y * Deg, x * Deg, z * Deg) };

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion { q = NQuaternion.Inverse(rotation.q) };

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };
        public static Vector3 operator *(Quaternion rotation, Vector3 point) => N3.Transform(point, rotation.q);

        internal NQuaternion value => q;
        const float Deg = System.MathF.PI / 180f;
    }

    // Unity's column-vector matrix held as the numerics row-vector matrix of the same transform
    public struct Matrix4x4
    {
        NMatrix m;

        public static Matrix4x4 identity => new Matrix4x4 { m = NMatrix.Identity };

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) =>
            new Matrix4x4 { m = NMatrix.CreateScale(s) * NMatrix.CreateFromQuaternion(q.value) * NMatrix.CreateTranslation(pos) };

        public Matrix4x4 inverse
        {
            get { NMatrix.Invert(m, out NMatrix result); return new Matrix4x4 { m = result }; }
        }

        public Vector3 MultiplyPoint3x4(Vector3 point) => N3.Transform(point, m);

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4 { m = b.m * a.m };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public class Gradient
    {
        /// <summary>
        /// Starts with no keys here, so Evaluate fails until keys are set; a new Unity Gradient
        /// starts with white keys at times 0 and 1.
        /// </summary>
        public GradientColorKey[] colorKeys = new GradientColorKey[0];

        // Keys in time order; before the first and after the last the end colour holds
        public Color Evaluate(float time)
        {
            for (int i = 1; i < colorKeys.Length; i++)
            {
                GradientColorKey from = colorKeys[i - 1], to = colorKeys[i];
                if (time <= to.time)
                {
                    float t = System.Math.Clamp((time - from.time) / (to.time - from.time), 0f, 1f);
                    Color a = from.color, b = to.color;
                    // Alpha is blended from the colour keys here; Unity ignores the alpha of
                    // colour keys and takes alpha from separate alpha keys.
                    return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
                }
            }
            return colorKeys[colorKeys.Length - 1].color;
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = N3.Normalize(direction); }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        // Both ends can come out
        public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next() / (double)(int.MaxValue - 1));

        // max is left out
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
    }
}
