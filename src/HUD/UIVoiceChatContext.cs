/*
 * An empty binding behaviour target that adds no state or behaviour of its own.
 */
using Binding.Base;

namespace HUD
{
    public class UIVoiceChatContext : BaseBindingBehaviourTarget
    {
    }
}
