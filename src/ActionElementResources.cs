/*
 * Maps input control names to per-controller button sprites. Each ElementActionResource entry
 * matches a control name against its primary or optional alternate binding name through
 * InputManager.CompareControlElementName. FindElement returns the first matching entry in list
 * order, so on duplicates the earlier entry wins. GetElementSprite picks one of the four sprites
 * on a BindElement's resource for the requested controller type.
 */
using System;
using System.Collections.Generic;
using GameInput;
using UnityEngine;
using Object = UnityEngine.Object;

public class ActionElementResources : ScriptableSingleton<ActionElementResources>
{
    /// <summary>
    /// Controller types that choose which sprite field GetElementSprite returns; DaulShock selects
    /// the DualShock sprite.
    /// </summary>
    public enum TypeElementAction
    {
        Default,
        Xbox,
        DaulShock,
        Switch
    }

    [Serializable]
    public class ElementActionResource
    {
        public string NameBinding;
        public string AltNameBinding;
        public bool ignoreRawInput = false;
        public string ShortName;
        public Sprite Default;
        public Sprite Xbox;
        public Sprite DualShock;
        public Sprite Switch;

        /// <summary>
        /// The primary name is checked first, and the alternate is tried only when it is non-empty.
        /// </summary>
        public bool IsBinding(string bindingElelementName)
        {
            if (InputManager.CompareControlElementName(bindingElelementName, NameBinding))
                return true;
            if (!string.IsNullOrEmpty(AltNameBinding) &&
                InputManager.CompareControlElementName(bindingElelementName, AltNameBinding))
                return true;
            return false;
        }
    }

    public List<ElementActionResource> bindElements = new List<ElementActionResource>();
    public bool isEmpty => bindElements.Count == 0;

    /// <summary>
    /// Linear scan that returns null when the list is empty or no entry matches.
    /// </summary>
    public ElementActionResource FindElement(string nameElementAction)
    {
        foreach (var elementActionRes in bindElements)
        {
            if (elementActionRes.IsBinding(nameElementAction))
                return elementActionRes;
        }

        return null;
    }

    public Sprite GetElementSprite(TypeElementAction typeElement, BindElement bind)
    {
        // Returns null when bind is null or has no resource, but an enum value outside the four
        // cases throws instead.
        var bindElementsRes = bind != null ? bind.elementActionResource : null;
        if (bind != null && bindElementsRes != null)
            switch (typeElement)
            {
                case TypeElementAction.Default:
                    return bindElementsRes.Default;
                case TypeElementAction.Xbox:
                    return bindElementsRes.Xbox;
                case TypeElementAction.DaulShock:
                    return bindElementsRes.DualShock;
                case TypeElementAction.Switch:
                    return bindElementsRes.Switch;
                default:
                    throw new ArgumentOutOfRangeException(nameof(typeElement), typeElement, null);
            }

        return null;
    }
}
