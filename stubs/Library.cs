// Stands in for the game host's API (TaleWorlds.Library): the part that the module, the example and the tests call.
using System;
using System.Collections.Generic;

namespace TaleWorlds.Library
{
    public struct Vec2
    {
        public float x, y;

        public Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vec3
    {
        public float x, y, z, w;

        public Vec3(float x, float y, float z, float w = -1f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vec3 Up => new Vec3(0f, 0f, 1f);

        public float Length => (float)Math.Sqrt(x * x + y * y + z * z);

        public Vec2 AsVec2 => new Vec2(x, y);

        public static Vec3 operator -(Vec3 a, Vec3 b) => new Vec3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vec3 operator *(Vec3 a, float f) => new Vec3(a.x * f, a.y * f, a.z * f);

        public static float DotProduct(Vec3 a, Vec3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vec3 CrossProduct(Vec3 a, Vec3 b)
        {
            return new Vec3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        /// <summary>A zero vector stays zero.</summary>
        public Vec3 NormalizedCopy()
        {
            Vec3 copy = this;
            copy.Normalize();
            return copy;
        }

        /// <summary>Makes this vector unit length in place and returns its old length.</summary>
        public float Normalize()
        {
            float length = Length;
            if (length > 0f)
            {
                x /= length;
                y /= length;
                z /= length;
            }
            return length;
        }

        public float Distance(Vec3 other) => (this - other).Length;

        public override string ToString() => string.Format("({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
    }

    public struct Mat3
    {
        public Vec3 s, f, u;

        public Mat3(Vec3 s, Vec3 f, Vec3 u)
        {
            this.s = s;
            this.f = f;
            this.u = u;
        }

        public static Mat3 Identity => new Mat3(new Vec3(1f, 0f, 0f), new Vec3(0f, 1f, 0f), new Vec3(0f, 0f, 1f));

        public Vec3 TransformToParent(Vec3 v) => s * v.x + f * v.y + u * v.z;
    }

    public struct MatrixFrame
    {
        public Mat3 rotation;
    }

    public static class BasePath
    {
        /// <summary>The game's folder, ending in '/'.</summary>
        public static string Name = "./";
    }

    public static class Extensions
    {
        private static readonly Random random = new Random();

        /// <summary>Picks an element with a chance in proportion to its weight; none with a positive weight gives the default.</summary>
        public static T GetRandomElement<T>(this IEnumerable<T> list, Func<T, float> weight)
        {
            T chosen = default(T);
            float total = 0f;
            foreach (T element in list)
            {
                float w = weight(element);
                if (w > 0f)
                {
                    // Kept with the chance w / total of the weights seen so far: in the end, w / total of all.
                    total += w;
                    if (random.NextDouble() * total < w)
                    {
                        chosen = element;
                    }
                }
            }
            return chosen;
        }
    }
}
