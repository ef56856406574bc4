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
