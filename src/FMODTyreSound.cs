/*
 * Produces tyre, skid and brake sounds from the car's wheel physics. FixedUpdate feeds moving
 * averages of front-wheel slip and engine power. Each sound update walks the four wheels, builds
 * per-surface skid and roll events on first use, and marks which of them should play. A second
 * pass sends speed, RPM, rear and front slip averages and the filtered values to every created
 * event, starts or stops each when its request changes, and applies the spot volume. The brake
 * sound runs alongside with its own rising-edge start.
 */
using UnityEngine;
using FMODUnity;

public class FMODTyreSound : FMODBaseScript
{
    /// <summary>
    /// One FMOD event per surface and sound kind. playingState is a one-frame request that
    /// UpdateSound sets and SendParamsToFMOD consumes, while lastPlayingState records whether the
    /// event is running.
    /// </summary>
    private class MaterialSound
    {
        public string name;

        public bool lastPlayingState;
        public bool playingState;

        public FMODEventNode node;
        public FMODEventNode.Parameter velocity;
        public FMODEventNode.Parameter pitch;
        public FMODEventNode.Parameter sr;
        public FMODEventNode.Parameter sa;
        public FMODEventNode.Parameter saFront;
        public FMODEventNode.Parameter slipFrontParam;
        public FMODEventNode.Parameter rpmParam;
        public FMODEventNode.Parameter hpParam;

        internal void SendParamsToFMOD(float velocityValue, float rpm, float pitchValue, float srValue, float saValue, float saFrontValue, float slipFront, float hp) // called in per frame
        {
            if (playingState)
            {
                // The event starts only on the change from stopped to requested, so a continuous
                // request does not restart it every frame.
                if (!lastPlayingState)
                {
                    node.Start();
                    lastPlayingState = true;
                }
                velocity.SetValue(velocityValue);
                rpmParam.SetValue(rpm);

                if (pitch != null) // if is a skid
                    pitch.SetValue(pitchValue);
                if (sr != null)
                    sr.SetValue(srValue);
                if (sa != null)
                    sa.SetValue(saValue);
                if (saFront != null)
                    saFront.SetValue(saFrontValue);
                if (slipFrontParam != null)
                    slipFrontParam.SetValue(slipFront);
                if (hpParam != null)
                    hpParam.SetValue(hp);

                // With the request cleared, the event stops next frame unless UpdateSound requests
                // it again.
                playingState = false; // reset state
            }
            else if (lastPlayingState)
            {
                // A running event is stopped immediately on the first frame without a request.
                node.Stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                lastPlayingState = false;
            }
        }

        internal void SetCarSpotVolume(float value)
        {
            node.SetCarSpotVolume(value);
        }
    }

    /// <summary>
    /// The slip average spans 10 physics steps and the power average 25, since both are fed from
    /// FixedUpdate.
    /// </summary>
    private readonly MathTools.SimpleMovingAvgFilter m_slipFiltered = new MathTools.SimpleMovingAvgFilter(10);
    private readonly MathTools.SimpleMovingAvgFilter m_hpFiltered = new MathTools.SimpleMovingAvgFilter(25);

    private float m_sTime;
    private MaterialSound[] m_skidSounds;
    private MaterialSound[] m_rollSounds;

    private FMODEventNode m_brakeNode;
    private FMODEventNode.Parameter m_brakeParam;
    private bool m_lastBrakeActive;

    private float m_hpDebug;
    private float m_slipDebug;

    private void FixedUpdate()
    {
        PelvaLix.Car pelvaLix = raceCar ? raceCar.pelvaLix : null;
        FilterHpValue(pelvaLix);
        FilterSlipValue(pelvaLix);
    }

    protected override bool OnEnableHandler()
    {
        if (!raceCar)
            return false;

        int count = PelvaLix.SurfaceManager.allTemplatesCount;

        // Both arrays are indexed by surface material index, and their entries are created lazily
        // the first time a wheel touches that surface.
        m_skidSounds = new MaterialSound[count];
        m_rollSounds = new MaterialSound[count];

        // Clearing drops samples from an earlier enable, so the averages restart empty.
        m_slipFiltered.Clear();
        m_hpFiltered.Clear();

        if (CreateCarNamedNode(ref m_brakeNode, "event:/GameEvents/Cars/Brake", voidSoundEvent))
            m_brakeParam = m_brakeNode.RegisterParameter("Brake");

        return base.OnEnableHandler();
    }

    protected override void OnDisableHandler()
    {
        m_skidSounds = null;
        m_rollSounds = null;
        m_brakeNode = null;

        base.OnDisableHandler();
    }

    protected override void UpdateHandler(float dt)
    {
        base.UpdateHandler(dt);
    }

