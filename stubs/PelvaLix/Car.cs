// Stand-in for the PelvaLix car physics engine (PelvaLix): the car. No physics solver: the car keeps its description
// and its inputs, moves its transform (and its Rigidbody's velocities) by the velocity and angular velocity it has
// each fixed step, and a plain deterministic rule turns the inputs into the next velocities (engine torque through
// the gear pushes it forward up to what the tyres take, brakes slow it, steering yaws it in proportion to speed,
// grip pulls the sideways slide back, counter-steer holds it). Rpm, wheel spin, slip, ground contact and drift angle
// follow from that.
using UnityEngine;

namespace PelvaLix
{
    public class Car : MonoBehaviour
    {
        const float kGravity = 9.81f;
        // rad/s -> rpm
        const float kRpmPerRadPerSec = 60f / (2f * Mathf.PI);
        // N*m at rpm -> horsepower
        const float kHpPerNmRpm = 1f / 7120.91f;
        const float kWattsPerHp = 745.7f;
        // air drag force per (m/s)^2 and rolling resistance as a part of the weight
        const float kAirDrag = 0.4f;
        const float kRollingResistance = 0.015f;
        // time between two automatic gear changes, s
        const float kShiftPause = 0.3f;
        // how long the rev limiter cuts the fuel, s
        const float kRevCutTime = 0.05f;
        // how fast a filtered steer input moves, full lock per second
        const float kSteerSpeed = 4f;
        // revs the starter motor turns a standing engine at
        const float kCrankRPM = 250f;
        // speed below which the car has no drift angle or slip angles, m/s
        const float kMinSlipSpeed = 0.5f;
        // slide angle (degrees) beyond which counter-steered front wheels roll on their own line, and how far past
        // the motion they may point before they turn the car back
        const float kCounterSteerSlide = 5f;
        const float kCounterSteerSlack = 10f;

        static readonly WheelIndex[] s_wheelOrder = { WheelIndex.FrontLeft, WheelIndex.FrontRight, WheelIndex.RearLeft, WheelIndex.RearRight };

        [SerializeField]
        CarDesc m_desc = new CarDesc();

        Rigidbody m_rigidbody;
        Wheel[] m_wheels;
        Transform[] m_wheelTransforms;
        Vector3[] m_wheelLocalPositions;
        float[] m_wheelSpinAngles;
        float[] m_wheelFriction;
        bool[] m_wheelMadeHere;
        bool m_wheelsReady;

        float m_accelerate;
        float m_brake;
        float m_handbrake;
        float m_clutch;
        float m_steer;
        int m_gear;
        bool m_autoClutch = true;
        GearShiftType m_gearShifting = GearShiftType.Automatic;

        float m_rpm = -1f;
        bool m_engineWorks = true;
        float m_revCutTimer;
        float m_shiftTimer;
        float m_boost;
        float m_load;
        float m_enginePower;
        bool m_wheelsSpinning;
        bool m_burnout;

        float m_longAccel;
        float m_sideAccel;
        float m_angAccel;
        float m_driftAngle;
        float m_steerAlignMom;

        #region Inputs

        // throttle, 0..1
        public float accelerate
        {
            get => m_accelerate;
            set => m_accelerate = Mathf.Clamp01(value);
        }

        public float brake
        {
            get => m_brake;
            set => m_brake = Mathf.Clamp01(value);
        }

        public float handbrake
        {
            get => m_handbrake;
            set => m_handbrake = Mathf.Clamp01(value);
        }

        // clutch pedal, 0 = engaged, 1 = released; not used while autoClutch is on
        public float clutch
        {
            get => m_clutch;
            set => m_clutch = Mathf.Clamp01(value);
        }

        public bool autoClutch
        {
            get => m_autoClutch;
            set => m_autoClutch = value;
        }

        // -1 reverse, 0 neutral, 1.. forward gears
        public int gear
        {
            get => m_gear;
            set => m_gear = Mathf.Clamp(value, -1, gearCount);
        }

        public GearShiftType gearShifting
        {
            get => m_gearShifting;
            set => m_gearShifting = value;
        }

        // starter motor: above one half it cranks an engine that stands (whoever drives the ignition sets
        // isEngineWorks once the engine has caught)
        public float starter { get; set; }

        // whether the visual transform is interpolated between physics steps (kept for the callers)
        public bool interpolation { get; set; } = true;

        // -1 (full left) .. 1 (full right)
        public float steer
        {
            get => m_steer;
            set => m_steer = Mathf.Clamp(value, -1f, 1f);
        }

        public float GetSteer()
        {
            return m_steer;
        }

