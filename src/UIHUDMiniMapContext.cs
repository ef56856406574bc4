/*
 * Renders a rotating minimap centred on the player car. Each Update, while a Minimap instance
 * exists, it moves and turns the map root, chooses zone textures from the car's distance along the
 * track, and places pooled icons. Track distance is split into MinimapZone ranges built from
 * checkpoints in Init and ResetZones. A zone that records a previous zone crossfades two
 * RawImages, each wrapped by a StageMaterial. Awake creates those wrappers before OnActivate
 * resets their zone ids and subscribes to the show-minimap preference, which OnDeactivate undoes.
 */
using System.Collections.Generic;
using Binding;
using Binding.Base;
using HUD;
using UnityEngine;
using UnityEngine.UI;

public class UIHUDMiniMapContext : BaseBindingBehaviourTarget
{
	private class MinimapZone
	{
		private readonly float m_fromDist;

		private readonly float m_toDist;

		public int zoneId { get; private set; }

		public int? fromZoneId { get; private set; }

		public MinimapZone(float fromDist, float toDist, int stageId, int? fromStageId = null)
		{
			m_fromDist = fromDist;
			m_toDist = toDist;
			zoneId = stageId;
			fromZoneId = fromStageId;
		}

		/// <summary>
		/// Both ends are inclusive, so a distance on a shared boundary matches whichever zone comes
		/// first in the list.
		/// </summary>
		public bool Exists(float dist)
		{
			if (dist >= m_fromDist)
			{
				return dist <= m_toDist;
			}
			return false;
		}

		/// <summary>
		/// Fraction of the way through the zone; e.g. range 100..300 at distance 250 gives 0.75. A
		/// zero-length range returns 0 instead of dividing by zero.
		/// </summary>
		public float GetProgress(float dist)
		{
			if (m_toDist != m_fromDist)
			{
				return Mathf.Clamp01((dist - m_fromDist) / (m_toDist - m_fromDist));
			}
			return 0f;
		}
	}

	private class StageMaterial
	{
		private RawImage m_uiTexture;

		public int zoneId;

		public bool IsApplied
		{
			get
			{
				if ((bool)m_uiTexture)
				{
					if ((bool)m_uiTexture.texture)
					{
						return true;
					}
					return false;
				}
				return false;
			}
		}

		public StageMaterial(RawImage texture)
		{
			m_uiTexture = texture;
		}

		/// <summary>
		/// Returns null when the texture array is missing or the id is past its end.
		/// </summary>
		private static Minimap.TexturePair GetMinimapTexture(byte id)
		{
			if (Minimap.instance.textures == null || id >= Minimap.instance.textures.Length)
			{
				return null;
			}
			return Minimap.instance.textures[id];
		}

		/// <summary>
		/// Only an image with no texture is faded out; one that holds a texture keeps its alpha.
		/// </summary>
		public void Restore()
		{
			if ((bool)m_uiTexture && !m_uiTexture.texture)
			{
				SetAlpha(0f);
			}
		}

		/// <summary>
		/// If the lookup fails the previous texture stays. On success the image is resized to the
		/// texture's pixel size, which UpdateScrollPosition copies onto the root.
		/// </summary>
		public void ApplyStage()
		{
			Restore();
			// The cast wraps negative ids, so -1 becomes 255 and usually finds no texture.
			Minimap.TexturePair minimapTexture = GetMinimapTexture((byte)zoneId);
			if (minimapTexture == null || !minimapTexture.mainTexture)
			{
				return;
			}
			if ((bool)m_uiTexture)
			{
				m_uiTexture.texture = minimapTexture.mainTexture;
				m_uiTexture.rectTransform.sizeDelta = new Vector2(minimapTexture.mainTexture.width, minimapTexture.mainTexture.height);
			}
			if ((bool)m_uiTexture && (bool)m_uiTexture.texture)
			{
				SetAlpha(1f);
			}
		}

		public void SetAlpha(float value)
		{
			if ((bool)m_uiTexture)
			{
				Color color = m_uiTexture.color;
				// Input 0..1 maps to alpha 0..0.5, so a fully shown map is half transparent.
				color.a = Mathf.Lerp(0f, 0.5f, value);
				m_uiTexture.color = color;
			}
		}
	}

	[SerializeField]
	private RectTransform m_root;

	[SerializeField]
	private RawImage m_mapImage;

	[SerializeField]
	private RawImage m_mapImage2;

