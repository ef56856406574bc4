using Binding.Base;
using Action = System.Action;

namespace Binding.Components
{
	// A header tab of the top panel: clicking it selects it and runs its action.
	public class HeaderActionBinding : BehaviourBindingTarget
	{
		public readonly StringProperty text = new StringProperty();
		public readonly BoolProperty selected = new BoolProperty();

		private SwitcherActions m_switcher;
		private Action m_action;

		public int indexAction { get; set; }

		public void SetData(SwitcherActions switcher, string caption, Action action)
		{
			m_switcher = switcher;
			text.value = caption;
			m_action = action;
		}

		public void Select()
		{
			selected.value = true;
		}

		public void ResetSelection()
		{
			selected.value = false;
		}

		public void OnClick()
		{
			m_switcher?.ResetSelectionAndSetIndexOnly(indexAction);
			Select();
			m_action.SafeCall();
		}
	}
}