        // filtered: the steer moves toward the value at a limited speed over dt; otherwise it is set at once
        public void SetSteer(float value, bool filtered, float dt)
        {
            value = Mathf.Clamp(value, -1f, 1f);
            m_steer = filtered ? Mathf.MoveTowards(m_steer, value, kSteerSpeed * Mathf.Max(0f, dt)) : value;
        }

        #endregion

        #region Motion

        public Transform getTransform => transform;

        public Rigidbody getRigidbody
        {
            get
            {
                if (m_rigidbody == null)
                {
                    m_rigidbody = GetComponent<Rigidbody>();
                    if (m_rigidbody == null)
                        m_rigidbody = gameObject.AddComponent<Rigidbody>();
                }
                return m_rigidbody;
            }
        }

        // m/s, world space
        public Vector3 velocity
        {
            get => getRigidbody.velocity;
            set => getRigidbody.velocity = value;
        }

        // rad/s, world space
        public Vector3 angularVelocity
        {
            get => getRigidbody.angularVelocity;
            set => getRigidbody.angularVelocity = value;
        }

        public float speedMPS => velocity.magnitude;
        public float speedKMH => speedMPS * 3.6f;
        public float speedMPH => speedMPS * 2.23693629f;

        // accelerations of the last step: along the car, across it (to the right), and of the yaw rate (rad/s^2)
        public float longAccel => m_longAccel;
        public float sideAccel => m_sideAccel;
        public float angAccel => m_angAccel;

        // degrees between the car's heading and its motion over the ground, positive when it moves to the right of
        // its heading; 0 when it (almost) stands
        public float driftAngle => m_driftAngle;

        // aligning moment at the steering, -1..1 (pushes the steering toward less front slip)
        public float steerAlignMom => m_steerAlignMom;

        // the body, in the car's local space
        public Bounds bounds => m_desc.weight.bounds;

        #endregion

        #region Engine and transmission

        public float rpm
        {
            get
            {
                if (m_rpm < 0f)
                    m_rpm = m_engineWorks ? m_desc.engine.idleRPM : 0f;
                return m_rpm;
            }
            set => m_rpm = Mathf.Max(0f, value);
        }

        public bool isEngineWorks
        {
            get => m_engineWorks;
            set
            {
                if (value && !m_engineWorks)
                    m_rpm = Mathf.Max(rpm, m_desc.engine.idleRPM);
                m_engineWorks = value;
            }
        }

        // the limiter is cutting the fuel
        public bool isRevCut => m_revCutTimer > 0f;

        // throttle the engine works with, 0..1
        public float load => m_load;

        // horsepower the engine gives now
        public float engineCurPower => m_enginePower;

        public float engineRevLimiter
        {
            get => m_desc.engine.revLimiter;
            set => m_desc.engine.revLimiter = Mathf.Max(value, m_desc.engine.idleRPM + 100f);
        }

        public float engineRevLimiterStep => m_desc.engine.revLimiterStep;
        public float engineCutRPM => m_desc.engine.cutRPM;
        public float engineRPMAtMaxTorque => m_desc.engine.maxTorqueRPM;
        public bool engineTurboCharged => m_desc.engine.turboCharged;

        public float finaldrive => m_desc.gearBox.finalDrive;
        public GearType gearType => m_desc.gearType;
        public int gearCount => m_desc.gearBox.gears == null ? 0 : m_desc.gearBox.gears.Length;

        public float clutchMaxTorque
        {
            get => m_desc.gearBox.clutchMaxTorque;
            set => m_desc.gearBox.clutchMaxTorque = Mathf.Max(0f, value);
        }

        public float viscoDiffCoef
        {
            get => m_desc.diff.viscoCoef;
            set => m_desc.diff.viscoCoef = value;
        }

        // % of the brake force on the front wheels
        public float brakeFrontBalance
        {
            get => m_desc.brakes.frontBalance;
            set => m_desc.brakes.frontBalance = Mathf.Clamp(value, 0f, 100f);
        }

        // ratio of a gear (without the final drive); reverse gives its ratio as a positive number, neutral 0
        public float GetGearRatio(int gear)
        {
            if (gear > 0 && gear <= gearCount)
                return m_desc.gearBox.gears[gear - 1];
            if (gear < 0)
                return m_desc.gearBox.reverse;
            return 0f;
        }

        // the turbo's boost now, its boost at full load (bar), and how far it has spooled up (0..1)
        public void GetEngineTurboParams(out float boost, out float maxBoost, out float spool)
        {
            boost = m_desc.engine.turboCharged ? m_boost : 0f;
            maxBoost = m_desc.engine.turboCharged ? m_desc.engine.turboPressure : 0f;
            spool = maxBoost > 0f ? Mathf.Clamp01(boost / maxBoost) : 0f;
        }

