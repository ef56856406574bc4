using Unity.Mathematics;

// One puff of tyre smoke to spawn: where the tyre touches the ground, its wheel, how much dust and splash it
// carries, the ground's height and its random seed.
public struct EmittingSpot
{
	public float3 contactPoint;
	public uint wheelID;
	public float dustMix;
	public float splashMix;
	public float groundY;
	public float randomSeed;
}
