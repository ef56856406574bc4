/*
 * Plays impact and sliding sounds for a car from Unity collision callbacks. On enable it creates
 * an impact event with Velocity and Mass parameters and a slip event with a Velocity parameter,
 * then lets the base class place them. OnCollisionEnter drives impacts from the relative velocity
 * and contact angle. OnCollisionStay and OnCollisionExit start, feed and fade the slide sound.
 * Layers in the exclusion mask are ignored, and light rigidbodies are ignored for sliding.
 */
using UnityEngine;
using FMOD.Studio;

public class FMODCarCollideSound : FMODBaseScript
{
    [System.Serializable]
    public class SoundsParams
    {
        public float crashVelocityFactor = 0.08f;

        public float heavyCrashThreshold = 0.8f;
    }

    /// <summary>
    /// Relative speed below which a staying contact never asks for the slide sound; the check uses
    /// the literal 4f.
    /// </summary>
    private const float MIN_VELOCITY_TO_SOUND = 4f;

    [SerializeField]
    private SoundsParams m_soundParams;

    [SerializeField]
    private LayerMask m_exclude;

    private const string defaultImpact = "event:/GameEvents/Crash/Impact";

    private const string defaultSlide = "event:/GameEvents/Crash/Slip";

    private FMODEventNode m_collisionHitNode;

    private FMODEventNode m_collisionSlideNode;

    private FMODEventNode.Parameter m_hitVelocityParam;

    private FMODEventNode.Parameter m_hitMassParam;

    private FMODEventNode.Parameter m_slideVelocityParam;

    /// <summary>
    /// Frame and speed of the last handled stay contact, used to keep only the strongest contact in
    /// each frame.
    /// </summary>
    private int m_lastUpdateFrame;

    private float m_lastUpdateVelocity;

    public void GetParamsFrom(CarCollideEffects carCollideEffects)
    {
        m_soundParams = new SoundsParams();
        m_soundParams.crashVelocityFactor = carCollideEffects.soundParams.crashVelocityFactor;
        m_soundParams.heavyCrashThreshold = carCollideEffects.soundParams.heavyCrashThreshold;
        // -2049 is ~(1 << 11), so layer 11 is cleared from the copied mask and collisions on that
        // layer are not excluded.
        m_exclude = (int)carCollideEffects.excludeMask & -2049;
    }

    protected override bool OnEnableHandler()
    {
        if (CreateNode(ref m_collisionHitNode, "event:/GameEvents/Crash/Impact", "event:/GameEvents/Void"))
        {
            m_hitVelocityParam = m_collisionHitNode.RegisterParameter("Velocity");
            m_hitMassParam = m_collisionHitNode.RegisterParameter("Mass");
        }
        if (CreateNode(ref m_collisionSlideNode, "event:/GameEvents/Crash/Slip", "event:/GameEvents/Void"))
        {
            m_slideVelocityParam = m_collisionSlideNode.RegisterParameter("Velocity");
        }
        return base.OnEnableHandler();
    }

    private void OnCollisionStay(Collision collInfo)
    {
        if (!base.isEnabled || ((1 << collInfo.gameObject.layer) & (int)m_exclude) != 0 || collInfo.contactCount == 0)
        {
            return;
        }
        Rigidbody rigidbody = collInfo.rigidbody;
        if (IsSmallObjectCollision(rigidbody))
        {
            return;
        }
        ContactPoint contact = collInfo.GetContact(0);
        float magnitude = collInfo.relativeVelocity.magnitude;
        // Several stay callbacks can arrive in one frame. A later one with equal or lower speed is
        // ignored, so the slide follows the hardest contact.
        if (m_lastUpdateFrame == Time.frameCount && m_lastUpdateVelocity >= magnitude)
        {
            return;
        }
        m_lastUpdateFrame = Time.frameCount;
        m_lastUpdateVelocity = magnitude;
        bool flag = magnitude >= 4f;
        if (flag)
        {
            Vector3 a = collInfo.relativeVelocity * (1f / magnitude);
            // The slide is wanted unless the velocity lies exactly along the contact normal. A
            // |dot| of 1 gives 1 - 1 = 0 and no slide, while a glancing |dot| of 0.6 gives 0.4 >
            // 0.
            flag = 1f - Mathf.Clamp01(Mathf.Abs(Vector3.Dot(a, contact.normal))) > 0f;
        }
        // Velocity is still fed to a slide that is already playing, so the parameter keeps
        // tracking the contact until the stop takes effect.
        if (flag || m_collisionSlideNode.IsPlaying())
        {
            m_slideVelocityParam.SetValue(magnitude);
        }
        UpdateSlidePlayState(flag);
    }

    private void UpdateSlidePlayState(bool needPlay)
    {
        bool flag = m_collisionSlideNode.IsPlaying();
        if (needPlay != flag)
        {
            if (needPlay)
            {
                m_collisionSlideNode.Start();
            }
            else
            {
                m_collisionSlideNode.Stop(STOP_MODE.ALLOWFADEOUT);
            }
        }
    }

    private void OnCollisionEnter(Collision collInfo)
    {
        if (!base.isEnabled || ((1 << collInfo.gameObject.layer) & (int)m_exclude) != 0 || collInfo.contactCount == 0)
        {
            return;
        }
        ContactPoint contact = collInfo.GetContact(0);
        float magnitude = collInfo.relativeVelocity.magnitude;
        float num = 0f;
        if (magnitude > 0f)
        {
            // Strength example: factor 0.08 and speed 3 give clamp01(3 × 0.08 × 3) = 0.72. A
            // contact angle with |dot| 0.5 is raised to the 0.7 floor, giving 0.504. Any positive
            // speed with a positive factor therefore yields a positive strength.
            num = Mathf.Clamp01(magnitude * m_soundParams.crashVelocityFactor * 3f);
            Vector3 a = collInfo.relativeVelocity * (1f / magnitude);
            num *= Mathf.Clamp(Mathf.Abs(Vector3.Dot(a, contact.normal)), 0.7f, 1f);
        }
        if (num > 0f)
        {
            m_hitVelocityParam.SetValue(magnitude);
            Rigidbody rigidbody = collInfo.rigidbody;
            // A collider without a Rigidbody, such as static scenery, is reported with a mass of
            // 99999.
            m_hitMassParam.SetValue((rigidbody == null) ? 99999f : rigidbody.mass);
            if (!m_collisionHitNode.IsPlaying())
            {
                m_collisionHitNode.Start();
            }
        }
        else
        {
            m_hitVelocityParam.SetValue(0f);
        }
    }

    /// <summary>
    /// Leaving any contact fades the slide out even if other contacts remain; a following stay
    /// callback can start it again.
    /// </summary>
    private void OnCollisionExit(Collision collInfo)
    {
        if (base.isEnabled)
        {
            UpdateSlidePlayState(needPlay: false);
        }
    }

    /// <summary>
    /// Bodies lighter than 30 mass units count as small. A collider with no Rigidbody is never
    /// small.
    /// </summary>
    private bool IsSmallObjectCollision(Rigidbody rb)
    {
        if (rb != null)
        {
            return rb.mass < 30f;
        }
        return false;
    }
}
