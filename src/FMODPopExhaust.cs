/*
 * Owns a car's back-fire and rev-limiter events. Play and PlayRevLimit start them on demand, and
 * each sound update maps engine RPM onto the back-fire Power parameter.
 */
using UnityEngine;

public class FMODPopExhaust : FMODBaseScript
{
    private const string defaultPopEvent = "event:/GameEvents/Back-fire/Default";
    private const string defaultRevEvent = "event:/GameEvents/RevLimit/Default";

    private FMODEventNode m_popInstance;
    private FMODEventNode.Parameter m_powerParam;

    private FMODEventNode m_revInstance;

    protected override bool OnEnableHandler()
    {
        if (!raceCar)
            return false;

        RefreshSound();
        // The rev-limit event uses the car-named path template, with defaultRevEvent passed as the
        // fallback.
        CreateCarNamedNode(ref m_revInstance, "event:/GameEvents/Cars/{0}/RevLimit", defaultRevEvent);

        return base.OnEnableHandler();
    }

    public void RefreshSound() // used from parent FMODCarScript
    {
        bool isSwap = !raceCar.swap.isStockEngine && !string.IsNullOrEmpty(raceCar.swap.meta.sound);
        string metaProfileSound = isSwap ? raceCar.swap.meta.sound : raceCar.metaInfo.name;
        string templatePath = isSwap ? SWAP_SOUND_TEMPLATE : CAR_SOUND_TEMPLATE;

        // The previous back-fire instance is released first, so a repeated refresh replaces it
        // rather than adding another.
        m_popInstance?.Release();
        if (CreateCustomCarNamedNode(ref m_popInstance, templatePath, metaProfileSound, "Back-fire", defaultPopEvent))
            m_powerParam = m_popInstance.RegisterParameter("Power");
    }

    public void Play()
    {
        m_popInstance.Start();
    }

    public void PlayRevLimit()
    {
        m_revInstance.Start();
    }

    protected override void UpdateSound(float dt)
    {
        base.UpdateSound(dt);

        float rpm = raceCar.pelvaLix.rpm;
        // Example: 4000 RPM gives (4000 - 2000) / 4000 = 0.5, and 6000 or more gives 1. At 2000 or
        // below the parameter keeps its last value.
        if (rpm > 2000f)
            m_powerParam.SetValue(Mathf.Clamp01((rpm - 2000) / 4000)); // crutch
    }
}
