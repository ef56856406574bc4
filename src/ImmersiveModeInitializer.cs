/*
 * Calls ImmersiveMode.AddCurrentActivity once in Awake and discards the result.
 */
using UnityEngine;

public class ImmersiveModeInitializer : MonoBehaviour
{
    private void Awake()
    {
        ImmersiveMode.AddCurrentActivity();
    }
}
