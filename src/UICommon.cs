using UnityEngine;

// The scene object that holds the game's main UI canvas (screens and the start screen are put under it) and
// the chat window. One is made with a canvas of its own when the scene has none.
public class UICommon : MonoBehaviour
{
	private static UICommon m_instance;

	[SerializeField]
	private Canvas m_canvas;

	[SerializeField]
	private UIChatContext m_chat;

	public static UICommon instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<UICommon>();
				if (m_instance == null)
				{
					var go = new GameObject(nameof(UICommon));
					DontDestroyOnLoad(go);
					m_instance = go.AddComponent<UICommon>();
				}
			}
			return m_instance;
		}
	}

	// the chat window, if the scene has one
	public static UIChatContext chat
	{
		get
		{
			UICommon common = m_instance != null ? m_instance : FindObjectOfType<UICommon>();
			if (common == null)
				return null;
			if (common.m_chat == null)
				common.m_chat = common.GetComponentInChildren<UIChatContext>(true);
			return common.m_chat;
		}
	}

	public Canvas canvas
	{
		get
		{
			if (m_canvas == null)
			{
				m_canvas = GetComponentInChildren<Canvas>(true);
				if (m_canvas == null)
					m_canvas = gameObject.AddComponent<Canvas>();
			}
			return m_canvas;
		}
	}

	private void Awake()
	{
		if (m_instance != null && m_instance != this)
			return;
		m_instance = this;
	}

	private void OnDestroy()
	{
		if (m_instance == this)
			m_instance = null;
	}
}
