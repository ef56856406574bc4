/*
 * Plays a gearbox sound whenever the car's gear value changes. It uses a lever event for manual
 * gearboxes and sequential events when the player has sequential transmission enabled. Optional
 * pad events mirror each sound for the local player when pad sound is supported and switched on.
 */
using UnityEngine;

public class FMODGearShifting : FMODBaseScript
{
    private const string defaultManualGearEvent = "event:/GameEvents/Gearbox/Lever/Default";
    private const string defaultAutoGearEvent   = "event:/GameEvents/Gearbox/Sequential/Default";
    private const string specialSeqGearEvent    = "event:/GameEvents/Gearbox/Sequential/1R";

    private int m_gearPrev;

    private FMODEventNode m_gearManualNode;
    private FMODEventNode m_gearManualNodePad; // pad for manual gearbox

    private FMODEventNode m_gearAutoNode;
    private FMODEventNode m_gearAutoNodePad; // pad for auto gearbox

    private FMODEventNode m_gearSequentialSpecialNode;
    private FMODEventNode m_gearSequentialSpecialNodePad; // pad for sequential gearbox

    private bool m_isSeqTransmissionAvailable;

    protected override bool OnEnableHandler()
    {
        // Recording the current gear here keeps the first update from treating the starting gear
        // as a shift.
        m_gearPrev = raceCar.pelvaLix.gear;

        CreateNode(ref m_gearManualNode, defaultManualGearEvent, voidSoundEvent);
        CreateNode(ref m_gearAutoNode, defaultAutoGearEvent, voidSoundEvent);
        CreateNode(ref m_gearSequentialSpecialNode, specialSeqGearEvent, voidSoundEvent);

        return base.OnEnableHandler();
    }

    private void Start() // called by MonoBehaviour
    {
        // Pad events are created only for the local player. An event that does not exist leaves
        // its field null, which UpdateSound checks before starting it.
        if (raceCar.isLocalPlayer && SoundController.isPadSoundSupported)
        {
            m_gearManualNodePad = CreateNodeIfExist("event:/GameEvents/Gearbox/Lever/DefaultPad");
            m_gearAutoNodePad = CreateNodeIfExist("event:/GameEvents/Gearbox/Sequential/DefaultPad");
            m_gearSequentialSpecialNodePad = CreateNodeIfExist("event:/GameEvents/Gearbox/Sequential/1RPad");
        }

        // Sequential mode needs both car support and the saved per-car preference.
        m_isSeqTransmissionAvailable = raceCar != null &&
            raceCar.isSequentialTransmissionAvailable &&
            m_prefs.carSettings.GetSeqTransmision(raceCar.carId, raceCar.profileMetaInfo.name);
    }

    protected override void UpdateSound(float dt)
    {
        int gear = raceCar.pelvaLix.gear;
        if (gear != m_gearPrev)
        {
            BaseState current = States.mainCurrent;
            // Shifts in the dyno or garage menus, or with no current state, make no sound. They
            // still update m_gearPrev below, so they are not replayed later.
            if (current != null && !(current is DynoMenuState) && !(current is GarageGUIState))
            {
                bool padEnabled = m_prefs != null && m_prefs.globals.padSound;

                // Send custom event instead of default
                if (m_isSeqTransmissionAvailable)
                {
                    // Example: 0 to 1 or 0 to -1 plays the special event, 2 to 1 plays the
                    // ordinary sequential one, and a change to gear 0 is silent.
                    if (Mathf.Abs(gear) == 1 && m_gearPrev != 2)
                    {
                        m_gearSequentialSpecialNode.Start();
                        if (padEnabled && m_gearSequentialSpecialNodePad != null) m_gearSequentialSpecialNodePad.Start();
                    }
                    else if (gear != 0)
                    {
                        m_gearAutoNode.Start();
                        if (padEnabled && m_gearAutoNodePad != null) m_gearAutoNodePad.Start();
                    }
                }
                else
                {
                    // Without sequential mode every gear change, including to gear 0, plays the
                    // lever sound.
                    m_gearManualNode.Start();
                    if (padEnabled && m_gearManualNodePad != null) m_gearManualNodePad.Start();
                }
            }

            m_gearPrev = gear;
        }

        base.UpdateSound(dt);
    }
}
