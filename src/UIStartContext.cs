/*
 * Tracks a race start countdown, playing a sound and raising an event for each new second from 3
 * down to 0.
 */
using Binding.Base;

public class UIStartContext : BaseBindingBehaviourTarget
{
    private Binding.IntProperty m_count = new Binding.IntProperty(-1);

    protected override void OnActivate()
    {
        base.OnActivate();
        m_count.value = -1;
    }

    public void Play(int seconds)
    {
        // Repeats of the current second and values above 3 are ignored. OnActivate resets to -1 so
        // a new countdown starts from 3 again.
        if (m_count.value == seconds || seconds > 3)
        {
            return;
        }

        m_count.value = seconds;
        SoundController.Play2DUISound(seconds == 0 ? SoundSample.UI_Champ_start : SoundSample.UI_3_2_1, 0, 1f);
        GameEvents.RaceStartCountDown(seconds);
    }
}
