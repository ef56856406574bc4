/*
 * Classifies a car on each physics step: how many active wheels touch anything, how many touch
 * track surfaces, whether it is off road and whether it has flipped. FixedUpdate recounts from
 * scratch and then runs the flip check. The flip check uses a period timer whose callback sets the
 * flipped flag.
 */
using UnityEngine;
using System.Collections.ObjectModel;

public class GroundDetector
{
    public bool onGround => m_onGround;
    public bool offRoad => m_offRoad;
    public int WheelsCountOnTrack => m_wheelsCountOnTrack;
    public int wheelsCountOnGround => m_wheelsCountOnGround;
    public bool flipped => m_flipped;

    private BaseCar m_baseCar;
    private bool m_offRoad;
    private int m_wheelsCountOnTrack;
    private int m_wheelsCountOnGround;
    private PeriodTimer m_flippedPeriodTimer;
    private bool m_flipCandidate;
    private bool m_flipped;

    private bool m_onGround = true;
    private readonly int m_flippedWheelsCount = 2;
    private readonly float m_flippedPeriod = 1f;
    private readonly float m_flippedSpeed = 0.5f;
    private readonly float m_flyBeforeFlippedPeriod = 4f;
    private ReadOnlyCollection<PelvaLix.SurfaceTemplate> m_surfaceTempates;

    public GroundDetector(BaseCar baseCar)
    {
        if (baseCar == null)
        {
            // A null car is only logged here; FixedUpdate guards each step instead.
            GameLog.Print(AlertLevel.Error, "Debug",
                "GroundDetector::GroundDetector(): baseCar is null.", null);
        }

        m_surfaceTempates = PelvaLix.SurfaceManager.GetAllTemplates();

        m_baseCar = baseCar;
        m_flippedPeriodTimer = new PeriodTimer(m_flippedPeriod, FlippedCallback);
    }

    public void FixedUpdate(float fixedDeltaTime)
    {
        // State is reset before the null check. Without a car the detector reports not on ground,
        // off road and zero wheels, and the flip check does not run.
        m_onGround = false;
        m_offRoad = true;
        m_wheelsCountOnTrack = 0;
        m_wheelsCountOnGround = 0;
        int wheelsWithoutPatch = 0;

        if (BaseCar.IsNull(m_baseCar))
            return;

        PelvaLix.WheelIndex[] activeWheels = m_baseCar.activeWheels;
        for (int i = 0; i < activeWheels.Length; ++i)
        {
            PelvaLix.Wheel wheel = m_baseCar.pelvaLix.GetWheel(activeWheels[i]);
            if (!wheel.HasPatch()) // if wheel contacts with nothing
            {
                wheelsWithoutPatch++;
                continue;
            }

            m_onGround = true;
            m_wheelsCountOnGround++;

            if (!wheel.GetUserData(out int materialIndex))
                continue;

            if (materialIndex < 0)
                continue;

            PelvaLix.SurfaceTemplate surfaceTemplate = GetSurfaceTemplate(materialIndex);
            if (surfaceTemplate == null)
                continue;

            if (surfaceTemplate.isTrack)
                m_wheelsCountOnTrack++;
        }

        // The car is off road only when it is on the ground with no wheel on a track surface.
        // Example: two wheels on non-track ground and two in the air gives off road, while a fully
        // airborne step does not.
        if (m_wheelsCountOnTrack != 0 || !m_onGround)
            m_offRoad = false;

        // Custom flip checking
        CheckFlip(fixedDeltaTime, wheelsWithoutPatch);
    }

    private PelvaLix.SurfaceTemplate GetSurfaceTemplate(int index)
    {
        if (index >= 0 && index < m_surfaceTempates.Count)
            return m_surfaceTempates[index];

        return null;
    }

    private void CheckFlip(float deltaTime, int wheelsWithoutPatch)
    {
        // Fewer than two wheels without contact clears any flip. Example: with three of four
        // wheels touching, one is free, so the car is not flipped.
        if (wheelsWithoutPatch < m_flippedWheelsCount)
        {
            m_flipped = false;
            m_flipCandidate = false;
            return;
        }

        // Once set, the flipped flag holds until enough wheels regain contact.
        if (m_flipped)
            return;

        if (m_flipCandidate)
        {
            // While airborne, the timer keeps running regardless of speed.
            if (!m_onGround)
            {
                m_flippedPeriodTimer.Update(deltaTime);
                return;
            }

            // On the ground, moving faster than 0.5 m/s cancels the candidate, and the next step
            // starts over.
            if (m_baseCar.pelvaLix.speedMPS > m_flippedSpeed)
            {
                m_flipCandidate = false;
                return;
            }

            m_flippedPeriodTimer.Update(deltaTime);
        }
        else
        {
            if (!m_onGround)
            {
                m_flipCandidate = true;
                // A fully airborne car starts a candidate with Reset given
                // m_flyBeforeFlippedPeriod (4). A slow grounded car calls Reset with no argument
                // on the timer built with m_flippedPeriod (1).
                m_flippedPeriodTimer.Reset(m_flyBeforeFlippedPeriod);
                return;
            }

            if (m_baseCar.pelvaLix.speedMPS > m_flippedSpeed)
                return;

            m_flipCandidate = true;
            m_flippedPeriodTimer.Reset();
        }
    }

    private void FlippedCallback()
    {
        m_flipped = true;
    }
}
