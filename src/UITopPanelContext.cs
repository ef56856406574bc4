/*
 * Binding context for the top panel, exposing bindable properties for the title, player stats,
 * money, avatar and sync-error indicators. OnActivate seeds the avatar, subscribes to
 * avatar-decoded events, shows the connection state and fills the values. Update polls the
 * connection error flags every frame and rebuilds the error display only when they change. It then
 * refreshes the stats. ShowPanel switches between the Title and Actions layouts, and the static
 * Show reuses an existing context on the owner or adds one.
 */
using System;
using Binding;
using Binding.Base;
using PelvaLix.Gameplay;
using PelvaLix.SimpleLeaderboards;
using PelvaLix.UI;
using DI;
using MyNet.PelvaLixUnity.GameData;
using UnityEngine;

public class UITopPanelContext : BaseBindingBehaviourTarget
{
	public const string m_syncErrorVar = "#h_syncerror_warn";

	/// <summary>
	/// Static, so the not-connected hint in CheckConnection appears at most once across all
	/// instances. It is cleared the first time the player is found unauthorized and not
	/// authorizing.
	/// </summary>
	public static bool m_firstEnter = true;

	[Dependency]
	private GamePrefs m_prefs;

	private ETopPanelState m_statePanel;

	[SerializeField]
	private ElementNavigate m_userProfileNavigate;

	/// <summary>
	/// Last error flags seen. OnActivate resets it, and CheckConnection stores the current flags
	/// before Update starts comparing against them.
	/// </summary>
	private int m_lastErrorFlags;

	public readonly Property<bool> visibleCategories = new BoolProperty(false);

	public readonly Property<bool> visiblePanel = new BoolProperty(true);

	public readonly Property<bool> visibleTitle = new BoolProperty(false);

	public readonly Property<bool> visibleLogo = new BoolProperty(false);

	public readonly Property<string> title = new StringProperty();

	public readonly StringCachedProperty<int> levelPlayer = new StringCachedProperty<int>();

	public readonly StringCachedProperty<int> driftTracksComplete = new StringCachedProperty<int>();

	public readonly StringCachedProperty<int> timeattackTracksComplete = new StringCachedProperty<int>();

	public readonly Property<string> ratingPlayer = new StringProperty();

	public readonly StringCachedProperty<int> moneyPlayer = new StringCachedProperty<int>();

	public readonly Property<Texture> avatar = new TextureProperty();

	public readonly Property<Sprite> rankSprite = new SpriteProperty(null);

	public readonly Property<bool> syncErrorIco = new BoolProperty();

	public readonly Property<bool> syncErrorTooltip = new BoolProperty();

	public readonly Property<string> syncErrorText = new StringProperty();

	public readonly Property<bool> syncErrorMPAllowed = new BoolProperty();

	public readonly BoolProperty showAgeErrorIcon = new BoolProperty();

	public readonly BoolProperty m_profileButton = new BoolProperty();

	public SwitcherActions switcherActions = new SwitcherActions();

	public ETopPanelState currentState => m_statePanel;

	protected override void OnActivate()
	{
		base.OnActivate();
		avatar.value = GameManager.GetMainPlayerAvatarNotNull();
		m_lastErrorFlags = 0;
		RefreshAvatar();
		CheckConnection();
		UpdateValues();
		UpdateProfileButton();
	}

	protected override void OnDeactivate()
	{
		UpdateProfileButton();
		base.OnDeactivate();
	}

	private void Update()
	{
		if (CheckIsConnectionStateChanged())
		{
			UpdateErrorMessage();
		}
		UpdateValues();
	}

	private bool IsRestrictedContextActive()
	{
		// True when any of the five listed editing contexts is active on the same owner.
		if (!owner.IsActive<UIDynostandContext>() && !owner.IsActive<UIPaintCustomizationContext>() && !owner.IsActive<UIVinylsContext>() && !owner.IsActive<UIVinylsEditingContext>())
		{
			return owner.IsActive<UIVinylsEditingLayersContext>();
		}
		return true;
	}

	private void UpdateProfileButton()
	{
		// Inside those contexts the profile button and its navigation are switched off. Otherwise
		// they are switched back on only if they are currently off.
		if (IsRestrictedContextActive())
		{
			m_profileButton.value = false;
			m_userProfileNavigate.enabled = false;
		}
		else if (!m_profileButton.value)
		{
			m_profileButton.value = true;
			m_userProfileNavigate.enabled = true;
		}
	}

	private bool CheckIsConnectionStateChanged()
	{
		// While the overlay is not ready the stored flags stay unchanged, so a change is reported
		// once it becomes ready.
		if (!GameOverlay.Overlay.IsReady())
		{
			return false;
		}
		int connectionErrorFlags = GameSync.GetConnectionErrorFlags();
		// Example: stored 0, current 4 returns true and stores 4. The next frame with 4 returns
		// false.
		bool result = connectionErrorFlags != m_lastErrorFlags;
		m_lastErrorFlags = connectionErrorFlags;
		return result;
	}

