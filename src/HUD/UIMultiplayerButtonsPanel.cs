/*
 * Chooses the layout mode of the multiplayer buttons panel from two inputs: the panel's own
 * expanded flag and the global showMinimap preference. The result is one of four enum values,
 * bound as an int. It is recomputed on Toggle and whenever the minimap setting changes.
 */
using DI;
using PrefsModels;
using Binding;
using Binding.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HUD
{
    public class UIMultiplayerButtonsPanel : BehaviourBindingTarget
    {
        /// <summary>
        /// The order matters because the bound value is the int: MapExpanded 0, MapHiden 1,
        /// Expanded 2, Hiden 3.
        /// </summary>
        private enum Mode
        {
            MapExpanded,
            MapHiden,
            Expanded,
            Hiden
        }
        
        private BoolProperty m_expanded = new BoolProperty();
        private IntProperty m_mode = new IntProperty();
        private GlobalModel m_globals;

        private void RefreshVisibility()
        {
            if (m_globals.showMinimap)
            {
                m_mode.value = (int)(m_expanded.value ? Mode.MapExpanded : Mode.MapHiden);
            }
            else
            {
                m_mode.value = (int)(m_expanded.value ? Mode.Expanded : Mode.Hiden);
            }
        }
        
        private void Start()
        {
            // The preferences are resolved in Start, so RefreshVisibility can read m_globals from
            // then on.
            m_globals = DependencyInjector.Resolve<GamePrefs>().globals;
            
            RefreshVisibility();
            
            m_globals.onShowMinimapChanged += RefreshVisibility;
        }

        private void OnDestroy()
        {
            // m_globals is null if Start never ran, and then there is no handler to remove.
            if (m_globals != null)
            {
                m_globals.onShowMinimapChanged -= RefreshVisibility;
            }
        }

        public void Toggle()
        {
            // With the minimap shown and the panel collapsed, Toggle changes the mode from
            // MapHiden (1) to MapExpanded (0).
            m_expanded.value = !m_expanded.value;
            RefreshVisibility();
        }
    }
}