    private void FilterSlipValue(PelvaLix.Car pelvaLix)
    {
        if (pelvaLix == null)
            return;

        PelvaLix.Wheel fWheel = pelvaLix.GetWheel(PelvaLix.WheelIndex.FrontLeft);
        // Takes the combined slip magnitude of each front wheel, then their mean. Example: sa 0.3
        // and sr 0.4 give 0.5, and with a motionless right wheel the sample is 0.25.
        float flSlip = Mathf.Sqrt(fWheel.sa * fWheel.sa + fWheel.sr * fWheel.sr);
        fWheel = pelvaLix.GetWheel(PelvaLix.WheelIndex.FrontRight);
        flSlip += Mathf.Sqrt(fWheel.sa * fWheel.sa + fWheel.sr * fWheel.sr);
        flSlip /= 2f;

        m_slipFiltered.AddValue(flSlip);
    }

    private void FilterHpValue(PelvaLix.Car pelvaLix)
    {
        if (pelvaLix == null)
            return;

        // Power is clamped to 0 to 1500 before averaging, so negative or extreme readings do not
        // dominate the average.
        float flHP = Mathf.Clamp(pelvaLix.engineCurPower, 0f, 1500f);
        m_hpFiltered.AddValue(flHP);
    }

    protected override void UpdateSound(float dt)
    {
        // m_sTime runs as a sawtooth from 0 to 0.15 seconds and then wraps; GetSkidParams uses it
        // for a small periodic swing in skid volume.
        m_sTime += dt;
        if (m_sTime > 0.15f)
            m_sTime = 0f;
        PelvaLix.Car pelvaLix = raceCar.pelvaLix;

        // Brake sound update
        UpdateBrakeSound(pelvaLix);

        // Example: 10 m/s gives 0.5, scaled to 50, and any speed of 20 m/s or more saturates at
        // 100.
        float velocityKMH = Mathf.Clamp01(pelvaLix.speedMPS * 0.05f) * 100f;
        float volume = 0f;
        float pitch = 0f;

        float averageSr = 0f;
        float averageDrSa = 0f;
        float averageFrSa = 0f;
        int wheelsRWCount = 0;
        float averageFrontSa = 0f;
        int wheelsFWCount = 0;

        float rpm = pelvaLix.rpm;
        float hp = m_hpFiltered.value;
        m_hpDebug = hp; // debug
        float fsValue = m_slipFiltered.value;
        m_slipDebug = fsValue; // debug

        // iterate active wheels - custom: 4WD machine doesn't support
        for (int i = 0; i < 4; ++i)
        {
            PelvaLix.Wheel wheel = pelvaLix.GetWheel((PelvaLix.WheelIndex)i);
            if (!wheel.enabled)
                continue;

            // Grab desired wheel values
            if (i == (int)PelvaLix.WheelIndex.RearLeft || i == (int)PelvaLix.WheelIndex.RearRight)
            {
                // Rear wheels feed the slip-ratio and absolute slip-angle averages; front wheels
                // feed only the front slip-angle average.
                averageSr += wheel.sr;
                averageDrSa += Mathf.Abs(wheel.sa);
                wheelsRWCount++;
            }
            else if (i == (int)PelvaLix.WheelIndex.FrontRight || i == (int)PelvaLix.WheelIndex.FrontLeft)
            {
                averageFrSa += Mathf.Abs(wheel.sa);
                wheelsFWCount++;
            }

            // Wheels without a valid material still count toward the averages above but request no
            // surface sound.
            if (!wheel.GetUserData(out int materialIndex) || materialIndex < 0)
                continue;
            bool skidVolume = false;
            bool rollVolume = false;

            // Skid sound processing
            GetSkidParams(m_sTime, wheel, out float skidSignal);
            // volume holds the largest skid signal among the wheels visited so far, so a later
            // wheel's skid request also reflects earlier wheels.
            volume = Mathf.Max(volume, skidSignal);
            // skidVolume drives the roll sound request and rollVolume drives the skid one. Roll
            // plays above 3 km/h, and skid plays once the running signal exceeds 0.01.
            skidVolume = pelvaLix.speedKMH > 3f;
            rollVolume = volume > 0.01f;

            float engineSync = Mathf.Abs(wheel.w - wheel.w0);
            if (engineSync < 0f) engineSync = 0f;
            // pitch keeps the largest gap between a wheel's w and w0 over all enabled wheels.
            if (engineSync > pitch) pitch = engineSync;

            // Out-of-range indices are skipped. CreateSound returns null when the surface has no
            // template, which leaves the entry null, so creation is tried again next frame.
            if (materialIndex < m_rollSounds.Length)
            {
                if (m_rollSounds[materialIndex] == null)
                    m_rollSounds[materialIndex] = CreateSound(materialIndex, false);

                if (m_rollSounds[materialIndex] != null)
                    m_rollSounds[materialIndex].playingState = skidVolume;
            }

            if (materialIndex < m_skidSounds.Length)
            {
                if (m_skidSounds[materialIndex] == null)
                    m_skidSounds[materialIndex] = CreateSound(materialIndex, true);

                if (m_skidSounds[materialIndex] != null)
                    m_skidSounds[materialIndex].playingState = rollVolume;
            }
        }

        // normalize values
        if (wheelsRWCount > 0)
        {
            averageSr /= wheelsRWCount;
            averageDrSa /= wheelsRWCount;
        }

        if (wheelsFWCount > 0)
            averageFrSa /= wheelsFWCount;

        // Volume which should be set after SendParamsToFMOD calls
        float spotVolume = GetVolume();

        // Send all parameters to FMOD instances
        for (int i = 0; i < m_skidSounds.Length; ++i)
        {
            // Every created sound is visited, including surfaces no wheel touched this frame;
            // their cleared request makes them stop.
            MaterialSound matSkidSound = m_skidSounds[i];
            if (matSkidSound != null)
            {
                // Skid events get the skid signal times 100 as Velocity and a pitch of 0.75 +
                // pitch * 0.005, so a wheel gap of 20 gives 0.85. Roll events get the speed value
                // instead.
                matSkidSound.SendParamsToFMOD(volume * 100f, rpm, 0.75f + pitch * 0.005f, averageSr, averageDrSa, averageFrSa, fsValue, hp);
                matSkidSound.SetCarSpotVolume(spotVolume);
            }
                
            MaterialSound matRollSounds = m_rollSounds[i];
            if (matRollSounds != null)
            {
                matRollSounds.SendParamsToFMOD(velocityKMH, rpm, 0.0f, averageSr, averageDrSa, averageFrSa, fsValue, hp);
                matRollSounds.SetCarSpotVolume(spotVolume);
            }
        }

        base.UpdateSound(dt);
    }

