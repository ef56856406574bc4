using UnityEngine;

// The tyre grip scale: a friction multiplier in percent is counted in steps of stepFriction, and the index of
// the tyre kept between minFriction and maxFriction (CarVisualManager.GetTyreIndex).
public class TiresConfig : ScriptableSingleton<TiresConfig>
{
	public int stepFriction = 10;
	public int minFriction = 60;
	public int maxFriction = 140;
}
