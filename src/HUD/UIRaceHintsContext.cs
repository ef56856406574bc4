/*
 * Displays a row of input hints built from pooled copies of a prefab; each hint pairs a label, an
 * input action and a callback. ShowHints creates or reuses the hints context on an owner and
 * replaces its contents, while other contexts call AddElement and Clear directly. A static
 * activeInstance points at the most recently enabled hints panel, so other HUD code can tell
 * whether hints are on screen.
 */
using System;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using Binding.Components;
using UnityEngine;

namespace HUD
{
    public class UIRaceHintsContext : BaseBindingBehaviourTarget
    {
        public static UIRaceHintsContext activeInstance { get; private set; }
        /// <summary>
        /// Remembers the panel that was active when this one was enabled, one level deep, so
        /// disabling this one can hand the static slot back.
        /// </summary>
        private UIRaceHintsContext m_prevActiveInstance;
        
        [SerializeField] private ActionElementBinding m_prefabHint;
        [SerializeField] private Transform            m_hintsContainer;
        private AEBPool m_aebPool = new AEBPool();

        public static void ShowHints(ContextOwner owner, ICollection<ActionHintData> actions)
        {
            UIRaceHintsContext uiRaceHints = null;
            if (!owner.IsActive<UIRaceHintsContext>())
            {
                uiRaceHints = owner.Add<UIRaceHintsContext>();
            }
            else
            {
                uiRaceHints = owner.Get<UIRaceHintsContext>();
            }
            uiRaceHints.Show(actions);
        }

        private void Awake()
        {
            if (m_hintsContainer == null)
            {
                m_hintsContainer = transform;
            }
            
            // Removes children already in the container, so only pooled hints appear.
            if (m_hintsContainer.childCount > 0)
            {
                UIUtils.DestroyChildren(m_hintsContainer);
            }
        }

        private void OnEnable()
        {
            if (activeInstance != null)
            {
                m_prevActiveInstance = activeInstance;
                Debug.LogWarning("UIRaceHitContext multiply active");
            }
            activeInstance = this;
        }

        /// <summary>
        /// Example: enabling A and then B makes activeInstance B, and B remembers A. Disabling B
        /// restores A if A is still active and enabled, and otherwise clears the slot. Disabling A
        /// first leaves B in place and only drops A's memory.
        /// </summary>
        private void OnDisable()
        {
            if (activeInstance == this)
            {
                if (m_prevActiveInstance != null && m_prevActiveInstance.isActiveAndEnabled)
                {
                    activeInstance = m_prevActiveInstance;
                }
                else
                {
                    activeInstance = null;
                }
            }
            m_prevActiveInstance = null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            BringForwardByDepth();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
        }
        
        public void Show(ICollection<ActionHintData> actions)
        {
            Clear();
            foreach (var action in actions)
            {
                AddElement(action.hint, action.type, action.action);
            }
        }

        private ActionElementBinding InstantiateHint(string hint, GameInput.ActionType actionType, Action action)
        {
            // Without a prefab no hint is made and null is returned, so callers of AddElement may
            // receive null.
            if (m_prefabHint == null)
                return null;

            var hintBinding = m_aebPool.AllocateNext(m_prefabHint.gameObject, m_hintsContainer);
            if (hintBinding != null)
            {
                hintBinding.SetData(hint, actionType, action);
            }
            return hintBinding;
        }
        
        public void Clear()
        {
            m_aebPool.Clear();
        }

        public void RemoveElement(ActionElementBinding hint)
        {
            m_aebPool.ReleaseElement(hint);
        }

        public ActionElementBinding AddElement(string hintText, GameInput.ActionType typeAction, Action action)
        {
            return InstantiateHint(hintText, typeAction, action);
        }

        public bool HaveElement(GameInput.ActionType typeAction)
        {
            return m_aebPool.GetElement(typeAction) != null;
        }
    }
}
