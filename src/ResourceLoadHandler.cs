using System;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

// One asset a view shows at a time (a track icon): loading another path lets go of the previous asset,
// and a load that is overtaken by a newer one does not reach the callback.
public class ResourceLoadHandler<T> where T : UnityEngine.Object
{
	private AsyncOperationHandle<T> m_handle;
	private int m_generation;

	public string lastPath { get; private set; }

	public void Load(string path, Action<T> callback)
	{
		Unload();
		lastPath = path;
		int generation = ++m_generation;
		m_handle = ResourcesWrapper.LoadAsync<T>(path, asset =>
		{
			if (generation == m_generation)
				callback.SafeCall(asset);
		});
	}

	public void Unload()
	{
		m_generation++;
		lastPath = null;
		if (m_handle.IsValid())
			ResourcesWrapper.UnloadAsset(m_handle);
		m_handle = default(AsyncOperationHandle<T>);
	}
}
