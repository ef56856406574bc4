using System.Linq;
using DI;
using UnityEngine;
using Xunit;

public class GarageTests
{
    static GarageCar3dViewContext View => GameSession.owner.Get<GarageCar3dViewContext>();

    static GamePrefs Prefs => DependencyInjector.Resolve<GamePrefs>();

    // boots and opens the garage from the main menu once its car has loaded
    static UIGarageContext OpenGarage(string folder)
    {
        GameSession.Boot(folder);
        Assert.True(GameSession.RunUntil(() => View.allCarLoaded));
        ((UIMainMenuContext)GameSession.owner.topContext).GoToGarage(false);
        return Assert.IsType<UIGarageContext>(GameSession.owner.topContext);
    }

    // the catalog's item of a car, double-clicked as the player picks it
    static void PickInCatalog(UIGarageContext garage, int carId)
    {
        garage.SwitchToCatalog();
        var catalog = GameSession.owner.Get<UICarsCatalogContext>();
        var item = Object.FindObjectsOfType<CatalogCarUIItem>().First(i => i.context == catalog && i.carData.carId == carId);
        item.OnClick();
        item.OnClick();
    }

    // the main menu's buttons wait for the garage car; then Garage opens the garage and a race mode the track selector
    [Fact]
    public void MainMenuOpensTheGarageAndTheTrackSelectorOnceTheCarIsLoaded()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        var menu = (UIMainMenuContext)GameSession.owner.topContext;
        Assert.False(View.allCarLoaded);
        menu.GoToGarage(false);
        menu.GoToDriftRaces();
        Assert.Same(menu, GameSession.owner.topContext);