	private StageMaterial m_stageMaterial1;

	private StageMaterial m_stageMaterial2;

	private RaceCar m_car;

	private CheckpointManager m_checkpointManager;

	private List<MinimapZone> m_zoneList;

	private MinimapZone m_currentZone;

	private float m_carDist;

	private PrefsModels.GlobalModel m_globals;

	private float m_currentMapAngle;

	private float m_mapAngleVelocity;

	[SerializeField]
	private Transform m_poolIcons;

	[SerializeField]
	private UIMinimapItem m_itemPrefab;

	private List<UIMinimapItem> m_iconsList = new List<UIMinimapItem>(32);

	private BoolProperty m_visible = new BoolProperty(true);

	public float checkpointDist = 400f;

	public float checkpointHeightDist = 2f;

	private void Awake()
	{
		m_stageMaterial1 = new StageMaterial(m_mapImage);
		m_stageMaterial2 = new StageMaterial(m_mapImage2);
	}

	public void Init(RaceCar car, CheckpointManager checkpointManager)
	{
		m_car = car;
		m_checkpointManager = checkpointManager;
		InitCheckpointRangeList();
	}

	public void SetCar(RaceCar car)
	{
		m_car = car;
	}

	/// <summary>
	/// True when any checkpoint after the first has a positive zone or differs from the first's
	/// zone. Fewer than two checkpoints gives false; zones 0,0,0 give false and 0,0,1 give true.
	/// </summary>
	private static bool IsManyZoneExists(IList<Checkpoint> checkpoints)
	{
		if (checkpoints.Count > 1)
		{
			int zone = checkpoints[0].zone;
			for (int i = 1; i < checkpoints.Count; i++)
			{
				if (checkpoints[i].zone > 0)
				{
					return true;
				}
				if (zone != checkpoints[i].zone)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Builds one zone per consecutive checkpoint pair. Each boundary sits halfway between
	/// checkpoint distances, except that the last zone runs to the spline length. Trace with
	/// checkpoints at 0 and 100 with zones 0, 1 and 1: the first pair gives zone 0 over 0..50 and
	/// marks 0 as the start of a transition. The last pair gives zone 1 over 50..length with
	/// fromZoneId 0, then clears the mark.
	/// </summary>
	private void InitCheckpointRangeList()
	{
		m_zoneList = null;
		if (!IsManyZoneExists(m_checkpointManager.checkpoints))
		{
			return;
		}
		IList<Checkpoint> checkpoints = m_checkpointManager.checkpoints;
		m_zoneList = new List<MinimapZone>(checkpoints.Count);
		float fromDist = -1f;
		float toDist = -1f;
		int? fromStageId = null;
		int lastIndex = checkpoints.Count - 1;
		for (int i = 0; i < lastIndex; i++)
		{
			Checkpoint checkpoint = checkpoints[i];
			Checkpoint nextCheckpoint = checkpoints[i + 1];
			// After the first pass each zone starts where the previous one ended, so the ranges
			// leave no gaps.
			fromDist = ((fromDist >= 0f) ? toDist : 0f);
			if (i + 1 < lastIndex)
			{
				toDist = checkpoint.distance + (nextCheckpoint.distance - checkpoint.distance) * 0.5f;
			}
			else
			{
				toDist = nextCheckpoint.spline.length;
			}
			MinimapZone zone;
			if (checkpoint.zone == nextCheckpoint.zone && !fromStageId.HasValue)
			{
				zone = new MinimapZone(fromDist, toDist, checkpoint.zone);
			}
			else if (!fromStageId.HasValue)
			{
				fromStageId = checkpoint.zone;
				zone = new MinimapZone(fromDist, toDist, checkpoint.zone);
			}
			else
			{
				zone = new MinimapZone(fromDist, toDist, checkpoint.zone, fromStageId);
				fromStageId = null;
			}
			m_zoneList.Add(zone);
		}
	}

	/// <summary>
	/// Linear scan where the first match wins; null when the distance lies outside every zone.
	/// </summary>
	private MinimapZone FindCheckpointRangeByDist(float dist)
	{
		for (int i = 0; i < m_zoneList.Count; i++)
		{
			MinimapZone minimapZone = m_zoneList[i];
			if (minimapZone.Exists(dist))
			{
				return minimapZone;
			}
		}
		return null;
	}

	/// <summary>
	/// The -1 ids match no zone, so the next update reapplies textures.
	/// </summary>
	public void ResetZones()
	{
		m_stageMaterial1.Restore();
		m_stageMaterial1.zoneId = -1;
		m_stageMaterial2.Restore();
		m_stageMaterial2.zoneId = -1;
		m_currentZone = null;
		InitCheckpointRangeList();
	}

	private void UpdateMinimapTexture()
	{
		if (!m_car)
		{
			return;
		}
		m_carDist = m_checkpointManager.GetForwardDistanceFromStart(m_car);
		// Single-zone track: texture 0 is applied once, and only while nothing is applied yet.
		if (m_zoneList == null)
		{
			if (!m_stageMaterial1.IsApplied)
			{
				m_stageMaterial1.zoneId = 0;
				m_stageMaterial1.ApplyStage();
			}
			return;
		}
		// The cached zone is reused until the car leaves it, which avoids a scan every frame.
		if (m_currentZone == null || !m_currentZone.Exists(m_carDist))
		{
			m_currentZone = FindCheckpointRangeByDist(m_carDist);
		}
		if (m_currentZone == null)
		{
			m_stageMaterial1.Restore();
			m_stageMaterial2.Restore();
			return;
		}
		if (m_stageMaterial1.zoneId != m_currentZone.zoneId)
		{
			m_stageMaterial1.zoneId = (byte)m_currentZone.zoneId;
			m_stageMaterial1.ApplyStage();
		}
		// Outside a transition, only the current zone's image is shown, at full value.
		if (!m_currentZone.fromZoneId.HasValue)
		{
			m_stageMaterial2.Restore();
			m_stageMaterial1.SetAlpha(1f);
			return;
		}
		if (m_stageMaterial2.zoneId != (byte)m_currentZone.fromZoneId.Value)
		{
			m_stageMaterial2.zoneId = (byte)m_currentZone.fromZoneId.Value;
			m_stageMaterial2.ApplyStage();
		}
		// Crossfade by progress; e.g. 0.25 shows the new zone at 0.25 and the previous one at
		// 0.75, before SetAlpha halves both.
		float progress = m_currentZone.GetProgress(m_carDist);
		m_stageMaterial1.SetAlpha(progress);
		m_stageMaterial2.SetAlpha(1f - progress);
	}

	private void UpdateScrollPosition()
	{
		if (!(m_car == null))
		{
			Transform getTransform = m_car.getTransform;
			Vector2 boundsCenter = Minimap.instance.boundsCenter;
			Vector2 halfBounds = Minimap.instance.boundsSize * 0.5f;
			Vector3 position = getTransform.position;
			// The pivot shifts by the car's offset divided by the full bounds size, plus 0.5. A
			// car at the bounds centre gives pivot (0.5, 0.5); one on the right edge gives x = 1.
			Vector2 offset = new Vector2(position.x, position.z) - boundsCenter;
			Vector2 pivotOffset = Vector2.zero;
			pivotOffset.x = offset.x * 0.5f / halfBounds.x;
			pivotOffset.y = offset.y * 0.5f / halfBounds.y;
			m_root.sizeDelta = m_mapImage.rectTransform.sizeDelta;
			m_root.pivot = pivotOffset + Vector2.one * 0.5f;
			Vector3 directionForMinimap = m_car.GetDirectionForMinimap();
			// Cross(up, forward) is world right, so headings to the left give a positive angle and
			// headings to the right a negative one, measured from world forward.
			float target = ((Vector3.Dot(directionForMinimap, Vector3.Cross(Vector3.up, Vector3.forward)) <= 0f) ? 1f : -1f) * Vector3.Angle(directionForMinimap, Vector3.forward);
			m_currentMapAngle = Mathf.SmoothDampAngle(m_currentMapAngle, target, ref m_mapAngleVelocity, 0.25f);
			// A NaN or infinite angle resets both angle and velocity, so the damping does not keep
			// carrying the bad value.
			if (float.IsNaN(m_currentMapAngle) || float.IsInfinity(m_currentMapAngle))
			{
				m_currentMapAngle = 0f;
				m_mapAngleVelocity = 0f;
			}
			m_root.localEulerAngles = Vector3.back * m_currentMapAngle;
		}
	}

	private void UpdateIcons()
	{
		// Rebuilds only when MinimapIcon marks its list dirty. Pool children are reused by index,
		// new ones are instantiated when the list outgrows the pool, and surplus ones are
		// deactivated but kept.
		if (MinimapIcon.dirtyList)
		{
			MinimapIcon.dirtyList = false;
			MinimapIcon.SortList();
			m_iconsList.Clear();
			int count = MinimapIcon.list.Count;
			int poolSize = Mathf.Max(count, m_poolIcons.childCount);
			for (int i = 0; i < poolSize; i++)
			{
				UIMinimapItem item;
				if (m_poolIcons.childCount <= i)
				{
					item = UnityEngine.Object.Instantiate(m_itemPrefab, m_poolIcons);
				}
				else
				{
					item = m_poolIcons.GetChild(i).GetComponent<UIMinimapItem>();
				}
				item.gameObject.SetActive(i < count);
				if (i < count)
				{
					item.Init(MinimapIcon.list[i]);
					m_iconsList.Add(item);
				}
			}
		}
		int iconCount = m_iconsList.Count;
		for (int j = 0; j < iconCount; j++)
		{
			UpdateIcon(m_iconsList[j]);
		}
	}

	private void UpdateIcon(UIMinimapItem uiIcon)
	{
		if (!uiIcon.rectTransform)
		{
			return;
		}
		MinimapIcon icon = uiIcon.icon;
		Vector2 mapPosition = WorldToMap(icon.cachedTransform.position);
		uiIcon.position = mapPosition;
		Vector2 halfSize = m_mapImage.rectTransform.sizeDelta * 0.5f;
		// Icons outside the map image rectangle get only their position updated; color, size and
		// scale keep their last values.
		if (!(mapPosition.x >= 0f - halfSize.x && mapPosition.x <= halfSize.x && mapPosition.y >= 0f - halfSize.y && mapPosition.y <= halfSize.y))
		{
			return;
		}
		uiIcon.color = icon.color;
		if (icon.isCheckpoint && (bool)m_car)
		{
			float startLineDistance = m_checkpointManager.GetStartLineDistance();
			// Scale falls linearly with along-track distance between the car (offset by the start
			// line) and the checkpoint: 1 at zero, 0 at checkpointDist. E.g. 100 away with 400
			// gives 0.75.
			float scale = Mathf.Clamp01(1f - Mathf.Abs(startLineDistance + m_carDist - ((Checkpoint)icon.host).distance) / checkpointDist);
			if (m_zoneList != null && scale > 0.01f)
			{
				// On multi-zone tracks scale also falls with height difference, reaching 0 at
				// checkpointHeightDist.
				scale *= Mathf.Clamp01(1f - Mathf.Abs(m_car.getTransform.position.y - icon.transform.position.y) / checkpointHeightDist);
			}
			uiIcon.size = new Vector2(icon.size, 6f);
			uiIcon.scale = Vector2.one * scale;
		}
		else
		{
			uiIcon.size = new Vector2(icon.size, icon.size);
			uiIcon.scale = Vector2.one;
		}
		if (!icon.isCheckpoint)
		{
			uiIcon.angle = 0f - icon.cachedTransform.eulerAngles.y;
		}
	}

	private Vector2 WorldToMap(Vector3 worldPos)
	{
		Vector2 boundsCenter = Minimap.instance.boundsCenter;
		Vector2 boundsSize = Minimap.instance.boundsSize;
		Vector2 offset = new Vector2(worldPos.x, worldPos.z) - boundsCenter;
		// One scale from the map width is applied to both axes; e.g. a 1024-pixel image over 2048
		// world units gives 0.5.
		float scale = m_mapImage.rectTransform.sizeDelta.x / boundsSize.x;
		return offset * scale;
	}

	private void SetupVisibility()
	{
		m_visible.value = m_globals.showMinimap;
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		m_globals = DI.DependencyInjector.Resolve<GamePrefs>().globals;
		m_stageMaterial1.zoneId = -1;
		m_stageMaterial2.zoneId = -1;
		SetupVisibility();
		m_globals.onShowMinimapChanged += SetupVisibility;
	}

	protected override void OnDeactivate()
	{
		m_globals.onShowMinimapChanged -= SetupVisibility;
		m_stageMaterial1.Restore();
		m_stageMaterial2.Restore();
		base.OnDeactivate();
	}

	private void Update()
	{
		if (!(Minimap.instance == null))
		{
			UpdateScrollPosition();
			UpdateMinimapTexture();
			UpdateIcons();
		}
	}
}
