/*
 * Polls input each frame into a FreeDroneCameraInputData supplied through Initialize, and does
 * nothing while there is no data object or input is blocked. While enabled, it listens for
 * top-context changes of the current game state's context owner and blocks input whenever a UI
 * dialog context is on top. Movement axes come from InputManager actions, and mouse axes replace
 * rotation while the right button is held. The FOV index is set by number keys, scroll and a cycle
 * action.
 */
using UnityEngine;
using Rewired;
using GameInput;

public class FreeDroneCameraInput : MonoBehaviour
{
    private FreeDroneCameraInputData m_inputData;

    //Контекст для контроля над блокировкой управления контроллера камеры
    private ContextOwner m_contextOwner;

    /// <summary>
    /// Scale factors applied only to raw mouse axes, not to the InputManager rotation actions.
    /// </summary>
    private const float SpeedRotationH = 0.5f;
    private const float SpeedRotationV = 0.5f;

    void Awake()
    {
        // A context owner is found only when the current state is a BaseGameState; without one,
        // dialog-based blocking never happens. Awake runs before OnEnable, so the subscription
        // there can see it.
        var gameState = States.current as BaseGameState;
        if (gameState != null)
        {
            m_contextOwner = gameState.contextOwner;
        }
    }

    void OnEnable()
    {
        if (m_contextOwner != null)
        {
            m_contextOwner.onTopContextChanged += HandleBlockInput;
        }
    }

    void Update()
    {
        // Reading stops while blocked. The blockedInput setter zeroes the movement and height
        // axes, while rotation and turbo keep what was last read.
        if (m_inputData == null || m_inputData.blockedInput)
        {
            return;
        }

        MovementInput();
        FovChangersInput();
    }

    void HandleBlockInput(BaseContext context)
    {
        if (m_inputData != null)
        {
            // The argument is ignored and the owner's current top context is checked instead. Any
            // context that isn't a dialog sets the flag to false, which also clears a block set
            // through BlockUserControl.
            m_inputData.blockedInput = m_contextOwner.topContext is UIBaseDialogContext;
        }
    }

    public void Initialize(FreeDroneCameraInputData inputData)
    {
        m_inputData = inputData;
    }

    void OnDisable()
    {
        if (m_contextOwner != null)
        {
            m_contextOwner.onTopContextChanged -= HandleBlockInput;
        }
    }

    private void MovementInput()
    {
        m_inputData.movement = InputManager.instance.GetActionValue(ActionType.FlyMovement);
        m_inputData.strafe = InputManager.instance.GetActionValue(ActionType.FlyStrafe);
        m_inputData.heightUp = InputManager.instance.GetActionValue(ActionType.FlyHeightUp);
        m_inputData.heightDown = InputManager.instance.GetActionValue(ActionType.FlyHeightDown);
        m_inputData.rotHorizontal = InputManager.instance.GetActionValue(ActionType.FlyRotationHorizontal);
        m_inputData.rotVertical = InputManager.instance.GetActionValue(ActionType.FlyRotationVertical);
        m_inputData.turboMode = InputManager.instance.IsActionHold(ActionType.FlyTurboMode);

        // Mouse button 1 is the right button in Unity's Input API.
        m_inputData.holdRotateButton = Input.GetMouseButton(1);

        if (m_inputData.holdRotateButton)
        {
            // The axisCount check makes sure axes 0 and 1 exist before they are read.
            if (Rewired.ReInput.controllers.Mouse != null && Rewired.ReInput.controllers.Mouse.axisCount > 1)
            {
                m_inputData.rotHorizontal = Rewired.ReInput.controllers.Mouse.GetAxis(0) * SpeedRotationH;
                m_inputData.rotVertical = Rewired.ReInput.controllers.Mouse.GetAxis(1) * SpeedRotationV;
            }
        }

        m_inputData.changeFOV = InputManager.instance.IsActionPressed(ActionType.FlyChangeFOV);
    }

    /// <summary>
    /// The steps run in a fixed order: number keys first, then scroll clamped to 0..4, then the
    /// cycle action. For example, with index 4 a scroll up stays at 4, while changeFOV wraps it to
    /// (4+1)%5 = 0.
    /// </summary>
    private void FovChangersInput()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            m_inputData.fovIndex = 0;
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            m_inputData.fovIndex = 1;
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            m_inputData.fovIndex = 2;
        }

        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            m_inputData.fovIndex = 3;
        }

        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            m_inputData.fovIndex = 4;
        }

        // Scrolling over a UI element is left to the UI and doesn't touch the FOV flags.
        if (!UIUtils.IsPointerOverGameObject())
        {
            m_inputData.incFOV = Input.mouseScrollDelta.y > 0;
            m_inputData.decFOV = Input.mouseScrollDelta.y < 0;
        }

        if (m_inputData.incFOV)
        {
            // Every write to fovIndex sets fovChanged, even when the clamp leaves the value
            // unchanged.
            m_inputData.fovIndex = Mathf.Clamp(m_inputData.fovIndex + 1, 0, 4);
        }
        if (m_inputData.decFOV)
        {
            m_inputData.fovIndex = Mathf.Clamp(m_inputData.fovIndex - 1, 0, 4);
        }

        if (m_inputData.changeFOV)
        {
            m_inputData.fovIndex = (m_inputData.fovIndex + 1) % 5;
        }

        m_inputData.changerFov = 0;
    }
}