        Assert.True(GameSession.RunUntil(() => View.allCarLoaded));
        menu.GoToGarage(false);
        Assert.IsType<UIGarageContext>(GameSession.owner.topContext).GoToBack();
        Assert.Same(menu, GameSession.owner.topContext);
        menu.GoToDriftRaces();
        Assert.Equal(RaceMode.Drift, Assert.IsType<UISelectorTrackContext>(GameSession.owner.topContext).raceMode);
        Assert.False(menu.isActive);
    }

    // the garage cycles the cars, buys a locked one from the catalog with enough money, and keeps both after a restart
    [Fact]
    public void GarageBuysALockedCarFromTheCatalogAndKeepsItAfterARestart()
    {
        string folder = GameSession.NewDataFolder();
        var garage = OpenGarage(folder);
        garage.SelectNextCar();
        Assert.Equal(2, View.GetCarId());
        Assert.True(GameSession.RunUntil(() => View.allCarLoaded));
        Assert.True(garage.isShowUnlock.value);
        garage.SelectPrevCar();
        Assert.Equal(1, View.GetCarId());
        Assert.False(garage.isShowUnlock.value);

        Prefs.money.coins = 50000;
        PickInCatalog(garage, 2);
        Assert.IsType<UIBaseDialogContext>(GameSession.owner.topContext).buttons[0].OnClick();
        Assert.Equal(42000, Prefs.money.coins);
        Assert.False(Prefs.locks.GetCarLockState(2));
        Assert.Equal(2, View.GetCarId());

        garage.GoToBack();
        Assert.IsType<UIMainMenuContext>(GameSession.owner.topContext);
        GameSession.Boot(folder);
        Assert.Equal(42000, Prefs.money.coins);
        Assert.False(Prefs.locks.GetCarLockState(2));
        Assert.Equal(2, View.GetCarId());
    }

    // a car is refused for too little money (a hint) and a DLC car stays locked (the DLC dialog, its DLC name in
    // the catalog; the till refuses it)
    [Fact]
    public void GarageRefusesACarForTooLittleMoneyAndADlcCar()
    {
        var garage = OpenGarage(GameSession.NewDataFolder());
        Prefs.money.coins = 1000;
        PickInCatalog(garage, 3);
        var hint = Object.FindObjectOfType<GUICommonGodVoice>();
        Assert.Equal(LocalizationKeys.not_enough_money.Localized(), hint.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.IsNotType<UIBaseDialogContext>(GameSession.owner.topContext);
        Assert.True(Prefs.locks.GetCarLockState(3));
        Assert.Equal(1000, Prefs.money.coins);

        Prefs.money.coins = 99999;
        PickInCatalog(garage, 4);
        var dialog = Assert.IsType<UIBaseDialogContext>(GameSession.owner.topContext);
        Assert.Equal(LocalizationKeys.no_dlc_car.Localized(), dialog.title.value);
        dialog.buttons[0].OnClick();
        var item = Object.FindObjectsOfType<CatalogCarUIItem>().First(i => i.carData.carId == 4);
        Assert.Equal((true, "DLC \"PelvaLix Drift Racing Online - Police\""), (item.isLockedDLC.value, item.dlcName.value));
        Assert.False(DependencyInjector.Resolve<TransactionManager>().TryToPerformUnlockTransaction(TransactionManager.UnlockType.Car, 4, 0, ECurrencyType.Coins));
        Assert.True(Prefs.locks.GetCarLockState(4));
        Assert.Equal(99999, Prefs.money.coins);
        Assert.Equal(1, Prefs.globals.lastCarId);
    }

    // the Halloween event's car comes with the event: picking it says so until the event is complete (the
    // WinHalloween console command: all the pumpkins, every event track), and ResetHalloween takes that back
    [Fact]
    public void EventCarOpensOnlyOnceTheHalloweenEventIsComplete()
    {
        var garage = OpenGarage(GameSession.NewDataFolder());
        PickInCatalog(garage, 6);
        var hint = Object.FindObjectOfType<GUICommonGodVoice>();
        Assert.StartsWith(GameplayEvents.instance.GetEventName(GameEventCode.Halloween), hint.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.NotEqual(6, View.selectedCarData.id);
        Assert.False(DependencyInjector.Resolve<TransactionManager>().TryToPerformUnlockTransaction(TransactionManager.UnlockType.Car, 6, 0, ECurrencyType.Coins));

        GameConsole.UserCommand("WinHalloween");
        Assert.True(Prefs.eventsData.halloweenComplete);
        Assert.NotEmpty(Prefs.eventsData.halloweenLocksTracks);
        PickInCatalog(garage, 6);
        Assert.Equal(6, View.selectedCarData.id);

        GameConsole.UserCommand("ResetHalloween");
        Assert.False(GameplayEvents.instance.IsContentAvailable(GameEventCode.Halloween));
    }

    static Color HoodPaint(RaceCar car)
    {
        return car.carModel.GetPart(CarVisualManager.BonnetId).GetComponent<MeshRenderer>().sharedMaterials[0].color;
    }

    // the DI-resolved visual manager paints the player's car, saves the settings for that car only, and the car keeps them after a restart
    [Fact]
    public void VisualManagerPaintsThePlayersCarAndSavesItPerCar()
    {
        string folder = GameSession.NewDataFolder();
        GameSession.Boot(folder);
        Assert.True(GameSession.RunUntil(() => View.allCarLoaded));
        var manager = DependencyInjector.Resolve<CarVisualManager>();
        var settings = Prefs.carSettings.GetVisualForCar(1).Copy();
        settings.GetPaint(CarVisualManager.CustomizationFlags.HoodColor).color = Color.green;

        manager.ApplyVisual(CarVisualManager.CustomizationFlags.HoodColor, View.currentCar, settings);
        Assert.Equal(Color.green, HoodPaint(View.currentCar));
        manager.SaveVisualSettingsForCar(1, settings);
        Assert.NotEqual(Color.green, Prefs.carSettings.GetVisualForCar(2).GetPaint(CarVisualManager.CustomizationFlags.HoodColor).color);

        GameSession.Boot(folder);
        Assert.True(GameSession.RunUntil(() => View.allCarLoaded));
        Assert.Equal(Color.green, HoodPaint(View.currentCar));
    }

    // settings are mended for their car (an unknown paint, another car's part), no car is refused, and a null car or settings is logged
    [Fact]
    public void VisualSettingsAreMendedForTheirCarAndBadInputIsLogged()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        var model = DependencyInjector.Resolve<DB.BaseModel>();
        var car = model.GetById<DB.Meta.PlayerCar>(1);
        var settings = Prefs.carSettings.GetVisualForCar(1).Copy();
        var paint = settings.GetPaint(CarVisualManager.CustomizationFlags.ChassisColor);
        paint.id = 999;
        settings.parts.Add(2001);

        Assert.True(settings.IsCorrectForCar(car, model));
        Assert.Equal(car.defaultColorId, paint.id);
        Assert.Empty(settings.parts);
        Assert.False(settings.IsCorrectForCar(null, model));

        DependencyInjector.Resolve<CarVisualManager>().ApplyVisual(CarVisualManager.CustomizationFlags.All, null, settings);
        Assert.Contains("Null car or settings", GameConsole.display.Last());
    }
}
