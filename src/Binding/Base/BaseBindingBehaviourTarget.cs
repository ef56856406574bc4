using System.Collections.Generic;
using UnityEngine;

namespace Binding.Base
{
	// A screen whose Property fields its view binds to; it keeps the selection of its navigable elements.
	public class BaseBindingBehaviourTarget : BaseContext
	{
		[DI.Dependency]
		protected GameManager m_gameManager;

		private ElementNavigate m_selectedNavigate;

		public List<ElementNavigate> navElements { get; } = new List<ElementNavigate>();

		// which of its layouts the screen's view shows
		public int state { get; set; }

		// whether the screen's view has been built (it is, once the screen has been shown)
		public bool uiBuilded { get; private set; }

		public ElementNavigate selectedNavigate => m_selectedNavigate;

		public GameObject selectedItem
		{
			get { return m_selectedNavigate != null ? m_selectedNavigate.gameObject : null; }
			set
			{
				ElementNavigate navigate = value != null ? value.GetComponent<ElementNavigate>() : null;
				if (navigate == m_selectedNavigate)
				{
					return;
				}
				if (m_selectedNavigate != null)
				{
					m_selectedNavigate.Deselect(false);
				}
				m_selectedNavigate = navigate;
				if (navigate != null && !navigate.selected)
				{
					navigate.Select(false);
				}
			}
		}

		protected override void OnActivate()
		{
			base.OnActivate();
			navElements.Clear();
			navElements.AddRange(GetComponentsInChildren<ElementNavigate>());
			uiBuilded = true;
		}

		public virtual bool IsAllowNavigation()
		{
			return true;
		}

		public virtual void SelectionMove(NavigateDirection direction)
		{
			if (m_selectedNavigate == null || !m_selectedNavigate.Move(direction))
			{
				OnFailedMoveSelection(direction);
			}
		}

		protected virtual void OnFailedMoveSelection(NavigateDirection direction)
		{
		}

		public void SubmitCurrentSelected()
		{
			if (m_selectedNavigate != null)
			{
				m_selectedNavigate.Submit();
			}
		}
	}
}
