using System.Globalization;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void BootSetsTheInvariantCultureBeforeTheScene()
    {
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        PlayerLoop.Reset();
        Player.Boot();
        Assert.Equal(CultureInfo.InvariantCulture, CultureInfo.CurrentCulture);
    }
}
