/*
 * Holds a bound flag for waiting on an opponent, set through SetNeedWaitOpponent.
 */
using Binding;
using Binding.Base;
using UnityEngine;

public class UIWaitOpponentContext : BaseBindingBehaviourTarget
{
    private BoolProperty m_isWaitingOpponent = new BoolProperty(false);

    public void SetNeedWaitOpponent(bool needWait)
    {
        m_isWaitingOpponent.value = needWait;
    }
}
