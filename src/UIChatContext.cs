/*
 * In-game chat window that receives network chat messages, formats them with clickable player
 * links and writes them to the output, and sends the player's typed text to the global, room or a
 * private channel. Incoming messages go from the NetworkChat handlers through Handler to
 * RecvMessage. Outgoing text goes from Update on Enter to OnSubmitInputHandle. Nick and id caches
 * link those two paths: nicks seen in incoming messages turn into links in outgoing text. An
 * ignore list lives in m_ignoreIds and is mirrored in the server's user data, the prefs and the
 * visible ignore list. Update arbitrates the global input lock between this window, its menus and
 * its input field, and in race mode fades the window in and out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Binding.Base;
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Order 1 makes this script's Awake and Update run after scripts left at the default order 0.
/// </summary>
[DefaultExecutionOrder(1)]
public class UIChatContext : BaseBindingBehaviourTarget, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Dropdown option for a send target. An invalid id marks a channel-wide target (Main or Room);
	/// a valid id marks a private conversation with that player.
	/// </summary>
	private class TargetItem : TMP_Dropdown.OptionData
	{
		public GameOverlay.PlayerId id;
		public NetworkChat.ChannelType channel;

		public TargetItem(GameOverlay.PlayerId id, string name, NetworkChat.ChannelType channel)
			: base(name)
		{
			this.id = id;
			this.channel = channel;
		}
	}

	/// <summary>
	/// Values are used as indexes, both for the user menu's child buttons in ShowUserMenu and in
	/// OnProcUserMenu, so the button order in the menu must follow this declaration order.
	/// </summary>
	public enum MenuAction
	{
		Ignore,
		OverlayProfile,
		Private,
		Unignore
	}

	/// <summary>
	/// Key for ignored player ids in the network chat user data; the code below passes the same "i"
	/// literal directly.
	/// </summary>
	public const string IGNORE_KEY = "i";

	[SerializeField]
	private TMPOutput m_output;

	[SerializeField]
	private TMP_InputField m_inputField;

	[SerializeField]
	private Scrollbar m_outputScrollbar;

	[SerializeField]
	private TMP_Dropdown m_targetDropdown;

	[SerializeField]
	private Dropdown m_fontSizeDropdown;

	[SerializeField]
	private GameObject m_userMenu;

	[SerializeField]
	private GameObject m_settingsMenu;

	[SerializeField]
	private GameObject m_blackList;

	[SerializeField]
	private ChatIgnoreList m_ignoreList;

	[Header("Rects")]
	[SerializeField]
	private RectTransform m_chatWndRect;

	[SerializeField]
	private RectTransform m_garageRect;

	[SerializeField]
	private RectTransform m_raceRect;

	[SerializeField]
	private RectTransform m_textSizeSettingRect;

	/// <summary>
	/// Outgoing messages longer than this many characters are cut to it in OnSubmitInputHandle.
	/// </summary>
	private const int SYMBOL_LENGTH = 250;

	/// <summary>
	/// Seconds the hotkeys are put to sleep after Enter submits a message, so the same key press
	/// does not also fire a hotkey.
	/// </summary>
	private const float SLEEP_TIME_AFTER_MESSAGE = 0.15f;

	/// <summary>
	/// Player and nick that the last link click was about; the user menu actions in OnProcUserMenu
	/// act on them.
	/// </summary>
	private GameOverlay.PlayerId m_userMenuId;

	private string m_userMenuNick = "";

	/// <summary>
	/// Static, so it is shared by every instance and readable by TryGetChatNickName; it holds the
	/// nick last shown for each id, including any "#" suffix.
	/// </summary>
	private static Dictionary<GameOverlay.PlayerId, string> m_lastIdsNick = new Dictionary<GameOverlay.PlayerId, string>();

	private List<TargetItem> m_targetList = new List<TargetItem>();

	/// <summary>
	/// Scratch list reused by UpdateTargetChannelList, so a target is never removed from
	/// m_targetList while that list is being enumerated.
	/// </summary>
	private List<TargetItem> m_targetsToRemove = new List<TargetItem>();

	/// <summary>
	/// Ignored ids mapped to nicks. The nick is empty until the overlay reports the name after a
	/// reconnect.
	/// </summary>
	private Dictionary<GameOverlay.PlayerId, string> m_ignoreIds = new Dictionary<GameOverlay.PlayerId, string>();

	/// <summary>
	/// Reverse of m_lastIdsNick; used to spot a nick shared by two ids and to turn typed nicks into
	/// links.
	/// </summary>
	private Dictionary<string, GameOverlay.PlayerId> m_lastNickIds = new Dictionary<string, GameOverlay.PlayerId>();

	/// <summary>
	/// Target that outgoing text is sent to; it starts as the main target at index 0.
	/// </summary>
	private TargetItem m_setectedTarget;

	private CanvasGroup m_canvasGroup;

	private Camera m_camera;

	/// <summary>
	/// Static and assigned in Awake, so TryGetChatNickName works only after some instance has
	/// woken.
	/// </summary>
	private static GamePrefs m_prefs;

	private bool m_raceMode;

	private bool m_isFocusedInput;

	private bool m_isHover;

	private bool m_active;

	private bool m_initialized;

	/// <summary>
	/// Looks in the nicks seen in chat first, then in the ignored players saved in prefs; returns
	/// null when neither has the id.
	/// </summary>
	public static string TryGetChatNickName(GameOverlay.PlayerId playerId)
	{
		string value;
		if (!m_lastIdsNick.TryGetValue(playerId, out value))
		{
			m_prefs.globals.chatIgnoredPlayers.TryGetValue(playerId, out value);
		}
		return value;
	}

	/// <summary>
	/// Until m_initialized is set near the end, SetVisible does nothing, so the final
	/// SetVisible(false) is the first call that hides the window.
	/// </summary>
	private void Awake()
	{
		m_canvasGroup = GetComponentInChildren<CanvasGroup>(true);
		m_prefs = DI.DependencyInjector.Resolve<GamePrefs>();
		BaseGameState.escapeHandlers += EscapeHandled;
		GameEvents.OnGameEngineStart.Subscribe(GameEventFlag.OneCall, OnGameEngineStart);
		GameOverlay.Overlay.OnUserNameUpdate.Subscribe(GameEventFlag.Global, OnUserNameUpdate_Overplay);
		// Creates the main Global target, so index 0 of the target list is the channel target from
		// here on.
		m_setectedTarget = SafeGetMainTargetItem();
		m_targetDropdown.onValueChanged.AddListener(OnSelectedTarget);
		m_fontSizeDropdown.ClearOptions();
		m_fontSizeDropdown.AddOptions(new List<string> { "16", "18", "20", "22", "24" });
		m_fontSizeDropdown.onValueChanged.AddListener(OnChangeFontSize);
		Canvas componentInParent = base.gameObject.GetComponentInParent<Canvas>();
		// Screen-space overlay canvases need a null camera for screen-to-world conversion; every
		// other render mode uses the canvas camera.
		m_camera = ((componentInParent.renderMode != RenderMode.ScreenSpaceOverlay) ? componentInParent.worldCamera : null);
		TMPLink component = m_output.GetComponent<TMPLink>();
		if ((bool)component)
		{
			component.onClickLink += OnClickLink;
		}
		GameOverlay.Overlay.OnReady += ApplyFontSize;
		m_initialized = true;
		m_userMenu.SetActive(false);
		m_settingsMenu.SetActive(false);
		m_blackList.SetActive(false);
		SetVisible(false);
	}

	private void OnEnable()
	{
		DeselectInput();
		m_isHover = false;
	}

	/// <summary>
	/// Releases the input lock if this window or its field holds it, so a hidden chat does not keep
	/// blocking game input.
	/// </summary>
	private void OnDisable()
	{
		if (GameInput.InputManager.GetLockedInputObject() == m_inputField || GameInput.InputManager.GetLockedInputObject() == this)
		{
			GameInput.InputManager.LockInput(null);
		}
		DeselectInput();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		BaseGameState.escapeHandlers -= EscapeHandled;
		GameEvents.OnGameEngineStart.Unsubscribe(OnGameEngineStart);
		GameOverlay.Overlay.OnUserNameUpdate.Unsubscribe(OnUserNameUpdate_Overplay);
		NetworkChat.UnregisterHandler(NetworkChat.ChannelType.Main, MainHandler);
		NetworkChat.UnregisterHandler(NetworkChat.ChannelType.Room, MainHandler);
		NetworkChat.UnregisterHandler(NetworkChat.ChannelType.Private, PrivateHandler);
		LocalizationService.onLanguageChanged -= OnLocalizationChanged;
	}

	/// <summary>
	/// Ignored ids loaded on reconnect start with empty nicks; when the overlay reports the real
	/// name, the entry is re-added so the visible list shows it.
	/// </summary>
	private void OnUserNameUpdate_Overplay(GameOverlay.Overlay.UserInfo user)
	{
		if (m_ignoreIds.ContainsKey(user.userId))
		{
			AddToIgnoreList(user.userId, user.name);
		}
	}

	/// <summary>
	/// Subscribed with OneCall in Awake, so handlers and the language listener are registered once,
	/// when the engine first starts.
	/// </summary>
	private void OnGameEngineStart(GameEvents.EventInfo e)
	{
		NetworkChat.RegisterHandler(NetworkChat.ChannelType.Main, MainHandler, false);
		NetworkChat.RegisterHandler(NetworkChat.ChannelType.Room, MainHandler, false);
		NetworkChat.RegisterHandler(NetworkChat.ChannelType.Private, PrivateHandler, false);
		NetworkChat.RegisterConnectedHandler(NetworkChat.ChannelType.Private, PrivateConnectedHandler, false);
		LocalizationService.onLanguageChanged += OnLocalizationChanged;
	}

	/// <summary>
	/// Clears the shown history and registers the Main and Private-connected handlers again with
	/// the flag set to true, unlike the start-up registration.
	/// </summary>
	private void OnLocalizationChanged()
	{
		m_output.ClearTextField();
		NetworkChat.RegisterHandler(NetworkChat.ChannelType.Main, MainHandler, true);
		NetworkChat.RegisterConnectedHandler(NetworkChat.ChannelType.Private, PrivateConnectedHandler, true);
	}

	/// <summary>
	/// A show request only succeeds while the chat is active, and then it follows the
	/// chatSingleplayer pref; for example active with the pref off stays hidden. A hide request
	/// always hides.
	/// </summary>
	public void SetVisible(bool visible)
	{
		if (!m_initialized)
		{
			return;
		}
		if (visible)
		{
			if (m_active)
			{
				visible = m_prefs.globals.chatSingleplayer;
			}
			base.gameObject.SetActive(visible && m_active);
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Race mode is decided by the current main state. When the window ends up hidden, the layout
	/// steps are skipped; otherwise the window is placed in the race or garage area and starts
	/// transparent in race mode, where Update fades it in.
	/// </summary>
	public void SetActive(bool active, RectTransform zone = null)
	{
		BaseState mainCurrent = States.mainCurrent;
		m_active = active;
		m_raceMode = mainCurrent is BaseRaceModeState;
		SetVisible(m_active);
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		RefreshMainTarget();
		m_chatWndRect.TieToParent(m_raceMode ? m_raceRect : m_garageRect);
		m_canvasGroup.alpha = (m_raceMode ? 0f : 1f);
		m_outputScrollbar.value = 0f;
	}

	/// <summary>
	/// Returns the main target, creating it when the list is empty.
	/// </summary>
	private TargetItem SafeGetMainTargetItem()
	{
		if (m_targetList.Count > 0)
		{
			return m_targetList[0];
		}
		return AddTarget(GameOverlay.PlayerId.Invalid, LocalizationKeys.cht_global.Localized(), NetworkChat.ChannelType.Main);
	}

	/// <summary>
	/// Relabels the main target to match the current state without adding or removing targets.
	/// </summary>
	private void RefreshMainTarget()
	{
		TargetItem targetItem = SafeGetMainTargetItem();
		BaseState baseState = States.mainCurrent;
		bool flag = baseState is BaseRaceModeState;
		// In this state the main target sends to the room channel. In any other race state the
		// Main channel's state is first set from the chatSingleplayer pref.
		if (baseState is SyncNetFreerideRaceModeState)
		{
			targetItem.text = LocalizationKeys.cht_room.Localized().ToUpper();
			targetItem.channel = NetworkChat.ChannelType.Room;
		}
		else
		{
			if (flag)
			{
				NetworkChat.SetMainState(m_prefs.globals.chatSingleplayer);
			}
			targetItem.text = LocalizationKeys.cht_global.Localized().ToUpper();
			targetItem.channel = NetworkChat.ChannelType.Main;
		}
		m_targetDropdown.RefreshShownValue();
	}

	/// <summary>
	/// Returns null, and adds nothing, for the local player's own id. A new target is appended and
	/// selected in the dropdown.
	/// </summary>
	private TargetItem AddTarget(GameOverlay.PlayerId id, string nick, NetworkChat.ChannelType channel)
	{
		if (!id.IsInvalid && id == GameOverlay.Overlay.playerId)
		{
			return null;
		}
		TargetItem targetItem = new TargetItem(id, UIUtils.ConvertNGUIToTMPTags(nick), channel);
		m_targetList.Add(targetItem);
		RefreshTargetsList(_selectLast: true);
		return targetItem;
	}

	/// <summary>
	/// Drops targets whose player is now ignored. If any was dropped, selection falls back to index
	/// 0, the main target, so m_setectedTarget never points at a removed item.
	/// </summary>
	private void UpdateTargetChannelList()
	{
		m_targetsToRemove.Clear();
		foreach (TargetItem target in m_targetList)
		{
			if (IsPlayerIgnored(target.id))
			{
				m_targetsToRemove.Add(target);
			}
		}
		bool num = m_targetsToRemove.Count > 0;
		foreach (TargetItem item in m_targetsToRemove)
		{
			m_targetList.Remove(item);
		}
		RefreshTargetsList(_selectLast: false);
		if (num)
		{
			OnSelectedTarget(0);
		}
	}

	/// <summary>
	/// Rebuilds the dropdown from m_targetList, selecting either the last or the first entry. With
	/// only the main target the dropdown is locked.
	/// </summary>
	private void RefreshTargetsList(bool _selectLast)
	{
		m_targetDropdown.ClearOptions();
		m_targetDropdown.AddOptions(new List<TMP_Dropdown.OptionData>(m_targetList.ToArray()));
		m_targetDropdown.value = ((!_selectLast) ? 0 : (m_targetList.Count - 1));
		m_targetDropdown.RefreshShownValue();
		m_targetDropdown.interactable = m_targetList.Count > 1;
	}

	/// <summary>
	/// index is a button position that is cast to MenuAction; see the enum's ordering rule.
	/// </summary>
	public void OnProcUserMenu(int index)
	{
		HideUserMenu();
		MenuAction menuAction = (MenuAction)index;
		switch (menuAction)
		{
		case MenuAction.Private:
		{
			// Opens a private target only if this player has none yet; otherwise nothing changes.
			TargetItem found = m_targetList.Find((TargetItem x) => x.id == m_userMenuId);
			if (found == null)
			{
				AddTarget(m_userMenuId, m_userMenuNick, NetworkChat.ChannelType.Private);
			}
			break;
		}
		case MenuAction.Ignore:
		{
			// Ignoring stores the player in the overlay name cache, the local ignore list, the
			// server user data and prefs, and then removes already shown lines that contain the id
			// string.
			GameOverlay.Overlay.instance.SetUserName(m_userMenuId, m_userMenuNick);
			AddToIgnoreList(m_userMenuId, m_userMenuNick);
			string value = m_userMenuId.ToString();
			NetworkChat.AddUserData("i", value);
			m_prefs.globals.chatIgnoredPlayers[m_userMenuId] = m_userMenuNick;
			m_output.RemoveLines(value);
			break;
		}
		case MenuAction.Unignore:
			RemoveFromIgnoreList(m_userMenuId);
			break;
		case MenuAction.OverlayProfile:
			GameOverlay.Overlay.instance.ShowProfile(m_userMenuId);
			break;
		default:
			GameLog.Print(AlertLevel.Error, "System", "Unknown chat user action: " + menuAction, null);
			break;
		}
	}

	/// <summary>
	/// Selecting a target focuses the input now and again on the next frame, but only while the
	/// window is active.
	/// </summary>
	private void OnSelectedTarget(int index)
	{
		m_setectedTarget = m_targetList[index];
		if (base.isActiveAndEnabled)
		{
			SelectInput();
			StartCoroutine(SetFocusInput());
		}
	}

	/// <summary>
	/// True while the ignore list, user menu or settings menu is shown, or either dropdown has its
	/// list open.
	/// </summary>
	private bool IsActiveAnyMenu()
	{
		return m_blackList.activeSelf || m_userMenu.activeSelf || m_settingsMenu.activeSelf || IsOpenedDropdown(m_targetDropdown) || IsOpenedDropdown(m_fontSizeDropdown);
	}

	/// <summary>
	/// Each frame: Enter submits or focuses and returns early; otherwise the input lock moves to
	/// this window while a menu is open and to the field while it has focus, and race mode fades
	/// the window.
	/// </summary>
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			if (m_isFocusedInput)
			{
				// With 0.15 s of hotkey sleep, Enter sends the trimmed text instead of also
				// triggering a game action.
				HotkeyManager.Sleep(0.15f);
				OnSubmitInputHandle(m_inputField.text.Trim());
			}
			else if (m_raceMode && !HotkeyManager.IsHokeyRegistered(GameInput.ActionType.NavSelectBtnA))
			{
				SelectInput();
			}
			// After any Enter press the field takes the lock, even when the press submitted and
			// deselected it; the next frame's focus check releases it.
			if (GameInput.InputManager.GetLockedInputObject() != m_inputField)
			{
				GameInput.InputManager.LockInput(m_inputField);
			}
			return;
		}
		if (IsActiveAnyMenu())
		{
			if (GameInput.InputManager.GetLockedInputObject() != this)
			{
				GameInput.InputManager.LockInput(this);
			}
		}
		else if (GameInput.InputManager.GetLockedInputObject() == this)
		{
			GameInput.InputManager.LockInput(null);
		}
		// Focus comes from the field itself, so clicks into it are noticed as well as SelectInput
		// calls.
		m_isFocusedInput = m_inputField.isFocused;
		if (m_isFocusedInput)
		{
			if (GameInput.InputManager.GetLockedInputObject() != m_inputField)
			{
				GameInput.InputManager.LockInput(m_inputField);
			}
		}
		else if (GameInput.InputManager.GetLockedInputObject() == m_inputField)
		{
			GameInput.InputManager.LockInput(null);
		}
		if (m_raceMode && m_active)
		{
			bool flag = m_isHover || IsActiveAnyMenu();
			float alpha = (m_isFocusedInput || flag) ? 1f : 0f;
			// Alpha moves at 5 units per unscaled second, so a full fade takes 0.2 s and keeps
			// running while the game is paused.
			float maxDelta = Time.unscaledDeltaTime * 5f;
			m_canvasGroup.alpha = Mathf.MoveTowards(m_canvasGroup.alpha, alpha, maxDelta);
		}
	}

	/// <summary>
	/// Link ids are player ids written by ChatTools.WrapLink. Clicks on the player's own name do
	/// nothing. The nick comes from the cache when known, otherwise from the link text.
	/// </summary>
	public void OnClickLink(string linkId, string linkText, int btn)
	{
		GameOverlay.PlayerId.TryParse(linkId, out m_userMenuId);
		if (m_userMenuId == GameOverlay.Overlay.playerId)
		{
			return;
		}
		if (!m_lastIdsNick.TryGetValue(m_userMenuId, out m_userMenuNick))
		{
			m_userMenuNick = linkText;
		}
		// A btn value of 1 opens the user menu at the mouse; any other value starts a reply that
		// begins with "nick, ".
		if (btn == 1)
		{
			Vector3 worldPoint = Vector3.zero;
			RectTransformUtility.ScreenPointToWorldPointInRectangle(base.transform as RectTransform, Input.mousePosition, m_camera, out worldPoint);
			ShowUserMenu(worldPoint, m_userMenuId);
			return;
		}
		m_inputField.text = m_userMenuNick + ", ";
		SelectInput();
		StartCoroutine(SetFocusInput());
	}

	/// <summary>
	/// Selects the field again one frame later, repeating the activation on the next frame.
	/// </summary>
	private IEnumerator SetFocusInput()
	{
		yield return null;
		SelectInput();
	}

	public void HideUserMenu()
	{
		m_userMenu.SetActive(false);
	}

	private void ShowUserMenu(Vector3 worldPoint, GameOverlay.PlayerId playerId)
	{
		m_userMenu.SetActive(true);
		m_userMenu.transform.position = worldPoint;
		Button[] componentsInChildren = m_userMenu.GetComponentsInChildren<Button>(true);
		bool activeSelf = m_blackList.activeSelf;
		bool flag = IsPlayerIgnored(playerId);
		bool active = false;
		// Button i is treated as MenuAction i. Unignore shows only inside the ignore list, Ignore
		// only outside it, Private only outside it and for players not ignored. OverlayProfile and
		// any extra buttons are hidden for players on one particular platform.
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			MenuAction menuAction = (MenuAction)i;
			switch (menuAction)
			{
			case MenuAction.Unignore:
				active = activeSelf;
				break;
			case MenuAction.Private:
				active = !activeSelf && !flag;
				break;
			case MenuAction.Ignore:
				active = !activeSelf;
				break;
			default:
				active = !(playerId.platform == GameOverlay.UserPlatform.Id.MyGames);
				break;
			}
			componentsInChildren[i].gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Sizes below 16 are raised to 16 and the dropdown is set to the matching option text; for
	/// example a saved 20 selects index 2.
	/// </summary>
	private void ApplyFontSize()
	{
		int num = m_prefs.globals.chatFont;
		if (num < 16)
		{
			num = 16;
		}
		string strSize = num.ToString();
		int value = m_fontSizeDropdown.options.FindIndex((Dropdown.OptionData x) => x.text == strSize);
		m_fontSizeDropdown.value = value;
		SetFontSize(num);
	}

	/// <summary>
	/// Option texts are numbers, so the chosen text is parsed, saved to prefs and applied.
	/// </summary>
	private void OnChangeFontSize(int index)
	{
		int num = int.Parse(m_fontSizeDropdown.options[index].text);
		m_prefs.globals.chatFont = num;
		SetFontSize(num);
	}

	private void SetFontSize(int fontSize)
	{
		m_output.SetFontSize(fontSize);
		m_inputField.textComponent.fontSize = fontSize;
	}

	public void ToggleVisibleSettingsMenu()
	{
		m_settingsMenu.SetActive(!m_settingsMenu.activeSelf);
	}

	/// <summary>
	/// Closes one layer per Escape in this order: user menu, ignore list, settings menu (with its
	/// font dropdown), target dropdown, input focus. It returns true when it used the key and false
	/// when inactive, leaving Escape to other handlers.
	/// </summary>
	private bool EscapeHandled()
	{
		if (!base.isActiveAndEnabled)
		{
			return false;
		}
		if (m_userMenu.activeSelf)
		{
			HideUserMenu();
			return true;
		}
		if (m_blackList.activeSelf)
		{
			HideBlackList();
			return true;
		}
		if (m_settingsMenu.activeSelf)
		{
			if (IsOpenedDropdown(m_fontSizeDropdown))
			{
				m_fontSizeDropdown.Hide();
			}
			m_settingsMenu.SetActive(false);
			return true;
		}
		if (IsOpenedDropdown(m_targetDropdown))
		{
			m_targetDropdown.Hide();
			return true;
		}
		if (m_isFocusedInput)
		{
			DeselectInput();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Writes the id both locally and to the visible list, then drops any private target for that
	/// player.
	/// </summary>
	private void AddToIgnoreList(GameOverlay.PlayerId id, string nickName)
	{
		m_ignoreIds[id] = nickName;
		m_ignoreList.SafeAddItem(this, id, UIUtils.ConvertNGUIToTMPTags(nickName));
		m_ignoreList.ApplyChangeList();
		UpdateTargetChannelList();
	}

	/// <summary>
	/// Removes the id from the server user data, the local set and the visible list; the prefs
	/// entry written on Ignore is not touched here.
	/// </summary>
	public void RemoveFromIgnoreList(GameOverlay.PlayerId id)
	{
		NetworkChat.RemoveUserData("i", id.ToString());
		m_ignoreIds.Remove(id);
		m_ignoreList.SafeRemoveItem(id);
		m_ignoreList.ApplyChangeList();
	}

	public bool IsPlayerIgnored(GameOverlay.PlayerId playerId)
	{
		return m_ignoreIds.ContainsKey(playerId);
	}

	/// <summary>
	/// Keeps both directions of the nick cache in step; a nick reused by another id overwrites the
	/// reverse entry.
	/// </summary>
	private void CacheNidckId(GameOverlay.PlayerId id, string nickName)
	{
		m_lastNickIds[nickName] = id;
		m_lastIdsNick[id] = nickName;
	}

	/// <summary>
	/// Runs when the private channel connects: the player's own nick is cached, and the ignore set
	/// is rebuilt from the server user data.
	/// </summary>
	private void PrivateConnectedHandler(chats.NetworkChatNode node)
	{
		CacheNidckId(GameOverlay.Overlay.playerId, GameOverlay.Overlay.instance.player.nickName);
		m_ignoreList.Clear();
		m_ignoreIds.Clear();
		GameOverlay.PlayerId result;
		foreach (string userDatum in node.client.GetUserData("i"))
		{
			if (GameOverlay.PlayerId.TryParse(userDatum, out result) && !result.IsInvalid)
			{
				// The nick is left empty until the requested user name arrives in
				// OnUserNameUpdate_Overplay.
				m_ignoreIds[result] = "";
				GameOverlay.Overlay.instance.RequestUserName(result);
			}
		}
	}

	private void PrivateHandler(NetworkChat.Message message)
	{
		Handler(message, isPrivate: true);
	}

	private void MainHandler(NetworkChat.Message message)
	{
		Handler(message, isPrivate: false);
	}

	/// <summary>
	/// Builds "[author]: text". Ignored authors are dropped. Own messages get a fixed color and,
	/// when they have a target, a linked "[target]" in the private color. Other authors become
	/// links, colored when private. Messages with no author print the text alone.
	/// </summary>
	private void Handler(NetworkChat.Message msg, bool isPrivate)
	{
		if (m_ignoreIds.ContainsKey(msg.authorId))
		{
			return;
		}
		string text = msg.author;
		if (!string.IsNullOrEmpty(text))
		{
			GameOverlay.PlayerId result;
			// A nick already used by another id gets "#" plus the last four digits of the uid; for
			// example uid 1234567 becomes "nick#4567".
			if (m_lastNickIds.TryGetValue(text, out result) && result != msg.authorId)
			{
				text = text + "#" + (msg.authorId.uid % 10000);
			}
			CacheNidckId(msg.authorId, text);
			text = UIUtils.ConvertNGUIColorToRich(text);
			if (msg.isSelf)
			{
				text = string.Format("[{0}]", text);
				text = ChatTools.WrapColor(text, "E19F35");
				string text2 = msg.target;
				if (!string.IsNullOrEmpty(text2))
				{
					text2 = UIUtils.ConvertNGUIColorToRich(text2);
					text2 = string.Format("[{0}]", ChatTools.WrapLink(text2, msg.targetId));
					text = string.Format("{0}>{1}", text, ChatTools.WrapColor(text2, "F482FE"));
				}
			}
			else
			{
				text = string.Format("[{0}]", ChatTools.WrapLink(text, msg.authorId));
				if (isPrivate)
				{
					text = ChatTools.WrapColor(text, "F482FE");
				}
			}
			text += ": ";
		}
		// A non-clear color tag adds a "||" prefix in that color; a clear tag adds none.
		if (msg.colorTag == Color.clear)
		{
			RecvMessage(text + msg.message);
		}
		else
		{
			RecvMessage(ChatTools.WrapColor("||", msg.colorTag) + text + msg.message);
		}
	}

	/// <summary>
	/// Invalid tags are filtered before the NGUI-to-TMP conversion, so only supported markup
	/// reaches the output.
	/// </summary>
	private void RecvMessage(string message)
	{
		message = UIUtils.FilterInvalidTags(message, true);
		m_output.AddLine(UIUtils.ConvertNGUIToTMPTags(message), true);
	}

	/// <summary>
	/// The field is cleared and unfocused before anything else, so even empty input or a command
	/// closes the input.
	/// </summary>
	private void OnSubmitInputHandle(string text)
	{
		m_inputField.text = string.Empty;
		DeselectInput();
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		if (ProcCommand(text))
		{
			return;
		}
		text = UIUtils.FilterInvalidTags(text, false);
		// Truncation runs after tag filtering, so the 250-character cap applies to the filtered
		// text.
		if (text.Length > 250)
		{
			text = text.Substring(0, 250);
		}
		// Splits on commas and spaces; each distinct word that equals a known nick is replaced
		// with a link to that player.
		HashSet<string> hashSet = new HashSet<string>(text.Split(',', ' '));
		GameOverlay.PlayerId result;
		foreach (string item in hashSet)
		{
			if (m_lastNickIds.TryGetValue(item, out result))
			{
				text = text.Replace(item, ChatTools.WrapLink(item, result));
			}
		}
		// An invalid id means a channel target, sent to its Main or Room channel; otherwise the
		// text is sent privately to the target's id and name.
		if (m_setectedTarget.id.IsInvalid)
		{
			NetworkChat.Say(m_setectedTarget.channel, text);
		}
		else
		{
			// When the server reports no receivers, a localized offline notice is posted to the
			// private channel.
			NetworkChat.Say(NetworkChat.ChannelType.Private, text, m_setectedTarget.id, m_setectedTarget.text, delegate(chats.ChsOutcomingMessageDTO e)
			{
				if (e.Type == chats.ChsOutcomingMessageTypes.Error && chats.ChsErrorInfoDTO.Parser.ParseFrom(e.Content).ErrorType == chats.ChsErrorTypes.NoMessageReceivers)
				{
					NetworkChat.Message msg = NetworkChat.Message.SystemMessage(LocalizationKeys.cht_user_offline.LocalizedFormat(m_setectedTarget.text), NetworkChat.MessageContext.Unknown);
					NetworkChat.RecvMessage(NetworkChat.ChannelType.Private, msg);
				}
			});
		}
		m_outputScrollbar.value = 0f;
	}

	/// <summary>
	/// Input is never empty here. Only "/bl" is handled; any other text starting with '/' returns
	/// false and is sent as a normal message.
	/// </summary>
	private bool ProcCommand(string input)
	{
		if (input[0] != '/')
		{
			return false;
		}
		if (input == "/bl")
		{
			ShowBlackList();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets the focus flag at once, so Update and EscapeHandled see the input as focused in the
	/// same frame.
	/// </summary>
	private void SelectInput()
	{
		m_isFocusedInput = true;
		m_inputField.ActivateInputField();
		m_inputField.MoveTextEnd(shift: false);
		if (GameInput.InputManager.GetLockedInputObject() != m_inputField)
		{
			GameInput.InputManager.LockInput(m_inputField);
		}
	}

	/// <summary>
	/// Also clears the typed text, so closing the input discards a draft.
	/// </summary>
	private void DeselectInput()
	{
		m_isFocusedInput = false;
		m_inputField.text = string.Empty;
		m_inputField.DeactivateInputField(false);
		if (GameInput.InputManager.GetLockedInputObject() == m_inputField)
		{
			GameInput.InputManager.LockInput(null);
		}
	}

	/// <summary>
	/// Besides opening the font dropdown, adds ToggleVisibleSettingsMenu to the "Blocker" button
	/// the dropdown creates under the canvas, so a click outside also toggles the settings menu.
	/// </summary>
	public void ShowTextSizeMenu()
	{
		if ((bool)m_textSizeSettingRect)
		{
			m_fontSizeDropdown.transform.position = m_textSizeSettingRect.position;
		}
		m_fontSizeDropdown.Show();
		Canvas componentInParent = GetComponentInParent<Canvas>();
		if (!componentInParent)
		{
			return;
		}
		Transform transform = componentInParent.transform.Find("Blocker");
		if ((bool)transform)
		{
			Button component = transform.GetComponent<Button>();
			if ((bool)component)
			{
				component.onClick.AddListener(ToggleVisibleSettingsMenu);
			}
		}
	}

	public void ShowBlackList()
	{
		m_settingsMenu.SetActive(false);
		m_blackList.SetActive(true);
		m_ignoreList.ApplyChangeList();
	}

	public void HideBlackList()
	{
		m_blackList.SetActive(false);
	}

	public void ShowLastPlayed()
	{
		m_settingsMenu.SetActive(false);
		GameOverlay.Overlay.instance.ShowLastPlayed();
	}

	/// <summary>
	/// A dropdown counts as open while its generated "Dropdown List" child exists; this overload is
	/// for uGUI Dropdown, the next for TMP_Dropdown.
	/// </summary>
	private bool IsOpenedDropdown(Dropdown dropdown)
	{
		return (bool)dropdown && dropdown.isActiveAndEnabled && dropdown.interactable && (bool)dropdown.transform.Find("Dropdown List");
	}

	private bool IsOpenedDropdown(TMP_Dropdown dropdown)
	{
		return (bool)dropdown && dropdown.isActiveAndEnabled && dropdown.interactable && (bool)dropdown.transform.Find("Dropdown List");
	}

	/// <summary>
	/// The hover flag keeps the window visible in race mode's fade logic in Update.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		m_isHover = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		m_isHover = false;
	}
}
