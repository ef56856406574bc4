using System.Collections.Generic;
using AssetCore;
using TrackLayout;
using TrackLayout.Builders;
using TrackLayout.Data;
using TrackLayout.Style;
using UnityEngine;

// Builds the track layouts into the race scene and draws the previews of layouts on the screens. The track
// style (what the builder puts on the road) is read from Resources/Tracks/TrackStyle.json.
public class TrackLayoutController : Singleton<TrackLayoutController>
{
	private const string STYLE_PATH = "Tracks/TrackStyle";
	private const string PREVIEW_NAME = "TrackPreview";

	private TrackStyle m_style;
	private TrackLayoutData m_data;
	private TrackLayoutData m_previewData;
	private LegacyTrackContainer m_container;

	// the layout built into the race scene last (the active configuration's)
	public LegacyTrackContainer legacyTrackContainer => m_container;

	public TrackStyle style
	{
		get
		{
			if (m_style == null)
			{
				m_style = ScriptableObject.CreateInstance<TrackStyle>();
				m_style.name = "trackStyle";
				var text = Resources.Load<TextAsset>(STYLE_PATH);
				if (text != null)
				{
					SimpleJSON.JSON.Parse(text.text, m_style);
				}
				m_style.checkpoints = m_style.checkpoints ?? new CheckpointStyle[0];
				m_style.clipZoneStyles = m_style.clipZoneStyles ?? new ClipZoneStyle[0];
				m_style.perfectLineStyle = m_style.perfectLineStyle ?? new MeshLineStyle();
			}
			return m_style;
		}
	}

	public TrackLayoutData GetData()
	{
		return m_data;
	}

	// the layout the previews draw; a layout set for the race too unless it is only for a preview
	public void SetDataRAW(TrackLayoutData data, bool previewOnly = false)
	{
		m_previewData = data;
		if (!previewOnly)
		{
			m_data = data;
		}
	}

	// builds a layout under the parent, named by its configuration; the container's root is left inactive
	public LegacyTrackContainer Build(TrackLayoutData data, Transform parent, string configurationName)
	{
		var node = new GameObject(configurationName);
		node.transform.SetParent(parent, false);
		LegacyTrackContainer container = TrackBuilder.BuildLegacy(data, style);
		container.root.SetParent(node.transform, false);
		BuildProps(data, container);
		return container;
	}

	// the configuration that the race drives now
	public void SetActiveLayout(TrackLayoutData data, LegacyTrackContainer container)
	{
		m_data = data;
		m_container = container;
	}

	// draws the preview layout's centre line inside the node (a line fitted into the node's rectangle)
	public void BindPreview(Transform node)
	{
		if (node == null)
		{
			return;
		}
		Transform old = node.Find(PREVIEW_NAME);
		if (old != null)
		{
			Destroy(old.gameObject);
		}
		if (m_previewData == null || m_previewData.path == null || m_previewData.path.points == null || m_previewData.path.points.Length < 2)
		{
			return;
		}
		var preview = new GameObject(PREVIEW_NAME);
		preview.transform.SetParent(node, false);
		var line = preview.AddComponent<LineRenderer>();
		line.useWorldSpace = false;

		Vector3[] points = m_previewData.path.points;
		Vector2 min = new Vector2(points[0].x, points[0].z);
		Vector2 max = min;
		foreach (Vector3 point in points)
		{
			min = Vector2.Min(min, new Vector2(point.x, point.z));
			max = Vector2.Max(max, new Vector2(point.x, point.z));
		}
		Vector2 size = node is RectTransform rect ? rect.sizeDelta : Vector2.one * 100f;
		Vector2 extent = max - min;
		float scale = Mathf.Min(size.x / Mathf.Max(extent.x, 1f), size.y / Mathf.Max(extent.y, 1f));
		Vector2 center = (min + max) * 0.5f;
		bool closed = m_previewData.path.closed;
		line.positionCount = points.Length + (closed ? 1 : 0);
		for (int i = 0; i < line.positionCount; i++)
		{
			Vector3 point = points[i % points.Length];
			line.SetPosition(i, new Vector3((point.x - center.x) * scale, (point.z - center.y) * scale, 0f));
		}
	}

	// the movable props of the scenes back in their places (and still)
	public void ResetPlacementOnAdditionalScene(bool resetVelocity)
	{
		foreach (Placement placement in FindObjectsOfType<Placement>())
		{
			placement.ResetInstances(resetVelocity);
		}
	}

	// the layout's props (cones): rigid boxes that are seen, in a placement that the restore manager watches
	private static void BuildProps(TrackLayoutData data, LegacyTrackContainer container)
	{
		if (data.props == null || data.props.Length == 0)
		{
			return;
		}
		var propsRoot = new GameObject("props");
		propsRoot.transform.SetParent(container.root, false);
		var map = propsRoot.AddComponent<Map>();
		var group = new Placement.PlacementGroup();
		var instances = new List<GameObject>();
		foreach (PropData prop in data.props)
		{
			var go = new GameObject(string.IsNullOrEmpty(prop.name) ? "cone" : prop.name);
			go.transform.SetParent(propsRoot.transform, false);
			go.transform.SetPositionAndRotation(prop.position, prop.rotation);
			var box = go.AddComponent<BoxCollider>();
			box.size = prop.size.sqrMagnitude > 0f ? prop.size : new Vector3(0.3f, 0.5f, 0.3f);
			go.AddComponent<Rigidbody>();
			go.AddComponent<MeshRenderer>();
			instances.Add(go);
		}
		group.SetInstances(instances.ToArray());
		map.placementGroups = new[] { group };
		container.extras.Add(propsRoot);
	}
}
