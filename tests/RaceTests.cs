using System.Linq;
using System.Reflection;
using Binding;
using DB;
using GameInput;
using Rewired;
using TrackLayout.Data;
using UI;
using UnityEngine;
using Xunit;

public class RaceTests
{
    // the grid holds the tracks with their locks: a level or DLC track is not raced (the DLC one shows the DLC
    // dialog each time, its store page buys nothing), a priced one is bought with coins; picking a track loads the
    // race of its configuration for the mode
    [Fact]
    public void PickingATrackLoadsItsConfigurationAndLockedTracksAreNotRaced()
    {
        UISelectorTrackContext tracks = OpenTracks(menu => menu.GoToDriftRaces());
        TrackSubItem[] items = tracks.tracksList.items.SelectMany(i => i.subItems).Where(s => s != null).ToArray();
        Assert.Equal(new[] { "Parking", "RedRing", "MountainPass", "Canyon" }, items.Select(i => i.track.scene));
        GamePrefs prefs = tracks.prefs;

        int coins = prefs.money.coins;
        items[2].OnDoubleClick();
        Assert.True(items[2].isLockedByLevel);
        for (int i = 0; i < 2; i++)
        {
            items[3].OnDoubleClick();
            var dialog = Assert.IsType<UIBaseDialogContext>(GameSession.owner.topContext);
            Assert.Equal(LocalizationKeys.no_dlc_track.Localized(), dialog.title.value);
            dialog.buttons[0].OnClick();
        }
        Assert.Equal("DLC \"Canyon Trip\"", items[3].dlcName);
        Assert.True(prefs.locks.GetTrackLockState(4));
        Assert.Equal(coins, prefs.money.coins);
        Assert.IsType<GarageGUIState>(States.current);

        items[1].OnDoubleClick();
        Buy();
        Assert.Equal(coins - 12000, prefs.money.coins);
        Assert.False(prefs.locks.GetTrackLockState(2));
        Assert.IsType<GarageGUIState>(States.current);

        items[1].OnClick();
        items[1].OnDoubleClick();
        TrackMetaConfig config = TrackMetaDB.GetConfig("RedRing", "Default", RaceMode.Drift);
        Assert.IsType<LoadRaceState>(States.current);
        Assert.Same(config, prefs.globals.lastMetaConfig);
        Assert.Same(config.data, States.State<LoadRaceState>().currentTrackLayout);
        Assert.True(GameSession.RunUntil(() => States.current is DriftRaceModeState));
        Assert.Equal(240f, ((DriftRaceModeState)States.current).timeLimit);
    }

    // the loading screen silences the music, shows the race, offers to continue once the car has loaded,
    // and its cancel key starts the race after the countdown
    [Fact]
    public void LoadingScreenShowsTheRaceAndContinuesToTheCountdown()
    {
        OpenTracks(menu => menu.GoToDriftRaces()).OnSelect();
        var loading = ((BaseGameState)States.current).contextOwner.Get<UILoadingScreenContext>();
        Assert.True(loading.isActive);
        Assert.Equal(JukeBox.MusicSignal.Silence, JukeBox.Controller.ActiveSignal);
        Assert.Equal("PARKING LOT", loading.trackName.value);
        Assert.Equal(UIUtils.GetRaceModeLocalizedName(RaceMode.Drift), loading.modeName.value);

        Assert.True(GameSession.RunUntil(() => States.current is DriftRaceModeState));
        var drift = (DriftRaceModeState)States.current;
        loading = drift.contextOwner.Get<UILoadingScreenContext>();
        Assert.Equal("PARKING LOT", loading.trackName.value);
        Assert.True(GameSession.RunUntil(() => loading.loaded.value));
        Assert.True(drift.userCar.IsVisualLoaded);
        GameSession.WaitForStartScreen();
        Press(KeyboardKeyCode.Escape);
        Assert.False(loading);
        Assert.False(drift.isRaceRunning);
        Assert.True(GameSession.RunUntil(() => drift.isRaceRunning, 200));
        Assert.Equal(JukeBox.MusicSignal.Race, JukeBox.Controller.ActiveSignal);
    }

