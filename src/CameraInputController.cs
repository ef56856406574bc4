/*
 * Turns mouse, joystick and touch input into per-frame camera angle deltas and a distance delta,
 * written into the caller's ref arguments. CalcStandalone or CalcMobile is called each frame with
 * the frame time. While a drag is held, RotationUpdate maps the screen offset from the drag start
 * to absolute angles. The change from the previous frame's angles becomes the delta, clamped to
 * ±10. m_firstUpdate is the shared reset flag: any frame without a drag sets it, so the next drag
 * restarts from zero angles at its own start point.
 */
using Rewired;
using UnityEngine;

public class CameraInputController
{
    private const  float     XSpeed            = 250.0f;
    private const  float     YSpeed            = 200.0f;
    private const  float     ScrollSpeed       = 60f;
    /// <summary>
    /// Inches per pixel, or 1 when Screen.dpi reports 0, so pinch motion is measured in physical
    /// size.
    /// </summary>
    private readonly float   m_invertedDPI;
    private const  float     rotationSmoothFactor     = 10f;
    private const  float     rotationSensitivity      = 1f;
    private const  float     maxDeltaDegree           = 10f;
    private Vector2             m_initialScreenPosition = Vector2.zero;
    private SphCoord            m_initialCoord          = default(SphCoord);
    private         SphCoord    m_prevCoord             = default(SphCoord);
    private         SphCoord    m_currentCoord          = default(SphCoord);
    private readonly float      m_deviceZoomScale       = 2f;
    private         bool        m_firstUpdate           = true;

    public CameraInputController()
    {
        m_invertedDPI = Screen.dpi > 0f ? 1f / Screen.dpi : 1f;
    }

    public void CalcStandalone(float dT, ref float deltaXRotation, ref float deltaYRotation, ref float deltaDistance)
    {
        // While input is locked, all three ref values are left untouched.
        if (GameInput.InputManager.IsInputLocked()) return;
        
        // Joystick input takes priority over the mouse and adds to the angles directly. A zero
        // stick leaves the ref deltas as the caller passed them.
        if (GameInput.InputManager.instance.IsLastActiveJoystickAxis2D(1, out Vector2 axes))
        {
            var moves = axes * dT * YSpeed;
            if (moves.sqrMagnitude > 0)
            {
                // Stick right lowers direction and stick up lowers elevation. For example, axes
                // (1,0) at dT 0.02 give moves.x = 1*0.02*200 = 4, so direction drops by 4.
                m_currentCoord.direction = m_currentCoord.direction + (moves.x * -1);
                m_currentCoord.elevation = m_currentCoord.elevation  - (moves.y);

                deltaXRotation = m_currentCoord.direction - m_prevCoord.direction;
                deltaYRotation = m_currentCoord.elevation - m_prevCoord.elevation;
                m_prevCoord = m_currentCoord;

                // m_prevCoord already holds the unclamped angles, so any turn beyond
                // ±maxDeltaDegree in one frame is dropped, not carried into the next frame.
                deltaXRotation = Mathf.Clamp(deltaXRotation, -maxDeltaDegree, maxDeltaDegree);
                deltaYRotation = Mathf.Clamp(deltaYRotation, -maxDeltaDegree, maxDeltaDegree);                
            }
        }
        else
        if (Input.GetMouseButton(0))
        {
            RotationUpdate(dT);

            deltaXRotation = m_currentCoord.direction - m_prevCoord.direction;
            deltaYRotation = m_currentCoord.elevation - m_prevCoord.elevation;
            m_prevCoord = m_currentCoord;

            deltaXRotation = Mathf.Clamp(deltaXRotation, -maxDeltaDegree, maxDeltaDegree);
            deltaYRotation = Mathf.Clamp(deltaYRotation, -maxDeltaDegree, maxDeltaDegree);
        }
        else
        {
            // Releasing the button arms the reset, so the next press starts a fresh drag.
            m_firstUpdate = true;
        }
        
 
        // The third mouse axis is read every unlocked frame, whatever the rotation branch did. It
        // is added to the caller's value, not assigned. For example, raw 1 at dT 0.02 subtracts
        // 0.3*60*0.02 = 0.36.
        Mouse mouse = ReInput.controllers.Mouse;
        if (mouse.enabled && mouse.axisCount > 2)
                deltaDistance -= Mathf.Clamp(mouse.GetAxisRaw(2) * 0.3f, -1f, 1f) * ScrollSpeed * dT;
}
    
