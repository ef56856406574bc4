using System.Linq;
using Binding.Components;
using Rewired;
using UnityEngine;
using Xunit;

public class ScreenTests
{
    // Screens, binding and hotkeys: a screen pushed on the state's ContextOwner activates, shows its bound
    // values, registers the hotkeys of its hints, and its back hotkey pops it back to the main menu
    [Fact]
    public void PushedScreenShowsItsValuesAndGoesBackOnItsHotkey()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        Assert.True(GameSession.RunUntil(() => Object.FindObjectOfType<GarageCar3dViewContext>().allCarLoaded));
        GameSession.WaitForStartScreen();
        ContextOwner owner = GameSession.owner;

        ((UIMainMenuContext)owner.topContext).GoToGarage(false);
        PlayerLoop.RunFrames(2);

        Assert.IsType<UIGarageContext>(owner.topContext);
        Assert.Equal(LocalizationKeys.garage_window_title.Localized(), owner.Get<UITopPanelContext>().title.value);
        string back = LocalizationKeys.nav_hint_goto_back.Localized();
        Assert.Contains(Object.FindObjectsOfType<ActionElementBinding>(), e => e.hint.value == back && e.actionType == GameInput.ActionType.NavCancelBtnB);

        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.Escape, true);
        PlayerLoop.RunFrames(2);
        ReInput.controllers.Keyboard.SetKey(KeyboardKeyCode.Escape, false);
        PlayerLoop.RunFrames(2);

        Assert.IsType<UIMainMenuContext>(owner.topContext);
        Assert.False(owner.IsActive<UIGarageContext>());
    }
}
