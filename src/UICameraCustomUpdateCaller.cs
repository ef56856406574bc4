/*
 * Runs UICustomUpdater each LateUpdate and clears it on enable and disable.
 */
using UnityEngine;

public class UICameraCustomUpdateCaller : MonoBehaviour
{
	public void OnEnable()
	{
		UICustomUpdater.Clear();
	}

	public void OnDisable()
	{
		UICustomUpdater.Clear();
	}

	public void LateUpdate()
	{
		UICustomUpdater.Update();
	}
}
