/*
 * Drives the photo mode screen. It switches to the photo session camera and maps normalized slider
 * values for field of view, height and tilt onto that camera. It lets the player pick one of the
 * logos on an overlay canvas and captures a screenshot with that logo drawn in. OnActivate finds
 * the session and cameras, instantiates the logo canvas, subscribes to logo changes, puts the
 * reflection probe into realtime mode and resets the camera; OnDeactivate undoes most of this.
 * While m_isCapture is true, the public navigation and reset actions return early and the bottom
 * panel is hidden.
 */
using System.Collections;
using Binding;
using Binding.Base;
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using GameOverlay;
using UnityEngine.Rendering.HighDefinition;

public class UIPhotoModeContext : BaseBindingBehaviourTarget
{
    private IntProperty m_logo = new IntProperty();
    private BoolProperty m_isCapture = new BoolProperty();
    private BoolProperty m_isPS4 = new BoolProperty();
    private BoolProperty m_isXbox = new BoolProperty();
    private BoolProperty m_canScreenshotUI = new BoolProperty();

    private CameraPhotoSession m_cameraPhotoSession;

    private float m_lastFov;

    private CinemachineVirtualCamera m_virtualCamera;

    private Camera m_camera;
    private CameraInputController m_inputController;
    private bool m_isUiActive;

    /// <summary>
    /// Fixed output height in pixels; CaptureScreen derives the width from the screen aspect.
    /// </summary>
    private const int SCREENSHOT_HEIGHT = 1080;

    /// <summary>
    /// The FOV, height and tilt properties hold 0..1 slider values, and these bounds turn them into
    /// real values through Mathf.Lerp in the change handlers.
    /// </summary>
    private const float FOV_MIN = 20f;
    private const float FOV_MAX = 70f;

    private const float HEIGHT_DEFAULT = 0f;
    private const float HEIGHT_MIN = -0.1f;
    private const float HEIGHT_MAX = 1f;

    private const float TILT_DEFAULT = 0f;
    private const float TILT_MIN = -30f;
    private const float TILT_MAX = 30f;

    private FloatProperty m_fov = new FloatProperty();
    private FloatProperty m_height = new FloatProperty();
    private FloatProperty m_tilt = new FloatProperty();
    private StringProperty m_targetName = new StringProperty();

    public Canvas logoOverlayCanvasReference;

    private Canvas m_logoOverlayCanvasInstance;
    /// <summary>
    /// Every Graphic on the logo canvas, inactive ones included, indexed by m_logo; only the entry
    /// matching m_logo is active.
    /// </summary>
    private Graphic[] m_logos;
    private Graphic m_logoCurrent;

    // Realtime probe
    private LightVariantController m_lvc;
    private HDProbe m_reflectionProbe;
    /// <summary>
    /// Set by TryAttachUpdateReflectionProbe and read by ChangeReflectionProbeMode to choose
    /// between realtime and custom probe mode.
    /// </summary>
    private bool m_updateToRealtimeMode;
    private Coroutine m_reflectionModeChangeCoroutine;

    private void Awake()
    {
        m_fov.OnValueChanged += FovOnChanged;
        m_height.OnValueChanged += HeightOnChanged;
        m_tilt.OnValueChanged += TiltOnChanged;
        m_isCapture.OnValueChanged += OnCaptureStateChanged;
    }

