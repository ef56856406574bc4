using Unity.Mathematics;

// A car of the tyre smoke simulation: its speed and velocity, and the three spheres round its axles and its
// middle (centre and radius) that the smoke flows round.
public struct SmokeCar
{
	public float carSpeed;
	public float3 carVelocity;
	public float4 bs0;
	public float4 bs1;
	public float4 bs2;
}
