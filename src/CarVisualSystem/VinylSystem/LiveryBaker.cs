using System;
using System.Collections.Generic;
using UnityEngine;
using VinylSystem;
using Utils.VinylLayerExtensions;

namespace CarVisualSystem.VinylSystem
{
    // Bakes the layers of a livery into a wrap texture. The wrap is a box projection of a nominal car:
    // four faces of the texture take the left side, the right side, the roof and the front/rear. A layer is
    // projected onto the face its projection direction hits, and covers a rectangle there of its size and
    // roll angle, in its first colour (the decal art itself is not available, so its shape is not drawn).
    public static class LiveryBaker
    {
        // the nominal car box in car space, in metres
        public static readonly Vector3 CarCenter = new Vector3(0f, 0.7f, 0f);
        public static readonly Vector3 CarSize = new Vector3(1.8f, 1.4f, 4.4f);

        // a layer of scale 1 covers a square of this size, in metres
        public const float LAYER_BASE_SIZE = 1f;

        public enum Face
        {
            Left,
            Right,
            Top,
            FrontRear
        }

        // the colour a layer shows: its first colour
        public static Color GetLayerColor(VinylLayer layer)
        {
            return layer.colors != null && layer.colors.Length > 0 ? layer.colors[0] : Color.white;
        }

        // the material a layer shows, as the material map keeps it (see VinylSystemConfig.GetMaterialColor)
        public static Color GetLayerMaterialColor(VinylLayer layer)
        {
            int material = layer.materialProps != null && layer.materialProps.Length > 0 ? layer.materialProps[0] : 0;
            return VinylSystemConfig.GetMaterialColor(material);
        }

        // clears the texture and draws the layers (bottom first) that cover the surface group, in their colours
        public static void Bake(IList<VinylLayer> layers, Texture2D target, int group)
        {
            Bake(layers, target, group, GetLayerColor);
        }

        // the same with the colour of each layer given by colorOf
        public static void Bake(IList<VinylLayer> layers, Texture2D target, int group, Func<VinylLayer, Color> colorOf)
        {
            if (target == null)
            {
                return;
            }

            int width = target.width;
            int height = target.height;
            var pixels = new Color[width * height];

            if (layers != null)
            {
                for (int i = 0; i < layers.Count; i++)
                {
                    VinylLayer layer = layers[i];
                    if (layer == null || !layer.IsGroupEnabled(group))
                    {
                        continue;
                    }

                    Color color = colorOf(layer);
                    Vector3 direction = layer.rotation * Vector3.forward;
                    DrawLayer(pixels, width, height, layer.position, direction, layer.angle, layer.scale, color);
                    if (layer.isSymmetry)
                    {
                        Vector3 mirroredPosition = new Vector3(-layer.position.x, layer.position.y, layer.position.z);
                        Vector3 mirroredDirection = new Vector3(-direction.x, direction.y, direction.z);
                        DrawLayer(pixels, width, height, mirroredPosition, mirroredDirection, -layer.angle, layer.scale, color);
                    }
                }
            }

            target.SetPixels(pixels);
            target.Apply();
        }

        // the face a decal projected along this direction (in car space) lands on
        public static Face GetFace(Vector3 direction)
        {
            float x = Mathf.Abs(direction.x);
            float y = Mathf.Abs(direction.y);
            float z = Mathf.Abs(direction.z);
            if (x >= y && x >= z)
            {
                return direction.x > 0f ? Face.Left : Face.Right;
            }
            if (y >= z)
            {
                return Face.Top;
            }
            return Face.FrontRear;
        }

        // where a point of car space lands on the wrap, in [0, 1] texture coordinates
        public static Vector2 GetUV(Vector3 position, Vector3 direction)
        {
            Vector3 local = position - CarCenter;
            Face face = GetFace(direction);
            Vector2 inFace;
            switch (face)
            {
                case Face.Left:
                    inFace = new Vector2(local.z / CarSize.z, local.y / CarSize.y);
                    break;
                case Face.Right:
                    inFace = new Vector2(-local.z / CarSize.z, local.y / CarSize.y);
                    break;
                case Face.Top:
                    inFace = new Vector2(local.x / CarSize.x, local.z / CarSize.z);
                    break;
                default:
                    // the front takes the left half of the face, the rear the right half
                    float half = direction.z < 0f ? -0.25f : 0.25f;
                    inFace = new Vector2(local.x / CarSize.x * 0.5f + half, local.y / CarSize.y);
                    break;
            }

            Vector2 faceOrigin = GetFaceOrigin(face);
            inFace.x = Mathf.Clamp(inFace.x + 0.5f, 0f, 1f);
            inFace.y = Mathf.Clamp(inFace.y + 0.5f, 0f, 1f);
            return faceOrigin + inFace * 0.5f;
        }

