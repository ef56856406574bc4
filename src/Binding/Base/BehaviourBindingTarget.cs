using UnityEngine;

namespace Binding.Base
{
    // A view-model component that is not a screen of a ContextOwner (HUD widgets).
    public class BehaviourBindingTarget : MonoBehaviour
    {
    }
}
