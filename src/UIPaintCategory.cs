/*
 * Drives one paint category button and its list of parts. SetData links the category with a
 * BasePaintState, setting the state's category back to this, and works out from the player's level
 * whether the category is locked. SelectPart locks part selection on the context, records the
 * index, tells the paint state and focuses the camera; outside multiselect mode, only the selected
 * part is marked as added to paint. Navigation moves left or right to the nearest part that
 * exists, is paintable and isn't skipped by the context's rule. GetAddedToPaintParts falls back to
 * the selected part when no part is marked.
 */
using System;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using UnityEngine;
using static UIPaintCustomizationContext;

public class UIPaintCategory : BaseBindingBehaviourTarget
{
    public readonly Property<bool> selected = new BoolProperty(false);
    public readonly Property<bool> ableToPaint = new BoolProperty(true);
    public readonly Property<Sprite> icon = new SpriteProperty();

    // Locked part.
    public readonly Property<bool> locked = new BoolProperty();
    public readonly Property<int> locklevel = new IntProperty();

    private const int MAX_NAVIGATION_SKIPS = 20;

    public bool isLocked => locked.value;

    public StateType stateType { get; private set; }
    public BasePaintState paintState { get; private set; }

    private UIPaintCustomizationContext m_context;
    private int m_navigationAttempts = 0;
    public int selectedPartIndex { get; private set; }

    public void SetData(UIPaintCustomizationContext context, BasePaintState basePaintState)
    {
        m_context = context;
        paintState = basePaintState;
        // Gives the paint state a reference back to this category.
        paintState.category = this;

        stateType = paintState.type;

        UpdateLockedState();

        icon.value = paintState.spriteIcon;
    }

    public void UpdateLockedState()
    {
        GamePrefs prefs = m_context.prefs;
        int lockLevel = prefs.globals.GetLockLevelForFeature(stateType.AsGameFeature());
        // Example: player level 4 with lock level 5 gives locked, and the badge shows 5. When
        // unlocked, locklevel keeps its last value.
        locked.value = prefs.playerProfile.level < lockLevel;

        if (locked.value)
        {
            locklevel.value = lockLevel;
        }
    }

    public void SelectPart(int index)
    {
        // While this flag is set, NavigateThroughParts and the part and preset select handlers
        // return early.
        m_context.lockPartSelection = true;
        selectedPartIndex = index;
        paintState.SelectPart(index);
        FocusCamera();
    }

    private void FocusCamera()
    {
        UIBodyPartPaintItem selectedPart = GetSelectedPart();

        if (selectedPart != null)
        {
            m_context.FocusCameraOnPart(selectedPart.partType);
        }

        // In single-select mode, every mark is cleared and then only the selected part is marked,
        // so one part is painted.
        if (!m_context.MultiselectMode)
        {
            foreach (var part in paintState.parts)
            {
                if (part != null)
                {
                    part.addedToPaint.value = false;
                }
            }

            if (selectedPart != null)
            {
                selectedPart.addedToPaint.value = true;
            }
        }
    }

    public void SelectFirstEnabledPart()
    {
        // Selects the lowest-index part that exists and can be painted; nothing changes if there
        // is none.
        for (int i = 0; i < paintState.parts.Count; i++)
        {
            if (paintState.parts[i] != null && paintState.parts[i].ableToPaint.value)
            {
                SelectPart(i);
                return;
            }
        }
    }

    public void TogglePart(int index)
    {
        paintState.TogglePart(index);
    }

    public void ResetMultiselect()
    {
        paintState.ResetMultiselect();
    }

    public void SetCategoryActive(bool active)
    {
        // Both showing and hiding clear each part's selected and added-to-paint marks.
        foreach (var part in paintState.parts)
        {
            if (part == null)
                continue;

            part.selected.value = false;
            part.addedToPaint.value = false;
            part.gameObject.SetActive(active);
        }
    }

    public UIBodyPartPaintItem GetSelectedPart()
    {
        return paintState.GetSelectedPart(selectedPartIndex);
    }

    public List<UIBodyPartPaintItem> GetAddedToPaintParts()
    {
        List<UIBodyPartPaintItem> parts = paintState.GetAddedToPaintParts();

        // With nothing marked, the current selection decides which parts are painted.
        if (parts.Count <= 0)
        {
            UIBodyPartPaintItem selectedPart = GetSelectedPart();

            if (selectedPart == null)
                return parts;

            // A selected part of type RrEverything stands for every part, so the whole part list
            // is returned.
            if (selectedPart.partType == PartType.RrEverything)
            {
                parts.AddRange(paintState.parts);
            }
            else
            {
                parts.Add(selectedPart);
            }
        }

        return parts;
    }

    public void NavigateThroughParts(bool navigateRight)
    {
        // Skipping part if it is missing, not paintable or needs to be skipped by a specific rule.
        bool TrySelectPart(UIBodyPartPaintItem part, int partIndex)
        {
            if (part == null || m_context.NeedSkipPartByRule(part.partType))
                return false;

            if (part.ableToPaint.value)
            {
                SelectPart(partIndex);
                return true;
            }

            return false;
        }

        if (m_context.lockPartSelection)
            return;

        if (navigateRight)
        {
            // The search starts after the current index and does not wrap; if no part qualifies,
            // the selection stays as it is.
            for (int i = selectedPartIndex + 1; i < paintState.parts.Count; i++)
            {
                if (TrySelectPart(paintState.parts[i], i))
                    return;
            }
        }
        else
        {
            // The same search runs leftward, stopping at index 0.
            for (int i = selectedPartIndex - 1; i >= 0; i--)
            {
                if (TrySelectPart(paintState.parts[i], i))
                    break;
            }
        }
    }

    public void OnSelectCategory()
    {
        if (m_context != null)
        {
            m_context.SelectCategory(stateType);
            GameInput.InputManager.PlayClickSound();
        }
    }

    public void OnSubmitCategory()
    {
        if (!locked.value)
        {
            // Activation and analytics run inside the click effect's callback.
            GameInput.InputManager.instance.PlayClickEffect(null, () => {
                m_context.ActivateCategory(stateType);
                m_context.SendAnalytics(stateType);
            });
        }
        else
        {
            // A locked category shows a message with the level needed to unlock it.
            GUICommonGodVoice.ShowText(LocalizationKeys.locked_level_message_track.LocalizedFormat(locklevel.value));
        }
    }
}