	private void UpdateErrorMessage()
	{
		bool value = !GameSync.isAuthorized;
		// The icon is visible both when unauthorized and while authorization is in progress.
		syncErrorIco.value = value || GameSync.isAuthorizationInProgress;
		// While authorizing, the text is cleared and the multiplayer and age indicators are
		// hidden.
		if (GameSync.isAuthorizationInProgress)
		{
			syncErrorMPAllowed.value = false;
			showAgeErrorIcon.value = false;
			syncErrorText.value = string.Empty;
			return;
		}
		syncErrorMPAllowed.value = value;
		showAgeErrorIcon.value = CheckOverlayAgeEligibility();
		syncErrorText.value = GameSync.GetCurrentSyncStateMessage();
		// A pending patch overrides the values above, forcing the multiplayer flag on and hiding
		// the age icon.
		if (GameOverlay.Overlay.instance.NeedUpdatePatch)
		{
			syncErrorMPAllowed.value = true;
			showAgeErrorIcon.value = false;
		}
	}

	public override bool IsHotkeysEnabled()
	{
		return switcherActions.listActions.Count > 0;
	}

	public void OnSwitchNextPage()
	{
		switcherActions.OnNextPage();
	}

	public void OnSwitchPrevPage()
	{
		switcherActions.OnPrevPage();
	}

	public void GoToProfile()
	{
		UIPlayerProfileContext.Show(owner);
	}

	public void ShowPanel(ETopPanelState newState, string title = null, HeaderActionData[] actions = null)
	{
		// Previous actions are cleared in every mode. States other than Actions and Title only
		// show the panel and set the title.
		switcherActions.ClearActions();
		visiblePanel.value = true;
		switch (newState)
		{
		case ETopPanelState.Actions:
			visibleTitle.value = false;
			visibleCategories.value = true;
			switcherActions.AddActions(actions);
			switcherActions.Select(0);
			break;
		case ETopPanelState.Title:
			// With a null or empty title the title element stays hidden.
			visibleTitle.value = !string.IsNullOrEmpty(title);
			visibleCategories.value = false;
			break;
		}
		this.title.value = title;
		BringForwardByDepth();
	}

	public static UITopPanelContext Show(ContextOwner owner)
	{
		if (owner == null)
		{
			UIUtils.LogNullReference("UITopPanelContext.Show", "owner");
			return null;
		}
		// Reuses an active context rather than adding a second one. The result is always reset to
		// Title mode with no title.
		UITopPanelContext obj = ((!owner.IsActive<UITopPanelContext>()) ? owner.Add<UITopPanelContext>() : owner.Get<UITopPanelContext>());
		if (obj != null)
		{
			obj.ShowPanel(ETopPanelState.Title);
		}
		return obj;
	}

	public void HidePanel()
	{
		visiblePanel.value = false;
	}

	private void CheckConnection()
	{
		CheckIsConnectionStateChanged();
		UpdateErrorMessage();
		if (!GameSync.isAuthorized && !GameSync.isAuthorizationInProgress)
		{
			if (m_firstEnter)
			{
				UIMessageBox.ShowHint(LocalizationKeys.sync_not_connect_extended.Localized(), LocalizationKeys.error.Localized(), "#h_syncerror_warn");
			}
			m_firstEnter = false;
		}
	}

	private void RefreshAvatar()
	{
		// Subscribes on each activation. The handler applies only avatars whose user id matches
		// the overlay's own player.
		GameOverlay.Overlay.OnPlayerAvatarDecoded.Subscribe(GameEventFlag.Global, delegate(GameOverlay.Overlay.AvatarInfo e)
		{
			if (GameOverlay.Overlay.instance.player.id == e.userId)
			{
				avatar.value = e.avatar;
			}
		});
	}

	private static bool CheckOverlayAgeEligibility()
	{
		if (GameOverlay.Overlay.IsReady() && GameOverlay.Overlay.instance.ConnectedToInternet())
		{
			// The age icon is shown only when the overlay is ready, online and reports an invalid
			// age.
			return !GameOverlay.Overlay.instance.IsValidAge;
		}
		return false;
	}

	public void UpdateValues()
	{
		// Falls back to resolving the prefs when the field is still null.
		if (m_prefs == null)
		{
			m_prefs = DependencyInjector.Resolve<GamePrefs>();
		}
		driftTracksComplete.SetCached(m_prefs.stats.driftRacesPlayed);
		timeattackTracksComplete.SetCached(m_prefs.stats.timeAttackRacesPlayed);
		// The money string is rebuilt only when UpdateCache returns true for the new coin count.
		if (moneyPlayer.UpdateCache(m_prefs.money.coins))
		{
			moneyPlayer.value = UIUtils.AddWhiteDollarSignAtStart(UIUtils.DigitsWithSeparate(m_prefs.money.coins));
		}
		if (levelPlayer.UpdateCache(m_prefs.playerProfile.level))
		{
			levelPlayer.value = $"lvl {m_prefs.playerProfile.level}";
		}
	}
}
