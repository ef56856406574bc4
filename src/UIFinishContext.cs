/*
 * Shows the end-of-race banner in one of three modes (finish, time out or custom text) by setting
 * bound flags and enabling the matching FMOD event object. Each mode uses Invoke to schedule
 * OnFinished after SHOW_TIME, which notifies onFinishedEvent subscribers and hides the context.
 * The time-out mode waits one extra second first, so it finishes six seconds after Play.
 */
using UnityEngine;

public class UIFinishContext : Binding.Base.BaseBindingBehaviourTarget
{
    public event System.Action onFinishedEvent;

    public const float SHOW_TIME = 5f;

    Binding.BoolProperty m_finish    = new Binding.BoolProperty();
    Binding.BoolProperty m_timeIsOut = new Binding.BoolProperty();

    Binding.BoolProperty   m_custom     = new Binding.BoolProperty();
    Binding.BoolProperty   m_customFail = new Binding.BoolProperty();
    Binding.StringProperty m_customText = new Binding.StringProperty();

    [SerializeField] private GameObject m_fmodTimeOverEventObject;
    [SerializeField] private GameObject m_fmodFinishEventObject;
    [SerializeField] private GameObject m_fmodCustomEventObject;

    protected override void OnActivate()
    {
        base.OnActivate();
        // All three sound objects start inactive, so each mode's SetActive(true) switches on a
        // previously inactive object.
        m_fmodTimeOverEventObject.SetActive(false);
        m_fmodFinishEventObject.SetActive(false);
        m_fmodCustomEventObject.SetActive(false);
    }

    protected override void OnDeactivate()
    {
        // Cancels any pending PlayTimeIsOut or OnFinished call and drops subscribers, so a delayed
        // invoke can't notify them after the banner closes.
        CancelInvoke();
        onFinishedEvent = null;
        base.OnDeactivate();
    }

    public void StopAllEvents()
    {
        StopEvent(m_fmodTimeOverEventObject);
        StopEvent(m_fmodFinishEventObject);
        StopEvent(m_fmodCustomEventObject);
    }

    public void PlayCustom(string text, bool fail = true)
    {
        m_finish.value = false;
        m_timeIsOut.value = false;
        m_customFail.value = fail;
        m_custom.value = true;
        m_customText.value = text;

        m_fmodCustomEventObject.SetActive(true);
        Invoke(nameof(OnFinished), SHOW_TIME);
    }

    public void Play(bool timeIsOut)
    {
        m_finish.value = false;
        m_timeIsOut.value = false;

        m_custom.value = false;
        m_customText.value = "";

        if (timeIsOut)
        {
            Invoke(nameof(PlayTimeIsOut), 1f);
        }
        else
        {
            m_finish.value = true;
            m_fmodFinishEventObject.SetActive(true);
            Invoke(nameof(OnFinished), SHOW_TIME);
        }
    }

    private void PlayTimeIsOut()
    {
        m_timeIsOut.value = true;
        m_fmodTimeOverEventObject.SetActive(true);
        Invoke(nameof(OnFinished), SHOW_TIME);
    }

    public void Stop()
    {
        // Subscribers are cleared before hiding, so unlike OnFinished, stopping never notifies
        // them.
        onFinishedEvent = null;
        Hide();
    }

    public void OnFinished()
    {
        onFinishedEvent.Call();
        Hide();
    }

    protected override bool OnEscape()
    {
        OnFinished();
        return true;
    }

    static void StopEvent(GameObject obj)
    {
        var emitter = obj.GetComponent<FMODUnity.StudioEventEmitter>();
        // Objects without a StudioEventEmitter are skipped.
        if (emitter == null)
        {
            return;
        }

        emitter.Stop();
    }
}
