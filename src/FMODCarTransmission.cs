/*
 * Adds a sequential-gearbox sound to a car when the car supports one and the saved settings enable
 * it. The sound is computed only for the car the camera follows. Each update derives a gearbox
 * speed from driven-wheel rotation, final drive and gear ratio, then sets RPM and Load on the
 * event. It also stores a volume factor, which the overridden GetVolume multiplies into the Spot
 * value the base update sends.
 */
using UnityEngine;
using FMOD.Studio;

public class FMODCarTransmission : FMODBaseScript
{
    private const string defaultSeqTransmissionEvent = "event:/GameEvents/Gearbox/Transmission";

    private FMODEventNode m_seqTransmissionNode;

    private FMODEventNode.Parameter m_seqTransmissionRpm;

    private FMODEventNode.Parameter m_seqTransmissionLoad;

    private bool m_isSeqTransmissionAvailable;

    /// <summary>
    /// Fade factor from the last computation, between 0 and 1; it starts at 1.
    /// </summary>
    private float m_cachedLastCalculatedVolume = 1f;

    private void Start()
    {
        // Availability is decided once here and not read again later.
        m_isSeqTransmissionAvailable = raceCar != null && raceCar.isSequentialTransmissionAvailable && m_prefs.carSettings.GetSeqTransmision(raceCar.carId, raceCar.profileMetaInfo.name);
    }

    protected override bool OnEnableHandler()
    {
        if (CreateNode(ref m_seqTransmissionNode, "event:/GameEvents/Gearbox/Transmission", "event:/GameEvents/Void"))
        {
            m_seqTransmissionLoad = m_seqTransmissionNode.RegisterParameter("Load");
            m_seqTransmissionRpm = m_seqTransmissionNode.RegisterParameter("RPM");
        }
        return base.OnEnableHandler();
    }

    protected override void UpdateSound(float dt)
    {
        if (m_isSeqTransmissionAvailable)
        {
            CameraSwitch cameraSwitch = CameraSwitch.instance;
            // For any car other than the camera target, the gearbox event is stopped immediately.
            if ((bool)cameraSwitch && cameraSwitch.targetRaceCar == raceCar)
            {
                UpdateSequentialTransmissionSound();
            }
            else if (m_seqTransmissionNode.IsPlaying())
            {
                m_seqTransmissionNode.Stop(STOP_MODE.IMMEDIATE);
            }
        }
        // Called after the gearbox computation, so GetVolume already sees this frame's fade
        // factor.
        base.UpdateSound(dt);
    }

    protected override float GetVolume()
    {
        return base.GetVolume() * m_prefs.globals.seqTransmisonVolume * m_cachedLastCalculatedVolume;
    }

    private void UpdateSequentialTransmissionSound()
    {
        if (!(raceCar == null))
        {
            PelvaLix.Car pelvaLix = raceCar.pelvaLix;
            float num = pelvaLix.load;
            int gear = pelvaLix.gear;
            float num2 = 1f;
            // Driven-wheel speed: the average of the rear wheels, replaced by the front pair for
            // front-wheel drive.
            float num3 = (pelvaLix.GetWheel(PelvaLix.WheelIndex.RearRight).w + pelvaLix.GetWheel(PelvaLix.WheelIndex.RearLeft).w) * 0.5f;
            if (pelvaLix.gearType == PelvaLix.GearType.FRONT)
            {
                num3 = (pelvaLix.GetWheel(PelvaLix.WheelIndex.FrontRight).w + pelvaLix.GetWheel(PelvaLix.WheelIndex.FrontLeft).w) * 0.5f;
            }
            float num4 = pelvaLix.finaldrive * Mathf.Abs(num3);
            if (gear != 0)
            {
                // Multiplying by the ratio and dividing by its square root leaves the square root
                // of the ratio; with ratio 4 the value is scaled by 9.549296 × 2. Neutral gives 0.
                num4 = num4 * 9.549296f * pelvaLix.GetGearRatio(gear) / Mathf.Sqrt(pelvaLix.GetGearRatio(gear));
            }
            else
            {
                num4 = 0f;
            }
            if (pelvaLix.handbrake > 0.1f)
            {
                num2 = 0f;
            }
            // Fade: silent below 100, linear from 100 to 200 (150 gives 0.5), and full at 200 or
            // above. A handbrake above 0.1 silences it as well.
            if (num4 < 100f)
            {
                num2 = 0f;
            }
            else if (num4 < 200f)
            {
                float num5 = (num4 - 100f) / 100f;
                num2 *= num5;
            }
            num = Mathf.Clamp01(num);
            PlaySequentialTransmissionSound(num4, num, num2);
        }
    }

    private void PlaySequentialTransmissionSound(float rpm, float load, float volume)
    {
        m_seqTransmissionLoad.SetValue(load);
        m_seqTransmissionRpm.SetValue(rpm);
        m_cachedLastCalculatedVolume = volume;
        if (!m_seqTransmissionNode.IsPlaying())
        {
            m_seqTransmissionNode.Start();
        }
    }
}
