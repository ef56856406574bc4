// Stand-in for Unity UI (UnityEngine.UI) layout and masking: the components keep their settings; nothing is laid out or clipped.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        [SerializeField] Constraint m_constraint = Constraint.Flexible;
        [SerializeField] int m_constraintCount = 2;

        public Constraint constraint
        {
            get => m_constraint;
            set => m_constraint = value;
        }

        public int constraintCount
        {
            get => m_constraintCount;
            set => m_constraintCount = Mathf.Max(1, value);
        }
    }

    // layouts are never computed here, so there is nothing to rebuild
    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField] bool m_showMaskGraphic = true;

        public bool showMaskGraphic
        {
            get => m_showMaskGraphic;
            set => m_showMaskGraphic = value;
        }
    }
}
