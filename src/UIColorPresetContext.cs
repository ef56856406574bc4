/*
 * A favorite color slot in the paint screen. SetData ties it to the paint context and its slot
 * index. SetColor fills the three bound colors and marks the slot filled, and select and submit
 * pass the slot index to the context.
 */
using Binding;
using Binding.Base;
using UnityEngine;

public class UIColorPresetContext : BaseBindingBehaviourTarget
{
    public CarColorFavorite color { get; private set; }
    public readonly Property<bool> selected = new BoolProperty();
    public readonly Property<Color> mainColor = new ColorProperty();
    public readonly Property<Color> layerOneColor = new ColorProperty();
    public readonly Property<Color> layerTwoColor = new ColorProperty();
    /// <summary>
    /// Starts true, so submitting an unfilled slot does nothing until SetColor runs.
    /// </summary>
    public readonly Property<bool> isEmpty = new BoolProperty(true);

    private UIPaintCustomizationContext m_context;
    private int m_index;

    public void SetData(UIPaintCustomizationContext context, int index)
    {
        m_context = context;
        m_index = index;
    }

    public void SetColor(CarColorFavorite newColor)
    {
        isEmpty.value = false;
        color = newColor;
        mainColor.value = color.colorMain;
        // The specular color drives layer one and the duo color drives layer two.
        layerOneColor.value = color.colorSpecular;
        layerTwoColor.value = color.colorDuo;
    }

    public void OnPresetSelect()
    {        
        // Preset selection is ignored while the context has part selection locked.
        if (m_context.lockPartSelection)
            return;

        m_context.SelectItemInCategory(m_index, UIPaintCustomizationContext.CategoryNavMode.FavoriteColors);
    }

    public void OnPresetSubmitted()
    {
        if (!isEmpty.value)
        {
            m_context.ApplyFavoriteColor(m_index);
        }
    }
}
