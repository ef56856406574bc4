/*
 * Marks a point on a graph by moving two axis labels and reshaping three line renderers. DrawGraph
 * takes x and y as fractions, maps them into the local rectangle set by the serialized min and max
 * bounds, and writes the result into the labels and line points.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class AssistPostprocessGraph : MonoBehaviour
{
	[SerializeField]
	private float m_minX;

	[SerializeField]
	private float m_maxX;

	[SerializeField]
	private float m_minY;

	[SerializeField]
	private float m_maxY;

	[SerializeField]
	private UILineRenderer m_ppBounds;

	[SerializeField]
	private UILineRenderer m_ppBegin;

	[SerializeField]
	private UILineRenderer m_ppEnd;

	[SerializeField]
	private RectTransform m_xLabel;

	[SerializeField]
	private RectTransform m_yLabel;

	public void DrawGraph(float xValue, float yValue)
	{
		// Linear map from a fraction to local units. For example, 0.5 with minX -100 and maxX 100
		// gives 0; values outside 0..1 land outside the bounds.
		float x = xValue * (this.m_maxX - this.m_minX) + this.m_minX;
		float y = yValue * (this.m_maxY - this.m_minY) + this.m_minY;
		Vector3 localPosition = this.m_xLabel.localPosition;
		this.m_xLabel.localPosition = new Vector3(x, localPosition.y, localPosition.z);
		Vector3 localPosition2 = this.m_yLabel.localPosition;
		this.m_yLabel.localPosition = new Vector3(localPosition2.x, y, localPosition2.z);
		// Point 0 keeps its x and point 2 keeps its y, with point 1 as the corner, so the three
		// points form an L-shaped guide to (x, y). The length checks keep short arrays from being
		// indexed out of range.
		if (this.m_ppBounds.Points.Length >= 3)
		{
			this.m_ppBounds.Points[0] = new Vector2(this.m_ppBounds.Points[0].x, y);
			this.m_ppBounds.Points[1] = new Vector2(x, y);
			this.m_ppBounds.Points[2] = new Vector2(x, this.m_ppBounds.Points[2].y);
			// The Points array is edited in place, so SetAllDirty is needed to make the renderer
			// rebuild its mesh.
			this.m_ppBounds.SetAllDirty();
		}
		if (this.m_ppBegin.Points.Length >= 2)
		{
			this.m_ppBegin.Points[1] = new Vector2(x, y);
			this.m_ppBegin.SetAllDirty();
		}
		if (this.m_ppEnd.Points.Length >= 1)
		{
			this.m_ppEnd.Points[0] = new Vector2(x, y);
			this.m_ppEnd.SetAllDirty();
		}
	}

	public void SetVisible(bool visible)
	{
		base.gameObject.SetActive(visible);
	}
}
