using System;
using System.IO;
using System.Linq;
using Binding.Components;
using Rewired;
using UnityEngine;
using VinylSystem;
using Xunit;
using Object = UnityEngine.Object;

public class CustomiseTests
{
    // on the customise screen a free body kit mounts on the stock wheels, with wheel sizes set by the arrows (the
    // sliders show the sizes), and leaving saves it; back on the screen a bonnet mounts and locked wheels are bought
    // with coins, refused when the coins are short; the car comes back with all of it after a restart
    [Fact]
    public void BodyKitAndBoughtWheelsAreKeptAfterRestart()
    {
        string data = GameSession.NewDataFolder();
        var body = OpenFromGarage<UIBodyCustomizationContext>(data, garage => garage.GoToCustomize());
        Category("chassis");
        Part(body, 1002);
        Assert.True(body.isDiskResizable.value);
        Assert.Equal((17f, 17f), (body.frontSlider.value, body.rearSlider.value));
        body.NextFrontWheelSize();
        body.PrevRearWheelSize();
        body.GoToBack();
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UIGarageContext));
        Assert.Contains(1002, prefs.carSettings.GetVisualForCar(1).parts);

        ((UIGarageContext)GameSession.owner.topContext).GoToCustomize();
        PlayerLoop.RunFrames(3);
        Assert.Same(body, GameSession.owner.topContext);
        Category("bonnet");
        Category("sport");
        Part(body, 1011);
        Category("wheel");
        Category("premium");

        prefs.money.coins = 100;
        BasePartItem premium = Part(body, 5);
        Click(LocalizationKeys.ShopBuy);
        Assert.Equal((true, 100), (premium.locked, prefs.money.coins));
        Assert.Contains(GameConsole.display, line => line.EndsWith("GodVoice: " + LocalizationKeys.not_enough_money.Localized()));

        prefs.money.coins = 20000;
        Part(body, 5);
        Click(LocalizationKeys.ShopBuy);
        body.GoToBack();
        body.GoToBack();
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UIGarageContext));

        Restart(data);
        CarVisualManager.VisualSettings visual = prefs.carSettings.GetVisualForCar(1);
        Assert.Equal(17500, prefs.money.coins);
        Assert.Contains(1002, visual.parts);
        Assert.Contains(1011, visual.parts);
        Assert.Equal((5, 5), (visual.frontWheels, visual.rearWheels));
        Assert.True(Shows("vented") && Shows("rim_mesh"));
        Assert.Equal((18f, 16f), (garageCar.pelvaLix.frontTyreDiscDiam, garageCar.pelvaLix.rearTyreDiscDiam));
    }

    // a car's parts come from the shipped database and from a car package in the data folder: the customise
    // screen offers both for the car, and the package's body mounts on the garage car with its model and its own bonnet
    [Fact]
    public void PackagePartsJoinTheShippedPartsOfTheCar()
    {
        string data = GameSession.NewDataFolder();
        const ulong package = 4200000001;
        string folder = Path.Combine(data, "persistent", "Workshop", package.ToString());
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "car.xml"), "<car carid=\"1\"><chassis id=\"1\" file=\"kit_body.obj\" take=\"CHASSIS\" include=\"2\" enable=\"BONNET#2\" /><bonnet id=\"2\" file=\"kit_bonnet.obj\" take=\"BONNET\" group=\"kit\" /></car>");
        File.WriteAllText(Path.Combine(folder, "kit_body.obj"), "o kit_shell\nv 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
        File.WriteAllText(Path.Combine(folder, "kit_bonnet.obj"), "v 0 0 0\n");

        var body = OpenFromGarage<UIBodyCustomizationContext>(data, garage => garage.GoToCustomize());
        Category("chassis");
        BasePartItem[] bodies = Object.FindObjectOfType<BodyPartsList>().items.ToArray();
        Assert.Equal(new[] { 1001, 1002 }, bodies.Where(p => p.part.packetid == 0).Select(p => p.part.id).OrderBy(id => id));
        BasePartItem kit = Assert.Single(bodies, p => p.part.packetid == package);
        Assert.Equal(("moddedpart", 0), (kit.part.vendor, kit.price));

        Part(body, kit.part.id);
        Assert.True(Shows(Path.Combine(folder, "kit_body.obj")) && Shows("kit_shell"));
        Category("bonnet");
        Assert.Contains(Object.FindObjectOfType<BodyCategoriesList>().items, c => c.target == "kit");
    }

    // a body colour set with the paint screen's sliders or its hex code (shown on the car at once) is paid for
    // when leaving the category (short of coins the old colour comes back); it is saved with a favourite colour and
    // the car wears it after a restart
    [Fact]
    public void BodyColourIsPaidForAndKeptAfterRestart()
    {
        string data = GameSession.NewDataFolder();
        var paint = OpenFromGarage<UIPaintCustomizationContext>(data, garage => garage.GoToPaint());
        UIPaintCategory bodyColours = Object.FindObjectsOfType<UIPaintCategory>().First(c => c.stateType == UIPaintCustomizationContext.StateType.Body);
        Color32 stock = ChassisColour();

        prefs.money.coins = 100;
        bodyColours.OnSubmitCategory();
        PlayerLoop.RunFrames(2);
        paint.colorH.value = 0.5f;
        Hint(LocalizationKeys.nav_hint_goto_back);
        Assert.Equal((stock, 100), (ChassisColour(), prefs.money.coins));

        prefs.money.coins = 20000;
        bodyColours.OnSubmitCategory();
        PlayerLoop.RunFrames(2);
        paint.HexApply();
        var hex = (UIInputDialogContext)GameSession.owner.topContext;
        hex.text = "FFD700";
        hex.buttons.First(b => b.text.value == LocalizationKeys.Ok.Localized()).OnClick();
        Color32 gold = new HSBColor(paint.colorH.value, paint.colorS.value, paint.colorB.value).ToColor();
        Assert.Equal(gold, (Color32)garageCar.GetComponentsInChildren<Renderer>().First(r => r.name == "falcon").sharedMaterial.color);
        paint.GetComponentsInChildren<UIColorPresetContext>(true)[0].OnPresetSelect();
        Hint(LocalizationKeys.nav_hint_override);
        Hint(LocalizationKeys.nav_hint_goto_back);
        Click(LocalizationKeys.ShopBuy);

        Restart(data);
        Assert.Equal((gold, 20000 - 3000 - 14 * 200), (ChassisColour(), prefs.money.coins));
        Assert.Equal(gold, (Color32)prefs.globals.favoriteColors.Single().colorMain);
        Assert.Equal(gold, (Color32)garageCar.GetComponentsInChildren<Renderer>().First(r => r.name == "falcon").sharedMaterial.color);
    }

    // from the design menu a new livery gets a decal layer, moved and recoloured in the editor; leaving the
    // layers saves it to the car's visual settings and a preset, and the car wears it after a restart
    [Fact]
    public void VinylLayerIsSavedToAPresetAndKeptAfterRestart()
    {
        string data = GameSession.NewDataFolder();
        OpenFromGarage<UIDesignMenuContext>(data, garage => garage.GoToDesign()).GoVinyls();
        PlayerLoop.RunFrames(3);
        Hint(LocalizationKeys.nav_hint_select);
        Hint(LocalizationKeys.nav_hint_add_layer);
        Hint(LocalizationKeys.nav_hint_select);
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UIVinylsEditingContext));
        Vector3 placed = VinylSystemKernel.instance.editor.editingLayer.position;

        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.RightArrow, true);
        PlayerLoop.RunFrames(30);
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.RightArrow, false);
        Hint(LocalizationKeys.nav_hint_edit_color);
        var colour = Assert.IsType<UIVinylsEditingColorContext>(GameSession.owner.topContext);
        colour.colorA.value = 1f;
        colour.colorH.value = 0.3f;
        colour.colorS.value = 1f;
        colour.colorV.value = 1f;
        Hint(LocalizationKeys.confirm);
        Hint(LocalizationKeys.confirm);
        Hint(LocalizationKeys.nav_hint_goto_back);
        Assert.IsType<UIVinylsContext>(GameSession.owner.topContext);

        Restart(data);
        CarVisualManager.VisualSettings visual = prefs.carSettings.GetVisualForCar(1);
        VinylLayer layer = Assert.Single(visual.vinylLayers);
        Assert.NotEqual(placed, layer.position);
        Assert.Equal(new HSBColor(0.3f, 1f, 1f).ToColor(), layer.colors[0]);
        Assert.Equal(layer.position, Assert.Single(prefs.carSettings.GetVinylsInfoForCar(1).GetPreset(visual.vinylPresetId).layers).position);
        Assert.True(GameSession.RunUntil(() => garageCar.carModel.livery.layersCount == 1 && garageCar.carModel.livery.isReady));
    }

    static GamePrefs prefs => DI.DependencyInjector.Resolve<GamePrefs>();

    static RaceCar garageCar => Object.FindObjectOfType<GarageCar3dViewContext>().GetRaceCar();

    // quits the game running (it writes its saves), then starts it on the data folder
    static void Restart(string data)
    {
        Application.Quit();
        PlayerLoop.RunFrames(1);
        GameSession.Boot(data);
        Assert.True(GameSession.RunUntil(() => Object.FindObjectOfType<GarageCar3dViewContext>().allCarLoaded));
        GameSession.WaitForStartScreen();
    }

    // boots the game and opens a screen from the garage, as the main menu's garage button leads there
    static T OpenFromGarage<T>(string data, Action<UIGarageContext> open) where T : BaseContext
    {
        Restart(data);
        ((UIMainMenuContext)GameSession.owner.topContext).GoToGarage(false);
        PlayerLoop.RunFrames(2);
        open(Assert.IsType<UIGarageContext>(GameSession.owner.topContext));
        PlayerLoop.RunFrames(3);
        return Assert.IsType<T>(GameSession.owner.topContext);
    }

    static bool Shows(string name)
    {
        return garageCar.GetComponentsInChildren<Transform>(true).Any(t => t.name == name);
    }

    static Color32 ChassisColour()
    {
        return prefs.carSettings.GetVisualForCar(1).GetPaint(CarVisualManager.CustomizationFlags.ChassisColor).color.Value;
    }

    // clicks the shown bottom-panel hint with this text
    static void Hint(LocalizationKeys.Key key)
    {
        Object.FindObjectsOfType<ActionElementBinding>().Last(e => e.isActiveAndEnabled && e.hint.value == key.Localized()).OnClick();
        PlayerLoop.RunFrames(3);
    }

    // clicks a button of the dialog on top
    static void Click(LocalizationKeys.Key button)
    {
        var dialog = Assert.IsType<UIBaseDialogContext>(GameSession.owner.topContext);
        dialog.buttons.First(b => b.text.value == button.Localized()).OnClick();
        PlayerLoop.RunFrames(2);
    }

    // clicks a category (or group) button of the customise screen
    static void Category(string target)
    {
        Object.FindObjectOfType<BodyCategoriesList>().items.First(c => c.target == target).OnClick();
        PlayerLoop.RunFrames(2);
    }

    // clicks a part of the list, then its apply button
    static BasePartItem Part(UIBodyCustomizationContext body, int id)
    {
        BasePartItem part = Object.FindObjectOfType<BodyPartsList>().items.First(p => p.part.id == id);
        body.OnSelectBodyPart(part);
        body.OnApplyBodyPart(part);
        PlayerLoop.RunFrames(2);
        return part;
    }
}
