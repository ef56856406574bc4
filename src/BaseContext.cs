using System.Collections.Generic;
using UnityEngine;

// A screen (context) of a state's ContextOwner: it is shown and hidden by its owner, which calls
// OnActivate and OnDeactivate, and its [GameHotkey] methods work while it is shown.
[RequireComponent(typeof(RectTransform))]
public class BaseContext : MonoBehaviour
{
	private readonly List<HotkeyManager.HotKeyAction> m_hotkeys = new List<HotkeyManager.HotKeyAction>();
	private bool m_isHotkeyBlocker;
	private bool m_isRaycastBlocker;

	protected UITopPanelContext m_topPanelContext;
	protected UIBottomPanelContext m_bottomPanelContext;

	public ContextOwner owner { get; internal set; }

	public bool isActive { get; private set; }

	internal void Activate()
	{
		isActive = true;
		HotkeyManager.CollectHotkeys(this, m_hotkeys, ref m_isHotkeyBlocker, ref m_isRaycastBlocker);
		HotkeyManager.RegisterHotkeys(this, m_hotkeys);
		OnActivate();
	}

	internal void Deactivate()
	{
		isActive = false;
		HotkeyManager.UnregisterHotkeys(this);
		OnDeactivate();
	}

	internal bool Escape()
	{
		return OnEscape();
	}

	protected virtual void OnActivate()
	{
	}

	protected virtual void OnDeactivate()
	{
	}

	// true when the context handled the escape itself
	protected virtual bool OnEscape()
	{
		return false;
	}

	protected virtual void OnDestroy()
	{
		if (isActive)
		{
			HotkeyManager.UnregisterHotkeys(this);
		}
	}

	public void Hide()
	{
		if (owner != null)
		{
			owner.Hide(this);
		}
	}

	public bool IsHotkeyBlocker()
	{
		return m_isHotkeyBlocker;
	}

	public bool IsRaycastBlocker()
	{
		return m_isRaycastBlocker;
	}

	public virtual bool IsHotkeysEnabled()
	{
		return true;
	}

	// whether the context is one of the panels that this context shows with it
	public virtual bool IsTopOrBottomContext(BaseContext context)
	{
		return context != null && (context == m_topPanelContext || context == m_bottomPanelContext);
	}

	public void BringForwardByDepth()
	{
		transform.SetAsLastSibling();
	}

	protected UITopPanelContext ShowTopPanel(ETopPanelState state, string title = null, HeaderActionData[] actions = null)
	{
		m_topPanelContext = UITopPanelContext.Show(owner);
		if (m_topPanelContext != null)
		{
			m_topPanelContext.ShowPanel(state, title, actions);
		}
		return m_topPanelContext;
	}

	protected void HideTopPanel()
	{
		if (m_topPanelContext != null)
		{
			m_topPanelContext.HidePanel();
		}
	}

	protected UIBottomPanelContext ShowBottomPanel(IReadOnlyList<ActionHintData> actions, IReadOnlyList<HintOnlyData> hintOnlies = null)
	{
		m_bottomPanelContext = UIBottomPanelContext.Show(owner, actions, hintOnlies);
		return m_bottomPanelContext;
	}

	protected UIBottomPanelContext ShowBottomPanel(params ActionHintData[] actions)
	{
		return ShowBottomPanel(actions, null);
	}

	protected void HideBottomPanel()
	{
		owner?.Hide<UIBottomPanelContext>();
	}
}
