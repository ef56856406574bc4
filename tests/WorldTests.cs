using System.Linq;
using System.Reflection;
using Binding.Components;
using PelvaLix;
using Rewired;
using HUD;
using TrackLayout;
using TrackLayout.Data;
using UnityEngine;
using Xunit;

public class WorldTests
{
    // a race from the main menu: the track selector's start (drift races or training), past the loading screen
    static BaseRaceModeState StartRace(string dataFolder = null, bool training = false, bool night = false, bool boot = true)
    {
        if (boot)
            GameSession.Boot(dataFolder ?? GameSession.NewDataFolder());
        Assert.True(GameSession.RunUntil(() => Object.FindObjectOfType<GarageCar3dViewContext>().allCarLoaded));
        var menu = (UIMainMenuContext)GameSession.owner.topContext;
        if (training)
            menu.GoToTraining();
        else
            menu.GoToDriftRaces();
        PlayerLoop.RunFrames(2);
        var selector = (UISelectorTrackContext)GameSession.owner.topContext;
        if (night)
            selector.OnChangeNightMode();
        selector.DoLoadRace(DI.DependencyInjector.Resolve<GamePrefs>().globals.lastTrackId);
        return ContinueToRace();
    }

    // the loaded race started from its loading screen
    static BaseRaceModeState ContinueToRace()
    {
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UILoadingScreenContext l && l.loaded.value));
        ((UILoadingScreenContext)GameSession.owner.topContext).OnContinueClick();
        var race = (BaseRaceModeState)States.current;
        Assert.True(GameSession.RunUntil(() => race.isRaceRunning));
        return race;
    }

    // the car driven straight ahead at a speed for a number of frames
    static void Drive(RaceCar car, float speed, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            car.pelvaLix.velocity = car.transform.forward * speed;
            PlayerLoop.RunFrames(1);
        }
    }

    // a key pressed and let go, as the player would
    static void Press(KeyboardKeyCode key)
    {
        ReInput.controllers.Keyboard.SetKey(key, true);
        PlayerLoop.RunFrames(2);
        ReInput.controllers.Keyboard.SetKey(key, false);
        PlayerLoop.RunFrames(2);
    }

    // a click on the shown hint button or dialog button with the text
    static void ClickHint(string hint)
    {
        Object.FindObjectsOfType<ActionElementBinding>().Single(b => b.isActiveAndEnabled && b.hint.value == hint).OnClickNoEffect();
        PlayerLoop.RunFrames(2);
    }

    static void ClickDialogButton(string text)
    {
        Object.FindObjectsOfType<UI.DialogButton>().Single(b => b.isActiveAndEnabled && b.text.value == text).OnClick();
        PlayerLoop.RunFrames(2);
    }

    // the race left from its pause menu for the main menu, where the game writes its saves
    static void ExitToTheMainMenu()
    {
        if (!(States.current is InGameMenuState))
            Object.FindObjectOfType<UIRaceModeContext>().ShowPauseMenu();
        MenuOwner.Get<UIInGameMenuContext>().OnEndRaceClick();
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UIMainMenuContext));
        PlayerLoop.RunFrames(30);
    }

    static ContextOwner MenuOwner => ((BaseGameState)States.current).contextOwner;

    static T Private<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    // the race's track holds the start line, checkpoints and clip zones of its layout, on its centre line
    [Fact]
    public void RaceTrackIsBuiltFromItsLayout()
    {
        BaseRaceModeState race = StartRace();
        TrackLayoutData layout = SceneLoadController.current.layout;
        LegacyTrackContainer container = ConfigurationManager.instance.activeContainer;

        CheckpointData[] gates = layout.checkpoints.Where(c => c.type != CheckpointType.Start).ToArray();
        Assert.Equal(layout.checkpoints.Single(c => c.type == CheckpointType.Start).distance, container.startLine.distance);
        Assert.Equal(gates.Select(c => c.distance), container.checkpoints.Select(c => c.distance));
        foreach (Checkpoint checkpoint in container.checkpoints)
        {
            container.track.centerLine.SamplePoint(checkpoint.distance, out Vector3 onLine);
            Assert.InRange(Vector3.Distance(onLine, checkpoint.transform.position), 0f, 1f);
        }
        Assert.Equal(layout.clipZones.Select(z => (z.type, z.factor)), container.clipZones.Select(z => (z.zoneType, z.pointsFactor)));
        Assert.Equal(layout.spawnPoints.Length, container.startPositions.Count);

        // the car's place on the centre line: moved along the road by 10 m, its distance grows by 10 m
        var place = race.userCar.GetComponent<PositionOnSpline>();
        float before = place.distanceAlongCenterLine;
        Drive(race.userCar, 10f, 60);
        Assert.True(place.isInsideTrack);
        Assert.InRange(place.GetDistanceBetweenPositions(place.distanceAlongCenterLine, before), 9f, 11f);
    }

    // the finished run's replay plays, rewinds while held (and plays on when let go), scrubs to the slider's place,
    // and starts over at its end
    [Fact]
    public void ReplayOfTheFinishedRunPlaysAndScrubs()
    {
        BaseRaceModeState race = StartRace(null, true);
        Vector3 start = race.userCar.transform.position;
        Drive(race.userCar, 15f, 120);
        GameSession.owner.Get<UIRaceFreerideModeContext>().ShowPauseMenu();
        ((BaseGameState)States.current).contextOwner.Get<UIInGameMenuContext>().OnEndRaceClick();
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UIPostCombatContext));
        ((UIPostCombatContext)GameSession.owner.topContext).OnReplayClick();
        var replay = (UIViewingReplayContext)GameSession.owner.topContext;
        GhostPlayer ghost = Private<GhostPlayer>(replay, "m_ghostPlayer");
        Assert.Equal(CameraSwitch.ECameraType.Replay, CameraSwitch.instance.cameraType);
        Assert.InRange(ghost.length, 1.9f, 2.1f);

        PlayerLoop.RunFrames(30);
        float played = ghost.progress;
        Assert.InRange(played, 0.2f, 0.3f);
        Assert.InRange(Vector3.Distance(ghost.ghostCar.transform.position, start), 6f, 9f);
        replay.OnBackwardButtonPressEvent(true);
        PlayerLoop.RunFrames(5);
        replay.OnBackwardButtonPressEvent(false);
        Assert.True(ghost.progress < played - 0.1f);
        Assert.True(ghost.isPlaying);
        replay.OnForwardButtonPressEvent(true);
        PlayerLoop.RunFrames(10);
        replay.OnForwardButtonPressEvent(false);
        Assert.True(ghost.progress > played + 0.1f);

        // the slider dragged to the middle: the car is half way, the replay paused there
        replay.OnProgressSliderPointerDown();
        Private<Binding.FloatProperty>(replay, "m_progress").value = 0.5f;
        replay.OnProgressSliderPointerUp();
        PlayerLoop.RunFrames(5);
        Assert.False(ghost.isPlaying);
        Assert.InRange(Vector3.Distance(ghost.ghostCar.transform.position, start), 13f, 17f);

        replay.TogglePause();
        Assert.True(GameSession.RunUntil(() => ghost.progress == 0f, 200));
    }

    // the minimap scrolls with the car and draws it at its place, and hides when the setting is off
    [Fact]
    public void MinimapFollowsTheCarAndHidesByTheSetting()
    {
        BaseRaceModeState race = StartRace();
        var minimap = GameSession.owner.Get<UIHUDMiniMapContext>();
        Assert.True(minimap.isActive);
        PlayerLoop.RunFrames(2);
        UIMinimapItem carIcon = minimap.GetComponentsInChildren<UIMinimapItem>().Single(i => i.icon.host == race.userCar);
        Assert.Equal(3, minimap.GetComponentsInChildren<UIMinimapItem>().Count(i => i.icon.isCheckpoint));

        Vector2 before = carIcon.position;
        Drive(race.userCar, 10f, 60);
        var mapImage = Private<UnityEngine.UI.RawImage>(minimap, "m_mapImage");
        Assert.NotNull(mapImage.texture);
        float scale = mapImage.rectTransform.sizeDelta.x / Minimap.instance.boundsSize.x;
        Assert.InRange((carIcon.position - before).magnitude, 9f * scale, 11f * scale);

        var visible = Private<Binding.BoolProperty>(minimap, "m_visible");
        Assert.True(visible.value);
        DI.DependencyInjector.Resolve<GamePrefs>().globals.showMinimap = false;
        Assert.False(visible.value);
    }

    // the Graphics settings' vertical FOV reaches the chase view and their cockpit FOV the cockpit at the next
    // race start; the camera the player switches to and the cockpit height (above the car) and field of view set on
    // the camera customization screen are kept after a restart, and the height stays within the camera's limits
    [Fact]
    public void CameraChoiceAndCustomHeightAreKeptAfterRestart()
    {
        string folder = GameSession.NewDataFolder();
        // on the main menu's Graphics settings: the vertical FOV 60 to 65, the cockpit's 60 to 48
        GameSession.Boot(folder);
        var menu = (UIMainMenuContext)GameSession.owner.topContext;
        menu.OnSwitchToSettings();
        PlayerLoop.RunFrames(2);
        menu.settingsBtnsPanel.GoToGraphicsSettings();
        PlayerLoop.RunFrames(2);
        var graphics = (UIGeneralSettingsContext)GameSession.owner.topContext;
        graphics.gameSettingsList.selectedIndex = graphics.gameSettingsList.items.FindIndex(i => i.title == LocalizationKeys.settings_graphics_vfov.Localized());
        for (int i = 0; i < 5; i++)
            graphics.NavigationRight();
        graphics.gameSettingsList.selectedIndex++;
        for (int i = 0; i < 12; i++)
            graphics.NavigationLeft();
        graphics.NavCancel();

        BaseRaceModeState race = StartRace(folder, boot: false);
        Assert.IsType<RearCamera>(CameraSwitch.instance.FindActiveCamera());
        Vector3 chase = CameraSwitch.instance.transform.position - race.userCar.transform.position;
        Assert.True(Vector3.Dot(chase, race.userCar.transform.forward) < -3f);
        Assert.Equal(65f, Camera.main.fieldOfView);
        Press(KeyboardKeyCode.C);
        var cockpit = Assert.IsType<CockpitCamera>(CameraSwitch.instance.FindActiveCamera());
        Assert.Equal(48f, Camera.main.fieldOfView);
        Assert.Equal(cockpit.offset.y, Camera.main.transform.position.y - race.userCar.transform.position.y, 2);

        // in a race: pause menu, Settings, Graphics; the vertical FOV 65 to 70 reaches the chase view off screen
        GameSession.owner.Get<UIRaceDriftModeContext>().ShowPauseMenu();
        ClickHint(LocalizationKeys.screen_title_settings.Localized());
        MenuOwner.topContext.GetComponentInChildren<UISettingsButtonsPanelContext>().GoToGraphicsSettings();
        PlayerLoop.RunFrames(2);
        graphics = Assert.IsType<UIGeneralSettingsContext>(MenuOwner.topContext);
        graphics.gameSettingsList.selectedIndex = graphics.gameSettingsList.items.FindIndex(i => i.title == LocalizationKeys.settings_graphics_vfov.Localized());
        for (int i = 0; i < 5; i++)
            graphics.NavigationRight();
        graphics.NavCancel();
        PlayerLoop.RunFrames(2);
        ClickHint(LocalizationKeys.nav_hint_goto_back.Localized());
        MenuOwner.Get<UIInGameMenuContext>().OnResumeClick();
        Assert.True(GameSession.RunUntil(() => race.isRaceRunning && States.current == race));
        Assert.Equal(48f, Camera.main.fieldOfView);
        Press(KeyboardKeyCode.C);
        Assert.Equal(70f, Camera.main.fieldOfView);
        Press(KeyboardKeyCode.C);
        Assert.Equal(48f, Camera.main.fieldOfView);

        GameSession.owner.Get<UIRaceDriftModeContext>().ShowPauseMenu();
        ClickHint(LocalizationKeys.customization_cameras.Localized());
        var screen = Assert.IsType<UICameraCustomizationContext>(MenuOwner.topContext);
        float height = cockpit.offset.y;
        screen.NavigationRight();
        screen.NavigationRight();
        float raised = cockpit.offset.y;
        Assert.Equal(height + 0.1f, raised, 3);
        // down past the offsets and the pitch to the cockpit field of view, 48 to 52
        for (int i = 0; i < 4; i++)
            screen.NavDown();
        for (int i = 0; i < 4; i++)
            screen.NavigationRight();
        PlayerLoop.RunFrames(1);
        Assert.Equal(52f, Camera.main.fieldOfView);
        screen.NavCancel();
        ClickDialogButton(LocalizationKeys.Yes.Localized());
        Assert.IsType<UIInGameMenuContext>(MenuOwner.topContext);
        ExitToTheMainMenu();

        StartRace(folder);
        cockpit = Assert.IsType<CockpitCamera>(CameraSwitch.instance.FindActiveCamera());
        Assert.Equal(raised, cockpit.offset.y, 3);
        Assert.Equal(52f, Camera.main.fieldOfView);
        GameSession.owner.Get<UIRaceDriftModeContext>().ShowPauseMenu();
        ClickHint(LocalizationKeys.customization_cameras.Localized());
        screen = (UICameraCustomizationContext)MenuOwner.topContext;
        for (int i = 0; i < 30; i++)
            screen.NavigationRight();
        Assert.Equal(ScriptableSingleton<CameraCustomizerLimits>.instance.GetCockpitLimits(cockpit.identifier).offsetMax.y, cockpit.offset.y, 3);
    }

    // in free cam mode (the race HUD hidden) Space adds a trackside camera point (once per place) that is watched
    // from; the driving keys move the camera, not the car, to a place for another point, and the view key watches from
    // the points again; the points are there again after a restart, and not on another track
    [Fact]
    public void FreeCameraPointIsKeptAfterRestart()
    {
        string folder = GameSession.NewDataFolder();
        BaseRaceModeState race = StartRace(folder);
        var hud = GameSession.owner.Get<UIRaceDriftModeContext>();
        Press(KeyboardKeyCode.Z);
        var screen = GameSession.owner.Get<UIFreeCamContext>();
        Assert.True(screen.isActive);
        Assert.False(hud.isActive);
        Assert.Equal(CameraSwitch.ECameraType.Free, CameraSwitch.instance.cameraType);
        Vector3 point = CameraSwitch.instance.transform.position;
        Press(KeyboardKeyCode.Space);
        Press(KeyboardKeyCode.Space);
        Assert.Equal(1, screen.cameraList.GetCount());
        Drive(race.userCar, 15f, 60);
        Assert.Equal(point, CameraSwitch.instance.transform.position);

        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.DownArrow, true);
        PlayerLoop.RunFrames(30);
        Assert.Equal(0f, race.userCar.pelvaLix.brake);
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.DownArrow, false);
        PlayerLoop.RunFrames(2);
        Assert.InRange(Vector3.Distance(point, CameraSwitch.instance.transform.position), 3f, 10f);
        Press(KeyboardKeyCode.Space);
        Assert.Equal(2, screen.cameraList.GetCount());
        Press(KeyboardKeyCode.X);
        Assert.Equal(point, CameraSwitch.instance.transform.position);
        screen.NavCancel();
        Assert.False(screen.isActive);
        Assert.True(hud.isActive);
        Assert.Equal(CameraSwitch.ECameraType.Race, CameraSwitch.instance.cameraType);
        ExitToTheMainMenu();

        StartRace(folder);
        Press(KeyboardKeyCode.Z);
        screen = GameSession.owner.Get<UIFreeCamContext>();
        Assert.Equal(2, screen.cameraList.GetCount());
        Assert.Equal(point, screen.cameraList[0].position);
        PlayerLoop.RunFrames(2);
        Assert.Equal(point, CameraSwitch.instance.transform.position);
        Press(KeyboardKeyCode.Z);
        ExitToTheMainMenu();

        ((UIMainMenuContext)GameSession.owner.topContext).GoToDriftRaces();
        PlayerLoop.RunFrames(2);
        var tracks = (UISelectorTrackContext)GameSession.owner.topContext;
        TrackSubItem redRing = tracks.tracksList.items.SelectMany(i => i.subItems).Single(s => s?.track.scene == "RedRing");
        redRing.OnDoubleClick();
        ClickDialogButton(LocalizationKeys.ShopBuy.Localized());
        redRing.OnDoubleClick();
        ContinueToRace();
        Press(KeyboardKeyCode.Z);
        Assert.Equal(0, GameSession.owner.Get<UIFreeCamContext>().cameraList.GetCount());
    }

    // photo mode orbits the car with a mouse drag, and a shot goes to Steam's screenshots with the UI hidden
    [Fact]
    public void PhotoModeOrbitsTheCarAndSharesAShot()
    {
        BaseRaceModeState race = StartRace();
        GameSession.owner.Get<UIRaceDriftModeContext>().ShowPauseMenu();
        MenuOwner.Get<UIInGameMenuContext>().OnPhotoSessionClick();
        var photo = Assert.IsType<UIPhotoModeContext>(MenuOwner.topContext);
        Assert.Equal(CameraSwitch.ECameraType.PhotoSession, CameraSwitch.instance.cameraType);
        PlayerLoop.RunFrames(2);
        Vector3 car = race.userCar.transform.position;
        var probe = SceneLoadController.current.reflectionProbe;
        Assert.Equal(UnityEngine.Rendering.HighDefinition.ProbeSettings.Mode.Realtime, probe.mode);
        Assert.InRange(Vector3.Distance(probe.transform.position, car), 0f, 2f);
        Vector3 before = CameraSwitch.instance.transform.position - car;

        Input.SetMousePosition(new Vector3(100f, 100f, 0f));
        Input.SetMouseButton(0, true);
        for (int i = 1; i <= 20; i++)
        {
            Input.SetMousePosition(new Vector3(100f + i * 10f, 100f, 0f));
            PlayerLoop.RunFrames(1);
        }
        Input.SetMouseButton(0, false);
        PlayerLoop.RunFrames(2);
        Vector3 after = CameraSwitch.instance.transform.position - car;
        Assert.InRange(Vector3.Angle(before, after), 10f, 180f);
        Assert.Equal(before.magnitude, after.magnitude, 1);

        int taken = Steamworks.SteamScreenshots.Taken.Count;
        var bottomPanel = MenuOwner.Get<UIBottomPanelContext>();
        photo.MakeShot();
        PlayerLoop.RunFrames(1);
        Assert.False(bottomPanel.gameObject.activeSelf);
        Assert.True(GameSession.RunUntil(() => Steamworks.SteamScreenshots.Taken.Count == taken + 1, 20));
        PlayerLoop.RunFrames(2);
        Assert.Equal(1080, Steamworks.SteamScreenshots.Taken.Last().Height);
        Assert.True(bottomPanel.gameObject.activeSelf);

        // back to the pause menu and on with the race: the chase camera and the baked reflections again
        ClickHint(LocalizationKeys.nav_hint_goto_back.Localized());
        MenuOwner.Get<UIInGameMenuContext>().OnResumeClick();
        Assert.Same(race, States.current);
        Assert.IsType<RearCamera>(CameraSwitch.instance.FindActiveCamera());
        Assert.Equal(UnityEngine.Rendering.HighDefinition.ProbeSettings.Mode.Custom, probe.mode);
    }

    // the drone camera from the pause menu flies forward on its key while the car stays, and closing it goes back
    // to the pause menu and then to the race
    [Fact]
    public void DroneCameraFliesAndReturnsToTheRace()
    {
        BaseRaceModeState race = StartRace();
        GameSession.owner.Get<UIRaceDriftModeContext>().ShowPauseMenu();
        ClickHint(LocalizationKeys.free_camera_button.Localized());
        Assert.IsType<FreeDroneState>(States.current);
        var drone = Object.FindObjectOfType<FreeDroneCamera>();
        Transform view = drone.droneCameraMovement.targetAnchor;
        PlayerLoop.RunFrames(2);
        Vector3 car = race.userCar.transform.position;
        Vector3 start = view.position;

        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.W, true);
        PlayerLoop.RunFrames(60);
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.W, false);
        PlayerLoop.RunFrames(2);
        Assert.InRange(Vector3.Dot(view.position - start, view.forward), 1f, 1000f);
        Assert.Equal(car, race.userCar.transform.position);
        Assert.Equal(view.position, Camera.main.transform.position);
        Assert.Equal(view.rotation, Camera.main.transform.rotation);

        MenuOwner.Get<UIFreeDroneCameraContext>().NavCancel();
        Assert.IsType<UIInGameMenuContext>(MenuOwner.topContext);
        Assert.False(drone.gameObject.activeInHierarchy);
        MenuOwner.Get<UIInGameMenuContext>().OnResumeClick();
        Assert.Same(race, States.current);
        Assert.False(GameManager.instance.gamePaused);
        PlayerLoop.RunFrames(2);
        Assert.True(Vector3.Dot(Camera.main.transform.position - car, race.userCar.transform.forward) < -3f);
    }

    // the rear-view mirror renders the view behind the car into its panel; dragging its resize handle grows the
    // panel (kept inside the window) and its picture, and the size and place are kept after a restart (training's HUD
    // has the mirror too)
    [Fact]
    public void RearviewMirrorIsResizedAndKeptAfterRestart()
    {
        string folder = GameSession.NewDataFolder();
        BaseRaceModeState race = StartRace(folder);
        DI.DependencyInjector.Resolve<GamePrefs>().globals.isRearviewMirrorVisible = true;
        UIRearviewMirrorContext mirror = GameSession.owner.Get<UIRaceDriftModeContext>().rearviewMirror;
        Camera view = race.userCar.GetComponentInChildren<Camera>();
        Assert.True(view.enabled);
        Assert.InRange(Vector3.Dot(view.transform.forward, race.userCar.transform.forward), -1.01f, -0.99f);

        var panel = (RectTransform)mirror.transform;
        Vector2 size = panel.sizeDelta;
        var handle = mirror.GetComponentInChildren<ResizePanel>();
        handle.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(500f, 500f) });
        handle.OnDrag(new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(600f, 450f) });
        Assert.Equal(size + new Vector2(100f, 50f), panel.sizeDelta);
        Assert.Equal((int)panel.rect.width, view.targetTexture.width);
        handle.OnDrag(new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(90000f, -90000f) });
        Rect window = ((RectTransform)panel.parent).rect;
        Assert.Equal(window.size, panel.sizeDelta);
        handle.OnDrag(new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(700f, 400f) });
        handle.OnEndDrag(new UnityEngine.EventSystems.PointerEventData(null) { position = new Vector2(700f, 400f) });
        size = panel.sizeDelta;
        Vector3 place = panel.localPosition;
        ExitToTheMainMenu();

        StartRace(folder, true);
        PlayerLoop.RunFrames(1);
        panel = (RectTransform)GameSession.owner.Get<UIRaceFreerideModeContext>().rearviewMirror.transform;
        Assert.Equal(size, panel.sizeDelta);
        Assert.Equal(place, panel.localPosition);
    }

    // a cone knocked by the player's car moves to the layer the car passes through, and after its wait it blinks
    // and is put back in its place
    [Fact]
    public void KnockedConeReturnsToItsPlaceAfterItsWait()
    {
        BaseRaceModeState race = StartRace();
        var props = ConfigurationManager.instance.activeContainer.root.GetComponentInChildren<AssetCore.Map>();
        GameObject cone = props.placementGroups[0].instances[0];
        Vector3 place = cone.transform.position;
        var renderer = cone.GetComponent<MeshRenderer>();

        // the physics' part: the car's contact is reported to the cone, which is thrown aside
        var contact = new Collision(race.userCar.GetComponentInChildren<Collider>(), Vector3.forward * 10f, Vector3.zero);
        foreach (MonoBehaviour behaviour in cone.GetComponents<MonoBehaviour>())
            behaviour.GetType().GetMethod("OnCollisionEnter", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(behaviour, new object[] { contact });
        cone.transform.SetPositionAndRotation(place + new Vector3(3f, 0f, 1f), Quaternion.Euler(90f, 0f, 0f));
        Assert.Equal(LayerMask.NameToLayer("DoNotCar"), cone.layer);

        PlayerLoop.RunFrames(240);
        Assert.Equal(place + new Vector3(3f, 0f, 1f), cone.transform.position);
        bool blinked = false;
        Assert.True(GameSession.RunUntil(() => (blinked |= !renderer.enabled) && Vector3.Distance(cone.transform.position, place) < 0.01f, 600));
        Assert.True(GameSession.RunUntil(() => cone.layer == 0 && renderer.enabled, 300));
        Assert.Equal(Quaternion.identity, cone.transform.rotation);

        // pushed straight along the ground
        cone.transform.position = place + new Vector3(0f, 0f, 2f);
        Assert.True(GameSession.RunUntil(() => Vector3.Distance(cone.transform.position, place) < 0.01f, 900));
    }

    // the track's light scene takes one of the track's light presets, and a change of preset swaps the sun's
    // lighting and the baked reflections for the new preset's
    [Fact]
    public void LightPresetChangeSwapsTheLighting()
    {
        StartRace();
        PlayerLoop.RunFrames(2);
        SceneLoadController scene = SceneLoadController.current;
        var globals = DI.DependencyInjector.Resolve<GamePrefs>().globals;
        string[] presets = TrackLightVariantsBase.instance.GetAllLightVariantForScene(globals.sceneName);
        Assert.Equal(2, presets.Length);
        Light sun = scene.lightVolume.GetComponentInChildren<Light>();
        Light PresetSun(string preset) => Resources.Load<GameObject>($"Assets/Art/Internal/EnvironmentProfiles/{preset}/{preset}.prefab").GetComponentInChildren<Light>();
        Assert.Contains(globals.lightPresetName, presets);
        Assert.Equal(PresetSun(globals.lightPresetName).intensity, sun.intensity);

        string other = presets.First(p => p != globals.lightPresetName);
        LightVariantController.instance.StartChangeLightCoroutine(other);
        PlayerLoop.RunFrames(2);
        Assert.Equal(other, globals.lightPresetName);
        Assert.Equal(PresetSun(other).intensity, sun.intensity);
        Assert.Equal(PresetSun(other).color, sun.color);
        Assert.Equal(PresetSun(other).colorTemperature, sun.colorTemperature);
        var cubemap = Resources.Load<Cubemap>($"Assets/Scenes/Tracks/AllBakedReflections/{globals.sceneName}/{other}.exr");
        Assert.Same(cubemap, scene.reflectionProbe.GetTexture(UnityEngine.Rendering.HighDefinition.ProbeSettings.Mode.Custom));
    }

    // at night the shadow quality sets the lighting budget: the sun's shadows, the volumetric fog, and how many
    // of the nearest lamps keep their shadows
    [Fact]
    public void NightLightingFollowsTheShadowQuality()
    {
        Steamworks.AppId nightMode = GameOverlay.SteamOverlay.DlcCodeToAppId(GameOverlay.DLCCode.NightMode);
        Steamworks.SteamApps.SetDlcInstalledForTest(nightMode, true);
        try
        {
            StartRace(null, false, true);
            var quality = DI.DependencyInjector.Resolve<GraphicsQuality>();
            var sunLight = SceneLoadController.current.lightVolume.GetComponentInChildren<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
            var lamps = Object.FindObjectsOfType<Light>().Where(l => l.type == LightType.Spot).ToArray();
            var view = CameraSwitch.instance.GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData>();
            Assert.True(lamps.Length > 2);

            quality.shadows = 0;
            quality.volumetricFog = 0;
            quality.ApplySettings();
            PlayerLoop.RunFrames(2);
            Assert.False(sunLight.shadowsEnabled);
            Assert.False(view.renderingPathCustomFrameSettings.IsEnabled(UnityEngine.Rendering.HighDefinition.FrameSettingsField.Volumetrics));
            Assert.All(lamps, l => Assert.Equal(0f, l.GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>().shadowFadeDistance));

            quality.shadows = 2;
            quality.volumetricFog = 1;
            quality.ApplySettings();
            PlayerLoop.RunFrames(2);
            Assert.True(sunLight.shadowsEnabled);
            Assert.True(view.renderingPathCustomFrameSettings.IsEnabled(UnityEngine.Rendering.HighDefinition.FrameSettingsField.Volumetrics));
            Vector3 eye = Camera.main.transform.position;
            var nearest = lamps.OrderBy(l => (l.transform.position - eye).sqrMagnitude).ToArray();
            Assert.All(nearest.Take(2), l => Assert.Equal(10000f, l.GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>().shadowFadeDistance));
            Assert.All(nearest.Skip(2), l => Assert.Equal(0f, l.GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>().shadowFadeDistance));
        }
        finally
        {
            Steamworks.SteamApps.SetDlcInstalledForTest(nightMode, false);
            BaseRaceState.NightModeActive = false;
        }
    }
}
