using Unity.Mathematics;

// A wheel of the tyre smoke simulation: its size and spin, its place and motion, its axes (up, forward,
// outward), the axle's centre and half length, the speed below which smoke sticks to it, and the packed
// colour of its smoke.
public struct SmokeWheel
{
	public float radius;
	public float width;
	public float angularSpeed;
	public float3 pos;
	public float3 velocity;
	public float steered;
	public float isRear;
	public float3 up;
	public float3 dir;
	public float3 outside;
	public float3 axisCenter;
	public float axisRadius;
	public float stuckMaxSpeed;
	public uint smokeColor;
}
