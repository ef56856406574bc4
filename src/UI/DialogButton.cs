using Binding;
using Binding.Base;

namespace UI
{
	// A button of a dialog (UIBaseDialogContext builds one from each DialogButtonData): its text, whether the
	// dialog's navigation has it selected, and its action on click. A button without an action closes the dialog.
	public class DialogButton : BehaviourBindingTarget
	{
		public readonly StringProperty text = new StringProperty(string.Empty);
		public readonly BoolProperty selected = new BoolProperty(false);

		private UIBaseDialogContext m_dialog;
		private System.Action m_action;

		public void SetData(UIBaseDialogContext dialog, DialogButtonData data)
		{
			m_dialog = dialog;
			m_action = data != null ? data.action : null;
			text.value = data != null ? data.text : string.Empty;
		}

		public void OnClick()
		{
			if (m_action != null)
			{
				m_action.SafeCall();
				return;
			}
			if (m_dialog != null)
				m_dialog.Hide();
		}
	}
}