        // the engine at full load and full boost: torque (N*m), power (kW), power (hp) and power at the wheels (hp)
        public void GetDynoGraphAtRPM(float atRpm, out float torque, out float powerKW, out float powerHP, out float wheelPowerHP)
        {
            float boost = m_desc.engine.turboCharged ? m_desc.engine.turboPressure : 0f;
            torque = EngineTorque(atRpm, boost);
            powerHP = torque * atRpm * kHpPerNmRpm;
            powerKW = powerHP * kWattsPerHp * 0.001f;
            wheelPowerHP = powerHP * 0.85f;
        }

        // the engine's peak power (hp) and its rpm, and peak torque (N*m) and its rpm, at full boost
        public void CalcMaxPowerMaxTorque(out float maxPower, out float maxPowerRPM, out float maxTorque, out float maxTorqueRPM)
        {
            maxPower = 0f;
            maxPowerRPM = 0f;
            maxTorque = 0f;
            maxTorqueRPM = 0f;
            CarDesc.Engine engine = m_desc.engine;
            const int steps = 200;
            for (int i = 0; i <= steps; i++)
            {
                float at = Mathf.Lerp(engine.idleRPM, engine.revLimiter, i / (float)steps);
                GetDynoGraphAtRPM(at, out float torque, out _, out float power, out _);
                if (power > maxPower)
                {
                    maxPower = power;
                    maxPowerRPM = at;
                }
                if (torque > maxTorque)
                {
                    maxTorque = torque;
                    maxTorqueRPM = at;
                }
            }
        }

        // top speed, m/s: what the rev limiter allows in the top gear, or what the peak power holds against the drag
        public float CalcTopSpeed()
        {
            float radius = DrivenTyre().radius;
            float topRatio = GetGearRatio(gearCount) * m_desc.gearBox.finalDrive;
            float geared = topRatio > 0f ? m_desc.engine.revLimiter / kRpmPerRadPerSec / topRatio * radius : 0f;

            CalcMaxPowerMaxTorque(out float maxPower, out _, out _, out _);
            float watts = maxPower * kWattsPerHp * 0.85f;
            float rolling = kRollingResistance * m_desc.weight.mass * kGravity;
            // solve kAirDrag * v^3 + rolling * v = watts by bisection
            float lo = 0f, hi = 200f;
            for (int i = 0; i < 60; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (kAirDrag * mid * mid * mid + rolling * mid > watts)
                    hi = mid;
                else
                    lo = mid;
            }
            return geared > 0f ? Mathf.Min(geared, lo) : lo;
        }

        // seconds from one speed to another (m/s) at full throttle, changing up at the limiter, on dry asphalt
        public float CalcAccelTime(float fromSpeed, float toSpeed)
        {
            const float dt = 0.01f;
            const float maxTime = 60f;
            float mass = Mathf.Max(1f, m_desc.weight.mass);
            float radius = Mathf.Max(0.05f, DrivenTyre().radius);
            float grip = DrivenTyre().frictionMultiplier * SurfaceManager.defaultTemplate.friction;
            float traction = grip * mass * kGravity * (m_desc.gearType == GearType.FULL ? 1f : 0.5f);
            float boost = m_desc.engine.turboCharged ? m_desc.engine.turboPressure : 0f;
            float speed = Mathf.Max(0f, fromSpeed);
            if (speed >= toSpeed)
                return 0f;
            int currentGear = 1;
            for (float time = 0f; time < maxTime; time += dt)
            {
                float ratio = GetGearRatio(currentGear) * m_desc.gearBox.finalDrive;
                float engineRpm = Mathf.Max(m_desc.engine.idleRPM, speed / radius * ratio * kRpmPerRadPerSec);
                if (engineRpm >= m_desc.engine.revLimiter && currentGear < gearCount)
                {
                    currentGear++;
                    continue;
                }
                float torque = Mathf.Min(EngineTorque(engineRpm, boost), m_desc.gearBox.clutchMaxTorque);
                float drive = engineRpm >= m_desc.engine.revLimiter ? 0f : Mathf.Min(torque * ratio / radius, traction);
                float resist = kAirDrag * speed * speed + kRollingResistance * mass * kGravity;
                float accel = (drive - resist) / mass;
                if (accel <= 0f)
                    return maxTime;
                speed += accel * dt;
                if (speed >= toSpeed)
                    return time + dt;
            }
            return maxTime;
        }

        // neutral, engine at idle, clutch and turbo at rest, wheels rolling with the ground
        public void ResetTransmission()
        {
            m_gear = 0;
            m_clutch = 0f;
            m_shiftTimer = 0f;
            m_revCutTimer = 0f;
            m_boost = 0f;
            m_wheelsSpinning = false;
            m_burnout = false;
            m_rpm = m_engineWorks ? m_desc.engine.idleRPM : 0f;
            if (m_wheelsReady)
            {
                foreach (Wheel wheel in m_wheels)
                    wheel.w = wheel.w0;
            }
        }

