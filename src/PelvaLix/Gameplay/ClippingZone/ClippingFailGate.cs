/*
 * Passes every trigger entry on this gate's collider to the host zone's OnFailGate; Capture fills
 * host from the nearest parent BaseClipping.
 */
using UnityEngine;

namespace PelvaLix.Gameplay.ClippingZone
{
    public class ClippingFailGate : MonoBehaviour
    {
        public BaseClipping host;
        
        public void Capture()
        {
            host = GetComponentInParent<BaseClipping>();
        }
        
        private void OnTriggerEnter(Collider other)
        {
            host.OnFailGate(other);
        }
    }
}