    // the countdown counts 3-2-1-go with its sounds, the race HUD comes with its widgets on the player's car,
    // the pedal overlay and the rev gauge follow the car's pedals and revs (what the player holds with r_input 11),
    // and driving back along the track shows the wrong-way warning
    [Fact]
    public void RaceHudCountsDownAndFollowsTheCar()
    {
        var counts = new System.Collections.Generic.List<int>();
        GameEvents.OnRaceCountDown.Subscribe(GameEventFlag.Global, e => counts.Add(e.countDown));
        int beeps = FMODUnity.RuntimeManager.startedEvents.Count(e => e.path == "event:/UI/UI_3_2_1");
        DriftRaceModeState race = StartRace<DriftRaceModeState>(menu => menu.GoToDriftRaces());
        Assert.Equal(new[] { 3, 2, 1, 0 }, counts.TakeLast(4));
        Assert.Equal(beeps + 3, FMODUnity.RuntimeManager.startedEvents.Count(e => e.path == "event:/UI/UI_3_2_1"));
        var hud = race.contextOwner.Get<HUD.UIRaceDriftModeContext>();
        Assert.True(hud.isActive);
        Assert.Same(race.userCar, hud.userCar);
        Assert.Same(race.driftController, hud.GetDriftController());
        Assert.NotNull(hud.speedometr);
        Assert.NotNull(hud.raceDpAction);

        var overlay = race.contextOwner.Get<UIInputOverlayContext>();
        Keyboard keys = ReInput.controllers.Keyboard;
        keys.SetKey(KeyboardKeyCode.UpArrow, true);
        PlayerLoop.RunFrames(30);
        Assert.Equal(1f, overlay.accel.value);
        Assert.InRange(Private<FloatProperty>(hud.speedometr, "m_speedFill").value, 0.1f, 0.75f);
        keys.SetKey(KeyboardKeyCode.UpArrow, false);
        keys.SetKey(KeyboardKeyCode.DownArrow, true);
        PlayerLoop.RunFrames(60);
        Assert.Equal(0f, overlay.accel.value);
        Assert.Equal(1f, overlay.brake.value);
        keys.SetKey(KeyboardKeyCode.DownArrow, false);
        GameConsole.UserCommand("r_input 11");
        Assert.True(overlay.momentVisible.value);

        Press(KeyboardKeyCode.LeftControl);
        Press(KeyboardKeyCode.LeftControl);
        keys.SetKey(KeyboardKeyCode.UpArrow, true);
        PlayerLoop.RunFrames(30);
        Assert.Equal(-1, race.userCar.pelvaLix.gear);
        Assert.False(hud.wrongWay);
        PlayerLoop.RunFrames(60);
        keys.SetKey(KeyboardKeyCode.UpArrow, false);
        Assert.True(hud.wrongWay);
    }

