/*
 * Controls a GhostPlayer replay screen. Init attaches the player and starts playback. OnActivate
 * and OnDeactivate set up and undo the replay camera, the progress subscription and the button
 * hints. Holding left or right rewinds through OnRewindProcess. Pressing the progress bar jumps
 * the ghost to that point, through a short coroutine, and dragging scrubs it. Photo and drone
 * modes push other contexts and set m_contextChanged, so the next OnActivate restores pause and
 * camera state first. FixedUpdate copies the player's progress into the bound slider value, except
 * while the user holds the bar or the ghost is being positioned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Binding.Base;
using Binding;
using UnityEngine;
using UIElements;
using UnityEngine.Serialization;

public class UIViewingReplayContext : BaseBindingBehaviourTarget
{
    public Action onEnableTelemetry;

    /// <summary>
    /// Rewind speed multiplier; each call moves the player by this times fixedDeltaTime, e.g. 4 ×
    /// 0.02 = 0.08 with a 0.02 s step.
    /// </summary>
    public const float REWIND_TIME_SCALE = 4f;
    /// <summary>
    /// Debounce, in unscaled seconds, for actions polled while the UI is hidden.
    /// </summary>
    private const float HIDDEN_REPLAY_PRESS_PERIOD = 0.1f;
    private enum RewindDirectionType
    {
        None, Right, Left
    }

    private BoolProperty m_replayPlaying = new BoolProperty();
    private FloatProperty m_progress = new FloatProperty();

    /// <summary>
    /// Whether the replay was playing when a rewind began, so releasing can restore that state.
    /// </summary>
    private bool m_forceContinuePlaying = false;
    private RewindDirectionType m_currentRewindStatus = RewindDirectionType.None;
    private GhostPlayer m_ghostPlayer;
    private GameInput.InputManager m_inputManager = null;
    private List<ActionHintData> m_actionsHint = new List<ActionHintData>();
    private bool m_droneModeActivated = false;
    private bool m_photoModeActivated = false;
    /// <summary>
    /// True while the coroutine is placing the ghost after a bar click; pause, drag and progress
    /// syncing are blocked meanwhile.
    /// </summary>
    private bool m_isGhostCalculating;
    /// <summary>
    /// Progress moved since the last drag frame (player minus slider); set by OnProgressChanged and
    /// reset each frame by HandleSliderDrag.
    /// </summary>
    private float m_dtSliderProgress;
    /// <summary>
    /// Slider progress snapshot used as the jump target when the bar is clicked.
    /// </summary>
    private float m_holdedProgress;
    private float m_hiddenReplayPressedTime;
    /// <summary>
    /// Seconds before the target where the ghost is first placed, then advanced to the target over
    /// two fixed steps.
    /// </summary>
    private const float INTERVAL_TIME_GAP = 0.05f;
    private float m_timeButtonPressed;
    /// <summary>
    /// m_pointerPressed marks that the current press has already started a jump;
    /// m_pointerDownHolded is true while the bar is held.
    /// </summary>
    private bool m_pointerPressed = false;
    private bool m_pointerReleased = false;
    private bool m_pointerDownHolded = false;
    private bool m_contextChanged = false;

    private bool isSliderPressed
    {
        get
        {
            return m_pointerPressed || m_pointerDownHolded;
        }
    }

    public void Init(GhostPlayer ghostPlayer, bool customEndHandler = false)
    {
        // A null player is logged and the method returns before touching bindings or events.
        m_ghostPlayer = ghostPlayer;
        if (m_ghostPlayer == null)
        {
            GameLog.Print(AlertLevel.Error, "UI", "GhostPlayer is null");
            return;
        }

        m_replayPlaying.value = m_ghostPlayer.isPlaying;
        // Callers with their own end handling skip the subscription that loops the progress back
        // to 0.
        if (!customEndHandler)
        {
            m_ghostPlayer.onPlayEndEvent += OnPlayEndEvent;
        }

        m_ghostPlayer.progress = 0f;
        m_ghostPlayer.ClearEffects();
        m_ghostPlayer.Play();
    }

    protected override void OnActivate()
    {
        // Returning from photo or drone mode: undo their pause and camera changes before the
        // normal activation.
        if (m_contextChanged)
        {
            RefreshContextOnExit();
            m_contextChanged = false;
        }

        // Paired with the removal in OnDeactivate, so repeated activations do not stack handlers.
        m_progress.OnValueChanged += OnProgressChanged;
        base.OnActivate();

        HideTopPanel();

        if (CameraSwitch.instance)
        {
            CameraSwitch.instance.ActivateReplayCamera();
        }

        if (m_inputManager == null)
        {
            m_inputManager = GameInput.InputManager.instance;
        }

        // With no player the bound flag shows playing.
        m_replayPlaying.value = m_ghostPlayer?.isPlaying ?? true;

        RefreshHints();
        // Clears pointer state so a press held when the screen was left does not carry over.
        DisableMouseInputFlags();
    }

    private void RefreshHints()
    {
        // Rebuilt on each pause toggle so the A-button hint reads pause or play to match the
        // current state.
        m_actionsHint.Clear();

        m_actionsHint.Add(new ActionHintData
        {
            hint = LocalizationKeys.nav_hint_goto_back.Localized(),
            type = GameInput.ActionType.NavCancelBtnB,
            action = GoToBack
        });

        m_actionsHint.Add(new ActionHintData
        {
            hint = LocalizationKeys.menu_pause_photosession.Localized(),
            type = GameInput.ActionType.NavAdditional1BtnY,
            action = GoToPhotoMode
        });

        m_actionsHint.Add(new ActionHintData
        {
            hint = LocalizationKeys.input_action_nextcamera.Localized(),
            type = GameInput.ActionType.NavAdditional0BtnX,
            action = NextReplayCamera
        });

        var pauseTitle = m_replayPlaying.value ? LocalizationKeys.menu_pause_title : LocalizationKeys.replay_play;
        m_actionsHint.Add(new ActionHintData
        {
            hint = pauseTitle.Localized(),
            type = GameInput.ActionType.NavSelectBtnA,
            action = TogglePause
        });

        m_actionsHint.Add(new ActionHintData
        {
            hint = LocalizationKeys.free_camera_button.Localized(),
            type = GameInput.ActionType.NavBtnExpand,
            action = GoToDroneMode
        });

        var hideUIButton = m_inputManager?.GetActionActiveBind(GameInput.ActionType.HideUI) ;
        var hideHint = false;

        // hideHint is always false here, so the hide-UI hint appears whenever that action has an
        // active binding.
        if (hideUIButton != null && !hideHint)
        {
            m_actionsHint.Add(new ActionHintData
            {
                hint = LocalizationKeys.input_action_.AddLocalized(GameInput.ActionType.HideUI.ToString().ToLower()),
                type = GameInput.ActionType.HideUI,
                action = HideUI
            });
        }

        ShowBottomPanel(m_actionsHint.ToArray());
    }

    private void ShowTelemetry()
    {
        onEnableTelemetry.SafeCall();
    }

    private void RefreshContextOnExit()
    {
        if (m_ghostPlayer == null)
        {
            GameLog.Print(AlertLevel.Error, "System", $"{owner.topContext}.onDeactivateContext: GhostPlayer is null");
            return;
        }

        // Photo mode paused the game; unpause only if the ghost itself is still playing.
        if (m_ghostPlayer.isPlaying && m_photoModeActivated)
        {
            SetGamePause(false);
        }

        if (m_photoModeActivated)
        {
            CameraSwitch.instance.ActivateLastSavedCam();
        }

        m_photoModeActivated = false;
        m_droneModeActivated = false;
        RefreshHints();
        // Re-adds the end handler that OnDeactivate removes.
        m_ghostPlayer.onPlayEndEvent += OnPlayEndEvent;
        DisableMouseInputFlags();
    }

    private void HideUI()
    {
        KeepAliveManager.ToggleUIInRaceMode();
    }

    protected override void OnDeactivate()
    {
        m_progress.OnValueChanged -= OnProgressChanged;
        HideBottomPanel();
        HideTopPanel();
        base.OnDeactivate();
        // Leaving for drone mode keeps the camera, end handler and pause as they are while the
        // drone context is on top; the flag is cleared here.
        if (m_droneModeActivated)
        {
            m_droneModeActivated = false;
            return;
        }

        if (CameraSwitch.instance)
        {
            CameraSwitch.instance.ResetCamera();
        }

        if (m_ghostPlayer == null)
        {
            return;
        }

        // A normal exit removes the end handler, unpauses, and stops any rewind still running.
        m_ghostPlayer.onPlayEndEvent -= OnPlayEndEvent;
        SetGamePause(false);
        if (m_ghostPlayer.isRewind)
        {
            m_ghostPlayer.Rewind(0);
        }
    }

    private void GoToBack()
    {
        Hide();
    }

    public void NextReplayCamera()
    {
        if (CameraSwitch.instance)
        {
            CameraSwitch.instance.NextReplayCamera();
        }
    }

    public void TogglePause()
    {
        // Ignored while the bar is held or the ghost is being positioned, so a toggle cannot fight
        // the scrub.
        if (m_ghostPlayer == null || isSliderPressed || m_isGhostCalculating)
        {
            return;
        }

        StopRewindGhost();
        // Passes the current playing state, so a playing replay pauses and a paused one plays.
        PauseReplay(m_ghostPlayer.isPlaying);
    }

    public void GoToPhotoMode()
    {
        if (isSliderPressed)
            return;
        m_photoModeActivated = true;
        StopRewindGhost();
        // The camera is saved before the push so RefreshContextOnExit can restore it later.
        CameraSwitch.instance.SaveLastActiveCam();
        owner.HideStackAndPush<UIPhotoModeContext>();
        SetGamePause(true);
        m_contextChanged = true;
    }

    private void GoToDroneMode()
    {
        if (isSliderPressed)
            return;
        m_droneModeActivated = true;
        StopRewindGhost();
        UIFreeDroneCameraContext.SetGhostCar(m_ghostPlayer?.players);
        owner.HideStackAndPush<UIFreeDroneCameraContext>();
        m_contextChanged = true;
    }

    /// <summary>
    /// Keeps the player, the bound playing flag, the game pause and the hints in step; a null
    /// player counts as not playing.
    /// </summary>
    private void PauseReplay(bool pause)
    {
        if (pause)
        {
            m_ghostPlayer?.Pause();
        }
        else
        {
            m_ghostPlayer?.Play();
        }

        m_replayPlaying.value = m_ghostPlayer != null && m_ghostPlayer.isPlaying;
        SetGamePause(pause);
        RefreshHints();
    }

    /// <summary>
    /// Game pause and effect audio pause are always set together.
    /// </summary>
    private void SetGamePause(bool pause)
    {
        m_gameManager.SetGamePause(pause);
        SoundController.instance.fxAudioPause = pause;
    }

    private void OnPlayEndEvent()
    {
        // At the end of playback the progress returns to the start.
        if (m_ghostPlayer != null)
        {
            m_ghostPlayer.progress = 0f;
        }
    }

    private void StopRewindGhost()
    {
        if (m_ghostPlayer != null && m_ghostPlayer.isRewind)
        {
            m_ghostPlayer.Rewind(0f);
        }
    }

    private void PlayNullClickEffect()
    {
        GameInput.InputManager.PlayClickSound();
    }

    private void Rewind(bool isRewind, float timeScale = 0f)
    {
        if (m_ghostPlayer != null)
        {
            // A negative timeScale moves backward; a time of 0 ends rewinding.
            m_ghostPlayer.Rewind(isRewind ? timeScale * Time.fixedDeltaTime : 0f);
        }
    }

    #region INPUT

    private void DisableMouseInputFlags()
    {
        m_pointerPressed = false;
        m_pointerDownHolded = false;
        m_pointerReleased = true;
    }
    
    public void OnPausePressEvent()
    {
        PlayNullClickEffect();
        TogglePause();
    }

    /// <summary>
    /// Ignores a repeat of the current direction and a direct switch from one direction to the
    /// other, which must be released first. A press remembers the playing state and resumes
    /// playback. A release pauses again unless the replay was playing. Example: paused, hold right,
    /// release: the flag is false, so PauseReplay(true) runs.
    /// </summary>
    private void OnRewindProcess(bool isPressed, RewindDirectionType targetDirection) 
    {
        if (m_currentRewindStatus == targetDirection)
        {
            return;
        }

        if (m_currentRewindStatus != RewindDirectionType.None && targetDirection != RewindDirectionType.None)
        {
            return;
        }

        if (isPressed)
        {
            m_forceContinuePlaying = m_replayPlaying.value;
            PlayNullClickEffect();
            PauseReplay(false);
        }
        else
        {
            PauseReplay(!m_forceContinuePlaying);
        }

        switch (targetDirection)
        {
            case RewindDirectionType.Right:
                Rewind(isPressed, REWIND_TIME_SCALE); 
                m_currentRewindStatus = RewindDirectionType.Right;
                break;
            case RewindDirectionType.Left:
                Rewind(isPressed, -REWIND_TIME_SCALE);
                m_currentRewindStatus = RewindDirectionType.Left;
                break;
            case RewindDirectionType.None:
                Rewind(false);
                m_currentRewindStatus = RewindDirectionType.None;
                break;
            default:
                break;
        }

    }

    public void OnProgressSliderPointerDown()
    {
        // Only marks the hold; the jump itself happens in HandleSingleClickOnBar on the next
        // Update.
        m_pointerDownHolded = true;
        m_pointerReleased = false;
        PlayNullClickEffect();
    }

    public void OnProgressSliderPointerUp()
    {
        DisableMouseInputFlags();
        // If positioning is still running, the coroutine pauses the game when it finishes.
        if (!m_isGhostCalculating)
            PauseReplay(true);
    }
  #endregion

  #region snippets

  private void FixedUpdate()
    {
        // Slider progress follows the player unless the user holds it or the ghost is being
        // placed.
        if (m_ghostPlayer != null && !m_pointerDownHolded && !m_isGhostCalculating)
        {
            m_progress.value = m_ghostPlayer.progress;
        }

        HandleRewind();
        UsingActionsWithHideUI();
    }

    private void Update()
    {
        HandleSingleClickOnBar();
        HandleSliderDrag();

        // Update also polls rewind input while the game is paused.
        if (m_gameManager.gamePaused)
        {
            HandleRewind();
        }
    }

    private void HandleSliderDrag()
    {

        // Runs only after the click phase has set m_pointerPressed.
        if (m_ghostPlayer == null || !m_pointerPressed || m_isGhostCalculating)
        {
            return;
        }

        if (m_pointerDownHolded)
        {

            // Movement since the last frame unpauses so the ghost follows the drag; no movement
            // pauses it again.
            if (Mathf.Abs(m_dtSliderProgress) > 0)
            {
                if (m_gameManager.gamePaused)
                {
                    SetGamePause(false);
                }
            }
            else
            {
                if (!m_gameManager.gamePaused)
                {
                    SetGamePause(true);
                }
            }
            m_dtSliderProgress = 0;
        }
    }

    private void HandleSingleClickOnBar()
    {
        // Once a press has started a jump, later frames of the same hold skip this.
        if (m_ghostPlayer == null || m_pointerPressed)
        {
            return;
        }

        if (m_isGhostCalculating)
        {
            m_progress.value = m_ghostPlayer.progress;
        }

        // Snapshot taken every frame so it matches the bar at the moment of the press.
        m_holdedProgress = m_progress.value;

        if (m_pointerDownHolded && !m_pointerPressed && !m_isGhostCalculating)
        {
            m_pointerPressed = true;
            m_ghostPlayer.ghostCar.pelvaLix.rpm = 0;
            m_ghostPlayer.ClearEffects();

            if (!m_ghostPlayer.isPlaying)
            {
                PauseReplay(false);
            }

            // Example: a 60 s replay clicked at 0.5 places the ghost at 29.95 s first; the
            // coroutine then moves it to 29.975 s and 30.0 s.
            m_ghostPlayer.CurTimeOverride(m_ghostPlayer.length * m_holdedProgress - INTERVAL_TIME_GAP);

            TimeController.StartNow(SetGhostPositionByTimeGap());
        }
    }

    private IEnumerator SetGhostPositionByTimeGap()
    {
        if (m_ghostPlayer == null)
        {
            yield break;
        }

        m_isGhostCalculating = true;

        float startGhostPosition = m_ghostPlayer.length * m_holdedProgress - INTERVAL_TIME_GAP;
        float endGhostPosition = m_ghostPlayer.length * m_holdedProgress;

        var skipWaitFixedUpdate = new WaitForFixedUpdate();
        // Two iterations, at timer 0.5 and then 1.0, each after a fixed step: halfway to the
        // target, then the target.
        for (float timer = 0.5f; timer <= 1f; timer += 0.5f)
        {
            yield return skipWaitFixedUpdate;
            m_ghostPlayer?.CurTimeOverride(Mathf.Lerp(startGhostPosition, endGhostPosition, timer));
        }

        m_isGhostCalculating = false;
        // The game is left paused at the new position.
        SetGamePause(true);
    }

    private void UsingActionsWithHideUI()
    {
        if (m_inputManager == null)
        {
            return;
        }

        // With the UI hidden the hint panel is not shown, so B, A and X actions are polled here; B
        // or HideUI brings the UI back.
        if (KeepAliveManager.isUIHidden)
        {
            // Ignores input within 0.1 unscaled seconds of the last handled action, so one press
            // is not handled on several steps.
            if (m_hiddenReplayPressedTime + HIDDEN_REPLAY_PRESS_PERIOD >= Time.unscaledTime)
            {
                return;
            }

            bool anyActionUsed = false;
            if (m_inputManager.IsActionPressed(GameInput.ActionType.NavCancelBtnB) || m_inputManager.IsActionPressed(GameInput.ActionType.HideUI)) 
            {
                HideUI();
                anyActionUsed = true;
            }

            if (m_inputManager.IsActionPressed(GameInput.ActionType.NavSelectBtnA)) 
            {
                TogglePause();
                anyActionUsed = true;
            }

            if (m_inputManager.IsActionPressed(GameInput.ActionType.NavAdditional0BtnX))
            {
                NextReplayCamera();
                anyActionUsed = true;
            }

            if (anyActionUsed)
            {
                m_hiddenReplayPressedTime = Time.unscaledTime;
            }
        }
    }

    private void HandleRewind()
    {
        // Rewind input is ignored while the progress bar is held.
        if (isSliderPressed)
        {
            return;
        }

        if (GameInput.InputManager.instance.IsActionPressed(GameInput.ActionType.NavRight))
        {
            OnRewindProcess(true, RewindDirectionType.Right);
        }

        // A release only ends a rewind in the same direction it started.
        if (GameInput.InputManager.instance.IsActionReleased(GameInput.ActionType.NavRight) && m_currentRewindStatus == RewindDirectionType.Right)
        {
            OnRewindProcess(false, RewindDirectionType.None);
        }

        if (GameInput.InputManager.instance.IsActionPressed(GameInput.ActionType.NavLeft))
        {
            OnRewindProcess(true, RewindDirectionType.Left);
        }

        if (GameInput.InputManager.instance.IsActionReleased(GameInput.ActionType.NavLeft) && m_currentRewindStatus == RewindDirectionType.Left)
        {
            OnRewindProcess(false, RewindDirectionType.None);
        }    
    }

    /// <summary>
    /// Button version of holding right: press starts a forward rewind, release ends it only if
    /// forward is active.
    /// </summary>
    public void OnForwardButtonPressEvent(bool isPressed) 
    {
        if (isPressed)
        {
            OnRewindProcess(true, RewindDirectionType.Right);
        }
        else
        {
            if (m_currentRewindStatus == RewindDirectionType.Right)
            {
                OnRewindProcess(false, RewindDirectionType.None);
            }
        }
    }
    
    public void OnBackwardButtonPressEvent(bool isPressed)
    {
        if (isPressed)
        {
            OnRewindProcess(true, RewindDirectionType.Left);
        }
        else
        {
            if (m_currentRewindStatus == RewindDirectionType.Left)
            {
                OnRewindProcess(false, RewindDirectionType.None);
            }
        }
    }

    private void OnProgressChanged()
    {
        if (m_ghostPlayer == null || m_isGhostCalculating)
        {
            return;
        }

        if (m_pointerDownHolded)
        {
            // Positive means the slider was dragged backward, e.g. player 0.6 and slider 0.4 gives
            // 0.2, and effects are cleared.
            m_dtSliderProgress = m_ghostPlayer.progress - m_progress.value;
            m_ghostPlayer.progress = m_progress.value;

            if (m_dtSliderProgress > 0)
            {
                m_ghostPlayer.ClearEffects();
            }
        }
    }

    #endregion

}
