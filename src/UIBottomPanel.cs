/*
 * Builds the bottom hint bar from two kinds of entry: action hints, each tied to an input action
 * and a callback, and hints that only show text. Show finds or adds the panel on an owner, clears
 * it, refills it and brings it forward. Action hints come from AEBPool, which reuses any hint
 * whose GameObject is inactive before instantiating the prefab. Text-only hints live in a list
 * sized through GOPool. Clear releases or deactivates entries rather than destroying them, so
 * instances carry over between Show calls.
 */
using System;
using System.Collections.Generic;
using Binding.Base;
using Binding.Components;
using UnityEngine;

public class AEBPool
{
	/// <summary>
	/// Every hint instantiated so far stays here, and an entry counts as free whenever its
	/// GameObject is inactive; 10 is only the starting capacity.
	/// </summary>
	private List<ActionElementBinding> m_hints = new List<ActionElementBinding>(10);

	public ActionElementBinding AllocateNext(GameObject prefabHint, Transform hintsContainer)
	{
		for (int i = 0; i < m_hints.Count; i++)
		{
			var hint = m_hints[i];
			// The first inactive hint in list order wins and is reactivated; a new instance is
			// created only when none is free.
			if (hint.gameObject.activeSelf == false)
			{
				hint.gameObject.SetActive(true);
				return hint;
			}
		}

		var newHint = GameObject.Instantiate(prefabHint, hintsContainer).GetComponent<ActionElementBinding>();
		if (newHint != null)
		{
			m_hints.Add(newHint);
			return newHint;
		}

		return null;
	}

	public void Clear()
	{
		foreach (var actionElementBinding in m_hints)
		{
			actionElementBinding.Release();
		}
	}

	public void ReleaseElement(ActionElementBinding hint)
	{
		hint.Release();
	}

	public ActionElementBinding GetElement(GameInput.ActionType typeAction)
	{
		// Only hints active in the hierarchy match, so released ones are skipped; when two active
		// hints share an action type, the earlier one in the pool is returned.
		return m_hints.Find(x => x.actionType == typeAction && x.gameObject.activeInHierarchy);
	}
}

public class UIBottomPanelContext : BaseBindingBehaviourTarget
{
	public GameObject prefabHint;
	[SerializeField] private BottomOnlyHint m_prefabOnlyHint;
	[SerializeField] private Transform hintsContainer;
	[SerializeField] private Transform hintsOnlyContainer;

	private AEBPool m_aebPool = new AEBPool();
	private List<BottomOnlyHint> m_onlyHintsPool = new List<BottomOnlyHint>();

	public static UIBottomPanelContext Show(ContextOwner owner, IReadOnlyList<ActionHintData> actions,
		IReadOnlyList<HintOnlyData> hintOnlies = null)
	{
		if (owner == null)
		{
			UIUtils.LogNullReference(nameof(UIBottomPanelContext) + "." + nameof(Show), nameof(owner));
			return null;
		}

		// Reuses the panel that is already active instead of adding a second one; the Clear that
		// follows drops the previous hints.
		UIBottomPanelContext context = owner.IsActive<UIBottomPanelContext>()
			? owner.Get<UIBottomPanelContext>()
			: owner.Add<UIBottomPanelContext>();

		if (context != null)
		{
			context.Clear();

			// actions must not be null; each entry adds one hint, in list order.
			foreach (ActionHintData data in actions)
			{
				context.AddElement(data.hint, data.type, data.action);
			}

			if (hintOnlies != null && hintOnlies.Count > 0)
			{
				context.AddOnlyHints(hintOnlies);
			}

			context.BringForwardByDepth();
		}

		return context;
	}

	ActionElementBinding InstantiateHint(string hint, GameInput.ActionType actionType, Action action)
	{
		// Without a prefab no hint is made and AddElement returns null.
		if (prefabHint == null)
		{
			return null;
		}

		var newHint = m_aebPool.AllocateNext(prefabHint, hintsContainer);
		if (newHint != null)
		{
			newHint.SetData(hint, actionType, action);
		}

		return newHint;
	}

	public void Clear()
	{
		m_aebPool.Clear();

		for (int i = 0; i < m_onlyHintsPool.Count; i++)
		{
			m_onlyHintsPool[i].gameObject.SetActive(false);
		}
	}

	public void RemoveElement(ActionElementBinding hint)
	{
		m_aebPool.ReleaseElement(hint);
	}

	public ActionElementBinding AddElement(string hintText, GameInput.ActionType typeAction, Action action)
	{
		return InstantiateHint(hintText, typeAction, action);
	}

	public void AddOnlyHints(IReadOnlyList<HintOnlyData> hintOnlyDatas)
	{
		// The pool is sized to Count items, and the loop below indexes it from 0 up to that count;
		// the second callback only deactivates an item.
		GOPool.Allocate(m_prefabOnlyHint,
			ref m_onlyHintsPool,
			hintOnlyDatas.Count,
			item => { },
			item => { item.gameObject.SetActive(false); });
		for (int i = 0; i < hintOnlyDatas.Count; i++)
		{
			var newHint = m_onlyHintsPool[i];
			newHint.SetHintText(hintOnlyDatas[i].hint);
			// Entries hidden by an earlier Clear are shown again here.
			if (newHint.gameObject.activeSelf == false)
			{
				newHint.gameObject.SetActive(true);
			}
		}
	}

	public ActionElementBinding GetElement(GameInput.ActionType typeAction)
	{
		return m_aebPool.GetElement(typeAction);
	}
}
