/*
 * Manages a row of action buttons cloned from a prefab under a container, and reuses hidden
 * instances from a pool instead of destroying them. Added actions get consecutive indices that
 * continue from the current count. Removing or clearing actions deactivates the buttons and
 * returns them to the pool. Select only highlights a button, while SelectionAction and the page
 * methods invoke its click, and each of them first resets the highlight on every button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Binding.Components;

/// <summary>
/// Action container switcher (button, tabs)
/// </summary>
[Serializable]
public class SwitcherActions
{
    public enum EaseType
    {
        Left,
        Right
    }

    /// <summary>
    /// Prefab 
    /// </summary>
    public GameObject actionPrefab;
    /// <summary>
    /// Container for the actions
    /// </summary>
    public Transform actionsContainer;
    /// <summary>
    /// All action hints
    /// </summary>
    public List<HeaderActionBinding> listActions { get; } = new List<HeaderActionBinding>();
    /// <summary>
    /// Index of selected action
    /// </summary>
    public int selectedActionIndex { get; private set; } = -1;
    private List<HeaderActionBinding> m_listActionsPool = new List<HeaderActionBinding>();
    /// <summary>
    /// Returns null when no prefab is set or the spawned object has no HeaderActionBinding.
    /// Otherwise the button is bound back to this switcher with its label and callback.
    /// </summary>
    private HeaderActionBinding InstantiateHint(string text, Action action)
    {
        if (actionPrefab == null) { return null; }
        var hint = Allocate();
        if (hint != null)
        {
            hint.SetData(this, text, action);
        }
        return hint;
    }

    /// <summary>
    /// Takes the oldest pooled button first and only instantiates a new prefab copy when the pool
    /// is empty. The result is appended to listActions and moved to the last sibling, so its
    /// on-screen order matches its list position.
    /// </summary>
    private HeaderActionBinding Allocate()
    {
        HeaderActionBinding hint = null;
        if (m_listActionsPool.Count > 0)
        {
            hint = m_listActionsPool[0];
            hint.gameObject.SetActive(true);
            m_listActionsPool.RemoveAt(0);
        }
        if (hint == null)
        {
            var go = GameObject.Instantiate(actionPrefab, actionsContainer);
            hint = go?.GetComponent<HeaderActionBinding>();
        }
        if (hint != null)
        {
            listActions.Add(hint);
            hint.transform.SetAsLastSibling();
        }
        return hint;
    }

    /// <summary>
    /// Add actions
    /// </summary>
    /// <param name="headerActions"></param>
    public void AddActions(params HeaderActionData[] headerActions)
    {
        if (headerActions == null) { return; }

        // Indices continue from the current count, so adding two actions to a list of three gives
        // them indices 3 and 4.
        var indexAction = this.listActions.Count;
        foreach (var action in headerActions)
        {
            var a = InstantiateHint(action.text, action.action);
            a.indexAction = indexAction++;
        }
    }
    /// <summary>
    /// Remove action
    /// </summary>
    /// <param name="binding"></param>
    public void RemoveAction(HeaderActionBinding binding)
    {
        // The button is hidden and pooled rather than destroyed. The indexAction values of the
        // remaining buttons are left unchanged.
        binding.gameObject.SetActive(false);
        listActions.Remove(binding);
        m_listActionsPool.Add(binding);
    }
    /// <summary>
    /// Remove all actions
    /// </summary>
    public void ClearActions()
    {
        // Clearing leaves selectedActionIndex at 0, not at its initial -1.
        selectedActionIndex = 0;
        foreach (var item in listActions)
        {
            item.gameObject.SetActive(false);
            m_listActionsPool.Add(item);
        }
        listActions.Clear();
    }
    /// <summary>
    /// Select
    /// </summary>
    /// <param name="index"></param>
    public void Select(int index)
    {
        // An out-of-range index is still stored, and in that case no button ends up highlighted.
        ResetSelectionAndSetIndexOnly(index);

        if (index >= 0 && index < listActions.Count)
        {
            listActions[index].Select();
        }
    }

    /// <summary>
    /// Reset selection and remember index of selected button
    /// </summary>
    /// <param name="index"></param>
    public void ResetSelectionAndSetIndexOnly(int index)
    {
        foreach (var item in listActions)
        {
            item.ResetSelection();
        }

        selectedActionIndex = index;
    }

    /// <summary>
    /// Selection action button
    /// </summary>
    /// <param name="index"></param>
    public void SelectionAction(int index)
    {
        ResetSelectionAndSetIndexOnly(index);

        // An out-of-range index falls back to clicking the first button, while selectedActionIndex
        // keeps the out-of-range value.
        if (index >= 0 && index < listActions.Count)
        {
            listActions[index].OnClick();
        }
        else if (listActions.Count > 0)
        {
            listActions[0].OnClick();
        }
    }

    public void OnNextPage()
    {
        // Clamped to the last entry, so stepping past the end clicks the last button again. With
        // an empty list the index becomes -1 and nothing is clicked.
        selectedActionIndex++;
        if (selectedActionIndex >= listActions.Count)
        {
            selectedActionIndex = listActions.Count - 1;
        }

        if (selectedActionIndex >= 0 && listActions.Count > 0)
        {
            listActions[selectedActionIndex].OnClick();
        }
    }


    public void OnPrevPage()
    {
        // Clamped at 0, so stepping before the start clicks the first button again. With an empty
        // list the index stays 0, but the count check skips the click.
        selectedActionIndex--;
        if (selectedActionIndex < 0)
        {
            selectedActionIndex = 0;
        }

        if (selectedActionIndex >= 0 && listActions.Count > 0)
        {
            listActions[selectedActionIndex].OnClick();
        }
    }
}
