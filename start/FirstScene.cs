// The game's first scene, as the Unity player would load it: the root objects and the state machine.
// Scenes are not in the repository; this creates what the first scene holds, and no more. Each object is
// made from its prefab (a blank one: its empty serialized references get blank objects), and all of them
// wake together, as a loaded scene does; then the state machine enters its first state.
using System.Reflection;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

public static class FirstScene
{
    static Transform s_root;

    public static void Load()
    {
        var scene = new GameObject("Scene");
        scene.SetActive(false);
        s_root = scene.transform;

        Spawn<MainMenuCamera>().tag = "MainCamera";
        Spawn<EventSystem>();
        Spawn<UICommon>();
        Spawn<KeepAliveManager>();
        Spawn<GamePrefs>();
        Spawn<GraphicsQuality>();
        // the input reads the devices before the game manager runs the hotkeys on them (paused, both in Update)
        Spawn<GameInput.InputManager>();
        Spawn<GameManager>();
        Spawn<WheelForceFeedbackSupport>();
        Spawn<NavigationInputModule>();
        NameSoundEvents(Spawn<SoundController>());
        Spawn<CarResourceProvider>();
        Spawn<UIMessageBox>();
        Spawn<GUICommonGodVoice>();
        Spawn<GUICommonNickNames>();
        Spawn<SyncMultiplayer.NetworkController>();
        Spawn<GameExpController>();
        Spawn<RestoreManager>();
        // the light variants sit on the day and night controller's object, where photo mode looks for them
        Spawn<DayNightController>().gameObject.AddComponent<LightVariantController>();
        Spawn<PS4PadController>();
        Spawn<GarageCameraManager>();
        Spawn<CustomCameraPresets>();

        var states = new GameObject("States").transform;
        states.SetParent(s_root, false);
        var start = AddState<StartState>(states);
        start.prefabScreen = Resources.Load<UIStartScreen>("Prefabs/UI/StartScreen").gameObject;
        AddState<GarageGUIState>(states);
        AddState<LoadRaceState>(states);
        AddState<LoadSceneState>(states);
        AddState<DriftRaceModeState>(states);
        AddState<TimeAttackRaceModeState>(states);
        AddState<FreerideRaceModeState>(states);
        AddState<HalloweenEventState>(states);
        AddState<XDSRaceModeState>(states);
        AddState<DynoRaceModeState>(states);
        AddState<DynoMenuState>(states);
        AddState<InGameMenuState>(states);
        AddState<FreeDroneState>(states);
        AddState<MultiplayerPCState>(states);
        AddState<NetworkRaceState>(states);
        AddState<SyncNetFreerideRaceModeState>(states);

        scene.SetActive(true);
        States.Change<StartState>();
    }

    static T Spawn<T>() where T : Component
    {
        T prefab = Resources.Load<T>("Scene/" + typeof(T).Name);
        T instance = Object.Instantiate(prefab, s_root, false);
        instance.name = typeof(T).Name;
        return instance;
    }

    static T AddState<T>(Transform states) where T : BaseState
    {
        T state = states.gameObject.AddComponent<T>();
        state.enabled = false;
        return state;
    }

    // the scene names each sound of the sound controller after its FMOD event
    static void NameSoundEvents(SoundController sound)
    {
        foreach (FieldInfo field in typeof(SoundController).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.FieldType == typeof(string) && field.IsDefined(typeof(EventRefAttribute)) && string.IsNullOrEmpty((string)field.GetValue(sound)))
                field.SetValue(sound, "event:/UI/" + field.Name);
            // the looped effects play through the FX bus
            if (field.GetValue(sound) is LoopedTripleSound looped && string.IsNullOrEmpty(looped.EventLink))
                looped.EventLink = "event:/FX/" + field.Name;
        }
    }
}
