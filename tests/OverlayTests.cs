using System.Linq;
using DI;
using GameOverlay;
using PrefsModels;
using Steamworks;
using Xunit;

public class OverlayTests
{
    // the game plays as the signed-in Steam user, owns no DLC and keeps its saves on the PC storage
    [Fact]
    public void GamePlaysAsTheSignedInSteamUser()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        var id = new PlayerId(UserPlatform.Id.Steam, SteamClient.SteamId);

        Assert.Equal(id, Overlay.playerId);
        Assert.Contains($"Started: SteamOverlay: {SteamClient.Name} id: {id}", string.Join("\n", GameConsole.display));
        Assert.False(Overlay.instance.IsDLCInstalled(DLCCode.Gold));
        Assert.Equal(1f, DependencyInjector.Resolve<GamePrefs>().coinsFactor);
        Assert.IsType<PCStorageSystem>(BasePrefsModel.storageSystem);
    }

    // a DLC is owned only when Steam says so (free content always); typed texts lose their tags
    [Fact]
    public void DlcOwnershipAndTextFilterRules()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        SteamOverlay overlay = Overlay.instance;
        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        uint gold = SteamOverlay.DlcCodeToAppId(DLCCode.Gold);

        Assert.True(overlay.IsDLCInstalled(DLCCode.SouthAmericaStyle));
        Assert.False(overlay.IsDLCInstalled(DLCCode.None));
        SteamApps.SetDlcInstalledForTest(gold, true);
        try
        {
            Assert.True(overlay.IsDLCInstalled(DLCCode.Gold));
            Assert.Equal(prefs.gameSettings.goldMFactor, prefs.coinsFactor);
        }
        finally
        {
            SteamApps.SetDlcInstalledForTest(gold, false);
        }

        string typed = "<b>Drift</b> [ff0000]room[-]", called = null;
        Assert.Equal("Drift room", Overlay.filterTextManager.GetFilteredCachedText(TextFilterType.Roomname, overlay.GetPlatform(), typed, null));
        Overlay.filterTextManager.GetFilteredCachedText(TextFilterType.Nickname, UserPlatform.Id.Steam, typed, t => called = t);
        Assert.Equal("Drift room", called);
    }
}
