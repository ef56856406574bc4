using Binding.Base;
using GameInput;
using UnityEngine;
using UnityEngine.UI;
using Action = System.Action;

namespace Binding.Components
{
	// A hint button bound to an input action: it shows the hint and the bound element, and pressing the
	// action (a hotkey while the button is shown) or clicking it runs its action.
	public class ActionElementBinding : BehaviourBindingTarget
	{
		public Image clickEffectImage;

		public readonly StringProperty hint = new StringProperty();
		public readonly SpriteProperty bindSprite = new SpriteProperty();

		private Action m_action;
		private bool m_registered;

		public ActionType actionType { get; private set; }

		public void SetData(string hintText, ActionType type, Action action)
		{
			Unregister();
			hint.value = hintText;
			actionType = type;
			m_action = action;
			InputManager input = InputManager.instance;
			bindSprite.value = input != null ? GetSpriteBindElement(input.GetActionActiveBind(type)) : null;
			if (isActiveAndEnabled)
			{
				Register();
			}
		}

		private void OnEnable()
		{
			if (m_action != null)
			{
				Register();
			}
		}

		private void OnDisable()
		{
			Unregister();
		}

		private void Register()
		{
			if (!m_registered)
			{
				m_registered = true;
				HotkeyManager.RegisterHotkey(this);
			}
		}

		private void Unregister()
		{
			if (m_registered)
			{
				m_registered = false;
				HotkeyManager.UnregisterHotkey(this);
			}
		}

		// gives the button back to its pool
		public void Release()
		{
			Unregister();
			m_action = null;
			gameObject.SetActive(false);
		}

		public HotkeyManager.HotKeyAction GetHotkey()
		{
			return new HotkeyManager.HotKeyAction(m_action, actionType, hint.value, true, false);
		}

		public BaseContext GetParentBaseContext()
		{
			return GetComponentInParent<BaseContext>(true);
		}

		public void OnClick()
		{
			InputManager.instance.PlayActionElementBindingPressedEffect(this, m_action);
		}

		public void OnClickNoEffect()
		{
			m_action.SafeCall();
		}

		// the picture of the element a bind uses, for the current kind of pad
		public static Sprite GetSpriteBindElement(BindElement bind)
		{
			ActionElementResources resources = ActionElementResources.instance;
			return resources != null ? resources.GetElementSprite(ActionElementResources.TypeElementAction.Default, bind) : null;
		}
	}
}
