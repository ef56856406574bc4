using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The screens of a state. Pushed screens form layers: a push adds to the top layer, a push that hides
// the stack starts a new layer and hides the one below until it is closed. Added screens are overlays
// outside the stack (background, top and bottom panels). A screen is made from its prefab once and kept.
public class ContextOwner
{
	private const string PREFABS_PATH = "Prefabs/UI/Contexts/";

	private class Layer
	{
		public readonly List<BaseContext> contexts = new List<BaseContext>();
		public readonly List<BaseContext> hiddenOverlays = new List<BaseContext>();
	}

	private readonly Transform m_root;
	private readonly Dictionary<string, BaseContext> m_cache = new Dictionary<string, BaseContext>();
	private readonly List<Layer> m_layers = new List<Layer>();
	private readonly List<BaseContext> m_overlays = new List<BaseContext>();

	public event Action<BaseContext> onTopContextChanged;

	public ContextOwner(Transform parent)
	{
		var root = new GameObject("Contexts");
		root.AddComponent<RectTransform>();
		root.transform.SetParent(parent, false);
		m_root = root.transform;
	}

	public BaseContext topContext
	{
		get
		{
			for (int i = m_layers.Count - 1; i >= 0; i--)
			{
				List<BaseContext> contexts = m_layers[i].contexts;
				if (contexts.Count > 0)
				{
					return contexts[contexts.Count - 1];
				}
			}
			return null;
		}
	}

	public T Get<T>() where T : BaseContext
	{
		return m_cache.TryGetValue(typeof(T).Name, out BaseContext context) && context != null ? (T)context : null;
	}

	public bool IsActive<T>() where T : BaseContext
	{
		T context = Get<T>();
		return context != null && context.isActive;
	}

	// makes the screen without showing it
	public T Preload<T>() where T : BaseContext
	{
		return (T)GetOrCreate(typeof(T));
	}

	public T Push<T>() where T : BaseContext
	{
		return (T)Push(GetOrCreate(typeof(T)));
	}

	public T HideStackAndPush<T>() where T : BaseContext
	{
		BaseContext context = GetOrCreate(typeof(T));
		StartLayer(context, false);
		return (T)Push(context);
	}

	// hides every pushed screen; the overlays stay: the race HUD goes on handling the panels pushed over it
	// (its player list, votes and competitions)
	public T HideAllAndPush<T>() where T : BaseContext
	{
		BaseContext context = GetOrCreate(typeof(T));
		StartLayer(context, false);
		return (T)Push(context);
	}

	public T Add<T>() where T : BaseContext
	{
		return (T)Add(typeof(T));
	}

	public BaseContext Add(Type type)
	{
		BaseContext context = GetOrCreate(type);
		if (!m_overlays.Contains(context))
		{
			m_overlays.Add(context);
		}
		Show(context);
		return context;
	}

	public void Hide<T>() where T : BaseContext
	{
		T context = Get<T>();
		if (context != null)
		{
			Hide(context);
		}
	}

	public void Hide(BaseContext context)
	{
		BaseContext top = topContext;
		m_overlays.Remove(context);
		for (int i = m_layers.Count - 1; i >= 0; i--)
		{
			Layer layer = m_layers[i];
			if (!layer.contexts.Remove(context))
			{
				continue;
			}
			if (layer.contexts.Count == 0 && i > 0)
			{
				m_layers.RemoveAt(i);
				if (i == m_layers.Count)
				{
					Reveal(m_layers[i - 1], layer);
				}
			}
			break;
		}
		Conceal(context);
		NotifyTopChanged(top);
	}

	public void Pop()
	{
		BaseContext top = topContext;
		if (top != null)
		{
			Hide(top);
		}
	}

	// forgets (and destroys) a screen made before, so the next use makes it again
	public void ClearFromCache(string name)
	{
		if (m_cache.TryGetValue(name, out BaseContext context))
		{
			m_cache.Remove(name);
			if (context != null)
			{
				// a screen of a hidden layer leaves its layer too
				Hide(context);
				UnityEngine.Object.Destroy(context.gameObject);
			}
		}
	}

	// hides every screen (when the state is left)
	public void HideAll()
	{
		BaseContext top = topContext;
		// a screen that closes may close others (a lock, its background): the lists are copied first
		foreach (Layer layer in m_layers.ToArray())
		{
			foreach (BaseContext context in layer.contexts.ToArray())
			{
				Conceal(context);
			}
		}
		foreach (BaseContext context in m_overlays.ToArray())
		{
			Conceal(context);
		}
		m_layers.Clear();
		m_overlays.Clear();
		NotifyTopChanged(top);
	}

	private BaseContext Push(BaseContext context)
	{
		BaseContext top = topContext;
		if (m_layers.Count == 0)
		{
			m_layers.Add(new Layer());
		}
		foreach (Layer layer in m_layers)
		{
			layer.contexts.Remove(context);
		}
		m_layers[m_layers.Count - 1].contexts.Add(context);
		Show(context);
		context.BringForwardByDepth();
		NotifyTopChanged(top);
		return context;
	}

	private void StartLayer(BaseContext context, bool hideOverlays)
	{
		var layer = new Layer();
		foreach (Layer below in m_layers)
		{
			below.contexts.Remove(context);
			foreach (BaseContext hidden in below.contexts)
			{
				Conceal(hidden);
			}
		}
		if (hideOverlays)
		{
			foreach (BaseContext overlay in m_overlays)
			{
				Conceal(overlay);
				layer.hiddenOverlays.Add(overlay);
			}
			m_overlays.Clear();
		}
		m_layers.RemoveAll(l => l.contexts.Count == 0 && l.hiddenOverlays.Count == 0);
		m_layers.Add(layer);
	}

	private void Reveal(Layer layer, Layer closed)
	{
		foreach (BaseContext overlay in closed.hiddenOverlays)
		{
			if (overlay != null && !m_overlays.Contains(overlay))
			{
				m_overlays.Add(overlay);
				Show(overlay);
			}
		}
		foreach (BaseContext context in layer.contexts.ToArray())
		{
			Show(context);
		}
	}

	private void NotifyTopChanged(BaseContext previous)
	{
		if (topContext != previous)
		{
			onTopContextChanged?.Invoke(previous);
		}
	}

	private void Show(BaseContext context)
	{
		if (context.isActive)
		{
			return;
		}
		context.gameObject.SetActive(true);
		context.Activate();
	}

	private void Conceal(BaseContext context)
	{
		if (context == null || !context.isActive)
		{
			return;
		}
		context.Deactivate();
		context.gameObject.SetActive(false);
	}

	private BaseContext GetOrCreate(Type type)
	{
		if (m_cache.TryGetValue(type.Name, out BaseContext context) && context != null)
		{
			return context;
		}
		// the screen's prefab, made inactive so that the screen wakes when it is first shown
		var prefab = (BaseContext)Resources.Load(PREFABS_PATH + type.Name, type);
		prefab.gameObject.SetActive(false);
		context = (BaseContext)UnityEngine.Object.Instantiate(prefab, m_root, false);
		context.name = type.Name;
		context.owner = this;
		m_cache[type.Name] = context;
		DI.DependencyInjector.MakeDependenciesInjected(context);
		InjectContexts(context);
		return context;
	}

	// fills the [ContextDependency] fields with the owner's screens of their types
	private void InjectContexts(BaseContext context)
	{
		for (Type type = context.GetType(); type != null && type != typeof(BaseContext); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (field.IsDefined(typeof(ContextDependencyAttribute), true))
				{
					field.SetValue(context, GetOrCreate(field.FieldType));
				}
			}
		}
	}
}