        public static float ConvertNMtoLbFt(float nm)
        {
            return nm * 0.7375621f;
        }

        #endregion

        #region Description

        public void GetCarDesc(ref CarDesc desc)
        {
            if (desc == null)
                desc = new CarDesc();
            desc.CopyFrom(m_desc);
        }

        // takes a copy of the description; keepState leaves the engine's revs and the turbo as they are
        public void SetCarDesc(CarDesc desc, bool keepState = false)
        {
            if (desc == null)
                return;
            m_desc = desc.Clone();
            m_gear = Mathf.Clamp(m_gear, -1, gearCount);
            if (!keepState)
            {
                m_boost = 0f;
                m_revCutTimer = 0f;
                if (m_engineWorks)
                    m_rpm = Mathf.Clamp(rpm, m_desc.engine.idleRPM, m_desc.engine.revLimiter);
            }
            m_wheelsReady = false;
            EnsureWheels();
        }

        public float frontTyreDiscDiam => m_desc.frontTyre.discDiam;
        public float rearTyreDiscDiam => m_desc.rearTyre.discDiam;
        public float frontTyreWidth => m_desc.frontTyre.width;
        public float rearTyreWidth => m_desc.rearTyre.width;
        public float frontTyreProfile => m_desc.frontTyre.profile;
        public float rearTyreProfile => m_desc.rearTyre.profile;
        public float frontTyreFrictionMultiplier => m_desc.frontTyre.frictionMultiplier;
        public float rearTyreFrictionMultiplier => m_desc.rearTyre.frictionMultiplier;

        #endregion

        #region Wheels

        public Wheel GetWheel(WheelIndex index)
        {
            EnsureWheels();
            return m_wheels[(int)index];
        }

        public Transform GetWheelTransform(WheelIndex index)
        {
            EnsureWheels();
            return m_wheelTransforms[(int)index];
        }

        // wheels come from the WheelAccessor children; a missing one is made at its place under the body
        void EnsureWheels()
        {
            if (m_wheelsReady && m_wheelTransforms != null && AllWheelTransformsAlive())
            {
                return;
            }
            if (m_wheels == null)
            {
                m_wheels = new Wheel[4];
                for (int i = 0; i < 4; i++)
                    m_wheels[i] = new Wheel(s_wheelOrder[i]);
                m_wheelSpinAngles = new float[4];
                m_wheelFriction = new float[4];
                m_wheelMadeHere = new bool[4];
            }
            if (m_wheelTransforms == null)
                m_wheelTransforms = new Transform[4];
            m_wheelLocalPositions = new Vector3[4];

            WheelAccessor[] accessors = GetComponentsInChildren<WheelAccessor>(true);
            Bounds body = m_desc.weight.bounds;
            for (int i = 0; i < 4; i++)
            {
                Wheel wheel = m_wheels[i];
                CarDesc.Tyre tyre = wheel.isFront ? m_desc.frontTyre : m_desc.rearTyre;
                wheel.radius = tyre.radius;
                wheel.width = tyre.width * 0.001f;
                wheel.tyrePressure = tyre.pressure;

                if (m_wheelTransforms[i] == null)
                {
                    foreach (WheelAccessor accessor in accessors)
                    {
                        if (accessor.wheelIndex == wheel.index)
                        {
                            m_wheelTransforms[i] = accessor.transform;
                            break;
                        }
                    }
                }
                if (m_wheelTransforms[i] == null)
                {
                    var go = new GameObject("Wheel" + wheel.index);
                    go.transform.SetParent(transform, false);
                    go.AddComponent<WheelAccessor>().wheelIndex = wheel.index;
                    m_wheelTransforms[i] = go.transform;
                    m_wheelMadeHere[i] = true;
                }
                if (m_wheelMadeHere[i])
                {
                    // a wheel made here sits at its corner of the body, touching the ground under it
                    float x = body.extents.x * 0.85f * (wheel.isLeft ? -1f : 1f);
                    float z = body.center.z + body.extents.z * 0.62f * (wheel.isFront ? 1f : -1f);
                    m_wheelTransforms[i].localPosition = new Vector3(x, body.min.y + wheel.radius, z);
                }
                m_wheelLocalPositions[i] = transform.InverseTransformPoint(m_wheelTransforms[i].position);
            }
            m_wheelsReady = true;
        }

        bool AllWheelTransformsAlive()
        {
            foreach (Transform t in m_wheelTransforms)
            {
                if (t == null)
                    return false;
            }
            return true;
        }

