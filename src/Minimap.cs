using System;
using TrackLayout.Data;
using UnityEngine;

// The race scene's minimap: the pictures of the track's zones (the minimap HUD shows the one of the zone the
// car is in) over the track's bounds on the ground (x, z), and the kinds of icons the minimap draws.
public class Minimap : MonoBehaviour
{
	private const int TEXTURE_SIZE = 256;

	[Serializable]
	public class TexturePair
	{
		public Texture2D mainTexture;
	}

	[Serializable]
	public class IconType
	{
		public string name = string.Empty;
		public Sprite icon;
	}

	public static Minimap instance { get; private set; }

	public TexturePair[] textures = new TexturePair[0];
	public IconType[] iconTypes = new IconType[0];
	public Vector2 boundsCenter;
	public Vector2 boundsSize = Vector2.one * 100f;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public IconType GetIconType(int index)
	{
		if (iconTypes == null || iconTypes.Length == 0)
		{
			iconTypes = new[] { new IconType { name = "default" } };
		}
		return iconTypes[Mathf.Clamp(index, 0, iconTypes.Length - 1)];
	}

	// the bounds of the layout's path (with its width round it) and one picture per zone of its checkpoints
	public void Setup(TrackLayoutData layout)
	{
		Vector3[] points = layout != null && layout.path != null ? layout.path.points : null;
		if (points == null || points.Length == 0)
		{
			boundsCenter = Vector2.zero;
			boundsSize = Vector2.one * 100f;
			textures = new[] { NewTexture(0) };
			return;
		}
		Vector2 min = new Vector2(points[0].x, points[0].z);
		Vector2 max = min;
		foreach (Vector3 point in points)
		{
			min = Vector2.Min(min, new Vector2(point.x, point.z));
			max = Vector2.Max(max, new Vector2(point.x, point.z));
		}
		float margin = layout.path.width;
		min -= Vector2.one * margin;
		max += Vector2.one * margin;
		boundsCenter = (min + max) * 0.5f;
		float side = Mathf.Max(max.x - min.x, max.y - min.y);
		boundsSize = new Vector2(side, side);

		int zones = 1;
		foreach (CheckpointData checkpoint in layout.checkpoints)
		{
			zones = Mathf.Max(zones, checkpoint.zoneID + 1);
		}
		textures = new TexturePair[zones];
		for (int i = 0; i < zones; i++)
		{
			textures[i] = NewTexture(i);
		}
	}

	private static TexturePair NewTexture(int zone)
	{
		var texture = new Texture2D(TEXTURE_SIZE, TEXTURE_SIZE);
		texture.name = "minimap_zone" + zone;
		return new TexturePair { mainTexture = texture };
	}
}