    // in training, driving straight earns nothing even fast; a handbrake turn at speed slides the car sideways,
    // which shows the drift popups at once and earns drift points when the slide ends
    [Fact]
    public void SlidingAboveTheDriftSpeedEarnsPointsAndAchievements()
    {
        FreerideRaceModeState race = StartRace<FreerideRaceModeState>(menu => menu.GoToTraining());
        Keyboard keys = ReInput.controllers.Keyboard;
        keys.SetKey(KeyboardKeyCode.UpArrow, true);
        PlayerLoop.RunFrames(400);
        Assert.InRange(race.userCar.pelvaLix.speedKMH, 90f, 120f);
        Assert.Equal(0, race.driftController.pointsAndExtraPoints);

        keys.SetKey(KeyboardKeyCode.LeftArrow, true);
        keys.SetKey(KeyboardKeyCode.Space, true);
        PlayerLoop.RunFrames(50);
        keys.SetKey(KeyboardKeyCode.Space, false);
        PlayerLoop.RunFrames(20);
        keys.SetKey(KeyboardKeyCode.LeftArrow, false);
        Assert.True(race.driftController.isDrift);
        Assert.Contains(Object.FindObjectsOfType<HUD.UIDriftEvent>(), e => e.typeAchiev == BaseDriftAchievement.AchievementType.Speed);
        Assert.Equal(0, race.currentDriftPoints);

        PlayerLoop.RunFrames(120);
        keys.SetKey(KeyboardKeyCode.UpArrow, false);
        Assert.Equal(DriftController.DriftState.No, race.driftController.driftState);
        Assert.InRange(race.currentDriftPoints, 100, 100000);
        Assert.DoesNotContain(Object.FindObjectsOfType<HUD.UIDriftEvent>(true), e => e.typeAchiev == BaseDriftAchievement.AchievementType.KissTheWall);
    }

    // in training, a car sliding out of a clipping zone activates it and earns the zone's bonus; the zone it
    // does not reach stays idle; a restart and a new lap arm the zones again
    [Fact]
    public void SlidingOutOfAClippingZoneActivatesItAndEarnsItsBonus()
    {
        FreerideRaceModeState race = StartRace<FreerideRaceModeState>(menu => menu.GoToTraining());
        var zones = Object.FindObjectsOfType<PelvaLix.Gameplay.ClippingZone.ClippingZoneSpline>();
        var zone = zones.Single(z => z.zoneType == TrackLayout.ClipZoneType.Normal);
        Transform car = race.userCar.transform;
        while (!(car.position.x < 55f && car.position.z > 30f))
        {
            Drive(race, 2, 45, 5.5f);
        }
        while (car.position.x > 42f)
        {
            Drive(race, 2, 70, 5.5f);
        }
        Assert.Equal(PelvaLix.Gameplay.ClippingZone.BaseClipping.State.Idle, zone.state);

        Keyboard keys = ReInput.controllers.Keyboard;
        keys.SetKey(KeyboardKeyCode.UpArrow, true);
        keys.SetKey(KeyboardKeyCode.LeftArrow, true);
        keys.SetKey(KeyboardKeyCode.Space, true);
        PlayerLoop.RunFrames(36);
        keys.SetKey(KeyboardKeyCode.Space, false);
        PlayerLoop.RunFrames(30);
        keys.SetKey(KeyboardKeyCode.LeftArrow, false);
        PlayerLoop.RunFrames(54);
        keys.SetKey(KeyboardKeyCode.UpArrow, false);
        Assert.Equal(PelvaLix.Gameplay.ClippingZone.BaseClipping.State.Activated, zone.state);
        Assert.All(zones.Where(z => z != zone), z => Assert.Equal(PelvaLix.Gameplay.ClippingZone.BaseClipping.State.Idle, z.state));
        Assert.Contains(Object.FindObjectsOfType<HUD.UIDriftEvent>(true), e => e.typeAchiev == BaseDriftAchievement.AchievementType.ClippingZone);

        // the pause menu's restart arms the zone again; so does a new lap (the zone used on the lap is idle again
        // at the start line)
        var idle = PelvaLix.Gameplay.ClippingZone.BaseClipping.State.Idle;
        Press(KeyboardKeyCode.Escape);
        ((UIInGameMenuContext)((BaseGameState)States.current).contextOwner.topContext).OnRestartClick();
        Assert.Equal(idle, zone.state);
        Assert.True(GameSession.RunUntil(() => race.isRaceRunning));
        for (int i = 0; i < 1500 && zone.state == idle; i += 2)
        {
            Drive(race, 2, 70);
        }
        Assert.NotEqual(idle, zone.state);
        for (int i = 0; i < 1500 && zones.Any(z => z.state != idle); i += 2)
        {
            Drive(race, 2, 70);
        }
        Assert.All(zones, z => Assert.Equal(idle, z.state));
    }

