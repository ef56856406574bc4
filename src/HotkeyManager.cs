/*
 * Static registry that routes input actions to hotkey methods on UI contexts and to action-element
 * buttons. CollectHotkeys finds a context's parameterless methods tagged with hotkey attributes
 * and binds them as delegates. RegisterHotkeys pushes the context onto an owner stack and files
 * each action under an ActiveHotkey keyed by action type, while RegisterHotkey adds nodes tied to
 * single elements. FixedUpdate polls each action type every tick, and ActiveHotkey picks the
 * newest eligible node, honouring the top context's hotkey and raycast blocking. Every change to
 * the collections bumps a generation counter, so a dispatch loop stops once a handler has
 * registered or removed hotkeys.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using GameInput;
using Binding.Components;
using Action = System.Action;

public class HotkeyManager
{
    public class HotKeyAction
    {
        public Action actionEvent;
        public ActionType type;
        public string methodName;
        /// <summary>
        /// Filled with the negation of the attribute's skipInputFX flag in CollectHotkeys, so true
        /// here means the pressed effect is skipped.
        /// </summary>
        public bool skipInputFX;
        public bool repeat;
        /// <summary>
        /// When true, a hotkey-blocking top context suppresses this action unless the action's
        /// owner is that top context.
        /// </summary>
        public bool useFocus = true;

        public HotKeyAction(Action action, ActionType type, string methodName, bool skipInputFX, bool repeat)
        {
            this.actionEvent = action;
            this.type = type;
            this.methodName = methodName;
            this.skipInputFX = skipInputFX;
            this.repeat = repeat;
        }
    }

    /// <summary>
    /// Holds every node for one action type in registration order; dispatch scans from the end, so
    /// later registrations win.
    /// </summary>
    private class ActiveHotkey
    {
        public class Node
        {
            public BaseContext owner;
            public HotKeyAction hotKey;
            public ActionElementBinding elementOwner;

            public Node(BaseContext context, HotKeyAction hotKey, ActionElementBinding element = null)
            {
                this.owner = context;
                this.hotKey = hotKey;
                this.elementOwner = element;
            }

            public bool IsGenericHotkey()
            {
                return elementOwner == null;
            }

            public bool IsActionElementHotkey()
            {
                return elementOwner != null;
            }
        }

        public ActiveHotkey(ActionType type)
        {
            this.type = type;
        }

        public ActionType type;
        public List<Node> nodes = new List<Node>();
        /// <summary>
        /// Unscaled time before which repeats are refused; m_delay is the current repeat interval.
        /// </summary>
        public float m_nextActionTime;
        public float m_delay;

        //CALLED IN UPDATE LOOP
        public bool CallActionHold(int generation)
        {
            // Fires a held button at most once every MIN_DELAY seconds, and considers only nodes
            // marked repeat.
            if (Time.unscaledTime > m_nextActionTime)
            {
                // Marks the current collection as seen, so CallAction's repeat gate stays open.
                m_lastActionCollectionGeneration = m_collectionGeneration;
                m_nextActionTime = Time.unscaledTime + MIN_DELAY;

                BaseContext top = m_ownerStack.LastOrDefault(); //top context in stack
                bool isHotkeyBlocker = top != null && top.IsHotkeyBlocker();
                bool isRaycastBlocker = top != null && top.IsRaycastBlocker();
                Node hotkeyNode = null;

                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    Node node = nodes[i];
                    if (!node.hotKey.repeat)
                    {
                        continue;
                    }

                    // The newest enabled element node gets a silent click and ends the scan; a
                    // generic node found before it in the scan is still called below.
                    if (node.IsActionElementHotkey()) //if is hotkey connected to action element
                    {
                        if (isRaycastBlocker && !IsActionElementEnabled(top, node.owner))
                        {
                            continue;
                        }
                        if (!node.elementOwner.isActiveAndEnabled)
                        {
                            continue;
                        }
                        node.elementOwner.OnClickNoEffect();
                        break;
                    }

                    if (hotkeyNode == null)
                    {
                        if (!(isHotkeyBlocker && node.owner != top && node.hotKey.useFocus) && node.owner != null && node.owner.IsHotkeysEnabled())
                        {
                            hotkeyNode = node;
                        }
                    }

                    if (generation != m_collectionGeneration)
                    {
                        break; //collection was modified during exec
                    }
                }

                if (hotkeyNode != null) //if found generic hotkey - call it
                {
                    GeneralExtensions.SafeCall(hotkeyNode.hotKey.actionEvent);
                    return true;
                }
            }
            return false;
        }

        //CALLED IN UPDATE LOOP
        public bool CallAction(bool buttonPressed, int generation)
        {
            bool result = false;
            Node hotkeyNode = null;

            // Once hotkeys have been registered or removed, repeats are refused until a fresh
            // press syncs the generation again.
            if (m_lastActionCollectionGeneration != m_collectionGeneration && !buttonPressed)
            {
                return false;
            }

            if (buttonPressed || Time.unscaledTime > m_nextActionTime)
            {
                m_lastActionCollectionGeneration = m_collectionGeneration;

                // The first press waits ACTION_DELAY, and each repeat shrinks the wait by
                // REPEAT_FACTOR down to MIN_DELAY: 0.3, 0.225, 0.169, 0.127, 0.095, then 0.08.
                if (buttonPressed)
                {
                    m_delay = ACTION_DELAY;
                }
                else
                {
                    m_delay *= REPEAT_FACTOR;
                    if (m_delay < MIN_DELAY)
                    {
                        m_delay = MIN_DELAY;
                    }
                }

                m_nextActionTime = Time.unscaledTime + m_delay;

                BaseContext top = m_ownerStack.LastOrDefault(); //top context in stack
                bool isHotkeyBlocker = top != null && top.IsHotkeyBlocker();
                bool isRaycastBlocker = top != null && top.IsRaycastBlocker();

                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    Node node = nodes[i];

                    if (node.IsActionElementHotkey()) //if is hotkey connected to action element
                    {
                        // Under a raycast-blocking top, an element fires only if its context
                        // passes IsActionElementEnabled; the first element to fire suppresses any
                        // generic node.
                        if (!(isRaycastBlocker && !IsActionElementEnabled(top, node.owner)) && node.elementOwner.isActiveAndEnabled)
                        {
                            node.elementOwner.OnClick();
                            result = true;
                            break;
                        }
                    }

                    if(hotkeyNode == null)
                    {
                        if (node.IsGenericHotkey()) //if is generic app hotkey
                        {
                            if (!(isHotkeyBlocker && node.owner != top && node.hotKey.useFocus) && node.owner != null && node.owner.IsHotkeysEnabled())
                            {
                                hotkeyNode = node;
                            }
                        }
                    }

                    if (generation != m_collectionGeneration)
                    {
                        break; //collection was modified during exec
                    }
                }

                if (!result && hotkeyNode != null) //if found generic hotkey - call it
                {
                    // Unless skipped, the delegate is handed to InputManager to play the pressed
                    // effect; otherwise it is called directly.
                    if (!hotkeyNode.hotKey.skipInputFX)
                    {
                        InputManager.instance.PlayHotkeyPressedEffect(type, hotkeyNode.hotKey.actionEvent);
                    }
                    else
                    {
                        GeneralExtensions.SafeCall(hotkeyNode.hotKey.actionEvent);
                    }
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// True when the context is the top one itself or one that the top accepts through
        /// IsTopOrBottomContext.
        /// </summary>
        static bool IsActionElementEnabled(BaseContext top, BaseContext context)
        {
            if (top != null)
            {
                return top == context || top.IsTopOrBottomContext(context); 
            }
            return false;
        }
    }

    /// <summary>
    /// Repeat timing in seconds of unscaled time; REPEAT_FACTOR also serves as the hold threshold
    /// for m_switchContextDelay.
    /// </summary>
    public const float ACTION_DELAY = 0.3f;
    public const float REPEAT_FACTOR = 0.75f;
    public const float MIN_DELAY = 0.08f;

    static InputManager m_inputManager;
    static List<ActiveHotkey> m_activeHotkeys = new List<ActiveHotkey>();
    static List<BaseContext> m_ownerStack = new List<BaseContext>();
    /// <summary>
    /// Lets UnregisterHotkeys skip a repeated call for the same owner without keeping that owner
    /// alive; RegisterHotkeys clears it.
    /// </summary>
    static System.WeakReference lastRemoved = null;
    /// <summary>
    /// Bumped on every register or unregister; loops compare it with the value captured at their
    /// start to detect changes made by a handler.
    /// </summary>
    static int m_collectionGeneration = 0;
    static int m_lastActionCollectionGeneration = -1;
    /// <summary>
    /// ActiveHotkeys removed since the last poll; IsHokeyRegistered still reports their types until
    /// FixedUpdate clears this list.
    /// </summary>
    static List<ActiveHotkey> m_deadList = new List<ActiveHotkey>();
    /// <summary>
    /// Grows by fixedDeltaTime for each action type polled without firing, and is reset when
    /// hotkeys are removed; hold repeats start only once it exceeds REPEAT_FACTOR.
    /// </summary>
    static float m_switchContextDelay = 0.0f;
    static float m_wakeupTime = 0.0f;

    /// <summary>
    /// Suspends polling for the given number of unscaled seconds.
    /// </summary>
    public static void Sleep(float time = 0.1f)
    {
        m_wakeupTime = Time.unscaledTime + time;
    }

    public static bool IsSleeping()
    {
        return Time.unscaledTime < m_wakeupTime;
    }

    public static void FixedUpdate()
    {
        if (Time.unscaledTime < m_wakeupTime)
        {
            return;
        }
        if(m_inputManager == null)
        {
            m_inputManager = InputManager.instance;
        }
        if(m_inputManager == null)
        {
            return;
        }
        if (InputManager.IsInputLocked())
        {
            return;
        }

        m_deadList.Clear();
        // Newest action types are polled first, and the loop stops after the first one that fires,
        // so at most one hotkey fires per tick.
        List<ActiveHotkey> tempList = m_activeHotkeys;
        int generation = m_collectionGeneration;
        for (int i = tempList.Count - 1; i >= 0; i--)
        {
            ActiveHotkey hotkey = tempList[i];
            if(hotkey == null)
            {
                continue;
            }

            bool isPressed = m_inputManager.IsActionPressed(hotkey.type);
            // A fresh press goes to CallAction; if nothing fires, the hold path is tried once the
            // context-switch delay has passed.
            if (isPressed && hotkey.CallAction(isPressed, generation) ||
                m_switchContextDelay > REPEAT_FACTOR && m_inputManager.IsActionHold(hotkey.type) && hotkey.CallActionHold(generation))
            {
                break;
            }

            m_switchContextDelay += Time.fixedDeltaTime;
            if (generation != m_collectionGeneration)
            {
                break; //collection was modified during action exec so break
            }
            continue;
        }
    }

    /// <summary>
    /// Only parameterless methods qualify, and each attribute yields its own delegate, so one
    /// method can serve several action types. The blocker flags change only when their attributes
    /// are declared directly on the type; otherwise the caller's values are kept.
    /// </summary>
    public static void CollectHotkeys(BaseContext context, List<HotKeyAction> hotKeys, ref bool isHotkeyBlocker, ref bool isRaycastBlocker)
    {
        Type type = context.GetType();
        hotKeys.Clear();
        var methods = DynamicTypesManager.GetCachedMethods(type, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
        foreach (MethodInfo method in methods)
        {
            if (method.GetParameters().Length != 0)
            {
                continue;
            }

            var attributes = GameHotkeyAttribute.GetAttributes(method);
            foreach (var attr in attributes)
            {
                HotkeyManager.HotKeyAction hotkey = new HotkeyManager.HotKeyAction((Action)Delegate.CreateDelegate(typeof(Action), context, method),
                                                                                    attr.actionType, method.Name, !attr.skipInputFX, attr.repeat) { useFocus = attr.useFocus };
                hotKeys.Add(hotkey);
            }
        }

        if (type.IsDefined(typeof(GameHotkeyBlockerAttribute), false))
        {
            GameHotkeyBlockerAttribute[] attrs = type.GetCustomAttributes(typeof(GameHotkeyBlockerAttribute), false) as GameHotkeyBlockerAttribute[];
            if (attrs.Length > 0)
            {
                isHotkeyBlocker = attrs[0].isBlocker;
            }
        }
        if (type.IsDefined(typeof(RaycastBlockerAttribute), false))
        {
            RaycastBlockerAttribute[] attrs = type.GetCustomAttributes(typeof(RaycastBlockerAttribute), false) as RaycastBlockerAttribute[];
            if (attrs != null && attrs.Length > 0)
            {
                isRaycastBlocker = attrs[0].isBlocker;
            }
        }
    }

    public static void RegisterHotkeys(BaseContext owner, List<HotKeyAction> hotkeys)
    {
        // Contexts with no hotkeys that block nothing are not pushed onto the owner stack, so they
        // can never become the top context.
        if (hotkeys.Count == 0 && !owner.IsHotkeyBlocker() && !owner.IsRaycastBlocker())
        {
            return; //no need to register.
        }
        // Unregistering first moves an owner that is already registered to the top of the stack
        // without duplicating its nodes.
        UnregisterHotkeys(owner);
        // Cleared so that a later UnregisterHotkeys call for this owner is not skipped.
        lastRemoved = null;
        m_ownerStack.Add(owner);
        foreach (HotKeyAction action in hotkeys)
        {
            ActiveHotkey hotkey = GetOrCreateActiveHotkey(action.type);
            hotkey.nodes.Add(new ActiveHotkey.Node(owner, action));
        }
        m_collectionGeneration++;
    }

    public static void UnregisterHotkeys(BaseContext owner)
    {
        // A repeated unregister of the same owner is a no-op until the next RegisterHotkeys.
        if (lastRemoved != null && lastRemoved.Target == owner)
        {
            return;
        }
        lastRemoved = new WeakReference(owner);
        m_ownerStack.Remove(owner);
        foreach (ActiveHotkey hotkey in m_activeHotkeys)
        {
            // Only generic nodes are removed; element nodes stay until UnregisterHotkey is called
            // for their element.
            hotkey.nodes.RemoveAll((n) =>
            {
                return n.IsGenericHotkey() && n.owner == owner;
            });
        }
        RemoveEmptyHotkeys();
        m_collectionGeneration++;
    }

    static void RemoveEmptyHotkeys()
    {
        m_activeHotkeys.RemoveAll((a) =>
        {
            if (a.nodes.Count == 0)
            {
                m_deadList.Add(a);
                return true;
            }
            return false;
        });
        // Also resets the hold delay, so held buttons need REPEAT_FACTOR seconds again before they
        // repeat.
        m_switchContextDelay = 0.0f;
    }

    public static void RegisterHotkey(ActionElementBinding element)
    {
        // The parent context becomes the node's owner, which the raycast-blocker check compares
        // with the top context.
        BaseContext context = element.GetParentBaseContext();
        ActiveHotkey hotkey = GetOrCreateActiveHotkey(element.actionType);
        HotKeyAction action = element.GetHotkey();
        hotkey.nodes.Add(new ActiveHotkey.Node(context, action, element));
        m_collectionGeneration++;
    }

    public static void UnregisterHotkey(ActionElementBinding element)
    {
        foreach (ActiveHotkey hotkey in m_activeHotkeys)
        {
            hotkey.nodes.RemoveAll((n) =>
            {
                return n.elementOwner == element;
            });
        }
        RemoveEmptyHotkeys();
        m_collectionGeneration++;
    }

    public static bool IsHokeyRegistered(ActionType type)
    {
        // Types removed since the last poll still count as registered.
        if (m_deadList.Find((a) => { return a.type == type; }) != null)
        {
            return true;
        }
        return m_activeHotkeys.Find((a) => { return a.type == type; }) != null;
    }

    private static ActiveHotkey GetOrCreateActiveHotkey(ActionType type)
    {
        // Keeps one ActiveHotkey per action type, found by linear search.
        ActiveHotkey hotkey = m_activeHotkeys.Find((a) => { return a.type == type; });
        if (hotkey == null)
        {
            hotkey = new ActiveHotkey(type);
            m_activeHotkeys.Add(hotkey);
        }
        return hotkey;
    }
}
