using System.Linq;
using CarProfile;
using GameInput;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SetupTests
{
    static GamePrefs Prefs => DI.DependencyInjector.Resolve<GamePrefs>();

    // the first start of a version opens the main menu's "what's new" tab built from the patch-note texts, a restart
    // does not; the credits open from the settings tab, scroll by themselves and go back to it
    [Fact]
    public void PatchNotesShowOncePerVersionAndCreditsScroll()
    {
        string data = GameSession.NewDataFolder();
        UIPatchNotesContext.enteredInGame = false;
        GameSession.Boot(data);
        PlayerLoop.RunFrames(3);
        ContextOwner owner = GameSession.owner;
        UIPatchNotesContext notes = owner.Get<UIPatchNotesContext>();
        Assert.True(notes != null && notes.isActive);
        Assert.Equal("What's new in 2.16", notes.m_titleText.value);
        Assert.Contains(notes.GetComponentsInChildren<TextMeshProUGUI>(), t => t.text.Contains("Engine swaps"));
        Assert.Equal(GameVersion.versionAsString, Prefs.globals.lastGameVersion);

        var menu = (UIMainMenuContext)owner.topContext;
        menu.OnSwitchToSettings();
        PlayerLoop.RunFrames(3);
        Assert.False(notes.isActive);
        menu.settingsBtnsPanel.GoToCredits();
        PlayerLoop.RunFrames(30);
        Assert.InRange(owner.topContext.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition, 0f, 0.9f);
        Press(owner, ActionType.NavCancelBtnB);
        Assert.Same(menu, owner.topContext);
        Assert.Equal(2, menu.indexCategory.value);

        PlayerLoop.RunFrames(30);
        UIPatchNotesContext.enteredInGame = false;
        GameSession.Boot(data);
        PlayerLoop.RunFrames(3);
        Assert.False(GameSession.owner.IsActive<UIPatchNotesContext>());
    }

    // the top bar pages the main menu's tabs (stopping at the first) and shows the purse as it changes; a toast
    // shows its text and goes after its time
    [Fact]
    public void TopBarPagesTabsAndToastGoesAfterItsTime()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        Assert.True(GameSession.RunUntil(() => GameSession.owner.Get<GarageCar3dViewContext>().allCarLoaded));
        var menu = (UIMainMenuContext)GameSession.owner.topContext;
        UITopPanelContext top = GameSession.owner.Get<UITopPanelContext>();
        for (int i = 0; i < 4; i++)
            top.OnSwitchPrevPage();
        Assert.Equal(0, menu.indexCategory.value);
        top.OnSwitchNextPage();
        Assert.Equal(1, menu.indexCategory.value);

        Prefs.money.coins = 12345;
        PlayerLoop.RunFrames(1);
        Assert.Contains(UIUtils.DigitsWithSeparate(12345), top.moneyPlayer.value);

        menu.GoToChampionship();
        GUICommonGodVoice toast = Object.FindObjectOfType<GUICommonGodVoice>(true);
        Assert.True(toast.gameObject.activeSelf);
        Assert.Equal(LocalizationKeys.top32_disabled_on_mono.Localized(), toast.GetComponentInChildren<TextMeshProUGUI>(true).text);
        PlayerLoop.RunFrames(4 * 60);
        Assert.True(toast.gameObject.activeSelf);
        Assert.True(GameSession.RunUntil(() => !toast.gameObject.activeSelf, 2 * 60));
    }

    // the dyno's input dialog sets the typed value (an empty field leaves it), its "reset all" question resets
    // only on OK; the input lock shuts itself after its safety time
    [Fact]
    public void DialogsRunTheirActions()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        Prefs.locks.SetProfileLockState(12, false);
        Prefs.carSettings.SetProfilePerCar(1, 12);
        ContextOwner owner = OpenGarage();
        ((UIGarageContext)owner.topContext).GoToDyno();
        PlayerLoop.RunFrames(3);
        var dyno = (UIDynostandContext)owner.topContext;
        var steerLock = (DynoParamsItemViewModel)dyno.items[0];
        Assert.Equal("front_lock", steerLock.controller.name);

        Assert.Equal("55", TypeValue(owner, steerLock, ""));
        Assert.Equal("62", TypeValue(owner, steerLock, "62"));
        Assert.Equal(62f, dyno.userCar.GetDesc().pelvaLixDesc.maxSteerAngle, 3);
        Press(owner, ActionType.NavBtnExpand);
        Click(owner, 1);
        Assert.Equal("62", steerLock.outputValue);
        Press(owner, ActionType.NavBtnExpand);
        Click(owner, 0);
        Assert.Equal("55", steerLock.outputValue);
        Assert.Equal(55f, dyno.userCar.GetDesc().pelvaLixDesc.maxSteerAngle, 3);

        Assert.False(InputManager.IsInputLocked());
        UILockInputContext.SetLock(owner);
        PlayerLoop.RunFrames(3);
        Assert.True(InputManager.IsInputLocked());
        Assert.True(GameSession.RunUntil(() => !owner.IsActive<UILockInputContext>(), 22 * 60));
        Assert.Same(dyno, owner.topContext);
    }

    // the player steps with the arrow keys through the setups to the Ultimate one and buys it, a swap he has no
    // parts for is refused, the one he has parts for is installed (paid with them) and shown in the specs table, and
    // it is kept after a restart
    [Fact]
    public void SetupIsBoughtAndEngineSwapIsKept()
    {
        string data = GameSession.NewDataFolder();
        GameSession.Boot(data);
        GamePrefs prefs = Prefs;
        prefs.locks.SetCarLockState(3, false);
        prefs.playerProfile.exp = 999999;
        prefs.money.coins = 35000;
        prefs.inventory.AddItem("engine_part_i6", 3, save: true, notify: false);
        ContextOwner owner = OpenGarage();
        var garage = (UIGarageContext)owner.topContext;
        GarageCar3dViewContext view = owner.Get<GarageCar3dViewContext>();
        for (int i = 0; i < 2; i++)
        {
            garage.SelectNextCar();
            Assert.True(GameSession.RunUntil(() => view.allCarLoaded));
        }
        Assert.Equal(3, prefs.globals.lastCarId);

        garage.GoToSetup();
        PlayerLoop.RunFrames(3);
        var setups = (UISetupsContext)owner.topContext;
        var table = setups.GetComponentInChildren<CarSpecsTableContext>(true);
        var shown = new System.Collections.Generic.List<string>();
        for (int i = 0; i < 4; i++)
        {
            Rewired.ReInput.controllers.Keyboard.SetKey(Rewired.KeyboardKeyCode.RightArrow, true);
            PlayerLoop.RunFrames(2);
            Rewired.ReInput.controllers.Keyboard.SetKey(Rewired.KeyboardKeyCode.RightArrow, false);
            PlayerLoop.RunFrames(3);
            shown.Add(table.carProfile.value);
        }
        Assert.Equal(new[] { "Turbo", "Racing", "Drift", "Ultimate" }, shown);
        Press(owner, ActionType.NavSelectBtnA);
        Click(owner, 0);
        Assert.Equal(5000, prefs.money.coins);
        Assert.Equal(33, prefs.carSettings.GetProfileIdForCar(3));

        setups.SwitchMode();
        PlayerLoop.RunFrames(3);
        Assert.Equal(new[] { 0, 1, 2 }, setups.engines.Select(e => e.meta.id));
        setups.engines[2].OnDoubleClick();
        PlayerLoop.RunFrames(3);
        Assert.IsType<UIMessageWithTitleContext>(owner.topContext);
        Click(owner, 0);
        Assert.Equal(0, prefs.carSettings.GetEngineIdForCar(3));
        setups.engines[1].OnDoubleClick();
        PlayerLoop.RunFrames(3);
        Assert.Equal(1, prefs.carSettings.GetEngineIdForCar(3));
        Assert.Equal(0, prefs.inventory.GetItem("engine_part_i6")?.count ?? 0);
        Assert.Equal("I6 3.0 Twin Turbo", setups.GetComponentInChildren<CarSpecsTableContext>(true).swapName.value);

        Press(owner, ActionType.NavCancelBtnB);
        Restart(owner, data);
        Assert.Equal(1, Prefs.carSettings.GetEngineIdForCar(3));
        Assert.Equal(1, GameSession.owner.Get<GarageCar3dViewContext>().currentCar.swap.engineId);
    }

    // on the dyno's engine tab the player raises the torque: the car and the engine figures follow; leaving
    // without saving puts the car back, saving keeps the tuning after a restart
    [Fact]
    public void DynoTuningIsDiscardedOrKept()
    {
        string data = GameSession.NewDataFolder();
        GameSession.Boot(data);
        Prefs.locks.SetProfileLockState(13, false);
        Prefs.carSettings.SetProfilePerCar(1, 13);
        ContextOwner owner = OpenGarage();

        float before = RaiseTorque(owner, out float raised);
        Click(owner, 1);
        Assert.IsType<UIGarageContext>(owner.topContext);
        Assert.Equal(before, Torque(owner));

        Assert.Equal(before, RaiseTorque(owner, out raised));
        Click(owner, 0);
        Restart(owner, data);
        Assert.Equal(raised, Torque(GameSession.owner));
    }

    // after a drift race (two laps, 0.9 km, a few metres of it in drift) the profile (from the top bar) shows the
    // player's numbers and mileage per car; "reset progress" asks for a code: an empty one asks again, the right one
    // wipes the progress and restarts the game
    [Fact]
    public void ProfileShowsTheNumbersAndResetsWithItsCode()
    {
        DriftRaceModeState race = RaceTests.StartRace<DriftRaceModeState>(menu => menu.GoToDriftRaces());
        RaceTests.Drive(race, 300, 100);
        RaceTests.Drive(race, 6000, 45);
        string points = UIUtils.DigitsWithSeparate(race.currentDriftPoints);
        Assert.True(GameSession.RunUntil(() => race.contextOwner.topContext is UIPostCombatContext, 400));
        ((UIPostCombatContext)race.contextOwner.topContext).GotoGarage();
        Assert.True(GameSession.RunUntil(() => States.current is GarageGUIState && GameSession.owner.topContext is UIMainMenuContext));
        GamePrefs prefs = Prefs;
        prefs.stats.cups1 = 3;
        prefs.stats.carMileage[1] = 100f;
        prefs.stats.carMileage[2] = 50f;
        ContextOwner owner = GameSession.owner;
        owner.Get<UITopPanelContext>().GoToProfile();
        PlayerLoop.RunFrames(3);
        var profile = (UIPlayerProfileContext)owner.topContext;
        Assert.True(owner.IsActive<UIBackgroundContext>());
        Assert.Equal(3, profile.goldCups.value);
        Assert.Equal("1", profile.driftRacesCount.value);
        Assert.Equal(points, profile.averagePoints.value);
        Assert.NotEqual("0", profile.maxPointsPerDrift.value);
        Assert.Equal("1 / 6", profile.carCount.value);
        Assert.Equal("1 km", profile.traveledKm.value);
        Assert.Equal("0 km", profile.traveledInDriftKm.value);
        Assert.Equal(new[] { "Falcon RZ", "Hatch Kei" }, profile.m_carStatsController.items.Take(2).Select(i => i.name));
        Assert.Equal(0.5f, profile.m_carStatsController.items[1].percent, 3);

        Press(owner, ActionType.NavBtnExpand);
        EnterCode(owner, "");
        Assert.IsType<UIInputDialogContext>(owner.topContext);
        Assert.Equal(3, prefs.stats.cups1);
        int from = GameConsole.display.Count;
        EnterCode(owner, ((UIInputDialogContext)owner.topContext).title.value.Split('\n').Last());
        Assert.True(GameSession.RunUntil(() => States.current is GarageGUIState && GameSession.owner.topContext is UIMainMenuContext));
        Assert.Contains(GameConsole.display.Skip(from), l => l.Contains("Restart game"));
        Assert.Equal(0, Prefs.stats.cups1);
        Assert.Empty(Prefs.stats.carMileage);
        Assert.Equal("0", StatsManager.GetStatAsString(StatsManager.EStats.Travel, "N0"));
        GameSession.owner.Get<UITopPanelContext>().GoToProfile();
        PlayerLoop.RunFrames(3);
        Assert.All(GameSession.owner.Get<UIPlayerProfileContext>().m_carStatsController.items, i => Assert.Equal(0f, i.percent));
    }

    static ContextOwner OpenGarage()
    {
        Assert.True(GameSession.RunUntil(() => GameSession.owner.Get<GarageCar3dViewContext>().allCarLoaded));
        GameSession.WaitForStartScreen();
        ((UIMainMenuContext)GameSession.owner.topContext).GoToGarage(false);
        PlayerLoop.RunFrames(2);
        return GameSession.owner;
    }

    // back to the main menu (where the game writes its saves), then a restart
    static void Restart(ContextOwner owner, string data)
    {
        ((UIGarageContext)owner.topContext).GoToBack();
        PlayerLoop.RunFrames(60);
        GameSession.Boot(data);
        Assert.True(GameSession.RunUntil(() => GameSession.owner.Get<GarageCar3dViewContext>().allCarLoaded));
    }

    // a hint of the bottom panel clicked
    static void Press(ContextOwner owner, ActionType action)
    {
        owner.Get<UIBottomPanelContext>().GetElement(action).OnClickNoEffect();
        PlayerLoop.RunFrames(3);
    }

    // a button of the dialog on top
    static void Click(ContextOwner owner, int button)
    {
        ((UIBaseDialogContext)owner.topContext).buttons[button].OnClick();
        PlayerLoop.RunFrames(3);
    }

    static string TypeValue(ContextOwner owner, DynoParamsItemViewModel item, string text)
    {
        item.OnDoubleClick();
        ((UIInputDialogContext)owner.topContext).text = text;
        Click(owner, 0);
        return item.outputValue;
    }

    static void EnterCode(ContextOwner owner, string code)
    {
        ((UIInputDialogContext)owner.topContext).text = code;
        Click(owner, 0);
    }

    static float Torque(ContextOwner owner)
    {
        return owner.Get<GarageCar3dViewContext>().currentCar.GetDesc().pelvaLixDesc.engine.maxTorque;
    }

    // the dyno from the garage, its engine tab, "+" on the max torque, then "back" (which asks to save); returns the
    // torque before, and gives the raised one
    static float RaiseTorque(ContextOwner owner, out float raised)
    {
        ((UIGarageContext)owner.topContext).GoToDyno();
        PlayerLoop.RunFrames(3);
        var dyno = (UIDynostandContext)owner.topContext;
        UITopPanelContext top = owner.Get<UITopPanelContext>();
        top.OnSwitchNextPage();
        top.OnSwitchNextPage();
        PlayerLoop.RunFrames(3);
        Assert.Equal(CarProfileControllerType.Engine, dyno.currentCategory);
        float before = Torque(owner);
        string figures = dyno.engineTorque.value;
        for (int i = 0; i < 3; i++)
            Press(owner, ActionType.NavAdditionalNextBtnR2);
        raised = Torque(owner);
        Assert.True(raised > before);
        Assert.NotEqual(figures, dyno.engineTorque.value);
        Press(owner, ActionType.NavCancelBtnB);
        return before;
    }
}
