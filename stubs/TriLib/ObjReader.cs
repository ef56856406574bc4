// Stand-in for TriLib (TriLib): the reader of Wavefront OBJ text (v, vt, vn, f, o, g, usemtl, mtllib) and its
// MTL materials (Kd, d, Tr, map_Kd); pure data, safe to run off the main thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace TriLib
{
    internal sealed class ObjModel
    {
        public readonly List<Vector3> positions = new List<Vector3>();
        public readonly List<Vector2> uvs = new List<Vector2>();
        public readonly List<Vector3> normals = new List<Vector3>();
        public readonly List<ObjPart> parts = new List<ObjPart>();
        public readonly Dictionary<string, ObjMaterial> materials = new Dictionary<string, ObjMaterial>();
    }

    // the faces of one object or group that use one material; a corner is (position, uv, normal), -1 when absent
    internal sealed class ObjPart
    {
        public string name;
        public string material;
        public readonly List<int[]> faces = new List<int[]>();
    }

    internal sealed class ObjMaterial
    {
        public string name;
        public Color diffuse = Color.white;
        public string texturePath;
        public byte[] texturePixels;   // RGBA rows from the bottom up, as Texture2D takes them
        public int textureWidth;
        public int textureHeight;
        public bool textureHasAlpha;
    }

    internal static class ObjReader
    {
        public static ObjModel Read(string path, string basePath)
        {
            if (!string.Equals(Path.GetExtension(path), ".obj", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("TriLib stand-in: only Wavefront OBJ files can be loaded (" + path + ")");
            string folder = basePath ?? Path.GetDirectoryName(Path.GetFullPath(path));
            var model = new ObjModel();
            string group = Path.GetFileNameWithoutExtension(path);
            string material = null;
            ObjPart part = null;
            int lineNumber = 0;
            foreach (string rawLine in File.ReadLines(path))
            {
                lineNumber++;
                string[] tokens = Tokens(rawLine);
                if (tokens.Length == 0)
                    continue;
                switch (tokens[0])
                {
                    case "v":
                        model.positions.Add(new Vector3(Number(tokens, 1, lineNumber), Number(tokens, 2, lineNumber), Number(tokens, 3, lineNumber)));
                        break;
                    case "vt":
                        model.uvs.Add(new Vector2(Number(tokens, 1, lineNumber), tokens.Length > 2 ? Number(tokens, 2, lineNumber) : 0f));
                        break;
                    case "vn":
                        model.normals.Add(new Vector3(Number(tokens, 1, lineNumber), Number(tokens, 2, lineNumber), Number(tokens, 3, lineNumber)));
                        break;
                    case "o":
                    case "g":
                        group = tokens.Length > 1 ? string.Join(" ", tokens, 1, tokens.Length - 1) : group;
                        part = null;
                        break;
                    case "usemtl":
                        material = tokens.Length > 1 ? tokens[1] : null;
                        part = null;
                        break;
                    case "mtllib":
                        for (int i = 1; i < tokens.Length; i++)
                            ReadMaterials(Path.Combine(folder, tokens[i]), folder, model);
                        break;
                    case "f":
                        if (tokens.Length < 4)
                            throw new FormatException("OBJ line " + lineNumber + ": a face needs three corners");
                        if (part == null)
                        {
                            part = new ObjPart { name = group, material = material };
                            model.parts.Add(part);
                        }
                        var corners = new int[(tokens.Length - 1) * 3];
                        for (int i = 1; i < tokens.Length; i++)
                            ReadCorner(tokens[i], model, corners, (i - 1) * 3, lineNumber);
                        part.faces.Add(corners);
                        break;
                }
            }
            NameParts(model);
            return model;
        }

        // parts of one group with several materials are told apart by their material's name
        static void NameParts(ObjModel model)
        {
            var counts = new Dictionary<string, int>();
            foreach (ObjPart part in model.parts)
                counts[part.name] = counts.TryGetValue(part.name, out int n) ? n + 1 : 1;
            foreach (ObjPart part in model.parts)
            {
                if (counts[part.name] > 1 && part.material != null)
                    part.name = part.name + "_" + part.material;
            }
        }

        static void ReadCorner(string token, ObjModel model, int[] corners, int offset, int lineNumber)
        {
            string[] fields = token.Split('/');
            corners[offset] = Index(fields[0], model.positions.Count, lineNumber);
            corners[offset + 1] = fields.Length > 1 && fields[1].Length > 0 ? Index(fields[1], model.uvs.Count, lineNumber) : -1;
            corners[offset + 2] = fields.Length > 2 && fields[2].Length > 0 ? Index(fields[2], model.normals.Count, lineNumber) : -1;
        }

        // OBJ indices start at 1; negative ones count back from the last element read
        static int Index(string text, int count, int lineNumber)
        {
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) || index == 0)
                throw new FormatException("OBJ line " + lineNumber + ": bad index '" + text + "'");
            int resolved = index > 0 ? index - 1 : count + index;
            if (resolved < 0 || resolved >= count)
                throw new FormatException("OBJ line " + lineNumber + ": index " + text + " out of range");
            return resolved;
        }

        static void ReadMaterials(string path, string folder, ObjModel model)
        {
            if (!File.Exists(path))
            {
                Debug.LogWarning("TriLib: material library not found: " + path);
                return;
            }
            ObjMaterial current = null;
            int lineNumber = 0;
            foreach (string rawLine in File.ReadLines(path))
            {
                lineNumber++;
                string[] tokens = Tokens(rawLine);
                if (tokens.Length == 0)
                    continue;
                if (tokens[0] == "newmtl")
                {
                    current = new ObjMaterial { name = tokens.Length > 1 ? tokens[1] : "material" };
                    model.materials[current.name] = current;
                    continue;
                }
                if (current == null)
                    continue;
                switch (tokens[0])
                {
                    case "Kd":
                        current.diffuse = new Color(Number(tokens, 1, lineNumber), Number(tokens, 2, lineNumber), Number(tokens, 3, lineNumber), current.diffuse.a);
                        break;
                    case "d":
                        current.diffuse.a = Number(tokens, 1, lineNumber);
                        break;
                    case "Tr":
                        current.diffuse.a = 1f - Number(tokens, 1, lineNumber);
                        break;
                    case "map_Kd":
                        current.texturePath = Path.Combine(folder, tokens[tokens.Length - 1]);
                        ReadTexture(current);
                        break;
                }
            }
        }

        static void ReadTexture(ObjMaterial material)
        {
            if (!File.Exists(material.texturePath))
            {
                Debug.LogWarning("TriLib: texture not found: " + material.texturePath);
                return;
            }
            byte[] bytes = File.ReadAllBytes(material.texturePath);
            byte[] rgba = DevIL.IlInterop.Decode(bytes, bytes.Length, DevIL.IlInterop.IL_TYPE_UNKNOWN, out int width, out int height);
            if (rgba == null)
            {
                Debug.LogWarning("TriLib: texture format not readable: " + material.texturePath);
                return;
            }
            material.texturePixels = DevIL.IlInterop.FlipRows(rgba, width, height, 4);
            material.textureWidth = width;
            material.textureHeight = height;
            for (int i = 3; i < rgba.Length; i += 4)
            {
                if (rgba[i] < 255)
                {
                    material.textureHasAlpha = true;
                    break;
                }
            }
        }

        static string[] Tokens(string line)
        {
            int comment = line.IndexOf('#');
            if (comment >= 0)
                line = line.Substring(0, comment);
            return line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static float Number(string[] tokens, int index, int lineNumber)
        {
            if (index >= tokens.Length || !float.TryParse(tokens[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                throw new FormatException("OBJ line " + lineNumber + ": number expected");
            return value;
        }
    }
}
