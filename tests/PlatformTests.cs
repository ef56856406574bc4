using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlatformTests
{
    // on PC the pad light controller removes itself and the activity feed posts no story
    [Fact]
    public void PcBuildDrivesNoPadLightAndPostsNoStory()
    {
        GameSession.Boot(GameSession.NewDataFolder());
        int posted = 0;
        ActivityFeedService.postFeedAction = story => posted++;

        ActivityFeedService.ProcessStory(ActivityFeedService.StoryType.BuyCar, "Falcon RZ");

        Assert.Null(Object.FindObjectOfType<PS4PadController>());
        Assert.Equal(0, posted);
    }

    // the maps under the data folder's Maps/ are listed by net_maplist; a broken map.xml stops nothing
    [Fact]
    public void LocalMapsAreListedByTheConsole()
    {
        string data = GameSession.NewDataFolder();
        Directory.CreateDirectory(Path.Combine(data, "Maps", "Broken"));
        File.WriteAllText(Path.Combine(data, "Maps", "Broken", "map.xml"), "<map id=\"78\" files=");
        Directory.CreateDirectory(Path.Combine(data, "Maps", "Hills"));
        File.WriteAllText(Path.Combine(data, "Maps", "Hills", "map.xml"), "<map id=\"77\" files=\"hills.obj\"><cfg name=\"default\" json=\"default.json\"/></map>");
        File.WriteAllText(Path.Combine(data, "Maps", "Hills", "default.json"), "{}");
        GameSession.Boot(data);
        GameConsole.Clear();

        GameConsole.UserCommand("net_maplist");

        Assert.Contains(GameConsole.display, line => line.Contains("77 Hills"));
        Assert.Equal("default", Customization.MapModsDatabase.GetDefaultLayout(77).name);
    }
}
