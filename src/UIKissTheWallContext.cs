/*
 * Shows a HUD label between the car and a wall with the distance between them, and keeps it
 * visible only while ShowDistanceToTheWall keeps being called. Each call stores the latest points
 * through UpdatePositionRequset and marks the label as showing. LateUpdate then projects the
 * cached points onto the parent canvas once. ShowCoroutine clears the showing flag every frame,
 * and once a frame passes with no new call it ends and deactivates the object. Popup states set
 * m_isHidden, which hides the label and blocks new calls until a non-popup state activates.
 */
using Binding.Base;
using Binding;
using DI;
using RaceInProgressStates;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIKissTheWallContext : BehaviourBindingTarget
{
    /// <summary>
    /// Latest instance, set in Awake and cleared in OnDestroy; the static entry point does nothing
    /// while it is null.
    /// </summary>
    private static UIKissTheWallContext m_current;

    private BoolProperty m_showKissTheWallHUD = new BoolProperty();
    private StringProperty m_text = new StringProperty();

    private PrefsModels.GlobalModel m_globals;

    private RectTransform m_rectTransform;
    private RectTransform m_parentRectTr;
    private Text m_textAllignment;
    private Camera m_mainCamera;

    private Coroutine m_showDistanceCoroutine;
    /// <summary>
    /// Set by every show call and cleared by ShowCoroutine each frame, so it stays true only if a
    /// call arrived since the last frame.
    /// </summary>
    private bool m_isShowing;
    private bool m_isHidden;

    private Vector3 m_cachedCarPoint;
    private Vector3 m_cachedWallPoint;
    private float m_cachedDist;
    /// <summary>
    /// Set by UpdatePositionRequset and consumed by LateUpdate, so several requests in one frame
    /// cause a single layout pass with the last values.
    /// </summary>
    private bool m_updatePosOnLateUpdate;

    private void Awake()
    {
        m_current = this;
        m_globals = DependencyInjector.Resolve<GamePrefs>().globals;
        m_globals.ShowKissTheWallChanged += OnShowKissTheWallChanged;
        m_showKissTheWallHUD.value = m_globals.showKissTheWallHUD;

        States.onStateActivate += OnStateActivated;

        m_rectTransform = GetComponent<RectTransform>();
        m_parentRectTr = m_rectTransform.parent as RectTransform;
        m_textAllignment = GetComponentInChildren<Text>();
        m_mainCamera = Camera.main;

        // Starts hidden; ShowDistanceToTheWall reactivates it on the first accepted call.
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        m_current = null;
        m_globals.ShowKissTheWallChanged -= OnShowKissTheWallChanged;
        States.onStateActivate -= OnStateActivated;
    }

    private void OnDisable()
    {
        if (m_showDistanceCoroutine != null)
        {
            StopCoroutine(m_showDistanceCoroutine);
            m_showDistanceCoroutine = null;
        }
        // OnDisable also runs when a parent is deactivated; turning this object off too keeps it
        // hidden until the next show call.
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    private void UpdatePositionOnCanvas(Vector3 carPoint, Vector3 wallPoint, float distance)
    {
        // A null camera makes the conversion treat the parent as a screen-space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTr, m_mainCamera.WorldToScreenPoint(carPoint), null, out Vector2 carUiPoint);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_parentRectTr, m_mainCamera.WorldToScreenPoint(wallPoint), null, out Vector2 wallUiPoint);

        // A pivot x of 0 anchors the left edge at the car so the rect stretches right toward the
        // wall, and 1 anchors the right edge. Example: car at x -100 and wall at 50 gives pivot 0,
        // width 150 and left-aligned text.
        bool isCarOnLeftSideFromWall = carUiPoint.x - wallUiPoint.x <= 0;
        m_rectTransform.pivot = new Vector2(isCarOnLeftSideFromWall ? 0 : 1, m_rectTransform.pivot.y);
        m_rectTransform.anchoredPosition = carUiPoint;
        m_rectTransform.SetWidth(Mathf.Abs(carUiPoint.x - wallUiPoint.x));

        // One decimal place, e.g. 2.34 becomes "2.3".
        m_text.value = distance.ToString("F1");
        m_textAllignment.alignment = isCarOnLeftSideFromWall ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight;
    }

    void LateUpdate()
    {
        if (m_updatePosOnLateUpdate)
        {
            UpdatePositionOnCanvas(m_cachedCarPoint, m_cachedWallPoint, m_cachedDist);
            m_updatePosOnLateUpdate = false;
        }
    }

    private void UpdatePositionRequset(Vector3 carPoint, Vector3 wallPoint, float distance)
    {
        m_cachedCarPoint = carPoint;
        m_cachedWallPoint = wallPoint;
        m_cachedDist = distance;

        m_updatePosOnLateUpdate = true;
    }

    public static void ShowDistanceToTheWall(Vector3 carPoint, Vector3 wallPoint, float distance)
    {
        // Skipped when there is no instance, the camera is not third person, a popup hid the
        // label, or the parent is inactive in the hierarchy.
        if (m_current == null || !CameraSwitch.instance.isThirdPersonCamera || m_current.m_isHidden || !m_current.transform.parent.gameObject.activeInHierarchy)
        {
            return;
        }

        m_current.UpdatePositionRequset(carPoint, wallPoint, distance);
        m_current.m_isShowing = true;
        // A null coroutine means the label is hidden, so it is activated and a new watch loop is
        // started; otherwise the running loop just sees m_isShowing set again.
        if (m_current.m_showDistanceCoroutine == null)
        {
            m_current.gameObject.SetActive(true);
            m_current.m_showDistanceCoroutine = m_current.StartCoroutine(m_current.ShowCoroutine());
        }
    }

    private IEnumerator ShowCoroutine()
    {
        while (m_isShowing)
        {
            // Cleared before yielding so the loop ends one frame after the last show call.
            m_isShowing = false;
            yield return null;
        }
        m_showDistanceCoroutine = null;
        m_current.gameObject.SetActive(false);
    }

    private void OnShowKissTheWallChanged(bool isShow)
    {
        m_showKissTheWallHUD.value = isShow;
    }

    private void OnStateActivated(BaseState state)
    {
        // Popup states hide the label at once and stop the watch loop; a non-popup state only
        // lifts the block and leaves the label hidden until the next show call.
        if (state.isPopupState)
        {
            m_isHidden = true;
            gameObject.SetActive(false);
            if (m_showDistanceCoroutine != null)
            {
                StopCoroutine(m_showDistanceCoroutine);
                m_showDistanceCoroutine = null;
            }
        }
        else
        {
            m_isHidden = false;
        }
    }
}
