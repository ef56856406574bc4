using Unity.Mathematics;

// The tyre smoke emission of one simulation step: the emitters fill the cars' and wheels' data and the puffs
// to spawn; the tuning of the emission is shared by all of them.
public class WheelGpuEmissionState
{
	public const int MAX_CARS = 32;
	public const int MAX_SPAWN = 4096;

	public SmokeCar[] CarsData = new SmokeCar[MAX_CARS];
	public SmokeWheel[] WheelsData = new SmokeWheel[MAX_CARS * 4];
	public EmittingSpot[] SpawnData = new EmittingSpot[MAX_SPAWN];

	// the work records the emitters fill before copying them into the arrays
	public SmokeCar BaseCarParams;
	public SmokeWheel BaseWheelParams;
	public EmittingSpot BaseEmitter;

	// the number of cars written and of puffs to spawn
	public int CarId;
	public int ActiveId;

	// (value at low speed, at high speed, speed where it starts, speed range) pairs
	public float4 WheelVelocityClamp = new float4(2f, 10f, 10f, 100f);
	public float4 StuckSpeedParams = new float4(1f, 4f, 10f, 100f);
	public float4 FluffyParams = new float4(0.2f, 0.8f, 20f, 100f);
	public float4 ParticleWeightParams = new float4(0.8f, 0.2f, 20f, 100f);
	// tyre temperature: (cooling per second, heating while smoking, maximum, the least that still smokes)
	public float4 FrontWheelTemperature = new float4(-0.5f, 1.5f, 1f, 0.2f);
	public float4 RearWheelTemperature = new float4(-0.5f, 2f, 1f, 0.2f);
	public float3 AxesScale = new float3(1.2f, 1.5f, 1.2f);
	public float3 AxesYOffset = new float3(0.3f, 0.4f, 0.3f);
	public float ContactPointSideOffset = 0.1f;
	public EmissionCountConfig EmissionCountConfig = EmissionCountConfig.Default;

	// a new step: nothing written yet (the spawn list has room left)
	public void BeginStep()
	{
		CarId = 0;
		ActiveId = 0;
	}
}
