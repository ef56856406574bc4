/*
 * Renders a rear view from a camera parented to the race car into a temporary render texture,
 * which the UI shows as a movable, resizable mirror. Start resolves the prefs and the UI camera,
 * subscribes to visibility changes, restores the saved rectangle, then builds the camera. The
 * texture matches the mirror rectangle's pixel size and is reallocated when that size changes. The
 * field of view comes from the mirror's width and aspect, and Update eases the camera toward it.
 * The layout is stored in prefs in viewport units through the UI camera.
 */
using Binding;
using Binding.Base;
using DI;
using System;
using UnityEngine;

namespace HUD
{
	public class UIRearviewMirrorContext : BehaviourBindingTarget
	{
		/// <summary>
		/// Vertical field of view in degrees that Update eases the camera toward. UpdateCameraFov
		/// recomputes it.
		/// </summary>
		private float m_cameraTargetFov = 60f;

		[SerializeField]
		private Camera m_cameraPrefab;

		private Camera m_camera;

		private RenderTexture m_renderTarget;

		private RaceCar m_raceCar;

		private GamePrefs m_prefs;

		private RectTransform m_rectTransform;

		private Camera m_uiCamera;

		private Canvas m_canvas;

		public readonly StringProperty hintReceiver = new StringProperty();

		private BoolProperty m_visible = new BoolProperty(false);

		private TextureProperty m_mirror = new TextureProperty();

		/// <summary>
		/// Smallest mirror size. It is also the default size when no layout is saved, and the floor
		/// in ClampToWindow.
		/// </summary>
		private Vector2 m_minSize = new Vector2(300f, 100f);

		private void ClearCamera()
		{
			if (m_camera != null)
			{
				UnityEngine.Object.Destroy(m_camera.gameObject);
				m_camera = null;
			}
		}

		private void SetupCamera()
		{
			ClearCamera();
			if (!(m_raceCar == null))
			{
				m_camera = UnityEngine.Object.Instantiate(m_cameraPrefab, m_raceCar.transform);
				m_camera.enabled = m_visible.value;
				ApplyRenderTarget();
				PelvaLix.CarDesc desc = null;
				m_raceCar.GetComponent<PelvaLix.Car>().GetCarDesc(ref desc);
				// The camera sits at five sixths of the car's bound height. For example, a height
				// of 1.2 gives 1.0. It is placed 0.2 behind the rear length and looks backward.
				float num = desc.weight.bounds.size.y - desc.weight.bounds.size.y / 6f;
				Vector3 dir = -m_raceCar.transform.forward;
				m_camera.transform.rotation = Quaternion.LookRotation(dir);
				m_camera.transform.localPosition = new Vector3(0f, num, 0f - (m_raceCar.lengthRear + 0.2f));
			}
		}

		private void ApplyRenderTarget()
		{
			if (!(bool)m_camera)
			{
				return;
			}
			Rect rect = m_rectTransform.rect;
			int num = (int)rect.width;
			int num2 = (int)rect.height;
			// The texture is reallocated only on a size change, with 16-bit depth. The old one is
			// released first.
			if (m_renderTarget == null || m_renderTarget.width != num || m_renderTarget.height != num2)
			{
				RenderTexture.ReleaseTemporary(m_renderTarget);
				m_renderTarget = RenderTexture.GetTemporary(num, num2, 16, RenderTextureFormat.Default);
			}
			m_camera.targetTexture = m_renderTarget;
			m_mirror.value = m_renderTarget;
			UpdateCameraFov();
			// On a new target the field of view is applied at once, with no easing.
			m_camera.fieldOfView = m_cameraTargetFov;
		}

		public void UpdateCameraFov()
		{
			Rect rect = m_rectTransform.rect;
			float width = rect.width;
			float num = ((Camera.main != null) ? Camera.main.fieldOfView : 60f);
			// The blend runs from the console base value at a mirror width of 320 to the main
			// camera's field of view at full screen width; Mathf.Lerp clamps the factor to 0..1.
			// Example: on a 1920 screen with width 1120, 1 − 800/1600 = 0.5, so the result is
			// halfway between the two.
			float num2 = Mathf.Lerp(GameConsole.Float["r_fovMirrorBase"], num, 1f - (Screen.width - width) / (Screen.width - 320f));
			float height = rect.height;
			float num3 = width / (float)height;
			// Converts the horizontal angle into a vertical one for the mirror's aspect. Example:
			// 90° on a 300×100 mirror gives tan 45° = 1; 1/3 gives atan ≈ 18.43°, doubled to ≈
			// 36.87°.
			float f = 2f * Mathf.Atan(Mathf.Tan(num2 * ((float)Math.PI / 180f) / 2f) / num3);
			m_cameraTargetFov = Mathf.Abs(f * 57.29578f);
		}

		public void SetCar(RaceCar raceCar)
		{
			RaceCar raceCar2 = m_raceCar;
			m_raceCar = raceCar;
			// The camera is rebuilt only when a previous car existed and is replaced. Setting the
			// first car builds nothing here.
			if ((bool)raceCar2 && raceCar2 != raceCar)
			{
				SetupCamera();
			}
		}

