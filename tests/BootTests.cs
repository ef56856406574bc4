using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BootTests
{
    // the start-up chain runs in order, in the invariant culture, and ends in the garage's main menu; the start
    // screen fades out once the garage car has loaded
    [Fact]
    public void BootRunsTheStartUpChainToTheMainMenu()
    {
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        GameSession.Boot(GameSession.NewDataFolder());

        Assert.Equal(CultureInfo.InvariantCulture, CultureInfo.CurrentCulture);
        var log = GameConsole.display;
        int fmod = log.FindIndex(l => l.Contains("FMOD init time"));
        int overlay = log.FindIndex(l => l.Contains("Started: SteamOverlay") && l.Contains(" id: "));
        Assert.InRange(fmod, 0, overlay - 1);
        Assert.True(GameSession.RunUntil(() => Object.FindObjectOfType<GarageCar3dViewContext>().allCarLoaded));
        float loaded = Time.time;
        GameSession.WaitForStartScreen();
        Assert.True(Time.time - loaded >= 1.5f, "the start screen went without its fade");
    }
}