    // a slide whose outer side passes near a wall shows the distance to it and, held for a second, earns the
    // kiss-the-wall bonus (the same slide in the open earns none)
    [Fact]
    public void SlidingAlongAWallEarnsTheKissTheWallBonus()
    {
        FreerideRaceModeState race = StartRace<FreerideRaceModeState>(menu => menu.GoToTraining());
        Keyboard keys = ReInput.controllers.Keyboard;
        keys.SetKey(KeyboardKeyCode.UpArrow, true);
        PlayerLoop.RunFrames(400);
        keys.SetKey(KeyboardKeyCode.LeftArrow, true);
        keys.SetKey(KeyboardKeyCode.Space, true);
        PlayerLoop.RunFrames(50);
        keys.SetKey(KeyboardKeyCode.Space, false);
        Assert.True(race.driftController.isDrift);

        // the track's walls are the scene's, which is not in the repository: one stands beside the outer side
        bool right = race.driftController.driftSide == DriftController.DriftSide.Left;
        Transform point = race.userCar.GetComponentsInChildren<KissTheWallTriggerChecker>().Single(c => c.right == right).transform;
        var wall = new GameObject("Wall").AddComponent<BoxCollider>();
        wall.size = new Vector3(0.5f, 3f, 60f);
        wall.transform.rotation = race.userCar.transform.rotation;
        wall.transform.position = point.position + race.userCar.transform.right * (right ? 1.25f : -1.25f);
        PlayerLoop.RunFrames(2);
        Assert.True(Object.FindObjectOfType<UIKissTheWallContext>().isActiveAndEnabled);
        PlayerLoop.RunFrames(70);
        keys.SetKey(KeyboardKeyCode.LeftArrow, false);
        keys.SetKey(KeyboardKeyCode.UpArrow, false);
        Assert.Contains(Object.FindObjectsOfType<HUD.UIDriftEvent>(true), e => e.typeAchiev == BaseDriftAchievement.AchievementType.KissTheWall);
    }

    // XDS from the main menu: the judged configuration of the track (a double click on its row loads it once), the
    // car and its tyre pressures before the run, the launch after the countdown; a run that does not drift loses its
    // sector and is disqualified, the banner gives the reason and the results follow; the retried run, held in a slide
    // from the first sector to the last, is judged in every sector, its results go on to the second run behind the
    // first one's ghost, and the pair pays the configuration's reward
    [Fact]
    public void XdsRunsAreJudgedAndACleanPairPaysTheReward()
    {
        // Red Ring, bought: its start line sits on a corner point of the closed centre line
        TrackSubItem redRing = OpenTracks(menu => menu.GoToXDS()).tracksList.items.SelectMany(i => i.subItems).First(s => s != null && s.track.scene == "RedRing");
        redRing.OnDoubleClick();
        Buy();
        redRing.OnClick();
        redRing.OnDoubleClick();
        PlayerLoop.RunFrames(2);
        var configs = (UISelectorTrackMetaConfigContext)GameSession.owner.topContext;
        Assert.Equal("Judged", configs.configName.value);
        int from = FMODUnity.RuntimeManager.startedEvents.Count;
        Object.FindObjectsOfType<TrackMetaConfigItemController>().Single(c => c.item == configs.tracksList.GetSelectedItem()).OnDoubleClick();
        Assert.Single(FMODUnity.RuntimeManager.startedEvents.Skip(from), e => e.path == "event:/FX/RaceStartSound");
        Assert.True(GameSession.RunUntil(() => States.current is XDSRaceModeState));
        var race = (XDSRaceModeState)States.current;
        var loading = race.contextOwner.Get<UILoadingScreenContext>();
        Assert.True(GameSession.RunUntil(() => loading.loaded.value));
        loading.OnContinueClick();
        UIXDSPreCombatWheelsContext wheels = ChooseXdsCar(race);
        wheels.rearWheelsSlider.slider.value = 150000f;
        var desc = new PelvaLix.CarDesc();
        race.userCar.pelvaLix.GetCarDesc(ref desc);
        Assert.Equal(150000f, desc.rearTyre.pressure);
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.UpArrow, true);
        wheels.OnContinueClick();
        Assert.True(race.userCar.lockState);
        Assert.True(GameSession.RunUntil(() => !race.userCar.lockState, 300));