    private void LogoPosOnChanged()
    {
        // A value outside the array, such as the -1 set on activation, deactivates every logo and
        // leaves m_logoCurrent at its previous value.
        for (int i = 0; i < m_logos.Length; i++)
        {
            if (i == m_logo.value)
            {
                m_logoCurrent = m_logos[i];
                m_logoCurrent.gameObject.SetActive(true);
            }
            else
            {
                m_logos[i].gameObject.SetActive(false);
            }
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        // Set before LogoPosOnChanged is subscribed, so it triggers nothing; the later change to 0
        // in ResetCamera activates the first logo.
        m_logo.value = -1;

        CameraSwitch.instance.ActivatePhotoSessionCamera();

        if (m_cameraPhotoSession == null)
        {
            m_cameraPhotoSession = FindObjectOfType<CameraPhotoSession>();
        }

        if (m_cameraPhotoSession != null)
        {
            m_cameraPhotoSession.ChangeTarget(CameraPhotoSession.PhotoSessionCameraTarget.Center);
            SetTargetName(CameraPhotoSession.PhotoSessionCameraTarget.Center);
        }

        if (m_camera == null)
        {
            m_camera = Camera.main;
        }

        // Needs m_cameraPhotoSession to have been found. The virtual camera's current lens FOV
        // becomes the value that ResetCamera restores.
        if (m_virtualCamera == null)
        {
            m_virtualCamera = m_cameraPhotoSession.virtualCamera;
        }

        m_lastFov = m_virtualCamera.m_Lens.FieldOfView;

        // A fresh canvas is made on each activation and destroyed in OnDeactivate.
        m_logoOverlayCanvasInstance = Instantiate(logoOverlayCanvasReference);
        m_logos = m_logoOverlayCanvasInstance.GetComponentsInChildren<Graphic>(true);
        m_logo.OnValueChanged += LogoPosOnChanged;

        if (m_inputController == null)
        {
            m_inputController = new CameraInputController();
        }
        
        TryAttachUpdateReflectionProbe(true);

        ShowTopPanel(ETopPanelState.Title, "");
        HideTopPanel();
        ShowHints();

        ResetCamera();
        Overlay.instance.OnPhotoMode(true);

        // Unknown and Steam enable the UI screenshot button. PS4 and Xbox set their own flags, and
        // any other platform sets none.
        switch (Overlay.instance.GetPlatform())
        {
            //display UI share button on PC or Steam
            case UserPlatform.Id.Unknown:
            case UserPlatform.Id.Steam:
                m_canScreenshotUI.value = true;
                break;
            //hadle PS4 share button
            case UserPlatform.Id.PS4:
                m_isPS4.value = true;
                break;
            //handle Xbox share button
            case UserPlatform.Id.Xbox:
                m_isXbox.value = true;
                break;
        }
        
        m_isCapture.value = false;
    }

    protected override void OnDeactivate()
    {
        m_logo.OnValueChanged -= LogoPosOnChanged;

        HideBottomPanel();
        HideTopPanel();

        Overlay.instance.OnPhotoMode(false);

        // Unsubscribes from probe updates and runs one more mode update with realtime off, which
        // returns the probe to Custom mode.
        TryAttachUpdateReflectionProbe(false);
        ResetCamera();

        Destroy(m_logoOverlayCanvasInstance.gameObject);

        base.OnDeactivate();
    }

    private void ShowHints()
    {
        ShowBottomPanel(new[]
            {
                new ActionHintData
                {
                    hint = LocalizationKeys.nav_hint_goto_back.Localized(),
                    type = GameInput.ActionType.NavCancelBtnB,
                    action = GoToBack
                },
                new ActionHintData
                {
                    hint = LocalizationKeys.reset.Localized(),
                    type = GameInput.ActionType.NavAdditional0BtnX,
                    action = ResetCamera
                }
            }
        );
    }

    private void HideUI()
    {
        // Toggles capture mode, which hides the bottom panel and blocks the guarded actions until
        // it is toggled back.
        m_isCapture.value = !m_isCapture.value;
    }

    private LightVariantController InitLightVariantControllerIfNeed()
    {
        if (m_lvc == null)
        {
            var controller = DayNightController.instance;
            if (controller)
            {
                m_lvc = controller.GetComponent<LightVariantController>();
            }
        }

        return m_lvc;
    }

    private void TryAttachUpdateReflectionProbe(bool needAttachUpdate)
    {
        // Without a day/night controller carrying a LightVariantController, nothing is subscribed
        // and the probe mode stays as it is.
        if (InitLightVariantControllerIfNeed() == null)
        {
            return;
        }

        if (m_reflectionProbe == null)
        {
            m_reflectionProbe = m_lvc.reflectionProbe;
        }

        m_updateToRealtimeMode = needAttachUpdate;
        if (needAttachUpdate)
        {
            // While attached, every probe update from the controller reruns the mode change so the
            // realtime probe is moved back to the car.
            m_lvc.onProbeUpdated += UpdateReflectionProbeMode;
        }
        else
        {
            m_lvc.onProbeUpdated -= UpdateReflectionProbeMode;
        }

        UpdateReflectionProbeMode();
    }

    private void UpdateReflectionProbeMode()
    {
        // Cancels any pending run first, so only the latest request applies.
        TryStopReflectionProbeUpdateCoroutine();
        m_reflectionModeChangeCoroutine = TimeController.StartNow(ChangeReflectionProbeMode());
    }

    private void TryStopReflectionProbeUpdateCoroutine()
    {
        if (m_reflectionModeChangeCoroutine == null)
        {
            return;
        }

        TimeController.StopNow(m_reflectionModeChangeCoroutine);
        m_reflectionModeChangeCoroutine = null;
    }

    /// <summary>
    /// Realtime mode moves the probe to the car and asks for one on-demand render; otherwise the
    /// probe goes back to Custom mode. Every exit path stops the run and clears the stored
    /// coroutine handle.
    /// </summary>
    private IEnumerator ChangeReflectionProbeMode()
    {
        // Init probe if not exist
        if (m_reflectionProbe == null)
        {
            if (InitLightVariantControllerIfNeed() == null)
            {
                TryStopReflectionProbeUpdateCoroutine();
                yield break;
            }
            m_reflectionProbe = m_lvc.reflectionProbe;
        }

        // Early exit
        if (m_reflectionProbe == null)
        {
            TryStopReflectionProbeUpdateCoroutine();
            yield break;
        }

        // Update reflection probe mode
        if (m_updateToRealtimeMode)
        {
            if (!CameraSwitch.instance)
            {
                TryStopReflectionProbeUpdateCoroutine();
                yield break;
            }

            var raceCar = CameraSwitch.instance.GetCar();
            if (!raceCar)
            {
                TryStopReflectionProbeUpdateCoroutine();
                yield break;
            }

            // The probe sits at the car's origin raised by the vertical center of the described
            // bounds, e.g. a car at y 2 with a center y of 0.6 puts the probe at y 2.6.
            var centerY = raceCar.GetDesc().pelvaLixDesc.weight.bounds.center.y;
            m_reflectionProbe.transform.position = raceCar.transform.position + new Vector3(0, centerY, 0);
            if (m_reflectionProbe.mode != ProbeSettings.Mode.Realtime)
            {
                m_reflectionProbe.mode = ProbeSettings.Mode.Realtime;
            }

            if (m_reflectionProbe.realtimeMode != ProbeSettings.RealtimeMode.OnDemand)
            {
                m_reflectionProbe.realtimeMode = ProbeSettings.RealtimeMode.OnDemand;
            }

            // OnDemand mode renders only when requested, so each pass here refreshes the
            // reflection once.
            m_reflectionProbe.RequestRenderNextUpdate();
        }
        else if (m_reflectionProbe.mode != ProbeSettings.Mode.Custom)
        {
            m_reflectionProbe.mode = ProbeSettings.Mode.Custom;
        }

        TryStopReflectionProbeUpdateCoroutine();

        yield break;
    }

    public void SwitchPositionLogo()
    {
        if (m_isCapture.value)
        {
            return;
        }

        // Cycles through 0..3. From 3 the value briefly becomes 4, which deactivates every logo,
        // and then wraps to 0, which activates the first.
        m_logo.value++;
        if (m_logo.value > 3)
        {
            m_logo.value = 0;
        }
    }

    public void MakeShot()
    {
        if (m_isCapture.value)
        {
            return;
        }

        // The coroutine sets m_isCapture before its first yield, so a second call in the meantime
        // returns early.
        StartCoroutine(CaptureCoroutine());
    }

    private void GoToBack()
    {
        if (m_isCapture.value)
        {
            return;
        }

        Hide();
    }

    public void NavNextPage()
    {
        if (m_isCapture.value)
        {
            return;
        }

        SetTargetName(m_cameraPhotoSession.NextTarget());
    }

    public void NavPrevPage()
    {
        if (m_isCapture.value)
        {
            return;
        }

        SetTargetName(m_cameraPhotoSession.PrevTarget());
    }

    public void ResetCamera()
    {
        if (m_isCapture.value)
        {
            return;
        }

        m_cameraPhotoSession.ChangeTarget(CameraPhotoSession.PhotoSessionCameraTarget.Center);
        SetTargetName(CameraPhotoSession.PhotoSessionCameraTarget.Center);

        m_logo.value = 0;

        // Turns the stored FOV into a slider value, e.g. 45 degrees gives (45 - 20) / 50 = 0.5,
        // which FovOnChanged maps back to 45.
        m_fov.value = (m_lastFov - FOV_MIN) / (FOV_MAX - FOV_MIN);

        // The slider value that lerps to a height of 0: (0 - -0.1) / (1 - -0.1) = 0.1 / 1.1 ≈
        // 0.0909.
        m_height.value = 0.09090909f;
        // Midpoint of -30..30, so the tilt resets to 0.
        m_tilt.value = 0.5f;
    }

    private void FovOnChanged()
    {
        float fov = Mathf.Lerp(FOV_MIN, FOV_MAX, m_fov.value);
        m_cameraPhotoSession.SetFOV(fov);
    }

    private void HeightOnChanged()
    {
        float height = Mathf.Lerp(HEIGHT_MIN, HEIGHT_MAX, m_height.value);
        m_cameraPhotoSession.SetHeight(height);
    }

    private void TiltOnChanged()
    {
        float tilt = Mathf.Lerp(TILT_MIN, TILT_MAX, m_tilt.value);
        m_cameraPhotoSession.SetTilt(tilt);
    }

    private void SetTargetName(CameraPhotoSession.PhotoSessionCameraTarget target)
    {
        // A target without a case leaves the previous name in place.
        switch (target)
        {
            case CameraPhotoSession.PhotoSessionCameraTarget.Center:
                m_targetName.value = LocalizationKeys.photo_session_cam_target_center_caps.Localized();
                break;
            case CameraPhotoSession.PhotoSessionCameraTarget.FrontLeft:
                m_targetName.value = LocalizationKeys.photo_session_cam_target_fl_caps.Localized();
                break;
            case CameraPhotoSession.PhotoSessionCameraTarget.FrontRight:
                m_targetName.value = LocalizationKeys.photo_session_cam_target_fr_caps.Localized();
                break;
            case CameraPhotoSession.PhotoSessionCameraTarget.RearLeft:
                m_targetName.value = LocalizationKeys.photo_session_cam_target_rl_caps.Localized();
                break;
            case CameraPhotoSession.PhotoSessionCameraTarget.RearRight:
                m_targetName.value = LocalizationKeys.photo_session_cam_target_rr_caps.Localized();
                break;
        }
    }

    private void LateUpdate()
    {
        float deltaX = 0;
        float deltaY = 0;
        float deltaZ = 0;
        // A press that starts over UI marks input as UI-owned until the button is released, so
        // dragging a slider does not also move the camera.
        if (UIUtils.IsPointerOverGameObject() && Input.GetMouseButtonDown(0))
        {
            m_isUiActive = true;
        }
        else if(Input.GetMouseButtonUp(0))
        {
            m_isUiActive = false;
        }

        if (!m_isUiActive && m_inputController != null)
        {
            // Unscaled delta time keeps camera movement independent of Time.timeScale.
            m_inputController.CalcStandalone(Time.unscaledDeltaTime, ref deltaX, ref deltaY, ref deltaZ);
        }

        // Called every frame, with zero deltas when input is skipped.
        m_cameraPhotoSession.UpdateCameraPosition(deltaX, deltaY, deltaZ);
    }

    IEnumerator CaptureCoroutine()
    {
        m_isCapture.value = true;

        // wait next frame for HideUI is set to true
        yield return null;
        yield return null;

        // CaptureScreen is handed to the overlay's share call, and m_isCapture stays true until
        // that step completes.
        yield return Overlay.instance.ShareScreenshot(CaptureScreen);

        m_isCapture.value = false;
    }

    private void OnCaptureStateChanged()
    {
        if (owner != null)
        {
            // Hides the bottom panel for the length of a capture and shows it again afterwards.
            UIBottomPanelContext bottomPanel = owner.Get<UIBottomPanelContext>();
            if(bottomPanel)
                bottomPanel.gameObject.SetActive(!m_isCapture.value);
        }
    }

    Texture2D CaptureScreen()
    {
        int height = SCREENSHOT_HEIGHT;
        // Example: a 2560x1440 screen gives 1080 * 1.777… = 1920 pixels wide.
        int width = Mathf.FloorToInt(height * ((float)Screen.width / (float)Screen.height));

        Texture2D screenShot = new Texture2D(width, height, TextureFormat.RGB24, false);

        HDAdditionalCameraData hdCamData = m_camera.GetComponent<HDAdditionalCameraData>();

        HDAdditionalCameraData.AntialiasingMode previousAAValue = hdCamData.antialiasing;
        // Temporal antialiasing is forced for the capture, and the previous mode is restored after
        // rendering.
        hdCamData.antialiasing = HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing;

        RenderTexture renderTexture = RenderTexture.GetTemporary(width, height, 32, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);

        RenderTexture previousTarget = m_camera.targetTexture;
        m_camera.targetTexture = renderTexture;

        // Apply AA
        for (int i = 0; i < 32; ++i)
        {
            // Each render adds another frame to the temporal history, so repeated renders into the
            // same target build up the antialiased result.
            m_camera.Render();
        }

        // Put back before the logo pass, so the live camera returns to its own target while the
        // temporary texture is still read below.
        m_camera.targetTexture = previousTarget;
        hdCamData.antialiasing = previousAAValue;

        // Calculate logo rect - to apply it on final image
        Vector3[] corners = new Vector3[4];
        m_logoCurrent.rectTransform.GetWorldCorners(corners);
        // Corner 0 is bottom-left and corner 2 is top-right, so their difference is the logo's
        // on-screen size.
        Vector2 rectMin = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
        Vector2 rectRize = RectTransformUtility.WorldToScreenPoint(null, corners[2]) - rectMin;

        // Maps screen pixels to texture pixels, e.g. a 1440-pixel screen height against 1080 gives
        // a factor of 0.75.
        Vector2 screenResolutionToTextureScale = new Vector2((float)width / (float)Screen.width, (float)height / (float)Screen.height);
        Rect logoScreeenRect = new Rect(rectMin.x * screenResolutionToTextureScale.x,
            rectMin.y * screenResolutionToTextureScale.y,
            rectRize.x * screenResolutionToTextureScale.x,
            rectRize.y * screenResolutionToTextureScale.y);

        // y is flipped
        logoScreeenRect.y = height - logoScreeenRect.y - logoScreeenRect.height;

        RenderTexture previousActiveTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;

        // Apply logo from canvas
        GL.PushMatrix();
        // A pixel matrix with top at 0 has a top-left origin, while screen points start at the
        // bottom-left, which is why y was flipped above. Example: a logo 100 high at y 50 lands at
        // 1080 - 50 - 100 = 930.
        GL.LoadPixelMatrix(0, width, height, 0);
        Graphics.DrawTexture(logoScreeenRect, m_logoCurrent.mainTexture, new Rect(0, 0, 1, 1), 0, 0, 0, 0, m_logoCurrent.color * 0.5f);
        GL.PopMatrix();

        // Reads from RenderTexture.active, which is the capture target with the logo drawn in,
        // before the previous active texture is restored.
        screenShot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        screenShot.Apply(false);

        RenderTexture.active = previousActiveTexture;
        RenderTexture.ReleaseTemporary(renderTexture);
        return screenShot;
    }
}
