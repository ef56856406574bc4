using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameInput;
using Binding.Base;
#pragma warning disable 649
[GameHotkeyBlocker(true)]
public class UIConsoleUGUIContext : BaseBindingBehaviourTarget
{
	[SerializeField]
	private TMPro.TMP_InputField m_commandLine;
	[SerializeField]
	private Text m_textHistory;
	[SerializeField]
	private ScrollRect m_scrollRect;

	private float m_curScrollSpeed = 0;
	private float m_lastScrollTime = 0;

	private System.Text.StringBuilder m_histroyStringBuilder = new System.Text.StringBuilder();
	private int m_lastHistoryGeneration = -1;
	private string m_activeFilter = string.Empty;
	static bool m_canShowDebugConsole = true;
#if UNITY_IPHONE || UNITY_ANDROID
	TouchScreenKeyboard m_keyboard;
#endif

	void Awake()
	{
#if UNITY_IPHONE || UNITY_ANDROID
		m_keyboard = TouchScreenKeyboard.Open("default");
#if UNITY_IPHONE && !UNITY_EDITOR
		KeyboardManager.SetupToolbar(gameObject.transform as RectTransform, OnReceiveInputText);
#endif //UNITY_IPHONE && !UNITY_EDITOR
#endif //UNITY_IPHONE || UNITY_ANDROID
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		BringForwardByDepth();
		if (m_canShowDebugConsole == false)
		{
			gameObject.SetActive(m_canShowDebugConsole);
		}
	}

	public static void Toggle(ContextOwner owner)
	{
		if (owner == null)
		{
			GameLog.Print(AlertLevel.Error, "UIConsoleContext", "Toggle(owner == null)");
			return;
		}

		if (m_canShowDebugConsole == false)
		{
			return;
		}

		UIConsoleUGUIContext ctx = owner.Get<UIConsoleUGUIContext>();
		if (ctx && ctx.isActive)
		{
			ctx.Hide();
		}
		else
		{
			ctx = owner.Push<UIConsoleUGUIContext>();
			ctx.m_commandLine.text = string.Empty;
			ctx.m_scrollRect.verticalNormalizedPosition = 0.0f;
			ctx.SetFocusInput();
		}
	}

	[GameHotkey(ActionType.MenuLayerSeparator)]
	public void Empty()
	{
	}

	protected override bool OnEscape()
	{
		Hide();
		return true;
	}

	void ResetCaret()
	{
		m_commandLine.MoveTextEnd(false);
	}

	void SetFocusInput()
	{
		m_commandLine.ActivateInputField();
		ResetCaret();
	}

	void OnReceiveInputText(string text)
	{
		m_commandLine.text = text;
		ResetCaret();
	}

	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			m_commandLine.text = GameConsole.TabPressed(m_commandLine.text);
			ResetCaret();
		}

		if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			m_commandLine.text = GameConsole.UpPressed();
            ResetCaret();
        }
		if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			m_commandLine.text = GameConsole.DownPressed();
			ResetCaret();
		}

		//scrolling
		if (Input.GetKey(KeyCode.PageUp))
		{
			ScrollLog(-1);
		}
		if (Input.GetKey(KeyCode.PageDown))
		{
			ScrollLog(1);
		}

		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
#if UNITY_IPHONE || UNITY_ANDROID
			if (m_keyboard != null)
				m_commandLine.text = m_keyboard.text;
#endif //UNITY_IPHONE || UNITY_ANDROID
			if (!string.IsNullOrEmpty(m_commandLine.text))
			{
				OnSubmit(m_commandLine.text);
			}
		}

		if (InputManager.GetLockedInputObject() != m_commandLine)
		{
			InputManager.LockInput(m_commandLine);
		}

		if(m_commandLine.isFocused == false)
		{
			SetFocusInput();
		}

		//region Update Filter
		if(m_commandLine.text.Length > 0 && (m_commandLine.text[0] == '>'))
		{
			var filter = m_commandLine.text.Substring(1);
			if (filter != m_activeFilter)
			{
				m_activeFilter = filter;
				m_lastHistoryGeneration = 0;
			}
		}
		else if(m_activeFilter.Length > 0)
		{
			m_activeFilter = string.Empty;
			m_lastHistoryGeneration = 0;
		}
		//endregion Update Filter

		if (m_lastHistoryGeneration != GameConsole.displayGeneration)
		{
			m_lastHistoryGeneration = GameConsole.displayGeneration;

			//update text
			m_histroyStringBuilder.Clear();
			for (int i = 0; i < GameConsole.display.Count; i++)
			{
				string strCursor = GameConsole.display[i];
				int count = GameConsole.displayLineCounter[i];
				if (count > 0)
					strCursor = string.Format("{0}({1})", strCursor, count);

				if (m_activeFilter.Length == 0)
					m_histroyStringBuilder.AppendLine(strCursor);
				else if (strCursor.Contains(m_activeFilter))
					m_histroyStringBuilder.AppendLine(strCursor.Replace(m_activeFilter, string.Format("<b>{0}</b>", m_activeFilter)));
			}

			//to prevent 'Can't create texture because its width is bigger than maximum supported value'
			//crop text if there is so much text for single Text element
			if (m_histroyStringBuilder.Length > 16250)
			{
				m_histroyStringBuilder.Remove(0, m_histroyStringBuilder.Length - 16250);
			}

			if (m_histroyStringBuilder.Length > 0)
				m_histroyStringBuilder.Remove(m_histroyStringBuilder.Length - 1, 1);    // remove last empty line
			m_textHistory.text = m_histroyStringBuilder.ToString();
			m_scrollRect.verticalNormalizedPosition = 0.0f;
		}
	}

	void ScrollLog(int offset)
	{
		int lineCount = GameConsole.display.Count - 10;
		if (lineCount <= 0)
			return;
		const float strongScrollTime = 0.5f;
		const float strongScrollKeyHeldTime = 0.7f;
		float verticalScrollSpeed = strongScrollKeyHeldTime / lineCount;
		float maxScrollSpeed = verticalScrollSpeed * 10;
		float time = Time.unscaledTime;
		if (time - m_lastScrollTime > strongScrollTime)
			m_curScrollSpeed = verticalScrollSpeed;
		else
		{
			m_curScrollSpeed *= 1.1f;
			if (m_curScrollSpeed > maxScrollSpeed)
				m_curScrollSpeed = maxScrollSpeed;
		}
		m_lastScrollTime = time;
		m_scrollRect.verticalNormalizedPosition -= offset * m_curScrollSpeed;
	}

	void OnSubmit(string command)
	{
		GameConsole.UserCommand(command.Trim(), false);
		m_commandLine.text = string.Empty;
	}

	public void OnDisable()
	{
		if (InputManager.GetLockedInputObject() == m_commandLine)
		{
			InputManager.LockInput(null);
		}
	}
}
#pragma warning restore 649
