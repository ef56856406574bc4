// Stand-in for the Unity.Mathematics package: the float3/float4 vectors and the math functions the game uses.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float3(float v) : this(v, v, v)
        {
        }

        public static float3 operator +(float3 a, float3 b) { return new float3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static float3 operator -(float3 a, float3 b) { return new float3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static float3 operator *(float3 a, float3 b) { return new float3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static float3 operator /(float3 a, float3 b) { return new float3(a.x / b.x, a.y / b.y, a.z / b.z); }
        public static float3 operator -(float3 a) { return new float3(-a.x, -a.y, -a.z); }
        public static float3 operator *(float3 a, float b) { return new float3(a.x * b, a.y * b, a.z * b); }
        public static float3 operator *(float a, float3 b) { return b * a; }
        public static float3 operator /(float3 a, float b) { return new float3(a.x / b, a.y / b, a.z / b); }
        public static float3 operator +(float3 a, float b) { return new float3(a.x + b, a.y + b, a.z + b); }
        public static float3 operator -(float3 a, float b) { return new float3(a.x - b, a.y - b, a.z - b); }

        public static implicit operator float3(float v) { return new float3(v); }
        public static implicit operator float3(Vector3 v) { return new float3(v.x, v.y, v.z); }
        public static implicit operator Vector3(float3 v) { return new Vector3(v.x, v.y, v.z); }

        public bool Equals(float3 other) { return x == other.x && y == other.y && z == other.z; }
        public override bool Equals(object obj) { return obj is float3 other && Equals(other); }
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
        public override string ToString() { return $"float3({x}f, {y}f, {z}f)"; }
    }

    public struct float4 : IEquatable<float4>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float4(float3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w)
        {
        }

        public float3 xyz
        {
            get => new float3(x, y, z);
            set
            {
                x = value.x;
                y = value.y;
                z = value.z;
            }
        }

        public static float4 operator +(float4 a, float4 b) { return new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
        public static float4 operator -(float4 a, float4 b) { return new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }
        public static float4 operator *(float4 a, float4 b) { return new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w); }
        public static float4 operator *(float4 a, float b) { return new float4(a.x * b, a.y * b, a.z * b, a.w * b); }
        public static float4 operator *(float a, float4 b) { return b * a; }
        public static float4 operator /(float4 a, float b) { return new float4(a.x / b, a.y / b, a.z / b, a.w / b); }

        public static implicit operator float4(Vector4 v) { return new float4(v.x, v.y, v.z, v.w); }
        public static implicit operator Vector4(float4 v) { return new Vector4(v.x, v.y, v.z, v.w); }

        public bool Equals(float4 other) { return x == other.x && y == other.y && z == other.z && w == other.w; }
        public override bool Equals(object obj) { return obj is float4 other && Equals(other); }
        public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }
        public override string ToString() { return $"float4({x}f, {y}f, {z}f, {w}f)"; }
    }

#pragma warning disable CS8981 // the package's own name for it
    public static class math
    {
        public static float abs(float x) { return Math.Abs(x); }
        public static int abs(int x) { return Math.Abs(x); }
        public static float3 abs(float3 x) { return new float3(Math.Abs(x.x), Math.Abs(x.y), Math.Abs(x.z)); }

        public static int min(int x, int y) { return x < y ? x : y; }
        public static float min(float x, float y) { return x < y ? x : y; }
        public static int max(int x, int y) { return x > y ? x : y; }
        public static float max(float x, float y) { return x > y ? x : y; }

        public static float clamp(float x, float a, float b) { return max(a, min(b, x)); }
        public static int clamp(int x, int a, int b) { return max(a, min(b, x)); }
        public static float saturate(float x) { return clamp(x, 0f, 1f); }
        public static float lerp(float x, float y, float s) { return x + s * (y - x); }
        public static float3 lerp(float3 x, float3 y, float s) { return x + s * (y - x); }
        public static float select(float a, float b, bool c) { return c ? b : a; }
        public static float3 select(float3 a, float3 b, bool c) { return c ? b : a; }
        public static float rsqrt(float x) { return 1f / MathF.Sqrt(x); }

        public static float dot(float3 x, float3 y) { return x.x * y.x + x.y * y.y + x.z * y.z; }
        public static float dot(float4 x, float4 y) { return x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w; }
        public static float3 cross(float3 x, float3 y) { return new float3(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x); }
        public static float length(float3 x) { return MathF.Sqrt(dot(x, x)); }
        public static float lengthsq(float3 x) { return dot(x, x); }
        public static float distance(float3 x, float3 y) { return length(y - x); }
        public static float distancesq(float3 x, float3 y) { return lengthsq(y - x); }
        public static float3 normalize(float3 x) { return rsqrt(dot(x, x)) * x; }

        // the unit vector, or defaultvalue when x is too short to have a direction
        public static float3 normalizesafe(float3 x, float3 defaultvalue = default)
        {
            float len = dot(x, x);
            return len > 1.17549435e-38f ? x * rsqrt(len) : defaultvalue;
        }
    }
#pragma warning restore CS8981
}
