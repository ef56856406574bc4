// Stand-in for the Unity UI Extensions package (UnityEngine.UI.Extensions) UILineRenderer: keeps its points; nothing is drawn.
using System;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] Vector2[] m_points = Array.Empty<Vector2>();

        // the game may change the array in place and then call SetAllDirty
        public Vector2[] Points
        {
            get => m_points;
            set
            {
                if (m_points == value)
                    return;
                m_points = value;
                SetAllDirty();
            }
        }
    }
}