        float WheelBase()
        {
            float front = (m_wheelLocalPositions[0].z + m_wheelLocalPositions[1].z) * 0.5f;
            float rear = (m_wheelLocalPositions[2].z + m_wheelLocalPositions[3].z) * 0.5f;
            return Mathf.Max(0.5f, front - rear);
        }

        CarDesc.Tyre DrivenTyre()
        {
            return m_desc.gearType == GearType.FRONT ? m_desc.frontTyre : m_desc.rearTyre;
        }

        bool IsDriven(Wheel wheel)
        {
            switch (m_desc.gearType)
            {
                case GearType.FRONT:
                    return wheel.isFront;
                case GearType.FULL:
                    return true;
                default:
                    return !wheel.isFront;
            }
        }

        // what each wheel stands on: the nearest collider below it that is not part of the car; with none, the
        // ground right under the tyre, of the default surface
        void UpdateContacts()
        {
            Transform body = transform;
            Vector3 up = body.up;
            for (int i = 0; i < 4; i++)
            {
                Wheel wheel = m_wheels[i];
                Vector3 center = body.TransformPoint(m_wheelLocalPositions[i]);
                Vector3 origin = center + up * 0.5f;
                float reach = 0.5f + wheel.radius + 0.5f;

                SurfaceTemplate template = null;
                Vector3 point = center - up * wheel.radius;
                Vector3 normal = up;
                float nearest = float.MaxValue;
                foreach (RaycastHit hit in Physics.RaycastAll(origin, -up, reach))
                {
                    if (hit.collider == null || hit.collider.isTrigger || hit.distance >= nearest)
                        continue;
                    if (hit.transform == body || hit.transform.IsChildOf(body))
                        continue;
                    nearest = hit.distance;
                    point = hit.point;
                    normal = hit.normal;
                    Surface surface = hit.collider.GetComponentInParent<Surface>();
                    template = surface != null ? surface.template : null;
                }
                if (template == null)
                    template = SurfaceManager.defaultTemplate;

                wheel.m_hasPatch = true;
                wheel.m_patchPoint = point;
                wheel.m_patchNormal = normal;
                wheel.m_surfaceIndex = SurfaceManager.Register(template);
                CarDesc.Tyre tyre = wheel.isFront ? m_desc.frontTyre : m_desc.rearTyre;
                m_wheelFriction[i] = Mathf.Max(0.05f, template.friction * tyre.frictionMultiplier);
            }
        }

        #endregion

        #region Simulation

        void Awake()
        {
            if (m_desc == null)
                m_desc = new CarDesc();
            m_rigidbody = getRigidbody;
            EnsureWheels();
            if (m_rpm < 0f)
                m_rpm = m_engineWorks ? m_desc.engine.idleRPM : 0f;
        }

        void FixedUpdate()
        {
            Singletone<Simulator>.instance.BeginCarStep();
            Step(Time.fixedDeltaTime);
        }

        // torque (N*m) at full throttle: rises from idle to the peak, falls off toward the limiter
        float EngineTorque(float atRpm, float boost)
        {
            CarDesc.Engine engine = m_desc.engine;
            if (atRpm <= 0f || atRpm > engine.revLimiter + 1f)
                return 0f;
            float peak = Mathf.Clamp(engine.maxTorqueRPM, engine.idleRPM + 1f, engine.revLimiter);
            float shape;
            if (atRpm <= peak)
            {
                float k = Mathf.Clamp01((atRpm - engine.idleRPM) / (peak - engine.idleRPM));
                shape = 0.6f + 0.4f * (1f - (1f - k) * (1f - k));
                if (atRpm < engine.idleRPM)
                    shape *= atRpm / engine.idleRPM;
            }
            else
            {
                float k = Mathf.Clamp01((atRpm - peak) / Mathf.Max(1f, engine.revLimiter - peak));
                shape = 1f - 0.3f * k * k;
            }
            return engine.maxTorque * shape * (1f + 0.35f * Mathf.Max(0f, boost));
        }

        void AutoShift(float dt)
        {
            if (m_gearShifting != GearShiftType.Automatic || !m_engineWorks)
                return;
            m_shiftTimer -= dt;
            if (m_shiftTimer > 0f)
                return;
            CarDesc.Engine engine = m_desc.engine;
            if (m_gear == 0)
            {
                if (m_accelerate > 0.1f && gearCount > 0)
                {
                    m_gear = 1;
                    m_shiftTimer = kShiftPause;
                }
                return;
            }
            if (m_gear < 0 || m_burnout)
                return;
            if (rpm > engine.revLimiter * 0.92f && m_gear < gearCount)
            {
                m_gear++;
                m_shiftTimer = kShiftPause;
            }
            else if (m_gear > 1)
            {
                float lower = rpm * GetGearRatio(m_gear - 1) / GetGearRatio(m_gear);
                if (rpm < Mathf.Max(engine.idleRPM * 1.5f, engine.revLimiter * 0.4f) && lower < engine.revLimiter * 0.8f)
                {
                    m_gear--;
                    m_shiftTimer = kShiftPause;
                }
            }
        }

