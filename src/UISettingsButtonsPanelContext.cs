using Binding;
using Binding.Base;
using GameInput;
using UnityEngine.EventSystems;

public class UISettingsButtonsPanelContext : BaseBindingBehaviourTarget
{
    public readonly BoolProperty standaloneBuild = new BoolProperty();
    protected BaseBindingBehaviourTarget parentContext
    {
        get 
        {
            if (m_parentContext == null)
            {
                m_parentContext = GetComponentInParent<BaseBindingBehaviourTarget>();
            }
            return m_parentContext; 
        }
    }

    [System.NonSerialized]
    private BaseBindingBehaviourTarget m_parentContext;


    public void SetOwner(BaseBindingBehaviourTarget parentCtxParam)
    {
        m_parentContext = parentCtxParam;
        SetPlatformView();
    }

    private void SetPlatformView()
    {
#if UNITY_STANDALONE || UNITY_EDITOR
        standaloneBuild.value = true;
#else
        standaloneBuild.value = false;
#endif
    }

    public void RegisterPanel()
    {
        UnregisterPanel();
        NavigationInputModule.instance.RegisterContext(this);
    }

    public void UnregisterPanel()
    {
        NavigationInputModule.instance.UnregisterContext(this);
    }

    private void Start()
    {
        RegisterPanel();
    }

    protected override void OnDestroy()
    {
        UnregisterPanel();
        base.OnDestroy();
    }

    public void GoToGameSettings()
    {
        if (m_parentContext != null)
        {
            UIGeneralSettingsContext.ShowSettings(parentContext.owner, ETypeSettings.Game);
        }
    }

    public void GoToSoundsSettings()
    {
        if (m_parentContext != null)
        {
            UIGeneralSettingsContext.ShowSettings(parentContext.owner, ETypeSettings.Sounds);
        }
    }

    public void GoToGraphicsSettings()
    {
        if (m_parentContext != null)
        {
            UIGeneralSettingsContext.ShowSettings(parentContext.owner, ETypeSettings.Graphics);
        }
    }

    public void GoToInputSettings()
    {
        if (m_parentContext != null)
        {
            parentContext.owner.HideStackAndPush<UIInputSettingsContext>();
        }
    }

    public void GoToDLC()
    {
        if (GameOverlay.Overlay.instance is GameOverlay.SteamOverlay steam)
        {
            steam.ShowDLCList();
        }
    }

    public void GoToDiscord()
    {
        UIMessageBox.ShowQuestion(LocalizationKeys.prevention_discord_message.Localized(), () => { },
            LocalizationKeys.Cancel.Localized(), () =>
            {
                UnityEngine.Application.OpenURL("https://discord.gg/example");
            },
            LocalizationKeys.Yes.Localized());
    }

    public void GoToCredits()
    {
        if (parentContext != null)
        {
            parentContext.owner.HideStackAndPush<UICreditsListContext>();
        }
    }

    public void GoToExit()
    {
        if (UIMainMenuContext.IsExitDisabled())
        {
            return;
        }

        UIMessageBox.ShowQuestion(LocalizationKeys.exit_question.Localized(), () => { },
            LocalizationKeys.Cancel.Localized(), delegate
            {
                KeepAliveManager.Quit();
            },
            LocalizationKeys.Exit.Localized());
    }

    protected override void OnFailedMoveSelection(NavigateDirection direction)
    {
        if (m_parentContext is UIMainMenuContext context)
        {
            context.OnFailedMoveByNavigation(direction);
        }
    }
}
