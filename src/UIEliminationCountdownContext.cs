/*
 * Runs a countdown that exposes a bound 3, 2, 1, 0 value and raises onFinishedEvent when the timer
 * runs out or Escape is pressed.
 */
using UnityEngine;

public class UIEliminationCountdownContext : Binding.Base.BaseBindingBehaviourTarget
{
    private Binding.IntProperty m_count = new Binding.IntProperty(-1);
    private float m_timer = 0f;

    public event System.Action onFinishedEvent;

    public void Play()
    {
        m_count.value = 3;
        // The timer starts one second above the count so each floored number lasts a full second:
        // a timer of 3.9 shows 3 and 0.5 shows 0.
        m_timer       = m_count.value + 1;
    }

    public void Stop()
    {
        m_count.value = -1;
        m_timer       = 0.0f;
    }

    public void OnFinished()
    {
        Stop();
        onFinishedEvent.Call();
        Hide();
    }

    protected override bool OnEscape()
    {
        OnFinished();
        return true;
    }

    private void Update()
    {
        if (m_timer >= 0f)
        {
            m_timer -= Time.deltaTime;
            m_count.value = Mathf.FloorToInt(m_timer);
            if (m_timer <= 0)
            {
                OnFinished();
            }
        }
    }
}
