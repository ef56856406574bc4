using UnityEngine;

// On a car: how its crashes sound (the crash sound's velocity factor and the heavy crash threshold) and which
// layers make no crash effects; the car's crash sound takes them when the car starts.
public class CarCollideEffects : MonoBehaviour
{
	public FMODCarCollideSound.SoundsParams soundParams = new FMODCarCollideSound.SoundsParams();
	public LayerMask excludeMask;

	private void Start()
	{
		FMODCarCollideSound sound = GetComponentInChildren<FMODCarCollideSound>(true);
		if (sound != null)
		{
			sound.GetParamsFrom(this);
		}
	}
}
