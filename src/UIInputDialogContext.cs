/*
 * A modal text-entry dialog that decides, per key press, whether navigation and confirm actions go
 * to the dialog or stay with the focused TMP input field. CheckBinds looks up the key bound to an
 * action and tests its element id against fixed name lists. The navigate and OK overrides use that
 * result to pass non-listed keys through, to turn a Return-type key into leaving the field, and
 * otherwise to act only when the field is unfocused.
 */
using GameInput;
using GameOverlay;
using Rewired;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[GameHotkeyBlocker]
[RaycastBlocker]
public class UIInputDialogContext : UIBaseDialogContext
{
    [SerializeField]
    private TMP_InputField m_input;
    [SerializeField]
    private TMP_Text m_placeholder;

    private BaseEventData m_baseEventData;
    private const string TextBindsNav = "AWSDSpaceRight ArrowLeft ArrowReturn";
    private const string ReturnBind = "ReturnCrossA Button";

    private InputManager m_inputManager;

    public TMP_InputField input { get { return m_input; } }

    public string text
    {
        get { return m_input.text; }
        set { m_input.text = value; }
    }

    public string placeHolder
    {
        get { return m_placeholder.text; }
        set
        {
            // Null is ignored, leaving the previous placeholder text in place.
            if (value != null)
            {
                m_placeholder.text = value;
            }
        }
    }

    /// <summary>
    /// Converts between the two ContentType enums by underlying integer value.
    /// </summary>
    public InputField.ContentType contentType { get { return (InputField.ContentType)input.contentType; } set { input.contentType = (TMP_InputField.ContentType)value; } }

    protected override void OnActivate()
    {
        m_inputManager = InputManager.instance;
        m_baseEventData = new BaseEventData(EventSystem.current);

        if (input)
        {
            SetFocusInputField();
            // The navigation index is -1 while the field takes focus; OnClickOk sets it back to 0
            // when a Return-type key leaves the field.
            indexNavigation.value = -1;
        }
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
    }

    public void SetFocusInputField()
    {
        input.OnSelect(m_baseEventData);
    }

    public override void NavigateLeft()
    {
        // A bound key whose id is absent from TextBindsNav navigates even while typing; a listed
        // key navigates only once the field is unfocused.
        if (CheckBinds(ActionType.NavLeft, TextBindsNav, true))
        {
            base.NavigateLeft();
            return;
        }

        if (!input.isFocused)
        {
            base.NavigateLeft();
        }
    }

    public override void OnClickOk()
    {
        // While typing, a ReturnBind key only leaves the field and sets navigation to index 0
        // instead of confirming.
        if (CheckBinds(ActionType.NavSelectBtnA, ReturnBind, false))
        {
            input.OnDeselect(m_baseEventData);
            indexNavigation.value = 0;
            return;
        }

        if (!input.isFocused)
        {
            base.OnClickOk();
        }
    }

    public override void NavigateRight()
    {
        if (CheckBinds(ActionType.NavRight, TextBindsNav, true))
        {
            base.NavigateRight();
            return;
        }

        if (!input.isFocused)
        {
            base.NavigateRight();
        }
    }

    /// <summary>
    /// Returns true only when the field exists, is focused and the action has an active bind; the
    /// third flag selects whether a match means the id is absent from or present in textBindNav,
    /// tested as a substring.
    /// </summary>
    private bool CheckBinds(ActionType bindType, string textBindNav, bool notСontain)
    {
        if (input && m_inputManager != null && input.isFocused)
        {
            var currentBind = m_inputManager.GetActionActiveBind(bindType);
            if (currentBind != null)
            {
                if (notСontain)
                {
                    if (!textBindNav.Contains(currentBind.elementId))
                    {
                        return true;
                    }
                }
                else
                {
                    if (textBindNav.Contains(currentBind.elementId))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
