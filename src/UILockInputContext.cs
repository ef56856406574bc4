/*
 * Blocks game input while this context is active and frees it after a safety timeout. The static
 * helpers remember the owner given to SetLock and push or hide the lock context through it.
 * OnActivate locks input and starts SafeAutoClose, Update takes the lock back whenever it is lost,
 * and OnDeactivate releases it and stops the coroutine.
 */
using System.Collections;
using UnityEngine;
using GameOverlay;
using GameInput;
using UnityStandardAssets.CrossPlatformInput;
using static LocalizationKeys;

public class UILockInputContext : BaseContext
{
    private static ContextOwner m_owner;

    private const float DELAY_TO_SAFE_CLOSE = 20f;

    private Coroutine m_autoCloseCoroutine = null;

    protected override void OnActivate()
    {
        base.OnActivate();
        InputManager.LockInput(this);
        m_autoCloseCoroutine = StartCoroutine(SafeAutoClose());
    }

    private IEnumerator SafeAutoClose()
    {
        // The deadline moves 20 seconds ahead on each 0.3-second check where invitation processing
        // is unfinished or focus is inactive, so the lock closes only after about 20 seconds with
        // both settled; it then shows an error text for 3 seconds.
        float timeToClose = Time.unscaledTime + DELAY_TO_SAFE_CLOSE;

        while ((Time.unscaledTime < timeToClose))
        {
            yield return new WaitForSecondsRealtime(0.3f);
            var overlay = Overlay.instance;
            if (overlay.DoneProcessingInvitation && FocusState.IsActive)
            {
                continue;
            }

            timeToClose = Time.unscaledTime + DELAY_TO_SAFE_CLOSE;
        }

        GUICommonGodVoice.ShowText(unknown_error.Localized(), 3f);
        DisableLock();
    }

    protected override void OnDeactivate()
    {
        InputManager.LockInput(null);
        if (m_autoCloseCoroutine != null)
        {
            StopCoroutine(m_autoCloseCoroutine);
            m_autoCloseCoroutine = null;
        }

        base.OnDeactivate();
    }

    private void Update()
    {
        if (!InputManager.IsInputLocked(this))
        {
            InputManager.LockInput(this);
        }
    }

    public static void EnableLock()
    {
        BaseGameState currentState = States.mainCurrent as BaseGameState;
        if (currentState != null)
        {
            SetLock(currentState.contextOwner);
        }
    }

    public static void SetLock(ContextOwner owner)
    {
        // The owner is stored even when null, which makes later DisableLock calls do nothing.
        m_owner = owner;
        if (m_owner == null)
        {
            return;
        }

        UILockInputContext lockInput = m_owner.Get<UILockInputContext>();
        if (lockInput != null && lockInput.isActiveAndEnabled)
        {
            return;
        }

        m_owner.Push<UILockInputContext>();
    }

    public static void DisableLock()
    {
        UILockInputContext lockInput = m_owner?.Get<UILockInputContext>();
        if (lockInput != null && lockInput.isActiveAndEnabled)
        {
            m_owner.Hide<UILockInputContext>();
        }
    }

    public static void DisableLockIfContextActive<T>() where T : BaseContext
    {
        if (m_owner == null)
        {
            return;
        }
        T context = m_owner.Get<T>();
        // Releases the lock only when a context of type T is active and invitation processing is
        // done; otherwise the lock stays.
        if (context == null || !context.isActive)
        {
            return;
        }

        if (!Overlay.instance.DoneProcessingInvitation)
        {
            return;
        }

        UILockInputContext lockInput = m_owner.Get<UILockInputContext>();
        if (lockInput != null && lockInput.isActiveAndEnabled)
        {
            m_owner.Hide<UILockInputContext>();
        }
    }
}
