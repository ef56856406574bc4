using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

// The game's asset loading: synchronous loads from Resources, asynchronous ones and scenes through
// Addressables. Every asset and handle is kept under a bundle name ("global", "temp", "customization", ...)
// so that a screen can let go of everything it loaded with UnloadResources(bundle).
// A data asset (ScriptableObject) is filled from the JSON text asset at its path when there is one.
public static class ResourcesWrapper
{
	private const string DEFAULT_BUNDLE = "";

	private class Bundle
	{
		public readonly List<UnityEngine.Object> assets = new List<UnityEngine.Object>();
		public readonly List<AsyncOperationHandle> handles = new List<AsyncOperationHandle>();
	}

	private static readonly Dictionary<string, Bundle> m_bundles = new Dictionary<string, Bundle>();
	private static readonly Dictionary<string, UnityEngine.Object> m_dataAssets = new Dictionary<string, UnityEngine.Object>();

	private static Bundle GetBundle(string bundle)
	{
		bundle = bundle ?? DEFAULT_BUNDLE;
		Bundle result;
		if (!m_bundles.TryGetValue(bundle, out result))
		{
			result = new Bundle();
			m_bundles[bundle] = result;
		}
		return result;
	}

	public static T Load<T>(string path) where T : UnityEngine.Object
	{
		return Load<T>(path, DEFAULT_BUNDLE);
	}

	public static T Load<T>(string path, string bundle) where T : UnityEngine.Object
	{
		if (string.IsNullOrEmpty(path))
			return null;

		T asset = typeof(ScriptableObject).IsAssignableFrom(typeof(T)) ? LoadDataAsset(path, typeof(T)) as T : null;
		if (asset == null)
			asset = Resources.Load<T>(path);
		if (asset == null)
		{
			GameLog.Print(AlertLevel.Warning, "System", $"ResourcesWrapper: no {typeof(T).Name} at '{path}'");
			return null;
		}

		Bundle target = GetBundle(bundle);
		if (!target.assets.Contains(asset))
			target.assets.Add(asset);
		return asset;
	}

	// a data asset filled from the JSON text at its path (null if there is no such text)
	private static UnityEngine.Object LoadDataAsset(string path, Type type)
	{
		string key = type.FullName + ":" + path;
		UnityEngine.Object asset;
		if (m_dataAssets.TryGetValue(key, out asset) && asset != null)
			return asset;

		TextAsset data = Resources.Load<TextAsset>(path);
		if (data == null)
			return null;
		asset = ScriptableObject.CreateInstance(type);
		try
		{
			JSON.Parse(data.text, asset);
			// the asset's own serialized fields ([SerializeField], not public) are read from the text too
			JSONNode root = JSON.Parse(data.text);
			for (Type t = type; t != null && t != typeof(ScriptableObject); t = t.BaseType)
			{
				foreach (var field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				{
					if (field.IsDefined(typeof(SerializeField), false) && System.Linq.Enumerable.Contains(root.Keys, field.Name))
						field.SetValue(asset, JSON.Parse(root[field.Name].ToString(), field.FieldType));
				}
			}
		}
		catch (Exception e)
		{
			GameLog.Print(AlertLevel.Error, "System", $"ResourcesWrapper: '{path}' is not a {type.Name}: {e.Message}");
		}
		asset.name = System.IO.Path.GetFileName(path);
		m_dataAssets[key] = asset;
		return asset;
	}

	// Loads through Addressables; the callback gets the asset (null if there is none) a frame later.
	public static AsyncOperationHandle<T> LoadAsync<T>(string path, Action<T> callback, string bundle = DEFAULT_BUNDLE) where T : UnityEngine.Object
	{
		AsyncOperationHandle<T> handle = Addressables.LoadAssetAsync<T>(path);
		GetBundle(bundle).handles.Add(handle);
		TimeController.StartNow(DeliverNextFrame(handle, callback));
		return handle;
	}

	private static IEnumerator DeliverNextFrame<T>(AsyncOperationHandle<T> handle, Action<T> callback)
	{
		yield return null;
		while (handle.IsValid() && !handle.IsDone)
			yield return null;
		callback.SafeCall(handle.IsValid() ? handle.Result : default(T));
	}

	// Loads at once through Addressables: the asset, its handle to release later, and the notice that it is there.
	public static T LoadOut<T>(string path, out AsyncOperationHandle<T> handle, Action onLoaded, string bundle = DEFAULT_BUNDLE) where T : UnityEngine.Object
	{
		handle = Addressables.LoadAssetAsync<T>(path);
		GetBundle(bundle).handles.Add(handle);
		T result = handle.WaitForCompletion();
		onLoaded.SafeCall();
		return result;
	}

	public static AsyncOperationHandle<GameObject> InstantiateAsync(string key, Vector3 position, Quaternion rotation, Transform parent = null)
	{
		return Addressables.InstantiateAsync(key, position, rotation, parent);
	}

	// true if the key names an asset that can be loaded (a scene or a data asset of the game)
	public static bool ContainsAsset(string key)
	{
		if (string.IsNullOrEmpty(key))
			return false;
		return Resources.Load(key) != null;
	}

	public static void LoadScene(string name, LoadSceneMode loadMode = LoadSceneMode.Single)
	{
		Addressables.LoadSceneAsync(name, loadMode).WaitForCompletion();
	}

	public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(string name, LoadSceneMode loadMode = LoadSceneMode.Single)
	{
		return Addressables.LoadSceneAsync(name, loadMode);
	}

	public static void UnloadAsset(UnityEngine.Object asset)
	{
		if (asset == null)
			return;
		foreach (Bundle bundle in m_bundles.Values)
			bundle.assets.Remove(asset);
		if (!(asset is GameObject) && !(asset is Component))
			Resources.UnloadAsset(asset);
	}

	public static void UnloadAsset(AsyncOperationHandle handle)
	{
		if (!handle.IsValid())
			return;
		foreach (Bundle bundle in m_bundles.Values)
			bundle.handles.RemoveAll(h => h.Equals(handle));
		Addressables.Release(handle);
	}

	public static void UnloadAsset<T>(AsyncOperationHandle<T> handle)
	{
		UnloadAsset((AsyncOperationHandle)handle);
	}

	// lets go of everything loaded under the bundle name
	public static void UnloadResources(string bundle)
	{
		Bundle target;
		if (!m_bundles.TryGetValue(bundle ?? DEFAULT_BUNDLE, out target))
			return;
		m_bundles.Remove(bundle ?? DEFAULT_BUNDLE);
		foreach (UnityEngine.Object asset in target.assets)
		{
			if (asset != null && !(asset is GameObject) && !(asset is Component))
				Resources.UnloadAsset(asset);
		}
		foreach (AsyncOperationHandle handle in target.handles)
		{
			if (handle.IsValid())
				Addressables.Release(handle);
		}
	}
}
