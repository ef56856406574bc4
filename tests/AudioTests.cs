using System.Linq;
using DI;
using FMOD.Studio;
using FMODUnity;
using PelvaLix;
using Rewired;
using UnityEngine;
using Xunit;

public class AudioTests
{
    // in a race the engine event's RPM follows the car's revs; the skid event of the surface under the car
    // plays with the rear wheels' slip while they spin (a burnout: throttle and brake at a standstill) and stops
    // once they grip
    [Fact]
    public void CarSoundsFollowTheCarInARace()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        RaceCar car = StartTraining();
        Car physics = car.pelvaLix;
        string engine = "event:/GameEvents/Cars/" + car.metaInfo.name + "/Engine";

        SetPedals(true);
        PlayerLoop.RunFrames(30);
        float slip = (physics.GetWheel(WheelIndex.RearLeft).sr + physics.GetWheel(WheelIndex.RearRight).sr) / 2f;
        EventInstance skid = EventOf(car, "event:/Surfaces/asphalt/Skid");
        Assert.True(slip > 1f && IsPlaying(skid));
        Assert.Equal(slip, Parameter(skid, "SR"), 3);
        Assert.True(physics.rpm > 3000f);
        Assert.Equal(physics.rpm, Parameter(EventOf(car, engine), "RPM"), 1);

        SetPedals(false);
        PlayerLoop.RunFrames(60);
        Assert.False(IsPlaying(skid));
        Assert.Equal(physics.rpm, Parameter(EventOf(car, engine), "RPM"), 1);
    }

    // a click plays the UI click event at the sound volume of the settings (volume 0 mutes it), and so does
    // the car's engine in a race; the menu music plays at the music volume
    [Fact]
    public void ClickAndMusicPlayAtTheSettingsVolumes()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        PlayerLoop.RunFrames(1);
        EventInstance music = RuntimeManager.startedEvents.Last(e => e.path == "event:/Music/Music").instance;
        music.getVolume(out float volume);
        Assert.True(IsPlaying(music) && volume == 1f);
        UIGeneralSettingsContext.ShowSettings(GameSession.owner, ETypeSettings.Sounds);
        PlayerLoop.RunFrames(2);
        var settings = (UIGeneralSettingsContext)GameSession.owner.topContext;

        settings.NavigationDown();
        settings.NavigationDown();
        Lower(settings, 10);
        Assert.Equal(0.5f, Click(settings).finalVolume, 3);
        Lower(settings, 10);
        Assert.Equal(0f, Click(settings).finalVolume, 5);

        settings.NavigationUp();
        Lower(settings, 20);
        PlayerLoop.RunFrames(1);
        music.getVolume(out volume);
        Assert.Equal(0f, volume, 5);

        GameSession.WaitForStartScreen();
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.Escape, true);
        PlayerLoop.RunFrames(2);
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.Escape, false);
        RaceCar car = StartTraining();
        EventOf(car, "event:/GameEvents/Cars/" + car.metaInfo.name + "/Engine").getVolume(out volume, out float engineVolume);
        Assert.Equal(0f, engineVolume, 5);
    }

    // tyre smoke comes from the wheels only while they slip, in the smoke colour of the car's paint; the
    // exhaust smokes more with the throttle; the headlights key lights the headlights' flares
    [Fact]
    public void TyreSmokeFollowsWheelSlipInTheSmokeColour()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        RaceCar car = StartTraining();
        var prefs = DependencyInjector.Resolve<GamePrefs>();
        CarVisualManager.VisualSettings visual = prefs.carSettings.GetVisualForCar(car.carId).Copy();
        visual.GetPaint(CarVisualManager.CustomizationFlags.SmokeColor).color = Color.red;
        DependencyInjector.Resolve<PlayerCarFactory>().visualManager.ApplyVisual(CarVisualManager.CustomizationFlags.SmokeColor, car, visual);

        PlayerLoop.RunFrames(30);
        Assert.Empty(WheelSmokeGpuSimulation.particles);
        ParticleSystem exhaust = car.GetComponentInChildren<ExhaustSmoke>().GetComponentInChildren<ParticleSystem>();
        float idle = exhaust.emission.rateOverTime.constant;
        SetPedals(true, brake: false);
        PlayerLoop.RunFrames(40);
        Assert.True(exhaust.emission.rateOverTime.constant > idle && car.transform.InverseTransformPoint(exhaust.transform.position).z < -1f);
        SetPedals(false);
        Assert.NotEmpty(WheelSmokeGpuSimulation.particles);
        Assert.All(WheelSmokeGpuSimulation.particles, p => Assert.Equal(0x0000FFu, p.color & 0xFFFFFFu));
        PlayerLoop.RunFrames(400);
        Assert.Empty(WheelSmokeGpuSimulation.particles);

        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.R, true);
        PlayerLoop.RunFrames(2);
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.R, false);
        Flare[] flares = car.GetComponentsInChildren<Flare>();
        Assert.Equal(2, flares.Count(f => f.FlareData != null && f.GetComponent<MeshRenderer>().enabled));
    }

    // the shortest way into a race: Training from the main menu, its first track, past the loading screen
    static RaceCar StartTraining()
    {
        Assert.True(GameSession.RunUntil(() => Object.FindObjectOfType<GarageCar3dViewContext>().allCarLoaded));
        RuntimeManager.ClearStartedEvents();
        ((UIMainMenuContext)GameSession.owner.topContext).GoToTraining();
        PlayerLoop.RunFrames(2);
        var tracks = (UISelectorTrackContext)GameSession.owner.topContext;
        tracks.DoLoadRace(tracks.FindDefaultUnlockedTrackId());
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UILoadingScreenContext screen && screen.loaded.value));
        ((UILoadingScreenContext)GameSession.owner.topContext).OnContinueClick();
        Assert.True(GameSession.RunUntil(() => PlayerCarControl.instance != null && PlayerCarControl.instance.controlEnabled && !PlayerCarControl.instance.car.lockState));
        return PlayerCarControl.instance.car;
    }

    static void SetPedals(bool down, bool brake = true)
    {
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.UpArrow, down);
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.DownArrow, down && brake);
    }

    static void Lower(UIGeneralSettingsContext settings, int steps)
    {
        for (int i = 0; i < steps; i++)
            settings.NavigationLeft();
    }

    // a click on the row of the selected setting
    static StartedEvent Click(UIGeneralSettingsContext settings)
    {
        RuntimeManager.ClearStartedEvents();
        BaseListSettingsItem selected = settings.gameSettingsList.GetSelectedItem();
        Object.FindObjectsOfType<BaseSettingsItemController>().Single(c => c.item == selected).OnClick();
        return RuntimeManager.startedEvents.Single(e => e.path == "event:/UI/DefaultBtn");
    }

    // the latest event of that path started by the car (at the car's place)
    static EventInstance EventOf(RaceCar car, string path)
    {
        return RuntimeManager.startedEvents.Where(e => e.path == path).Select(e => e.instance).Last(i =>
        {
            i.get3DAttributes(out FMOD.ATTRIBUTES_3D a);
            return Vector3.Distance(new Vector3(a.position.x, a.position.y, a.position.z), car.transform.position) < 1f;
        });
    }

    static bool IsPlaying(EventInstance instance)
    {
        instance.getPlaybackState(out PLAYBACK_STATE state);
        return state == PLAYBACK_STATE.PLAYING;
    }

    static float Parameter(EventInstance instance, string name)
    {
        instance.getParameterByName(name, out float value);
        return value;
    }
}
