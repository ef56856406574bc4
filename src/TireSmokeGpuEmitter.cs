/*
 * Fills a shared GPU smoke simulation state with one car's per-wheel geometry, per-car bounding
 * spheres and new emitter spots. Init must run first. It takes a car id, caches wheel indexes,
 * wheel positions and the scene's smoke-emitting surfaces in native arrays, and subscribes to
 * quality, camera and flush events. While the component is enabled, CollectGpuEmissionData answers
 * each emission step by writing four wheel slots per car and heating per-wheel temperatures that
 * set how much smoke spawns, and OnCollectClearRequests passes on pending clears. OnDestroy
 * disposes the arrays and releases the id, and the remaining emitters shift their ids down.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using PelvaLix;
using DI;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

public class TireSmokeGpuEmitter : BaseWheelSmoke
{
    /// <summary>
    /// Per-surface smoke tint: when Override is true, Color multiplies the wheel smoke colour;
    /// otherwise the wheel colour is used alone.
    /// </summary>
    private readonly struct ColorOption
    {
        public readonly Color Color;

        public readonly bool Override;

        public ColorOption(Color color)
        {
            Color = color;
            Override = true;
        }

        public ColorOption(bool @override)
        {
            Color = default(Color);
            Override = @override;
        }
    }

    /// <summary>
    /// Starts at -1 so the first Interlocked.Increment hands out id 0; after that it holds the
    /// highest id in use.
    /// </summary>
    private static int _nextCarId = -1;

    private RaceCar _raceCar;

    private NativeArray<WheelIndex> _wheelAccessors;

    private NativeArray<float3> _wheelPositions;

    private NativeArray<int> _smokeSurfaces;

    private NativeArray<ColorOption> _smokeSurfaceColors;

    private GraphicsQuality _graphicsQuality;

    /// <summary>
    /// Per-wheel heat, raised or lowered each step and clamped; it gates emission and sets the
    /// emission rate.
    /// </summary>
    private NativeArray<float> _temperature;

    /// <summary>
    /// Fractional spawn carry per wheel, so rates below one particle per step still spawn particles
    /// over time.
    /// </summary>
    private NativeArray<float> _spawnRate;

    private (float player, float other) _opacitySettings;

    private bool _active;

    private int _carId;

    private RaceCar _activeCar;

    /// <summary>
    /// Set by ClearSmoke and consumed by the next clear-request collection.
    /// </summary>
    private bool _wantClear;

    private bool IsActiveCar
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            // False without a car. In the garage the car is its own active car; elsewhere the
            // camera's switch events set the active car.
            if (_raceCar != null)
            {
                return _raceCar == _activeCar;
            }
            return false;
        }
    }

    /// <summary>
    /// Raised with the id of a destroyed emitter so that each subscribed emitter can shift its id.
    /// </summary>
    private static event Action<int> FlushCarSmoke;

    public void Init(RaceCar raceCar)
    {
        _raceCar = raceCar;
        if (!_raceCar)
        {
            return;
        }
        // The id selects this car's slot in CarsData and its four slots in WheelsData.
        _carId = FetchNextCarId();
        FlushCarSmoke += OnSmokeFlush;
        PelvaLix.WheelAccessor[] components = _raceCar.GetComponentsInChildren<PelvaLix.WheelAccessor>(true);
        FillWheels(_raceCar.pelvaLix, components, out _wheelAccessors, out _wheelPositions);
        _temperature = new NativeArray<float>(_wheelAccessors.Length, Allocator.Persistent);
        _spawnRate = new NativeArray<float>(_wheelAccessors.Length, Allocator.Persistent);
        _graphicsQuality = DependencyInjector.Resolve<GraphicsQuality>();
        if ((bool)_graphicsQuality)
        {
            _graphicsQuality.OnSmokeLevelChange += OnSmokeLevelChange;
            // Applies the current level at once instead of waiting for the first change.
            OnSmokeLevelChange(_graphicsQuality.smokeLevel);
        }
        if ((bool)CameraSwitch.instance)
        {
            CameraSwitch.instance.onSwitchCar += OnSwitchCar;
        }
        if (States.current is GarageGUIState)
        {
            _activeCar = _raceCar;
        }
        // Smoke surfaces are read from the scene templates once, at Init.
        FillSurfaces(PelvaLix.SurfaceManager.GetSceneTemplates(), out _smokeSurfaces, out _smokeSurfaceColors);
    }

    protected override bool OnEnableHandler()
    {
        // Removing before adding keeps repeated enables from subscribing the handlers twice.
        WheelSmokeGpuSimulation.OnGpuEmissionStep -= CollectGpuEmissionData;
        WheelSmokeGpuSimulation.OnGpuEmissionStep += CollectGpuEmissionData;
        WheelSmokeGpuSimulation.CollectGpuClearRequests -= OnCollectClearRequests;
        WheelSmokeGpuSimulation.CollectGpuClearRequests += OnCollectClearRequests;
        return true;
    }

    protected override void OnDisableHandler()
    {
        WheelSmokeGpuSimulation.OnGpuEmissionStep -= CollectGpuEmissionData;
        WheelSmokeGpuSimulation.CollectGpuClearRequests -= OnCollectClearRequests;
    }

    public override void ClearSmoke()
    {
        base.ClearSmoke();
        _wantClear = true;
    }

    private void OnDestroy()
    {
        // Captured before disposal, since IsCreated turns false once an array is disposed. Only an
        // Init with a car creates this array and takes an id.
        bool registered = _wheelAccessors.IsCreated;
        if (_wheelAccessors.IsCreated)
        {
            _wheelAccessors.Dispose();
        }
        if (_smokeSurfaces.IsCreated)
        {
            _smokeSurfaces.Dispose();
        }
        if (_smokeSurfaceColors.IsCreated)
        {
            _smokeSurfaceColors.Dispose();
        }
        if (_wheelPositions.IsCreated)
        {
            _wheelPositions.Dispose();
        }
        if (_temperature.IsCreated)
        {
            _temperature.Dispose();
        }
        if (_spawnRate.IsCreated)
        {
            _spawnRate.Dispose();
        }
        if ((bool)_graphicsQuality)
        {
            _graphicsQuality.OnSmokeLevelChange -= OnSmokeLevelChange;
        }
        if ((bool)CameraSwitch.instance)
        {
            CameraSwitch.instance.onSwitchCar -= OnSwitchCar;
        }
        if (registered)
        {
            // Unsubscribing first keeps this emitter from shifting its own id when the flush is
            // raised.
            FlushCarSmoke -= OnSmokeFlush;
            FlushCarId(_carId);
        }
    }

    private static void FillWheels(PelvaLix.Car car, PelvaLix.WheelAccessor[] components, out NativeArray<WheelIndex> wheelAccessors, out NativeArray<float3> wheelPositions)
    {
        wheelAccessors = new NativeArray<WheelIndex>(components.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        for (int i = 0; i < components.Length; i++)
        {
            // A missing component maps to wheel index 0.
            wheelAccessors[i] = (WheelIndex)(components[i] ? ((int)((WheelAccessor)components[i]).wheelIndex) : 0);
        }
        wheelPositions = new NativeArray<float3>(wheelAccessors.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        for (int j = 0; j < wheelAccessors.Length; j++)
        {
            WheelIndex index = wheelAccessors[j];
            Transform wheelTransform = car.GetWheelTransform(index);
            // Seeding with the current positions makes the first step's movement distance near
            // zero.
            wheelPositions[j] = wheelTransform.position;
        }
    }

    private static void FillSurfaces(ReadOnlyCollection<PelvaLix.SurfaceTemplate> templates, out NativeArray<int> smokeSurfaces, out NativeArray<ColorOption> smokeSurfaceColors)
    {
        int count = 0;
        // The first pass counts smoke surfaces so the arrays can be sized exactly; the second pass
        // fills them.
        for (int i = 0; i < templates.Count; i++)
        {
            if (!(templates[i] == null) && templates[i].emitGpuSmoke)
            {
                count++;
            }
        }
        smokeSurfaces = new NativeArray<int>(count, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        smokeSurfaceColors = new NativeArray<ColorOption>(count, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        for (int j = 0; j < smokeSurfaceColors.Length; j++)
        {
            // Colours default to no override because the array memory is uninitialized.
            smokeSurfaceColors[j] = new ColorOption(@override: false);
        }
        count = 0;
        for (int k = 0; k < templates.Count; k++)
        {
            PelvaLix.SurfaceTemplate template = templates[k];
            if (!(template == null) && template.emitGpuSmoke)
            {
                smokeSurfaces[count++] = PelvaLix.SurfaceManager.IndexOf(template);
                if ((object)template.wheelVfxData != null)
                {
                    PelvaLix.WheelsParticlesData particleData = template.wheelVfxData.particleData;
                    // A surface colour applies only when particle data exists and colour
                    // customization is off.
                    if (particleData != null && !particleData.colorCustomization)
                    {
                        smokeSurfaceColors[count - 1] = new ColorOption(particleData.color);
                    }
                }
            }
        }
    }

    private static int FetchNextCarId()
    {
        return Interlocked.Increment(ref _nextCarId);
    }

    private static void FlushCarId(int id)
    {
        TireSmokeGpuEmitter.FlushCarSmoke?.Invoke(id);
        // Example: with ids 0, 1 and 2, destroying 1 turns 2 into 1 and drops the counter to 1, so
        // the next car gets id 2.
        Interlocked.Decrement(ref _nextCarId);
    }

    private void OnSmokeFlush(int flushId)
    {
        // Only ids above the flushed one move down, which fills the gap.
        if (_carId > flushId)
        {
            _carId--;
        }
    }

    private void OnSwitchCar(RaceCar car)
    {
        _activeCar = car;
    }

    private bool IsAppropriateSurface(int surface, out ColorOption color)
    {
        color = default(ColorOption);
        if (!_smokeSurfaces.IsCreated || !_smokeSurfaceColors.IsCreated)
        {
            return false;
        }
        // Linear search; the first match supplies the colour.
        for (int i = 0; i < _smokeSurfaces.Length; i++)
        {
            if (_smokeSurfaces[i] == surface)
            {
                color = _smokeSurfaceColors[i];
                return true;
            }
        }
        return false;
    }

    private static uint PackColor(Color color)
    {
        // Packs red into the lowest byte, then green and blue, with alpha in the highest byte.
        // Opaque red (1, 0, 0, 1) gives 0xFF0000FF. Each channel is clamped to 0..1 and truncated.
        return (uint)(math.saturate(color.r) * 255f) | (((uint)(math.saturate(color.g) * 255f) | (((uint)(math.saturate(color.b) * 255f) | ((uint)(math.saturate(color.a) * 255f) << 8)) << 8)) << 8);
    }

    private static float3 ClamplVector(float3 v, float maxLength)
    {
        // The scale is maxLength divided by the vector's length, capped at 1. For example, length
        // 10 with maxLength 5 halves the vector, while shorter vectors pass unchanged.
        float value = math.saturate(maxLength * math.rsqrt(math.dot(v, v)));
        return v * value;
    }

    private static float SpeedRelativeInterpolation(float4 data, float speed)
    {
        // data holds start value, end value, start speed and speed range: the result is x below
        // speed z and y from z + w upward. For example, (0, 1, 20, 40) at speed 40 gives 0.5.
        return math.lerp(data.x, data.y, math.saturate((speed - data.z) / data.w));
    }

    private void CollectGpuEmissionData(WheelGpuEmissionState state)
    {
        // Skips when the car or its simulation is gone, Init created no wheel arrays, emission is
        // inactive, or this car's id has no slot in CarsData.
        if (_raceCar == null || _raceCar.pelvaLix == null || !_wheelAccessors.IsCreated || !_active || _carId >= state.CarsData.Length)
        {
            return;
        }
        PelvaLix.Car pelvaLix = _raceCar.pelvaLix;
        ref SmokeCar baseCarParams = ref state.BaseCarParams;
        baseCarParams.carSpeed = pelvaLix.speedKMH;
        baseCarParams.carVelocity = pelvaLix.velocity;
        // Keeps CarId at one past the highest car id written this step.
        state.CarId = math.max(state.CarId, _carId + 1);
        float3 up = ((Vector3)pelvaLix.getTransform.up);
        // At most four wheels, matching the four WheelsData slots reserved per car id.
        int wheelCount = math.min(_wheelAccessors.Length, 4);
        for (int i = 0; i < wheelCount; i++)
        {
            WheelIndex wheelIndex = _wheelAccessors[i];
            Wheel wheel = pelvaLix.GetWheel(wheelIndex);
            // Flips the lowest bit, so 0 pairs with 1 and 3 with 2. The pair's midpoint and half
            // distance become axisCenter and axisRadius.
            WheelIndex oppositeIndex = wheelIndex - ((int)wheelIndex & 1) + (1 - ((int)wheelIndex & 1));
            Transform oppositeWheelTransform = pelvaLix.GetWheelTransform(oppositeIndex);
            Transform wheelTransform = pelvaLix.GetWheelTransform(wheelIndex);
            int wheelNumber = (int)wheelIndex;
            // Even wheel indexes get a negative outside sign, which reverses the cross product for
            // them.
            bool flipOutside = wheelNumber == 0 || wheelNumber == 2 || wheelNumber == 4 || wheelNumber == 6;
            // Indexes above 1 are treated as rear wheels.
            bool isRear = wheelNumber > 1;
            // Example: car id 2 with loop index 1 gives slot 9.
            int wheelDataIndex = (_carId << 2) + i;
            // baseWheelParams aliases the state's template, so fields not set below carry over
            // from the previous wheel or call.
            ref SmokeWheel baseWheelParams = ref state.BaseWheelParams;
            baseWheelParams.radius = wheel.radius;
            baseWheelParams.width = wheel.width;
            baseWheelParams.angularSpeed = wheel.w;
            baseWheelParams.pos = wheelTransform.position;
            baseWheelParams.velocity = ClamplVector(pelvaLix.velocity, SpeedRelativeInterpolation(state.WheelVelocityClamp, baseCarParams.carSpeed));
            baseWheelParams.steered = wheel.addSteerAngle;
            baseWheelParams.isRear = (isRear ? 1f : 0f);
            baseWheelParams.up = up;
            float outsideSign = (flipOutside ? (-1f) : 1f);
            // Rear wheels use the body's forward direction. Front wheels cross their own
            // transform's right axis with up.
            baseWheelParams.dir = (isRear ? math.normalizesafe(((Vector3)pelvaLix.transform.forward)) : math.cross(wheelTransform.right, up));
            baseWheelParams.outside = math.cross(baseWheelParams.up, baseWheelParams.dir) * outsideSign;
            float3 oppositeWheelPos = oppositeWheelTransform.position;
            baseWheelParams.axisCenter = (baseWheelParams.pos + oppositeWheelPos) * 0.5f;
            baseWheelParams.axisRadius = math.distance(baseWheelParams.pos, oppositeWheelPos) * 0.5f;
            baseWheelParams.dir = math.normalizesafe(baseWheelParams.dir);
            baseWheelParams.outside = math.normalizesafe(baseWheelParams.outside);
            baseWheelParams.up = math.normalizesafe(baseWheelParams.up);
            baseWheelParams.stuckMaxSpeed = SpeedRelativeInterpolation(state.StuckSpeedParams, baseCarParams.carSpeed);
            bool patch = wheel.GetPatch(out Vector3 _, out Vector3 _, out Vector3 adjust, out Vector3 _);
            // Squared distance moved since the last step, divided by MaxEmissionDistance and
            // capped at 1.
            float distanceFactor = math.distancesq(_wheelPositions[i], baseWheelParams.pos);
            distanceFactor = math.saturate(distanceFactor / state.EmissionCountConfig.MaxEmissionDistance);
            // Stored before the side offset is added, so the next step measures the wheel's own
            // movement.
            _wheelPositions[i] = baseWheelParams.pos;
            baseWheelParams.pos += math.normalizesafe(baseWheelParams.outside) * state.ContactPointSideOffset;
            // Stored before the colour is known so that wheels which skip emission still publish
            // their geometry; it is rewritten below once a colour is packed.
            state.WheelsData[wheelDataIndex] = baseWheelParams;
            if (isRear)
            {
                // Rear wheels set bs2 and front wheels set bs0. Both wheels of a pair share the
                // same centre and radius.
                baseCarParams.bs2 = new float4(baseWheelParams.axisCenter, baseWheelParams.axisRadius * state.AxesScale.z);
            }
            else
            {
                baseCarParams.bs0 = new float4(baseWheelParams.axisCenter, baseWheelParams.axisRadius * state.AxesScale.x);
            }
            float splashMix = SpeedRelativeInterpolation(state.FluffyParams, baseCarParams.carSpeed);
            float dustMix = SpeedRelativeInterpolation(state.ParticleWeightParams, baseCarParams.carSpeed);
            bool smoke = wheel.GetSmoke();
            float4 temperatureParams = (isRear ? state.RearWheelTemperature : state.FrontWheelTemperature);
            // Changes at rate y while the tyre smokes and at rate x otherwise, then is clamped to
            // 0..z.
            _temperature[i] += math.select(temperatureParams.x, temperatureParams.y, smoke) * Time.deltaTime;
            _temperature[i] = math.clamp(_temperature[i], 0f, temperatureParams.z);
            if (patch && wheel.GetUserData(out var userData) && IsAppropriateSurface(userData, out ColorOption color))
            {
                // A wheel that isn't smoking still emits while its temperature stays above w.
                if (!smoke && _temperature[i] <= temperatureParams.w)
                {
                    continue;
                }
                EmissionCountConfig emissionCountConfig = state.EmissionCountConfig;
                float temperatureFactor = math.saturate(_temperature[i] / temperatureParams.z);
                float transparency = emissionCountConfig.TemperatureTransparentFactor.Evaluate(temperatureFactor);
                Color wheelSmokeColor = smokeColor;
                wheelSmokeColor.a *= transparency;
                wheelSmokeColor.a *= (IsActiveCar ? _opacitySettings.player : _opacitySettings.other);
                // Fully transparent smoke, for example with opacity 0, spawns nothing for that
                // wheel.
                if (!(math.abs(wheelSmokeColor.a) <= float.Epsilon))
                {
                    baseWheelParams.smokeColor = PackColor(color.Override ? (color.Color * wheelSmokeColor) : wheelSmokeColor);
                    state.WheelsData[wheelDataIndex] = baseWheelParams;
                    float spawnRate = _spawnRate[i];
                    // Example: a carry of 0.4 plus 1.9 this step gives 2.3, so 2 spots spawn and
                    // 0.3 carries over.
                    spawnRate += (UnityEngine.Random.Range(emissionCountConfig.TemperatureEmissionVariation.x, emissionCountConfig.TemperatureEmissionVariation.y) * emissionCountConfig.TemperatureEmissionRate.Evaluate(temperatureFactor) + UnityEngine.Random.Range(emissionCountConfig.ParticlesPerDistanceVariation.x, emissionCountConfig.ParticlesPerDistanceVariation.y) * distanceFactor) * Time.deltaTime;
                    int spawnCount = (int)spawnRate;
                    spawnRate -= spawnCount;
                    _spawnRate[i] = spawnRate;
                    if (spawnCount == 0)
                    {
                        continue;
                    }
                    for (int j = 0; j < spawnCount; j++)
                    {
                        ref EmittingSpot baseEmitter = ref state.BaseEmitter;
                        baseEmitter.contactPoint = adjust;
                        baseEmitter.wheelID = (uint)wheelDataIndex;
                        baseEmitter.dustMix = dustMix;
                        baseEmitter.splashMix = splashMix;
                        baseEmitter.groundY = baseEmitter.contactPoint.y;
                        baseEmitter.randomSeed = UnityEngine.Random.value;
                        // ActiveId is the shared write cursor in SpawnData across all cars.
                        state.SpawnData[state.ActiveId++] = baseEmitter;
                    }
                }
            }
        }
        // bs1 is the middle sphere: it averages the front and rear centres and radii and is scaled
        // by AxesScale.y. The Y offsets are added only after all three spheres are set.
        baseCarParams.bs1 = new float4((baseCarParams.bs0.xyz + baseCarParams.bs2.xyz) * 0.5f, (baseCarParams.bs0.w + baseCarParams.bs2.w) * 0.5f * state.AxesScale.y);
        baseCarParams.bs0 += new float4(0f, state.AxesYOffset.x, 0f, 0f);
        baseCarParams.bs1 += new float4(0f, state.AxesYOffset.y, 0f, 0f);
        baseCarParams.bs2 += new float4(0f, state.AxesYOffset.z, 0f, 0f);
        state.CarsData[_carId] = baseCarParams;
    }

    private void OnCollectClearRequests(CarSmokeClearState state)
    {
        if (_wantClear)
        {
            state.Requests.Add((uint)_carId);
            _wantClear = false;
        }
    }

    private void OnSmokeLevelChange(int qualityLevel)
    {
        switch (qualityLevel)
        {
        // Level 0 disables emission and levels 1 to 3 enable it; any other value leaves it as it
        // was.
        case 0:
            _active = false;
            break;
        case 1:
            _active = true;
            break;
        case 2:
            _active = true;
            break;
        case 3:
            _active = true;
            break;
        }
        // Opacities are refreshed on every level change, whatever the level.
        _opacitySettings = (player: _graphicsQuality.playerSmokeOpacity, other: _graphicsQuality.opponentSmokeOpacity);
    }
}
