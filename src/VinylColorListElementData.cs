/*
 * Holds one swatch entry: a bindable color and a plain material id that defaults to 0.
 */
using Binding;
using Binding.Base;
using UnityEngine;

public class VinylColorListElementData : BaseListElementData
{
	private ColorProperty m_color = new ColorProperty();
	public Color color { get { return m_color.value; } set { m_color.value = value; } }
	private int m_material = 0;
	public int material { get { return m_material; } set { m_material = value; } }

	public VinylColorListElementData(Color color, int material = 0)
	{
		m_color.value = color;
		m_material = material;
	}
}
