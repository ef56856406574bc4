/*
 * Feeds a pedal and steering overlay each frame from the player's car. OnActivate shows it only
 * when the pedals indicator preference is on and a car exists, and it registers an r_input console
 * command that toggles momentVisible. LateUpdate then writes steering and pedal properties for
 * binding, and in that mode also aligning moment and controller indices. SetCar can override which
 * car is read; clearing it, as OnDeactivate does, makes LateUpdate fall back to the player's car.
 */
using Binding;
using Rewired;
using PelvaLix;
using UnityStandardAssets.CrossPlatformInput;
using System;
using DI;
using GameInput;
using Binding.Base;
using UnityEngine;

public class UIInputOverlayContext : BaseBindingBehaviourTarget
{
    public FloatProperty steerLI = new FloatProperty(), steerRI = new FloatProperty(), steer = new FloatProperty();
    public FloatProperty momentLI = new FloatProperty(), momentRI = new FloatProperty();
    public BoolProperty momentVisible = new BoolProperty();
    public StringProperty steerCtrlID = new StringProperty(), fxCtrlID = new StringProperty();

    public FloatProperty clutchI = new FloatProperty(), clutch = new FloatProperty();
    public FloatProperty brakeI = new FloatProperty(), brake = new FloatProperty();
    public FloatProperty accelI = new FloatProperty(), accel = new FloatProperty();
    public FloatProperty handbrakeI = new FloatProperty(), handbrake = new FloatProperty();

    [Dependency]
    protected GamePrefs m_prefs;
    protected PrefsModels.GlobalModel m_globals;
    private RaceCar m_car;

    private BoolProperty m_showInputWhiteHandle = new BoolProperty(true);

    private const string NO_INPUT_VAL = "X";  // when there is no input from external device

    public static UIInputOverlayContext instance { get; private set; }

    protected override void OnActivate()
    {
        base.OnActivate();
        if (m_prefs.globals.pedalsIndicator)
        {
            m_car = PlayerCarControl.instance.car;
            if (!m_car)
                return;

            GameConsole.SetCmd("r_input", () =>
            {
                int mod;
                int.TryParse(GameConsole.cmdArgs[1], out mod);
                // Only an argument that parses to exactly 11 turns the mode on; any other value,
                // or text that fails to parse and so gives 0, turns it off.
                momentVisible.value = mod == 11;
            }, GameConsole.Flags.None);

            if (!gameObject.activeInHierarchy)
                owner.Push<UIInputOverlayContext>();
        }
        else
            Hide();
    }

    protected override void OnDeactivate()
    {
        SetCar();
        base.OnDeactivate();
    }

    void Awake()
    {
        // Keeps the first instance; later copies do not replace it, and OnDestroy clears it only
        // when it is this one.
        if (instance == null)
            instance = this;
    }

    protected override void OnDestroy()
    {
        if (instance == this)
            instance = null;
        base.OnDestroy();
    }

    public void SetCar(RaceCar car = null, bool showInputHandle = true)
    {
        m_car = car;
        m_showInputWhiteHandle.value = showInputHandle;
    }

    protected override bool OnEscape()
    {
        return false;
    }
    
    public void LateUpdate()
    {
        var player = PlayerCarControl.instance;
        if (player == null) return;

        if(!m_car)
            m_car = player.car;

        if (!m_car)
            return;

        var pelvaLixPhys = m_car.pelvaLix;
        if (!pelvaLixPhys)
            return;

        var gameInput = InputManager.instance;

        if (gameInput == null)
            return;

        steer.value = gameInput.GetActionValue(GameInput.ActionType.Turn);

        if (momentVisible.value)
        {
            clutch.value = gameInput.GetActionValue(GameInput.ActionType.Clutch);
            brake.value = gameInput.GetActionValue(GameInput.ActionType.Brake);
            accel.value = gameInput.GetActionValue(GameInput.ActionType.Accelerate);
            handbrake.value = gameInput.GetActionValue(GameInput.ActionType.HandBrake);
        }
        else
        {
            clutch.value = pelvaLixPhys.clutch;
            brake.value = pelvaLixPhys.brake;
            accel.value = pelvaLixPhys.accelerate;
            handbrake.value = pelvaLixPhys.handbrake;
        }

        // Splits signed steer into two non-negative halves: steer 0.3 gives 0.3 and 0, and steer
        // -0.4 gives 0 and 0.4.
        steerLI.value = Mathf.Max(0, pelvaLixPhys.GetSteer());
        steerRI.value = -Mathf.Min(0, pelvaLixPhys.GetSteer());
        clutchI.value = pelvaLixPhys.clutch;
        brakeI.value = pelvaLixPhys.brake;
        accelI.value = pelvaLixPhys.accelerate;
        handbrakeI.value = pelvaLixPhys.handbrake;

        if (momentVisible.value)
        {
            momentLI.value = Mathf.Max(0, pelvaLixPhys.steerAlignMom);
            momentRI.value = -Mathf.Min(0, pelvaLixPhys.steerAlignMom);

            var ctrl = ReInput.controllers;
            if (ctrl == null) return;
            var ctrlsList = ctrl.Controllers;
            if (ctrlsList == null) return;

            // IndexOf yields -1 when the device or its controller is null or not listed, which
            // shows NO_INPUT_VAL; otherwise the controller's position in the list is shown.
            int idx = ctrlsList.IndexOf(gameInput.CurSteeringDevice?.rewiredController);
            steerCtrlID.value = idx >= 0 ? UIUtils.NumToString((uint)idx) : NO_INPUT_VAL;

            idx = ctrlsList.IndexOf(gameInput.CurFXDevice?.rewiredController);
            fxCtrlID.value = idx >= 0 ? UIUtils.NumToString((uint)idx) : NO_INPUT_VAL;
        }
    }
}