    private void UpdateBrakeSound(PelvaLix.Car pelvaLix)
    {
        // The event starts only when brake pressure rises past 0.05. Releasing the brake does not
        // stop it here, but the Brake parameter follows pressure every frame.
        bool brakeActive = pelvaLix.brake > 0.05f;
        if (m_lastBrakeActive != brakeActive)
        {
            if (brakeActive)
                m_brakeNode.Start();

            m_lastBrakeActive = brakeActive;
        }

        m_brakeParam.SetValue(pelvaLix.brake);
        m_brakeNode.SetCarSpeedMPHValue(pelvaLix.speedMPH);
        m_brakeNode.SetCarSpotVolume(GetVolume());
    }

    private MaterialSound CreateSound(int materialIndex, bool isSkid)
    {
        PelvaLix.SurfaceTemplate surfaceTemplate = PelvaLix.SurfaceManager.Get(materialIndex);
        if (surfaceTemplate == null)
            return null;

        MaterialSound materialSound = new MaterialSound();
        materialSound.name = $"{(isSkid ? "Skid" : "Roll")}-{surfaceTemplate.name} [{materialIndex}]";
        if (CreateNode(ref materialSound.node, 
            isSkid ? surfaceTemplate.wheelSfxData.skidSoundEvent : surfaceTemplate.wheelSfxData.rollSoundEvent, 
            voidSoundEvent))
        {
            materialSound.velocity = materialSound.node.RegisterParameter("Velocity");
            materialSound.rpmParam = materialSound.node.RegisterParameter("RPM");

            materialSound.sr = materialSound.node.RegisterParameter("SR");
            materialSound.sa = materialSound.node.RegisterParameter("SA");
            materialSound.saFront = materialSound.node.RegisterParameter("SA_Front");
            materialSound.slipFrontParam = materialSound.node.RegisterParameter("SlipFront");
            materialSound.hpParam = materialSound.node.RegisterParameter("HP");

            // Pitch is registered only for skid events, which is why SendParamsToFMOD checks it
            // for null.
            if (isSkid)
                materialSound.pitch = materialSound.node.RegisterParameter("Pitch");
        }

        return materialSound;
    }

    private static void GetSkidParams(float sTime, PelvaLix.Wheel wheel, out float volume)
    {
        // The result is silent unless the slip-angle volume reaches 1.4 or the slip-ratio volume
        // reaches 0.6.
        if (wheel.saVol < 1.4f && wheel.srVol < 0.6f)
        {
            volume = 0f;
            return;
        }

        float slip = Mathf.Clamp01(wheel.saVol - 1.4f) + Mathf.Clamp01(wheel.srVol - 0.6f);
        float tick = sTime * 0.67f + 0.9f;
        // Example: saVol 1.9 and srVol 0.3 give slip 0.5, and vertForce.y 4000 gives a load factor
        // of 1.2 (capped at 2). At sTime 0 the tick is 0.9, so volume is 0.54.
        volume = tick * slip * Mathf.Min(wheel.vertForce.y * 0.0003f, 2f);
    }
}