        void Step(float dt)
        {
            if (dt <= 0f)
                return;
            EnsureWheels();
            Transform body = transform;
            Rigidbody rb = getRigidbody;
            CarDesc.Engine engine = m_desc.engine;

            // 1. move by the velocities the car has now (set by the last step, or by whoever set them)
            Vector3 v = rb.velocity;
            Vector3 av = rb.angularVelocity;
            body.position += v * dt;
            float turn = av.magnitude * dt * Mathf.Rad2Deg;
            if (turn > 0f)
                body.rotation = Quaternion.AngleAxis(turn, av.normalized) * body.rotation;

            Vector3 fwd = body.forward;
            Vector3 right = body.right;
            Vector3 up = body.up;
            float vf = Vector3.Dot(v, fwd);
            float vl = Vector3.Dot(v, right);
            float vu = Vector3.Dot(v, up);
            float yaw = Vector3.Dot(av, up);
            float mass = Mathf.Max(1f, m_desc.weight.mass);

            UpdateContacts();
            float gripFront = (m_wheelFriction[0] + m_wheelFriction[1]) * 0.5f;
            float gripRear = (m_wheelFriction[2] + m_wheelFriction[3]) * 0.5f;

            // 2. engine and transmission
            AutoShift(dt);
            if (m_revCutTimer > 0f)
                m_revCutTimer -= dt;

            float ratio = GetGearRatio(m_gear) * m_desc.gearBox.finalDrive;
            float direction = m_gear > 0 ? 1f : (m_gear < 0 ? -1f : 0f);
            float engagement = m_gear == 0 ? 0f : (m_autoClutch ? 1f : 1f - m_clutch);
            float throttle = m_engineWorks && !isRevCut ? m_accelerate : 0f;
            float boostTarget = 0f;
            if (engine.turboCharged)
            {
                float spool = Mathf.Clamp01((rpm - engine.idleRPM) / Mathf.Max(1f, engine.maxTorqueRPM - engine.idleRPM));
                boostTarget = engine.turboPressure * throttle * spool;
            }
            m_boost = Mathf.MoveTowards(m_boost, boostTarget, (boostTarget > m_boost ? 1.5f : 3f) * dt);

            float engineTorque = m_engineWorks ? EngineTorque(rpm, m_boost) : 0f;
            float engineBraking = m_engineWorks ? (1f - throttle) * engine.brakeTorqueRatio * engine.maxTorque * Mathf.Clamp01((rpm - engine.idleRPM) / 1000f) : 0f;
            float clutchLimit = m_desc.gearBox.clutchMaxTorque;
            CarDesc.Tyre drivenTyre = DrivenTyre();
            float drivenRadius = Mathf.Max(0.05f, drivenTyre.radius);
            float toForce = ratio > 0f ? ratio / drivenRadius * direction * engagement : 0f;
            // the force the throttle asks for (the driver's pedal, also while the limiter cuts) and the one it gets now
            float wantedForce = Mathf.Clamp((m_engineWorks ? m_accelerate * engineTorque : 0f) - engineBraking, -clutchLimit, clutchLimit) * toForce;
            float driveForce = Mathf.Clamp(throttle * engineTorque - engineBraking, -clutchLimit, clutchLimit) * toForce;

            float drivenGrip = m_desc.gearType == GearType.FRONT ? gripFront : (m_desc.gearType == GearType.REAR ? gripRear : (gripFront + gripRear) * 0.5f);
            float drivenShare = m_desc.gearType == GearType.FULL ? 1f : 0.5f;
            float traction = drivenGrip * mass * kGravity * drivenShare;

            // brakes: each axle takes its share, up to what its tyres hold
            float frontShare = m_desc.brakes.frontBalance * 0.01f;
            float axleLimitFront = gripFront * mass * kGravity * 0.5f;
            float axleLimitRear = gripRear * mass * kGravity * 0.5f;
            float wantFront = m_brake * m_desc.brakes.maxDeceleration * mass * frontShare;
            float wantRear = m_brake * m_desc.brakes.maxDeceleration * mass * (1f - frontShare) + m_handbrake * m_desc.brakes.handbrakeDeceleration * mass;
            float brakeFront = Mathf.Min(wantFront, axleLimitFront);
            float brakeRear = Mathf.Min(wantRear, axleLimitRear);
            bool frontLocked = wantFront > axleLimitFront * 1.05f && Mathf.Abs(vf) > kMinSlipSpeed;
            bool rearLocked = (wantRear > axleLimitRear * 1.05f || m_handbrake > 0.5f) && Mathf.Abs(vf) > kMinSlipSpeed;
            float brakeForce = brakeFront + brakeRear;
            float drivenBrake = m_desc.gearType == GearType.FRONT ? brakeFront : (m_desc.gearType == GearType.REAR ? brakeRear : brakeFront + brakeRear);

            // driven wheels: gripping, slipping (more asked than the tyres take), or spinning in place (burnout:
            // the brakes hold the car while the driven wheels turn)
            bool pushing = engagement > 0.5f && direction != 0f && m_engineWorks && m_accelerate > 0.05f;
            bool held = Mathf.Abs(vf) < kMinSlipSpeed && brakeForce >= Mathf.Min(Mathf.Abs(wantedForce), traction);
            m_burnout = pushing && held && Mathf.Abs(wantedForce) > drivenBrake + 1f;
            float slip = 0f;
            if (pushing && !m_burnout && Mathf.Abs(wantedForce) > traction)
                slip = 0.1f + 0.15f * Mathf.Min(Mathf.Abs(wantedForce) / traction - 1f, 4f);
            m_wheelsSpinning = m_burnout || slip > 0f;
            if (Mathf.Abs(driveForce) > traction)
                driveForce = Mathf.Sign(driveForce) * traction * 0.95f;

            // 3. new velocities
            float vfNew = vf + (driveForce - kAirDrag * vf * Mathf.Abs(vf)) / mass * dt;
            float slowDown = (brakeForce / mass + kRollingResistance * kGravity) * dt;
            vfNew = Mathf.Abs(vfNew) <= slowDown ? 0f : vfNew - Mathf.Sign(vfNew) * slowDown;

            float latGripFront = gripFront * kGravity;
            float latGripRear = gripRear * kGravity * (1f - 0.7f * m_handbrake) * (m_wheelsSpinning && m_desc.gearType != GearType.FRONT ? 0.5f : 1f);
            // a slide counter-steered (the front wheels turned to the side the car slides to): the front wheels roll
            // on their own line, so they carry the car where they point (the rear still pulls the slide back) and turn
            // it back only when they point well past the motion
            float steerAngle = m_steer * m_desc.maxSteerAngle;
            float slideAngle = Mathf.Atan2(vl, Mathf.Max(Mathf.Abs(vfNew), kMinSlipSpeed)) * Mathf.Rad2Deg;
            bool counterSteer = vl * steerAngle > 0f && Mathf.Abs(slideAngle) > kCounterSteerSlide;
            float vlNew = counterSteer
                ? Mathf.MoveTowards(Mathf.MoveTowards(vl, 0f, latGripRear * 0.5f * dt), vfNew * Mathf.Tan(steerAngle * Mathf.Deg2Rad), latGripFront * 0.5f * dt)
                : Mathf.MoveTowards(vl, 0f, (latGripFront + latGripRear) * 0.5f * dt);
            float vuNew = Mathf.MoveTowards(vu, 0f, kGravity * dt);

            // yaw: what the steering geometry asks, no more than the front tyres can turn the car (more when the
            // rear lets go)
            float rearLoss = Mathf.Clamp01(1f - latGripRear / Mathf.Max(0.01f, latGripFront));
            float frontAngle = counterSteer ? Mathf.Sign(steerAngle) * Mathf.Max(0f, Mathf.Abs(steerAngle) - Mathf.Abs(slideAngle) - kCounterSteerSlack) : steerAngle;
            float geometricYaw = vfNew * Mathf.Tan(frontAngle * Mathf.Deg2Rad) / WheelBase();
            float yawLimit = latGripFront / Mathf.Max(Mathf.Abs(vfNew), 3f) * (1f + 2f * rearLoss);
            float targetYaw = Mathf.Clamp(geometricYaw, -yawLimit, yawLimit);
            float yawNew = Mathf.MoveTowards(yaw, targetYaw, 6f * Mathf.Max(gripFront, 0.2f) * dt);
            Vector3 avOther = Vector3.MoveTowards(av - up * yaw, Vector3.zero, 10f * dt);

            Vector3 vNew = fwd * vfNew + right * vlNew + up * vuNew;
            Vector3 avNew = avOther + up * yawNew;
            Vector3 accel = (vNew - v) / dt;
            m_longAccel = Vector3.Dot(accel, fwd);
            m_sideAccel = Vector3.Dot(accel, right);
            m_angAccel = (yawNew - yaw) / dt;
            rb.velocity = vNew;
            rb.angularVelocity = avNew;

            // 4. driven wheels' spin and the revs
            float drivenW = vfNew / drivenRadius;
            if (slip > 0f)
                drivenW = direction * (Mathf.Abs(drivenW) * (1f + slip) + slip * 4f / drivenRadius);
            if (!m_engineWorks)
            {
                m_rpm = Mathf.MoveTowards(rpm, starter > 0.5f ? kCrankRPM : 0f, 3000f * dt);
            }
            else
            {
                float inertia = Mathf.Max(0.1f, engine.inertiaRatio);
                if (engagement > 0.5f && m_gear != 0 && !m_burnout)
                {
                    float coupled = Mathf.Abs(drivenW) * ratio * kRpmPerRadPerSec;
                    if (!m_autoClutch && engagement > 0.9f && coupled < engine.cutRPM && !m_wheelsSpinning)
                    {
                        // the clutch is in and the wheels turn too slowly for the engine: it stalls
                        m_engineWorks = false;
                    }
                    m_rpm = Mathf.MoveTowards(rpm, Mathf.Max(engine.idleRPM, coupled), 20000f / inertia * dt);
                }
                else
                {
                    float target = engine.idleRPM + (engine.revLimiter - engine.idleRPM) * m_accelerate;
                    m_rpm = Mathf.MoveTowards(rpm, target, (target > rpm ? 7000f : 4000f) / inertia * dt);
                    if (m_burnout)
                        drivenW = direction * rpm / kRpmPerRadPerSec / Mathf.Max(0.01f, ratio);
                }
                if (m_rpm >= engine.revLimiter)
                {
                    m_rpm = engine.revLimiter - engine.revLimiterStep;
                    m_revCutTimer = kRevCutTime;
                }
                m_rpm = Mathf.Clamp(m_rpm, 0f, engine.revLimiter);
            }
            m_load = m_engineWorks ? throttle : 0f;
            m_enginePower = m_engineWorks ? EngineTorque(rpm, m_boost) * throttle * rpm * kHpPerNmRpm : 0f;

            // 5. wheels
            Vector3 position = body.position;
            float speed = vNew.magnitude;
            float frontSlip = 0f;
            for (int i = 0; i < 4; i++)
            {
                Wheel wheel = m_wheels[i];
                Vector3 center = body.TransformPoint(m_wheelLocalPositions[i]);
                Vector3 wheelVelocity = vNew + Vector3.Cross(avNew, center - position);
                float wheelSteer = wheel.isFront ? steerAngle : 0f;
                Vector3 heading = Quaternion.AngleAxis(wheelSteer, up) * fwd;
                Vector3 side = Vector3.Cross(up, heading);
                float vLong = Vector3.Dot(wheelVelocity, heading);
                float vLat = Vector3.Dot(wheelVelocity, side);
                float radius = Mathf.Max(0.05f, wheel.radius);

                wheel.addSteerAngle = wheelSteer;
                wheel.w0 = vLong / radius;
                if (IsDriven(wheel) && m_wheelsSpinning)
                    wheel.w = drivenW * drivenRadius / radius;
                else if ((wheel.isFront && frontLocked) || (!wheel.isFront && rearLocked))
                    wheel.w = 0f;
                else
                    wheel.w = wheel.w0;

                bool moving = Mathf.Abs(vLong) > kMinSlipSpeed || Mathf.Abs(vLat) > kMinSlipSpeed;
                wheel.sa = moving ? Mathf.Atan2(vLat, Mathf.Abs(vLong)) * Mathf.Rad2Deg : 0f;
                wheel.sr = (wheel.w * radius - vLong) / Mathf.Max(Mathf.Abs(vLong), 1f);
                wheel.saVol = Mathf.Abs(wheel.sa) / 5f;
                wheel.srVol = Mathf.Min(Mathf.Abs(wheel.sr), 5f);
                wheel.vertForce = wheel.m_hasPatch ? wheel.m_patchNormal * (mass * kGravity * 0.25f) : Vector3.zero;
                wheel.m_patchVelocity = wheelVelocity;
                if (wheel.isFront)
                    frontSlip += wheel.sa * 0.5f;

                m_wheelSpinAngles[i] = Mathf.Repeat(m_wheelSpinAngles[i] + wheel.w * dt * Mathf.Rad2Deg, 360f);
                Transform wheelTransform = m_wheelTransforms[i];
                if (wheelTransform.parent == body)
                    wheelTransform.localRotation = Quaternion.Euler(m_wheelSpinAngles[i], wheelSteer, 0f);
            }
            m_steerAlignMom = Mathf.Clamp(-frontSlip / 10f, -1f, 1f) * Mathf.Clamp01(speed / 5f);

            Vector3 flat = Vector3.ProjectOnPlane(vNew, up);
            m_driftAngle = flat.magnitude > kMinSlipSpeed ? Vector3.SignedAngle(fwd, flat, up) : 0f;
        }

        #endregion
    }
}