    public void CalcMobile(float dT, ref float deltaXRotation, ref float deltaYRotation, ref float deltaDistance)
    {
        // Only one or two touches are handled. Any other count arms the reset and leaves the ref
        // values unchanged.
        switch (Input.touchCount)
        {
            case 1:
                if (IsTouching(Input.GetTouch(0)))
                {
                    RotationUpdate(dT);

                    deltaXRotation = m_currentCoord.direction - m_prevCoord.direction;
                    deltaYRotation = m_currentCoord.elevation - m_prevCoord.elevation;
                    m_prevCoord = m_currentCoord;

                    deltaXRotation = Mathf.Clamp(deltaXRotation, -maxDeltaDegree, maxDeltaDegree);
                    deltaYRotation = Mathf.Clamp(deltaYRotation, -maxDeltaDegree, maxDeltaDegree);
                }
                else
                {
                    m_firstUpdate = true;
                }
                    break;
            case 2:
                var firstTouch  = Input.GetTouch(0);
                var secondTouch = Input.GetTouch(1);

                // Measures how far each finger moves along the line between them: fingers moving
                // together give a positive scalar, moving apart a negative one.
                var dir    = (secondTouch.position - firstTouch.position).normalized;
                var scalar = Vector2.Dot(firstTouch.deltaPosition, dir) + Vector2.Dot(secondTouch.deltaPosition, -dir);
                // Converts pixels to inches and rescales the motion from the touch's own frame
                // time to dT; a zero touch deltaTime skips the time rescale. For example, two
                // fingers each closing 10 px at 200 dpi give 20*0.005 = 0.1, then 0.2 after the
                // zoom scale.
                scalar *= m_invertedDPI * (firstTouch.deltaTime > 0 ? dT / firstTouch.deltaTime : 1f);
                scalar *= m_deviceZoomScale;
                // This assigns rather than adds, unlike the mouse path. A pinch also arms the
                // reset, so rotation restarts cleanly if one finger stays down.
                deltaDistance    =  Mathf.Clamp(scalar, -1f, 1f) * ScrollSpeed * dT;
                m_firstUpdate = true;
                break;
            default:
                m_firstUpdate = true;
                break;
        }
    }

    private void RotationUpdate(float dT)
    {
        // Direction targets 360 degrees per full screen width and eases toward it by Lerp at
        // rotationSmoothFactor*dT. Elevation follows at 70 per screen height with no smoothing.
        // For example, a half-width drag targets 180, and at dT 0.02 direction covers 20% of the
        // remaining gap this frame.
        var currentScreenPosition = UnityExtensions.GetFirstTouchOrMousePosition();
        if (m_firstUpdate)
        {
            m_initialScreenPosition = currentScreenPosition;
            m_currentCoord.direction = 0;
            m_currentCoord.elevation = 0;

            m_initialCoord = m_currentCoord;            
            m_prevCoord = m_currentCoord;            
            m_firstUpdate = false;
        }

        var deltaElevation = 70f * (currentScreenPosition.y - m_initialScreenPosition.y) / Screen.height * rotationSensitivity + m_initialCoord.elevation;
        var deltaDirection = m_initialCoord.direction;
        deltaDirection += 360f * (currentScreenPosition.x - m_initialScreenPosition.x) / Screen.width * rotationSensitivity;

        var newDirection = Mathf.Lerp(m_currentCoord.direction, deltaDirection, rotationSmoothFactor * dT);

        m_currentCoord.direction = newDirection;
        m_currentCoord.elevation = deltaElevation;
    }

    /// <summary>
    /// The Ended and Canceled phases count as not touching, which ends the drag.
    /// </summary>
    public static bool IsTouching(Touch touch)
    {
        return (( touch.phase == TouchPhase.Began )||( touch.phase == TouchPhase.Moved )||( touch.phase == TouchPhase.Stationary ));
    }

    /// <summary>
    /// Angles accumulate without wrapping, so they can grow past ±360.
    /// </summary>
    public struct SphCoord
    {
        public float direction;
        public float elevation;
    }
}
