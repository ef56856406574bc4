/*
 * Runs the settings screen, which is shown with HideStackAndPush. On activation it sets the top
 * title and the bottom hints, then at the end of the frame finds the child buttons panel, passes
 * itself as the panel's owner, selects the panel's first navigable element and subscribes to
 * top-context changes. Whenever this context becomes the top one again, the panel re-registers for
 * navigation input. Cancel pops the owner's stack, and select submits the panel's current
 * selection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Binding.Base;
using GameInput;
using UnityEngine.EventSystems;

[GameHotkeyBlocker]
[AudioFXBlocker]
public class UISettingsContext : BaseBindingBehaviourTarget
{
    private UISettingsButtonsPanelContext m_settingsBtnsPanel;
    /// <summary>
    /// Cached on first use and taken only from under the buttons panel.
    /// </summary>
    private ElementNavigate[] m_settingsNavigates;

    protected override void OnActivate()
    {
        base.OnActivate();

        BringForwardByDepth();
        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.screen_title_settings.Localized());
        ShowBottomPanel(new ActionHintData[]
        {
            new ActionHintData { hint = 
                LocalizationKeys.nav_hint_goto_back.Localized(), 
                type = ActionType.NavCancelBtnB, 
                action = NavigateCancel },
            new ActionHintData { hint = 
                LocalizationKeys.nav_hint_select.Localized(), 
                type = ActionType.NavSelectBtnA, 
                action = OnSelect }
        });

        StartCoroutine(DeferredCall());
    }

    private void OnSelect()
    {
        if (m_settingsBtnsPanel != null)
        {
            m_settingsBtnsPanel.SubmitCurrentSelected();
        }
    }

    protected override void OnDeactivate()
    {
        HideTopPanel();
        HideBottomPanel();
        base.OnDeactivate();
    }

    private IEnumerator DeferredCall()
    {
        yield return new UnityEngine.WaitForEndOfFrame();
        // Only the first activation looks up the panel, selects the first element and subscribes;
        // later activations reuse the cached panel and skip this block.
        if (m_settingsBtnsPanel == null)
        {
            m_settingsBtnsPanel = GetComponentInChildren<UISettingsButtonsPanelContext>();
            if (m_settingsBtnsPanel)
                m_settingsBtnsPanel.SetOwner(this);

            SelectFirstElement(m_settingsBtnsPanel);

            // Removing before adding keeps exactly one subscription.
            owner.onTopContextChanged -= CheckTopContext;
            owner.onTopContextChanged += CheckTopContext;
        }
    }

    private void SelectFirstElement(BaseContext context)
    {
        // Unity's null check covers the case where no panel was found.
        if (!context)
        {
            return;
        }

        if (m_settingsNavigates == null)
        {
            m_settingsNavigates = m_settingsBtnsPanel.GetComponentsInChildren<ElementNavigate>();
        }

        if (m_settingsNavigates != null && m_settingsNavigates.Length > 0)
        {
            // Deselects whatever element is currently selected before selecting the panel's first
            // one.
            if (selectedItem != null)
            {
                selectedNavigate.Deselect(true);
            }
            m_settingsNavigates[0].Select(true);
        }

    }

    private void CheckTopContext(BaseContext prevContext)
    {
        if (owner.topContext == this)
        {
            if (m_settingsBtnsPanel != null)
            {
                // RegisterPanel unregisters first, so returning to the top never registers the
                // panel twice.
                m_settingsBtnsPanel.RegisterPanel();
            }
        }
    }

    public void OnClickCancel()
    {
        owner.Pop();
    }

    public void NavigateCancel()
    {
        OnClickCancel();
    }

    public static void Show(ContextOwner owner)
    {
        if (owner == null)
        {
            UIUtils.LogNullReference(nameof(UISettingsContext) + "." + nameof(Show), nameof(owner));
            return;
        }

        owner.HideStackAndPush<UISettingsContext>();
    }
}
