using System.Linq;
using DI;
using GameInput;
using Rewired;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    // CmdList lists the player's commands; a var set from the console is saved to game.cfg and read at the next start
    [Fact]
    public void ConsoleListsCommandsAndKeepsAVarAfterARestart()
    {
        string folder = GameSession.NewDataFolder();
        GameSession.Boot(folder);

        GameConsole.UserCommand("CmdList");
        var list = GameConsole.display.SkipWhile(l => l != "--- Cmd List ---").ToList();
        Assert.Equal("--- end of Cmd List ---", list.Last());
        Assert.Contains("r_fov", list);
        Assert.Contains("exec", list);
        Assert.DoesNotContain("giveall", list);
        GameConsole.UserCommand("Clear");
        Assert.Empty(GameConsole.display);

        GameConsole.UserCommand("r_fov 75");
        OpenSettings(null, panel => panel.GoToGameSettings()); // the main menu saves the console's vars as it closes
        GameConsole.SetVar("r_fov", "60"); // a new process starts from the defaults
        GameSession.Boot(folder);

        Assert.Equal(75, GameConsole.Int["r_fov"]);
        GameConsole.UserCommand("r_fov 60"); // game.cfg is where the process keeps it, for the next tests too
        OpenSettings(null, panel => panel.GoToGameSettings());
    }

    // a game setting changed on its page is saved as the page closes, kept after a restart, and the confirmed reset restores it
    [Fact]
    public void GameSettingIsKeptAfterARestartAndResetRestoresIt()
    {
        string folder = GameSession.NewDataFolder();
        var settings = OpenSettings(folder, panel => panel.GoToGameSettings()) as UIGeneralSettingsContext;
        Assert.True(DependencyInjector.Resolve<GamePrefs>().globals.showGhost);
        Select(settings.gameSettingsList, LocalizationKeys.settings_game_sghost.Localized());
        settings.NavigationLeft();
        settings.NavCancel();
        Assert.IsType<UIMainMenuContext>(GameSession.owner.topContext);
        PlayerLoop.RunFrames(60);

        settings = OpenSettings(folder, panel => panel.GoToGameSettings()) as UIGeneralSettingsContext;
        Assert.False(DependencyInjector.Resolve<GamePrefs>().globals.showGhost);
        settings.NavReset();
        Answer(LocalizationKeys.Ok.Localized());

        Assert.True(DependencyInjector.Resolve<GamePrefs>().globals.showGhost);
        Assert.True(((ToggleListSettingsItem)Select(settings.gameSettingsList, LocalizationKeys.settings_game_sghost.Localized())).value);
    }

    // the devices are listed; a steering assist changed on the advanced page reaches the simulator, the next run
    // drives with it, and the reset restores it; the wheel's own lines show when the wheel is chosen
    [Fact]
    public void SteeringAssistReachesTheSimulatorAndResets()
    {
        var pad = ReInput.AddGamepad();
        try
        {
            string folder = GameSession.NewDataFolder();
            var input = OpenSettings(folder, panel => panel.GoToInputSettings()) as UIInputSettingsContext;
            var devices = input.GetComponentInChildren<SettingsDevicesList>();
            Assert.Equal(new[] { ControllerType.Keyboard, ControllerType.Joystick }, devices.items.Select(d => d.device.rewiredType));

            input.SwitchToDevicesAdvanced();
            float setup = ControlsSetup.instance.GetBuildInParamFloat(SteeringMode.Buttons, PelvaLix.ParamFloat.tireLimitAssist);
            var stabilization = (TrackListSettingsItem)Select(input.advancedSettingsList, LocalizationKeys.settings_input_stabilization.Localized());
            Assert.Equal(setup, stabilization.value, 3);
            input.NavigateRight();
            input.NavCancel();
            Assert.Equal(setup + 0.1f, PelvaLix.Simulator.GetParamFloat(PelvaLix.ParamFloat.tireLimitAssist), 3);

            GameSession.Boot(folder);
            Assert.True(GameSession.RunUntil(() => Object.FindObjectOfType<GarageCar3dViewContext>().allCarLoaded));
            ((UIMainMenuContext)GameSession.owner.topContext).GoToDriftRaces();
            PlayerLoop.RunFrames(2);
            ((UISelectorTrackContext)GameSession.owner.topContext).OnSelect();
            Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UILoadingScreenContext loading && loading.loaded.value));
            ((UILoadingScreenContext)GameSession.owner.topContext).OnContinueClick();
            Assert.True(GameSession.RunUntil(() => PlayerCarControl.instance.controlEnabled && ((BaseRaceModeState)States.current).isRaceRunning));
            Assert.Equal(setup + 0.1f, PelvaLix.Simulator.GetParamFloat(PelvaLix.ParamFloat.tireLimitAssist), 3);
            Tap(KeyboardKeyCode.Escape);
            ((UIInGameMenuContext)GameSession.owner.topContext).OnExitToTheGarageClick();
            Assert.True(GameSession.RunUntil(() => States.current is GarageGUIState && GameSession.owner.topContext is UIMainMenuContext));

            input = OpenSettings(null, panel => panel.GoToInputSettings()) as UIInputSettingsContext;
            input.SwitchToDevicesAdvanced();
            input.ResetAdditional();
            Answer(LocalizationKeys.Ok.Localized());
            Select(input.advancedSettingsList, LocalizationKeys.settings_input_controller_type.Localized());
            input.NavigateRight();
            input.NavigateRight();
            Assert.Contains(input.advancedSettingsList.items, i => i.title == LocalizationKeys.settings_input_feedback.Localized());
            input.NavigateLeft();
            input.NavigateLeft();
            input.NavCancel();
            Assert.Equal(setup, PelvaLix.Simulator.GetParamFloat(PelvaLix.ParamFloat.tireLimitAssist), 3);
        }
        finally
        {
            ReInput.RemoveJoystick(pad);
        }
    }

    // a polled key becomes the action's bind and drives it; a key in use is refused once, then taken; binds survive a restart
    [Fact]
    public void KeyBoundInTheBindsScreenDrivesItsActionAndIsKept()
    {
        string folder = GameSession.NewDataFolder();
        var input = OpenSettings(folder, panel => panel.GoToInputSettings()) as UIInputSettingsContext;
        input.NavSelect();
        PlayerLoop.RunFrames(3);
        var binds = (UIInputBindsSettingsContext)GameSession.owner.topContext;
        var list = binds.GetComponentInChildren<SettingsInputList>();
        InputManager manager = InputManager.instance;
        Assert.Equal(new[] { "Left Arrow", "Right Arrow" }, list.items.Where(i => i.action.actionType == ActionType.Turn).Select(i => i.GetElementName()));

        Poll(binds, list, ActionType.PrevCamera, KeyboardKeyCode.P);
        Assert.Equal("P", manager.GetActionBinds(ActionType.PrevCamera));
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.P, true);
        Assert.True(GameSession.RunUntil(() => manager.IsActionPressed(ActionType.PrevCamera), 10));
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.P, false);
        PlayerLoop.RunFrames(10);

        Poll(binds, list, ActionType.HideUI, KeyboardKeyCode.C);
        Assert.IsType<UIPollingInputDialogContext>(GameSession.owner.topContext);
        Assert.Equal("C", manager.GetActionBinds(ActionType.NextCamera));
        PlayerLoop.RunFrames(10);
        Tap(KeyboardKeyCode.C);
        Assert.Equal("C", manager.GetActionBinds(ActionType.HideUI));
        Assert.Equal("NONE", manager.GetActionBinds(ActionType.NextCamera));

        binds.NavCancel();
        ((UIInputSettingsContext)GameSession.owner.topContext).NavCancel();
        GameSession.Boot(folder);
        Assert.Equal("P", InputManager.instance.GetActionBinds(ActionType.PrevCamera));
        Assert.Equal("C", InputManager.instance.GetActionBinds(ActionType.HideUI));
    }

    // keys and a pad's stick drive actions through their binds: press, hold, release and value; the pad becomes the steering device
    [Fact]
    public void DevicesDriveActionsThroughTheirBinds()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        var pad = ReInput.AddGamepad();
        try
        {
            InputManager input = InputManager.instance;
            Keyboard keys = ReInput.controllers.Keyboard;
            keys.SetKey(KeyboardKeyCode.UpArrow, true);
            Assert.True(GameSession.RunUntil(() => input.IsActionPressed(ActionType.Accelerate), 10));
            PlayerLoop.RunFrames(5);
            Assert.True(input.IsActionHold(ActionType.Accelerate));
            Assert.False(input.IsActionPressed(ActionType.Accelerate));
            Assert.Equal(1f, input.GetActionValue(ActionType.Accelerate));
            keys.SetKey(KeyboardKeyCode.UpArrow, false);
            Assert.True(GameSession.RunUntil(() => input.IsActionReleased(ActionType.Accelerate), 10));
            Assert.Equal(0f, input.GetActionValue(ActionType.Accelerate));

            pad.SetAxis("Left Stick X", -0.6f);
            PlayerLoop.RunFrames(5);
            Assert.Equal(-0.6f, input.GetActionValue(ActionType.Turn), 3);
            Assert.Equal(GameInput.DeviceType.Gamepad, input.CurSteeringDeviceType);
        }
        finally
        {
            ReInput.RemoveJoystick(pad);
        }
    }

    // the top screen's hotkey fires on a press and repeats while held; under a blocking dialog it does not fire
    [Fact]
    public void TopScreenHotkeyFiresAndABlockerStopsIt()
    {
        var settings = OpenSettings(GameSession.NewDataFolder(), panel => panel.GoToGameSettings()) as UIGeneralSettingsContext;
        var list = settings.gameSettingsList;
        Assert.True(GameSession.RunUntil(() => !HotkeyManager.IsSleeping()));
        GameSession.WaitForStartScreen();

        Tap(KeyboardKeyCode.DownArrow);
        Assert.Equal(1, list.selectedIndex);
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.DownArrow, true);
        PlayerLoop.RunFrames(60);
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.DownArrow, false);
        PlayerLoop.RunFrames(2);
        int held = list.selectedIndex;
        Assert.InRange(held, 3, list.GetCount() - 1);

        settings.NavReset();
        Assert.IsType<UIBaseDialogContext>(GameSession.owner.topContext);
        Tap(KeyboardKeyCode.DownArrow);
        Assert.Equal(held, list.selectedIndex);
    }

    // a wheel picks its force-feedback backend by vendor, and while the player drives the steering force reaches it,
    // at the console's ffb_force strength on DirectInput; the pause menu and leaving the race stop it
    [Fact]
    public void ForceFeedbackReachesTheWheelWhileDriving()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        var support = Object.FindObjectOfType<WheelForceFeedbackSupport>();
        string[] axes = { "Wheel", "Accelerator", "Brake", "Clutch" };
        var logitech = ReInput.AddJoystick("Logitech G29 Driving Force Racing Wheel", new[] { "Button 1" }, axes, "046d-c24f");
        Assert.IsType<LogitechFeedback>(support.currentFeedbackSystem);
        ReInput.RemoveJoystick(logitech);
        var wheel = ReInput.AddJoystick("Thrustmaster T300 Racing Wheel", new[] { "Button 1" }, axes, "044f-b66e");
        try
        {
            // the DirectInput force's strength in percent, from the console (the settings' force is 0.8)
            GameConsole.UserCommand("ffb_force 30");
            var feedback = Assert.IsType<DirectInputFeedback>(support.currentFeedbackSystem);
            Assert.True(GameSession.RunUntil(() => Object.FindObjectOfType<GarageCar3dViewContext>().allCarLoaded));
            ((UIMainMenuContext)GameSession.owner.topContext).GoToDriftRaces();
            PlayerLoop.RunFrames(2);
            ((UISelectorTrackContext)GameSession.owner.topContext).OnSelect();
            Assert.True(GameSession.RunUntil(() => States.current is DriftRaceModeState));
            var race = (DriftRaceModeState)States.current;
            var loading = race.contextOwner.Get<UILoadingScreenContext>();
            Assert.True(GameSession.RunUntil(() => loading.loaded.value));
            loading.OnContinueClick();
            Assert.True(GameSession.RunUntil(() => race.isRaceRunning && PlayerCarControl.instance.controlEnabled));
            Assert.Equal(0f, feedback.forceOutput);

            wheel.SetAxis("Accelerator", 1f);
            wheel.SetAxis("Wheel", 0.5f);
            PlayerLoop.RunFrames(120);

            float align = race.userCar.pelvaLix.steerAlignMom;
            Assert.NotEqual(0f, align);
            Assert.InRange(feedback.forceOutput / align, 0.15f, 0.3f);

            Tap(KeyboardKeyCode.Escape);
            PlayerLoop.RunFrames(10);
            Assert.Equal(0f, feedback.forceOutput);
            ((UIInGameMenuContext)GameSession.owner.topContext).OnExitToTheGarageClick();
            Assert.True(GameSession.RunUntil(() => States.current is GarageGUIState));
            PlayerLoop.RunFrames(10);
            Assert.Equal(0f, feedback.forceOutput);
        }
        finally
        {
            GameConsole.UserCommand("ffb_force 0");
            ReInput.RemoveJoystick(wheel);
        }
    }

    // boots (or reuses the running game) and opens a settings screen from the main menu's settings tab
    static BaseContext OpenSettings(string folder, System.Action<UISettingsButtonsPanelContext> open)
    {
        if (folder != null)
            GameSession.Boot(folder);
        var menu = (UIMainMenuContext)GameSession.owner.topContext;
        menu.OnSwitchToSettings();
        PlayerLoop.RunFrames(2);
        open(menu.settingsBtnsPanel);
        PlayerLoop.RunFrames(2);
        return GameSession.owner.topContext;
    }

    static BaseListSettingsItem Select(SettingsGameList list, string title)
    {
        list.selectedIndex = list.items.FindIndex(i => i.title == title);
        return list.GetSelectedItem();
    }

    static void Answer(string button)
    {
        var dialog = (UIBaseDialogContext)GameSession.owner.topContext;
        dialog.buttons.First(b => b.text.value == button).OnClick();
        PlayerLoop.RunFrames(2);
    }

    // selects the action's line, starts polling and presses the key
    static void Poll(UIInputBindsSettingsContext binds, SettingsInputList list, ActionType action, KeyboardKeyCode key)
    {
        list.selectedIndex = list.items.FindIndex(i => i.action.actionType == action);
        binds.NavSelect();
        PlayerLoop.RunFrames(3);
        Tap(key);
    }

    static void Tap(KeyboardKeyCode key)
    {
        ReInput.controllers.Keyboard.SetKey(key, true);
        PlayerLoop.RunFrames(2);
        ReInput.controllers.Keyboard.SetKey(key, false);
        PlayerLoop.RunFrames(2);
    }
}
