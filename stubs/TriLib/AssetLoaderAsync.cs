// Stand-in for TriLib (TriLib.AssetLoaderAsync): loads a model file off the main thread, then builds it on the
// main thread (in the player loop): a root object named after the file, and under it one object per OBJ
// object/group and material with a MeshFilter and MeshRenderer. The returned task completes after the
// callback got the root (or null when the file could not be read).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace TriLib
{
    public class AssetLoaderAsync
    {
        public Task LoadFromFile(string filename, AssetLoaderOptions options = null, GameObject wrapperGameObject = null,
            Action<GameObject> onAssetLoaded = null, string basePath = null)
        {
            var job = new LoadJob
            {
                filename = filename,
                useCutoutMaterials = options == null || options.UseCutoutMaterials,
                wrapper = wrapperGameObject,
                onAssetLoaded = onAssetLoaded,
                read = Task.Run(() => ObjReader.Read(filename, basePath))
            };
            LoaderDispatcher.Enqueue(job);
            return job.completion.Task;
        }
    }

    internal sealed class LoadJob
    {
        public string filename;
        public bool useCutoutMaterials;
        public GameObject wrapper;
        public Action<GameObject> onAssetLoaded;
        public Task<ObjModel> read;
        public readonly TaskCompletionSource<GameObject> completion = new TaskCompletionSource<GameObject>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    // the hidden object whose Update finishes the loads whose files have been read
    [AddComponentMenu("")]
    internal sealed class LoaderDispatcher : MonoBehaviour
    {
        static readonly List<LoadJob> s_jobs = new List<LoadJob>();
        static LoaderDispatcher s_instance;

        public static void Enqueue(LoadJob job)
        {
            if (!s_instance)
            {
                var go = new GameObject("[TriLib]");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<LoaderDispatcher>();
            }
            s_jobs.Add(job);
        }

        void Update()
        {
            foreach (LoadJob job in s_jobs.ToArray())
            {
                if (!job.read.IsCompleted)
                    continue;
                s_jobs.Remove(job);
                Finish(job);
            }
        }

        void OnDestroy()
        {
            if (!ReferenceEquals(s_instance, this))
                return;
            s_instance = null;
            foreach (LoadJob job in s_jobs)
                job.completion.TrySetCanceled();
            s_jobs.Clear();
        }

        static void Finish(LoadJob job)
        {
            GameObject root;
            try
            {
                root = ModelBuilder.Build(job.read.Result, job.filename, job.wrapper, job.useCutoutMaterials);
            }
            catch (Exception e)
            {
                Exception error = e is AggregateException aggregate && aggregate.InnerException != null ? aggregate.InnerException : e;
                Debug.LogError("TriLib: could not load " + job.filename + ": " + error.Message);
                Call(job.onAssetLoaded, null);
                job.completion.TrySetException(error);
                return;
            }
            Call(job.onAssetLoaded, root);
            job.completion.TrySetResult(root);
        }

        static void Call(Action<GameObject> callback, GameObject root)
        {
            if (callback == null)
                return;
            try
            {
                callback(root);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    internal static class ModelBuilder
    {
        public static GameObject Build(ObjModel model, string filename, GameObject wrapper, bool useCutoutMaterials)
        {
            var root = new GameObject(Path.GetFileNameWithoutExtension(filename));
            if (wrapper)
                root.transform.SetParent(wrapper.transform, false);
            var materials = new Dictionary<string, Material>();
            foreach (ObjPart part in model.parts)
            {
                string key = part.material ?? string.Empty;
                if (!materials.TryGetValue(key, out Material material))
                {
                    model.materials.TryGetValue(key, out ObjMaterial description);
                    material = BuildMaterial(description, part.material, useCutoutMaterials);
                    materials[key] = material;
                }
                var go = new GameObject(part.name);
                go.transform.SetParent(root.transform, false);
                go.AddComponent<MeshFilter>().sharedMesh = BuildMesh(model, part);
                go.AddComponent<MeshRenderer>().sharedMaterial = material;
            }
            return root;
        }

        static Material BuildMaterial(ObjMaterial description, string name, bool useCutoutMaterials)
        {
            var material = new Material(Shader.Find("Standard")) { name = name ?? "Default" };
            if (description == null)
                return material;
            material.color = description.diffuse;
            bool transparent = description.diffuse.a < 1f;
            if (description.texturePixels != null)
            {
                var texture = new Texture2D(description.textureWidth, description.textureHeight, TextureFormat.RGBA32, false)
                {
                    name = Path.GetFileNameWithoutExtension(description.texturePath)
                };
                texture.LoadRawTextureData(description.texturePixels);
                texture.Apply();
                material.mainTexture = texture;
                transparent |= description.textureHasAlpha;
            }
            if (transparent)
                material.EnableKeyword(useCutoutMaterials ? "_ALPHATEST_ON" : "_ALPHABLEND_ON");
            return material;
        }

        // OBJ is right-handed: x is mirrored for Unity and the triangles' winding turned round
        static Mesh BuildMesh(ObjModel model, ObjPart part)
        {
            var corners = new Dictionary<(int, int, int), int>();
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();
            var triangles = new List<int>();
            bool allUvs = true;
            bool allNormals = true;
            var face = new List<int>();
            foreach (int[] faceCorners in part.faces)
            {
                face.Clear();
                for (int i = 0; i < faceCorners.Length; i += 3)
                {
                    var key = (faceCorners[i], faceCorners[i + 1], faceCorners[i + 2]);
                    if (!corners.TryGetValue(key, out int index))
                    {
                        index = vertices.Count;
                        corners[key] = index;
                        Vector3 p = model.positions[key.Item1];
                        vertices.Add(new Vector3(-p.x, p.y, p.z));
                        if (key.Item2 >= 0)
                            uvs.Add(model.uvs[key.Item2]);
                        else
                            allUvs = false;
                        if (key.Item3 >= 0)
                        {
                            Vector3 n = model.normals[key.Item3];
                            normals.Add(new Vector3(-n.x, n.y, n.z));
                        }
                        else
                        {
                            allNormals = false;
                        }
                    }
                    face.Add(index);
                }
                for (int i = 1; i + 1 < face.Count; i++)
                {
                    triangles.Add(face[0]);
                    triangles.Add(face[i + 1]);
                    triangles.Add(face[i]);
                }
            }
            var mesh = new Mesh { name = part.name };
            mesh.vertices = vertices.ToArray();
            if (allUvs)
                mesh.uv = uvs.ToArray();
            if (allNormals)
                mesh.normals = normals.ToArray();
            mesh.triangles = triangles.ToArray();
            return mesh;
        }
    }
}