        private static Vector2 GetFaceOrigin(Face face)
        {
            switch (face)
            {
                case Face.Left:
                    return new Vector2(0f, 0f);
                case Face.Right:
                    return new Vector2(0.5f, 0f);
                case Face.Top:
                    return new Vector2(0f, 0.5f);
                default:
                    return new Vector2(0.5f, 0.5f);
            }
        }

        // the metres of car that the width and height of a face span
        private static Vector2 GetFaceSpan(Face face)
        {
            switch (face)
            {
                case Face.Left:
                case Face.Right:
                    return new Vector2(CarSize.z, CarSize.y);
                case Face.Top:
                    return new Vector2(CarSize.x, CarSize.z);
                default:
                    return new Vector2(CarSize.x * 2f, CarSize.y);
            }
        }

        private static void DrawLayer(Color[] pixels, int width, int height, Vector3 position, Vector3 direction, float angle, Vector2 scale, Color color)
        {
            Face face = GetFace(direction);
            Vector2 center = GetUV(position, direction);
            Vector2 span = GetFaceSpan(face);

            // half size of the decal in texture pixels (a face is half the texture each way)
            float halfX = Mathf.Abs(scale.x) * LAYER_BASE_SIZE / span.x * 0.5f * width * 0.5f;
            float halfY = Mathf.Abs(scale.y) * LAYER_BASE_SIZE / span.y * 0.5f * height * 0.5f;
            if (halfX <= 0f || halfY <= 0f)
            {
                return;
            }

            float radians = angle * Mathf.Deg2Rad;
            float cos = Mathf.Cos(radians);
            float sin = Mathf.Sin(radians);

            // the box that holds the turned rectangle, kept inside its face
            float extentX = Mathf.Abs(cos) * halfX + Mathf.Abs(sin) * halfY;
            float extentY = Mathf.Abs(sin) * halfX + Mathf.Abs(cos) * halfY;
            Vector2 origin = GetFaceOrigin(face);
            int faceMinX = Mathf.RoundToInt(origin.x * width);
            int faceMinY = Mathf.RoundToInt(origin.y * height);
            int faceMaxX = faceMinX + width / 2 - 1;
            int faceMaxY = faceMinY + height / 2 - 1;

            float cx = center.x * width;
            float cy = center.y * height;
            int minX = Mathf.Max(faceMinX, Mathf.FloorToInt(cx - extentX));
            int maxX = Mathf.Min(faceMaxX, Mathf.CeilToInt(cx + extentX));
            int minY = Mathf.Max(faceMinY, Mathf.FloorToInt(cy - extentY));
            int maxY = Mathf.Min(faceMaxY, Mathf.CeilToInt(cy + extentY));

            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    float dx = x + 0.5f - cx;
                    float dy = y + 0.5f - cy;
                    // into the decal's own axes
                    float lx = dx * cos + dy * sin;
                    float ly = -dx * sin + dy * cos;
                    if (Mathf.Abs(lx) > halfX || Mathf.Abs(ly) > halfY)
                    {
                        continue;
                    }

                    int index = y * width + x;
                    pixels[index] = Blend(pixels[index], color);
                }
            }
        }

        // the colour laid over what is under it, by its alpha
        private static Color Blend(Color under, Color over)
        {
            float alpha = over.a + under.a * (1f - over.a);
            if (alpha <= 0f)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            float r = (over.r * over.a + under.r * under.a * (1f - over.a)) / alpha;
            float g = (over.g * over.a + under.g * under.a * (1f - over.a)) / alpha;
            float b = (over.b * over.a + under.b * under.a * (1f - over.a)) / alpha;
            return new Color(r, g, b, alpha);
        }
    }
}
