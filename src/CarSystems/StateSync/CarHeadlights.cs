using UnityEngine;

namespace CarSystems.StateSync
{
	// The headlights of a car: the flares object that shows their light, on or off. Their state is what the car
	// lights system sends to the other players of a room.
	public class CarHeadlights : MonoBehaviour
	{
		public GameObject flares;

		public bool isOn => flares != null && flares.activeSelf;

		private void Awake()
		{
			if (flares == null)
			{
				flares = new GameObject("flares");
				flares.transform.SetParent(transform, false);
				flares.SetActive(false);
			}
		}

		public void SetOn(bool on)
		{
			if (flares == null)
			{
				Awake();
			}
			if (flares.activeSelf != on)
			{
				flares.SetActive(on);
			}
		}
	}
}
