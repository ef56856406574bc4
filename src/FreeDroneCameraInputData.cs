/*
 * Holds one frame of drone input shared between the component that writes it and the one that
 * reads it. Setting blockedInput to true zeroes the translation and height axes and releases the
 * rotate button. Any write to fovIndex raises fovChanged, which only code in the same assembly can
 * clear.
 */
using UnityEngine;

public class FreeDroneCameraInputData
{
    private bool m_blockedInput = false;
    public bool blockedInput
    {
        get { return m_blockedInput; }
        set
        {
            m_blockedInput = value;
            if(value)
            {
                movement = 0.0f;
                strafe = 0.0f;
                heightUp = 0.0f;
                heightDown = 0.0f;
                holdRotateButton = false;
            }

        }
    }

    public float movement = 0.0f;
    public float strafe = 0.0f;
    public float rotHorizontal = 0.0f;
    public float rotVertical = 0.0f;
    public float heightUp = 0.0f;
    public float heightDown = 0.0f;
    public bool turboMode = false;
    public bool holdRotateButton = false;
    public bool incFOV = false;
    public bool decFOV = false;
    public bool changeFOV = false;
    /// <summary>
    /// Stays true after any fovIndex write until code in this assembly resets it, so readers can
    /// tell whether the index was touched since then.
    /// </summary>
    public bool fovChanged { get; internal set; } = false;
    private int m_fovIndex = 0;
    public int fovIndex
    {
        get { return m_fovIndex; }
        set
        {
            m_fovIndex = value;
            fovChanged = true;
        }
    }
    public int changerFov = 0;
}