		private void UpdateVisibility()
		{
			// The mirror is visible only when the pref is on and championship mode is off.
			m_visible.value = m_prefs.globals.isRearviewMirrorVisible && !GameConsole.Bool["ChampionshipMode"];
			if (m_camera != null)
			{
				m_camera.enabled = m_visible.value;
			}
		}

		private void Initialize()
		{
			PrefsModels.GlobalModel.RearviewMirrorInfo rearviewMirrorInfo = m_prefs.globals.rearviewMirrorInfo;
			LoadInfo(rearviewMirrorInfo);
		}

		private void Start()
		{
			m_prefs = DependencyInjector.Resolve<GamePrefs>();
			m_rectTransform = base.transform as RectTransform;
			// Uses the root canvas's world camera for screen/viewport conversions, falling back to
			// Camera.main when it has none.
			m_canvas = m_rectTransform.GetComponentInParent<Canvas>().rootCanvas;
			m_uiCamera = m_canvas.worldCamera;
			if (m_uiCamera == null)
			{
				m_uiCamera = Camera.main;
			}
			m_prefs.globals.onRearviewMirrorChanged += UpdateVisibility;
			UpdateVisibility();
			// The saved rectangle is restored before SetupCamera, so the render texture is sized
			// from the restored layout.
			Initialize();
			SetupCamera();
			// Changing the console base value recomputes the target, and Update then eases toward
			// it.
			GameConsole.SetCmd("r_fovMirrorBase", delegate
			{
				UpdateCameraFov();
			}, GameConsole.Flags.None);
		}

		private void OnDestroy()
		{
			if (m_prefs != null && m_prefs.globals != null)
			{
				m_prefs.globals.onRearviewMirrorChanged -= UpdateVisibility;
			}
			ClearCamera();
			// The texture is released after the camera that rendered into it is destroyed.
			RenderTexture.ReleaseTemporary(m_renderTarget);
		}

		protected void Update()
		{
			if (!(bool)m_camera || !m_visible.value)
			{
				return;
			}
			if (m_camera.fieldOfView != m_cameraTargetFov)
			{
				// Eases at about five times the remaining gap per second and snaps once it is
				// within 0.1°, so the loop stops comparing.
				m_camera.fieldOfView = Mathf.Lerp(m_camera.fieldOfView, m_cameraTargetFov, Time.unscaledDeltaTime * 5f);
				if (Mathf.Abs(m_camera.fieldOfView - m_cameraTargetFov) < 0.1f)
				{
					m_camera.fieldOfView = m_cameraTargetFov;
				}
			}
		}

		public void SaveInfo()
		{
			PrefsModels.GlobalModel.RearviewMirrorInfo rearviewMirrorInfo = new PrefsModels.GlobalModel.RearviewMirrorInfo();
			if (m_uiCamera != null)
			{
				// Position and size are stored as viewport fractions, so LoadInfo can map them
				// back at another resolution.
				rearviewMirrorInfo.pos = m_uiCamera.ScreenToViewportPoint(m_rectTransform.localPosition);
				rearviewMirrorInfo.size = m_uiCamera.ScreenToViewportPoint(m_rectTransform.sizeDelta);
			}
			m_prefs.globals.rearviewMirrorInfo = rearviewMirrorInfo;
			m_prefs.globals.Save();
		}

		private void LoadInfo(PrefsModels.GlobalModel.RearviewMirrorInfo info)
		{
			// Missing or zero-size info falls back to the minimum size at (15, −15), and that
			// default is saved at once.
			if (info == null || info.size == Vector2.zero)
			{
				m_rectTransform.sizeDelta = m_minSize;
				m_rectTransform.anchoredPosition = new Vector2(15f, -15f);
				SaveInfo();
			}
			else if (m_uiCamera != null)
			{
				m_rectTransform.localPosition = m_uiCamera.ViewportToScreenPoint(info.pos);
				m_rectTransform.sizeDelta = m_uiCamera.ViewportToScreenPoint(info.size);
			}
			ClampToWindow();
		}

		public void OnResizeOrMoveMirror()
		{
			ClampToWindow();
			ApplyRenderTarget();
		}

		private void ClampToWindow()
		{
			// The size is clamped between the minimum and the parent rectangle. The position is
			// then clamped so the mirror's edges stay inside the parent.
			Rect rect = (m_rectTransform.transform.parent as RectTransform).rect;
			Vector2 sizeDelta = m_rectTransform.sizeDelta;
			sizeDelta.x = Mathf.Clamp(sizeDelta.x, m_minSize.x, rect.width);
			sizeDelta.y = Mathf.Clamp(sizeDelta.y, m_minSize.y, rect.height);
			m_rectTransform.sizeDelta = sizeDelta;
			Vector3 localPosition = m_rectTransform.localPosition;
			// These are the lowest and highest positions that keep the mirror's min and max
			// corners within the parent's.
			Vector3 vector = rect.min - m_rectTransform.rect.min;
			Vector3 vector2 = rect.max - m_rectTransform.rect.max;
			localPosition.x = Mathf.Clamp(localPosition.x, vector.x, vector2.x);
			localPosition.y = Mathf.Clamp(localPosition.y, vector.y, vector2.y);
			m_rectTransform.localPosition = localPosition;
		}
	}
}
