/*
 * Represents one paintable part in a paint category. SetData stores the owning paint state, the
 * part's index, icon and description, and turns the allowed PaintMaterial flags into an ordered
 * list of selectable materials. PrevMaterial and NextMaterial move an index through that list with
 * wrap-around. PaintTypeToMaterialIndex maps the current entry to a numeric material id from 1 to
 * 7, and MaterialIdToPaintType maps the other way. OnPartSelect passes the selection to the paint
 * context and, in multiselect mode, toggles the part in its paint state.
 */
using System;
using System.Collections.Generic;
using Binding;
using Binding.Base;
using UnityEngine;
using static UIPaintCustomizationContext;

public class UIBodyPartPaintItem : BaseBindingBehaviourTarget
{
    /// <summary>
    /// Each single material is one bit, so a set of allowed materials is written with |.
    /// </summary>
    [Flags]
    public enum PaintMaterial
    {
        Metallic = 1 << 0,
        Matte    = 1 << 1,
        Chrome   = 1 << 2,
        Chameleon= 1 << 3,
        Candy    = 1 << 4,
        Gloss    = 1 << 5,
        Satin    = 1 << 6,

        /// <summary>
        /// AllBody and AllWheels have the same value, 127, which is all seven bits.
        /// </summary>
        AllBody  = Metallic | Matte | Chrome | Chameleon | Candy |Gloss|Satin,
        AllWheels = Metallic | Matte | Chrome | Chameleon | Candy| Gloss | Satin
    }

    public readonly Property<bool> selected = new BoolProperty(false);
    public readonly Property<bool> addedToPaint = new BoolProperty(false);
    public readonly Property<bool> ableToPaint = new BoolProperty(true);
    public readonly Property<Sprite> icon = new SpriteProperty();
    public readonly Property<string> description = new StringProperty();

    public RectTransform rectTransform;

    /// <summary>
    /// Selectable materials in ascending bit order. The list stays empty when the material can't
    /// change.
    /// </summary>
    private readonly List<PaintMaterial> m_availableMaterials = new List<PaintMaterial>(1);

    private BasePaintState m_basePaintState;
    private int m_index;
    private int m_materialIndex;

    public PartType partType { get; private set; }
    public bool canChangeMaterial { get; private set; }
    public int selectedMaterialIndex => PaintTypeToMaterialIndex();
    public int materialId => PaintTypeToMaterialIndex();

    public void SetData(UIPaintCustomizationContext.BasePaintState holder, int index, Sprite sprite, PartType type, PaintMaterial materials, string partDesc)
    {
        m_basePaintState = holder;
        m_index = index;
        icon.value = sprite;
        partType = type;
        description.value = partDesc ?? string.Empty;
        // Passing exactly Gloss means a fixed material: no list is built, and
        // PaintTypeToMaterialIndex then returns 6.
        canChangeMaterial = materials != PaintMaterial.Gloss;

        if (canChangeMaterial)
        {
            foreach (PaintMaterial availableMaterial in Enum.GetValues(typeof(PaintMaterial)))
            {
                // The check against AllBody also drops AllWheels, since they share a value, so
                // only the single bits are added. For example, Matte|Chrome gives the list [Matte,
                // Chrome].
                if (materials.HasFlag(availableMaterial) && availableMaterial != PaintMaterial.AllBody)
                {
                    m_availableMaterials.Add(availableMaterial);
                }
            }
        }

        // Each SetData call starts from the first material in the list.
        m_materialIndex = 0;
    }

    public void SetPartMaterial(int materialId)
    {
        if (!canChangeMaterial)
            return;   

        // Unknown ids map to Gloss. If the material is not in the list, the current index stays as
        // it is.
        var paintMaterial = MaterialIdToPaintType(materialId);

        for (int i = 0; i < m_availableMaterials.Count; i++)
        {
            if (m_availableMaterials[i] == paintMaterial)
            {
                m_materialIndex = i;
                break;
            }
        }
    }

    public void OnPartSelect()
    {    
        // Selection is ignored while the context has part selection locked.
        if (m_basePaintState.context.lockPartSelection)
            return;

        m_basePaintState.context.SelectItemInCategory(m_index, CategoryNavMode.Parts);
        if (m_basePaintState.context.MultiselectMode)
        {
            m_basePaintState.TogglePart(m_index);
        }
    }

    public void PrevMaterial()
    {
        if (!canChangeMaterial)
            return;

        m_materialIndex--;
        if (m_materialIndex < 0)
        {
            // Wraps to the end of the list: with 3 materials, index 0 becomes 2.
            m_materialIndex = m_availableMaterials.Count - 1;
        }
    }

    public void NextMaterial()
    {
        if (!canChangeMaterial)
            return;

        m_materialIndex++;
        if (m_materialIndex >= m_availableMaterials.Count)
        {
            m_materialIndex = 0;
        }
    }

    public int PaintTypeToMaterialIndex()
    {
        // 6 is the id that MaterialIdToPaintType maps to Gloss.
        if (m_availableMaterials.Count == 0)// no material variants
            return 6;

        switch (m_availableMaterials[m_materialIndex])
        {
            case PaintMaterial.Metallic: return 1;
            case PaintMaterial.Matte: return 2;
            case PaintMaterial.Chrome: return 3;
            case PaintMaterial.Chameleon: return 4;
            case PaintMaterial.Candy: return 5;
            case PaintMaterial.Gloss: return 6;
            case PaintMaterial.Satin: return 7;
        }

        return 6;
    }

    /// <summary>
    /// Does the reverse of PaintTypeToMaterialIndex; any id outside 1 to 7 gives Gloss.
    /// </summary>
    public static PaintMaterial MaterialIdToPaintType(int id)
    {
        switch (id)
        {
            case 1: return PaintMaterial.Metallic;
            case 2: return PaintMaterial.Matte;
            case 3: return PaintMaterial.Chrome;
            case 4: return PaintMaterial.Chameleon;
            case 5: return PaintMaterial.Candy;
            case 6: return PaintMaterial.Gloss;
            case 7: return PaintMaterial.Satin;
        }
        return PaintMaterial.Gloss;
    }
}
