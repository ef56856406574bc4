/*
 * Positions and styles one nickname widget over a race car by writing bindable properties for the
 * UI. The manager calls Set once and then CustomUpdate every frame. CustomUpdate projects a point
 * above the car into canvas pixels, scales and fades the label by squared camera distance, and
 * eases the background colour toward the car's collision state. While the widget is enabled, a
 * coroutine refreshes the player's number every second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Binding;
using TMPro;
using UnityEngine.UI;
using SyncMultiplayer;

public class UICarPlayerName : Binding.Base.BehaviourBindingTarget 
{
	private static float DEFAULT_HEIGHT_OFFSET = 0.1f; 

	private RaceCar m_host;
	private float m_boundHeight;
	private GUICommonNickNames m_manager;
	[SerializeField] private NickNameDistanceConfig m_distanceConfig;

	private StringProperty m_nickName = new StringProperty();
	private ColorProperty m_backColor = new ColorProperty();
	private FloatProperty m_rootAlpha = new FloatProperty();
	private IntProperty m_number = new IntProperty();
	private BoolProperty m_isFriend = new BoolProperty();
	private BoolProperty m_isShown = new BoolProperty(true);
	private BoolProperty m_badConnection = new BoolProperty(false);

	private string playerName;
	private bool m_badConnectionBool = false;

	public Color colorInSubroom = UIUtils.HexToColor(0xFFBA00FF);
	public Color colorNormalPlayer = UIUtils.HexToColor(0x7DC4FF);
	public Color colorFriendPlayer = UIUtils.HexToColor(0x3B8500FF);
	public Color colorCollisionOff = UIUtils.HexToColor(0xFF);
	public Color colorTurningCollision = UIUtils.HexToColor(0xE00000FF);
	public Color colorDefault = UIUtils.HexToColor(0x03D3D3FF);

	/// <summary>
	/// Squared distance from the car to the camera, refreshed by CustomUpdate; the manager sorts
	/// the widgets by it.
	/// </summary>
	public float dist { get; private set; }

	private NetGameCollisionManager m_collisions;

	private Canvas m_uiCanvas;
	private Camera m_camera;
	private Transform m_skeletonTransform;

	private void Awake ()
	{
		m_camera = Camera.main;
		m_collisions = NetworkController.InstanceGame.systems.Get<NetGameCollisionManager>();
		m_uiCanvas = GetComponentInParent<Canvas>();
	}

	private void OnEnable()
	{
		StartCoroutine(RefreshNumberCoroutine(0f, 1f));
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	IEnumerator RefreshNumberCoroutine(float time, float repeatRate)
	{
		yield return new WaitForSeconds(time);

		while (true) 
		{
			RefreshNumber();
			yield return new WaitForSeconds(repeatRate);
		}
	}


	public void SetVisible(bool show)
	{
		m_isShown.value = show;
	}

	public void Set(GUICommonNickNames manager, RaceCar host, string name)
	{
		playerName = name;
		m_nickName.value = playerName;
		m_host = host;
		m_boundHeight = 0f;
		m_manager = manager;
		CustomUpdate();
		m_isFriend.value = (GameOverlay.Overlay.instance.IsFriend(host.networkPlayer.PlayerId));
		RefreshNumber();
	}

	public void UpdateNickName(string name)
	{
		playerName = name;
		m_nickName.value = playerName;
	}

	public void RefreshNumber()
	{
		if (m_host != null && m_host.networkPlayer != null)
			m_number.value = NetworkController.InstanceGame.Players.IndexOf(m_host.networkPlayer) + 1;
	}


	public void CustomUpdate()
	{
		// When the car, the camera or the car's object is missing or inactive, the name is hidden
		// and dist keeps its last value.
		if (!m_host || !m_camera || !m_host.gameObject.activeSelf)
		{
			m_rootAlpha.value = 0;
			return;
		}

		float fadeStartSq = m_manager.fadeStart * m_manager.fadeStart;
		float fadeDistSq = m_manager.fadeDist * m_manager.fadeDist;

		dist = Vector3.SqrMagnitude(m_host.transform.position - m_camera.transform.position);

		CheckConnectionInNames();

		// Raises the label more when the car is near. With the defaults, the denominator is 200² +
		// 100² = 50000, so a dist of 10000 gives (1 - 0.2) × 0.2 = 0.16. Beyond the denominator
		// the offset turns negative.
		float heightOffset =  (1 - (dist / (fadeStartSq + fadeDistSq))) * m_manager.heightBiass;

		var pos = m_host.transform.position + (GetBoundHeight() + heightOffset) * Vector3.up;
		var viewPointPos = m_camera.WorldToViewportPoint(pos);
		// Viewport coordinates run from 0 to 1, so scaling them by the canvas pixel rect gives a
		// pixel position.
		transform.position = new Vector3(viewPointPos.x * m_uiCanvas.pixelRect.width, viewPointPos.y * m_uiCanvas.pixelRect.height, 0f);
		
		// A negative viewport z means the point is behind the camera. The label is then hidden,
		// though its position has already been updated.
		if(viewPointPos.z < 0)
		{
			m_rootAlpha.value = 0;
			return;
		}

		m_rootAlpha.value = m_distanceConfig.GetAlphaFromDistance(dist);

		float scaleFromDist = m_distanceConfig.GetScaleFromDistance(dist);

		transform.localScale = new Vector2(scaleFromDist, scaleFromDist);

		Color nextColor;

		float remainSeconds;
		var collideState = m_collisions.GetPlayerCollideState(m_host, out remainSeconds);

		switch (collideState)
		{
			case NetGameCollisionManager.CollideState.On:
				if (m_host.networkPlayer.attachedRoom != null)
				{
					nextColor = colorInSubroom;
				}
				else
				{
					nextColor = m_isFriend.value ? colorFriendPlayer : colorNormalPlayer;
				}
				break;
			case NetGameCollisionManager.CollideState.Off:
				nextColor = colorCollisionOff;
				break;
			case NetGameCollisionManager.CollideState.Suspended:
				nextColor = colorTurningCollision;
				break;
			default:
				nextColor = colorDefault;
				break;
		}

		// Each frame the colour covers 10 × deltaTime of the remaining gap, so it eases toward the
		// target instead of snapping to it.
		if (m_backColor.value != nextColor)
			m_backColor.value = Color.Lerp(m_backColor.value, nextColor, Time.deltaTime * 10f);
		
		// While a collision timer runs, the remaining seconds, rounded up, are appended; for
		// example, 2.3 shows as name(3).
		if (remainSeconds > 0f)
		{
			m_nickName.value = string.Format("{0}({1})", playerName, Mathf.CeilToInt(remainSeconds));
		}
		else
		{
			m_nickName.value = playerName;
		}
	}

	private void CheckConnectionInNames()
	{
		// The bound property is written only when the flag flips, not every frame.
		if (m_badConnectionBool != m_host.networkPlayer.BadConnection)
		{
			m_badConnectionBool = m_host.networkPlayer.BadConnection;
			m_badConnection.value = m_badConnectionBool;
		}
	}

	/// <summary>
	/// Measures the body bounds lazily and measures again while the cached height exceeds 3, and
	/// the result is capped at 3. Set resets the cache to zero for each new host.
	/// </summary>
	float GetBoundHeight()
	{
		const float BOUND_MAGIC_BIAS = 1f;
		const float HEIGHT_LIMITER = 3f;
		
		bool baddyBoundSize = m_boundHeight > HEIGHT_LIMITER;
		if (m_boundHeight == 0f || baddyBoundSize)
		{
			m_boundHeight = m_host.pelvaLix.bounds.size.y + DEFAULT_HEIGHT_OFFSET;
		}

		return Mathf.Min(m_boundHeight, HEIGHT_LIMITER);
	}
}
