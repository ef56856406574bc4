// Stand-in for the PelvaLix car physics engine (PelvaLix): marks the visual object of one wheel of a car.
using UnityEngine;

namespace PelvaLix
{
    public class WheelAccessor : MonoBehaviour
    {
        public WheelIndex wheelIndex;
    }
}