        Drive(race, 1200, 60);
        Assert.True(race.isRaceEnded);
        Assert.Equal(SyncMultiplayer.DisqualifyReason.NoDrift, race.disqualifyReason);
        Assert.Equal(600f / 7f, UIXDSInfoContext.instance.scores, 3);
        Assert.True(GameSession.RunUntil(() => race.contextOwner.topContext is UIXDSPostCombatContext, 400));
        var results = (UIXDSPostCombatContext)race.contextOwner.topContext;
        Assert.False(results.isContinueAllowed.value);
        Assert.Equal("85.71", results.totalResult.value);

        results.OnRetryClick();
        ChooseXdsCar(race).OnContinueClick();
        Assert.True(GameSession.RunUntil(() => !race.userCar.lockState, 300));
        DriftLeft(race, 60f);
        DriftControllerXDS judge = UIXDSInfoContext.instance.controller;
        Assert.Equal(SyncMultiplayer.DisqualifyReason.Unknown, race.disqualifyReason);
        Assert.All(judge.sectors.Take(5), s => Assert.InRange(s.GetFinalScores(), 5f, 30f));
        Assert.True(GameSession.RunUntil(() => race.contextOwner.topContext is UIXDSPostCombatContext, 400));
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        int coins = prefs.money.coins;
        ((UIXDSPostCombatContext)race.contextOwner.topContext).OnContinueClick();
        ChooseXdsCar(race).OnContinueClick();
        Assert.True(GameSession.RunUntil(() => !race.userCar.lockState, 300));
        Assert.NotNull(judge.tandemLeader);
        DriftLeft(race, 56f);
        Assert.Equal(SyncMultiplayer.DisqualifyReason.Unknown, race.disqualifyReason);
        Assert.True(GameSession.RunUntil(() => race.contextOwner.topContext is UIXDSPostCombatContext, 400));
        int reward = prefs.globals.lastMetaConfig.GetRewardFor(RaceMode.XDS, race.firstResult + judge.score).coinsReward;
        Assert.True(reward > 0);
        Assert.Equal(coins + reward, prefs.money.coins);
    }

    // finishing the laps shows the results, pays the coins and the experience of the race, and the best
    // result is kept for the track after a restart
    [Fact]
    public void FinishedRaceShowsResultsPaysAndKeepsTheBest()
    {
        string folder = GameSession.NewDataFolder();
        DriftRaceModeState race = StartRace<DriftRaceModeState>(menu => menu.GoToDriftRaces(), folder);
        GamePrefs prefs = DI.DependencyInjector.Resolve<GamePrefs>();
        int coins = prefs.money.coins;
        int exp = prefs.playerProfile.exp;
        Drive(race, 300, 100);
        Drive(race, 6000, 45);
        Assert.True(race.isRaceEnded);
        int points = race.currentDriftPoints;
        Assert.InRange(points, 1, 100000);
        Assert.True(race.contextOwner.Get<UIFinishContext>().isActive);
        Assert.True(GameSession.RunUntil(() => race.contextOwner.topContext is UIPostCombatContext, 400));
        PlayerLoop.RunFrames(5);
        var results = (UIPostCombatContext)race.contextOwner.topContext;
        Assert.Equal(UIUtils.DigitsWithSeparate(points), results.driftPoints.value);
        Assert.True(prefs.money.coins > coins);
        Assert.True(prefs.playerProfile.exp > exp);

        Press(KeyboardKeyCode.Escape);
        Assert.True(GameSession.RunUntil(() => States.current is GarageGUIState && GameSession.owner.topContext is UIMainMenuContext));
        PlayerLoop.RunFrames(30);
        UISelectorTrackContext tracks = OpenTracks(menu => menu.GoToDriftRaces(), folder);
        Assert.Contains(UIUtils.DigitsWithSeparate(points), tracks.tracksList.items[0].subItems[0].bestResult);
    }

    // the back key pauses the race in the pause menu; resume drives on, exit to the garage ends the race
    [Fact]
    public void PauseMenuResumesTheRaceOrExitsToTheGarage()
    {
        DriftRaceModeState race = StartRace<DriftRaceModeState>(menu => menu.GoToDriftRaces());
        Drive(race, 60, 40);
        Press(KeyboardKeyCode.Escape);
        Assert.IsType<InGameMenuState>(States.current);
        var menu = (UIInGameMenuContext)((BaseGameState)States.current).contextOwner.topContext;
        Vector3 position = race.userCar.transform.position;
        PlayerLoop.RunFrames(30);
        Assert.Equal(position, race.userCar.transform.position);

        menu.OnResumeClick();
        Assert.Same(race, States.current);
        Drive(race, 60, 40);
        Assert.NotEqual(position, race.userCar.transform.position);

        Press(KeyboardKeyCode.Escape);
        ((UIInGameMenuContext)((BaseGameState)States.current).contextOwner.topContext).OnExitToTheGarageClick();
        Assert.True(GameSession.RunUntil(() => States.current is GarageGUIState && GameSession.owner.topContext is UIMainMenuContext));
        Assert.Null(race.userCar);
        Assert.Null(SceneLoadController.current);
    }

    private static T Private<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    private static void Buy()
    {
        PlayerLoop.RunFrames(1);
        Object.FindObjectsOfType<DialogButton>().First(b => b.text.value == LocalizationKeys.ShopBuy.Localized()).OnClick();
    }

    private static void Press(KeyboardKeyCode key)
    {
        ReInput.controllers.Keyboard.SetKey(key, true);
        PlayerLoop.RunFrames(2);
        ReInput.controllers.Keyboard.SetKey(key, false);
        PlayerLoop.RunFrames(2);
    }

    // boots the game and opens the mode's track grid from the main menu
    private static UISelectorTrackContext OpenTracks(System.Action<UIMainMenuContext> goTo, string folder = null)
    {
        GameSession.Boot(folder ?? GameSession.NewDataFolder());
        Assert.True(GameSession.RunUntil(() => Object.FindObjectOfType<GarageCar3dViewContext>().allCarLoaded));
        goTo((UIMainMenuContext)GameSession.owner.topContext);
        PlayerLoop.RunFrames(2);
        return (UISelectorTrackContext)GameSession.owner.topContext;
    }

    // from the main menu to a running race on the first track: the grid, the loading screen, the countdown
    internal static T StartRace<T>(System.Action<UIMainMenuContext> goTo, string folder = null) where T : BaseRaceModeState
    {
        OpenTracks(goTo, folder).OnSelect();
        Assert.True(GameSession.RunUntil(() => States.current is T));
        var race = (T)States.current;
        var loading = race.contextOwner.Get<UILoadingScreenContext>();
        Assert.True(GameSession.RunUntil(() => loading.loaded.value));
        loading.OnContinueClick();
        Assert.True(GameSession.RunUntil(() => race.isRaceRunning));
        return race;
    }

    // the car choice before an XDS run, then the tyre screen once the car is there
    private static UIXDSPreCombatWheelsContext ChooseXdsCar(XDSRaceModeState race)
    {
        Assert.True(GameSession.RunUntil(() => race.contextOwner.IsActive<UIXDSPreCombatContext>()));
        PlayerLoop.RunFrames(5);
        race.contextOwner.Get<UIXDSPreCombatContext>().OnContinueClick();
        var wheels = race.contextOwner.Get<UIXDSPreCombatWheelsContext>();
        Assert.True(wheels.isActive);
        Assert.True(GameSession.RunUntil(() => race.userCar.IsVisualLoaded));
        return wheels;
    }

    // holds the keys a drifter would to slide the car to the left round the track, towards a line 2 m right of the
    // centre line, at about the given speed: Left swings the tail out and turns the car, counter-steer (Right, a little
    // past the slide) opens the slide and letting go closes it, which steers the slide's path; the start and the
    // finish are driven on the line
    private static void DriftLeft(BaseRaceModeState race, float kmh)
    {
        Keyboard keys = ReInput.controllers.Keyboard;
        var line = TrackLayout.Track.instance.centerLine;
        for (int i = 0; i < 4000 && !race.isRaceEnded; i += 2)
        {
            PelvaLix.Car car = race.userCar.pelvaLix;
            Transform transform = car.transform;
            line.ProjectPoint(transform.position, out float along, out float _);
            line.SamplePoint(Mathf.Repeat(along + 18f, line.length), out Vector3 target, out Vector3 direction);
            target += Vector3.Cross(Vector3.up, direction.normalized) * 2f;
            if (along < 20f || along > line.length - 8f)
            {
                float side = transform.InverseTransformPoint(target).x;
                keys.SetKey(KeyboardKeyCode.RightArrow, side > 0.5f);
                keys.SetKey(KeyboardKeyCode.LeftArrow, side < -0.5f);
                keys.SetKey(KeyboardKeyCode.UpArrow, car.speedKMH < 50f);
            }
            else
            {
                // the slide angle that would carry the car towards the target
                Vector3 toTarget = target - transform.position;
                float wanted = Mathf.DeltaAngle(transform.eulerAngles.y, Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg);
                bool left = wanted < 35f;
                keys.SetKey(KeyboardKeyCode.LeftArrow, left);
                keys.SetKey(KeyboardKeyCode.RightArrow, !left && car.driftAngle < wanted && car.GetSteer() * 35f < car.driftAngle + 6f);
                keys.SetKey(KeyboardKeyCode.UpArrow, car.speedKMH < kmh);
            }
            PlayerLoop.RunFrames(2);
        }
        keys.SetKey(KeyboardKeyCode.RightArrow, false);
        keys.SetKey(KeyboardKeyCode.LeftArrow, false);
        keys.SetKey(KeyboardKeyCode.UpArrow, false);
    }

    // holds the keys a player would to follow the track's centre line at about the given speed
    internal static void Drive(BaseRaceModeState race, int frames, float kmh, float offset = 0f)
    {
        Keyboard keys = ReInput.controllers.Keyboard;
        for (int i = 0; i < frames && !race.isRaceEnded; i += 2)
        {
            Transform car = race.userCar.transform;
            var line = TrackLayout.Track.instance.centerLine;
            line.ProjectPoint(car.position, out float along, out float _);
            line.SamplePoint(Mathf.Repeat(along + 10f, line.length), out Vector3 target, out Vector3 direction);
            target += Vector3.Cross(Vector3.up, direction.normalized) * offset;
            float side = car.InverseTransformPoint(target).x;
            keys.SetKey(KeyboardKeyCode.RightArrow, side > 0.5f);
            keys.SetKey(KeyboardKeyCode.LeftArrow, side < -0.5f);
            keys.SetKey(KeyboardKeyCode.UpArrow, race.userCar.pelvaLix.speedKMH < kmh);
            PlayerLoop.RunFrames(2);
        }
        keys.SetKey(KeyboardKeyCode.RightArrow, false);
        keys.SetKey(KeyboardKeyCode.LeftArrow, false);
        keys.SetKey(KeyboardKeyCode.UpArrow, false);
    }
}
