using System;
using System.IO;
using System.Linq;
using DI;
using GameOverlay;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using SyncMultiplayer;
using UnityEngine;
using Xunit;
using static MultiplayerSession;
using Object = UnityEngine.Object;

public class MultiplayerTests
{
    // from the lobby a room is joined by its code and its race loads; the other player in it becomes a remote
    // car with his nickname, which goes when he leaves; ending the ride returns to the lobby, which reconnects when
    // its connection is lost
    [Fact]
    public void RoomJoinedByCodeShowsTheOtherPlayerAsARemoteCar()
    {
        UINetworkRoomsContext rooms = OpenRooms(GameSession.NewDataFolder());
        Rival bob = Rival.Create("Bob");
        bob.CreateRoom("@424242", "Bob's room");

        JoinByCode(rooms, "424242");
        EnterRace();
        NetworkGame game = NetworkController.InstanceGame;
        bob.position = new Vector3(10f, 0f, 20f);
        Assert.True(GameSession.RunUntil(() => game.Players.Any(p => p.userCar != null && p.userCar.isNetworkCar)));

        NetworkPlayer remote = game.Players.Single(p => p != game.LocalPlayer);
        RaceCar car = remote.userCar;
        Assert.Equal("@424242", game.CurrentRoom.Name);
        Assert.Equal("Bob", remote.FilteredNickName);
        Assert.Equal(DependencyInjector.Resolve<GamePrefs>().globals.lastCarId, car.carId);
        Assert.Equal(new Vector3(10f, 0f, 20f), car.transform.position);
        Assert.Single(Object.FindObjectsOfType<UICarPlayerName>());
        Object.Destroy(bob.gameObject);
        Assert.True(GameSession.RunUntil(() => game.Players.Count == 1 && car == null && Object.FindObjectsOfType<UICarPlayerName>().Length == 0));
        LeaveToLobby();
        GameConsole.UserCommand("disconnect");
        Assert.NotEqual(ClientState.JoinedLobby, game.State);
        Assert.True(GameSession.RunUntil(() => game.State == ClientState.JoinedLobby));
        Assert.Contains(GameConsole.display, line => line.Contains(LocalizationKeys.no_server_connection.Localized()));
    }

    // the room browser lists another player's room with its track and players and hides it under a filter of
    // another track; a wrong room code is refused (back to the garage); a listed room is joined from its line; the
    // chosen region is kept and the lobby reconnects to it
    [Fact]
    public void RoomBrowserListsFiltersAndJoinsRooms()
    {
        UINetworkRoomsContext rooms = OpenRooms(GameSession.NewDataFolder());
        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        Rival ann = Rival.Create("Ann");
        ann.CreateRoom("ann-room", "Ann's room");

        rooms.NavigationChangeServerRegion();
        var region = (UIChangeServerRegionContext)GameSession.owner.topContext;
        region.NavDown();
        region.NavigationSubmit();
        Assert.Equal("Loopback", prefs.globals.currentRegion);
        Assert.Equal("sfs://127.0.0.1:9933", WebConfigManager.MultiplayerMasterServerUrl);
        Assert.NotEqual(ClientState.JoinedLobby, NetworkController.InstanceGame.State);
        Assert.True(GameSession.RunUntil(() => Line("Ann's room") != null));
        Assert.Equal(DependencyInjector.Resolve<DB.BaseModel>().GetById<DB.Meta.Track>(2).name, Line("Ann's room").trackName.value);
        Assert.Equal(1, Line("Ann's room").userCount.value);
        rooms.SetNextTrackOption(true);
        Assert.True(GameSession.RunUntil(() => Line("Ann's room") == null));
        rooms.OnResetFilters();
        Assert.True(GameSession.RunUntil(() => Line("Ann's room") != null));

        JoinByCode(rooms, "999999");
        Assert.True(GameSession.RunUntil(() => States.current is GarageGUIState));
        Assert.Contains(GameConsole.display, line => line.Contains(LocalizationKeys.wrong_room_pass.Localized()));
        rooms = EnterLobby();
        Assert.True(GameSession.RunUntil(() => Line("Ann's room") != null));
        Line("Ann's room").OnClick();
        Line("Ann's room").OnClick();
        EnterRace();
        Assert.Equal("ann-room", NetworkController.InstanceGame.CurrentRoom.Name);
        Assert.Equal(2, NetworkController.InstanceGame.Players.Count);
    }

    // net_start on a new profile makes a room on a local map and loads that map; a room made on the
    // create-room screen with a name, a light preset and a password (its code) is joined and its race loaded in
    // that light, the choices are kept for the next room
    [Fact]
    public void CreatedRoomIsJoinedWithItsRaceAndChoicesKept()
    {
        string data = GameSession.NewDataFolder();
        string map = Path.Combine(data, "Maps", "Hills");
        Directory.CreateDirectory(map);
        File.WriteAllText(Path.Combine(map, "map.xml"), "<map id=\"77\" files=\"hills.obj\"><cfg name=\"default\" json=\"default.json\"/></map>");
        File.WriteAllText(Path.Combine(map, "default.json"), "{}");
        File.WriteAllText(Path.Combine(map, "hills.obj"), "o road\nv 0 0 0\nv 90 0 0\nv 0 0 90\nf 1 2 3\n");
        UINetworkRoomsContext rooms = OpenRooms(data);
        GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
        GameConsole.UserCommand("net_start 77");
        EnterRace();
        Assert.Equal("#77", NetworkController.InstanceGame.CurrentRoomOptions.ModName);
        Assert.NotNull(GameObject.Find("road").GetComponent<PelvaLix.Surface>());
        LeaveToLobby();

        rooms = (UINetworkRoomsContext)GameSession.owner.topContext;
        rooms.OnCreateRoomPress();
        var create = (UICreateRoomContext)GameSession.owner.topContext;
        create.ChangeRoomName();
        var dialog = GameSession.owner.Get<UIInputDialogContext>();
        dialog.text = "Night Club";
        dialog.buttons[0].OnClick();
        // the next light preset (the sunset) on the 9th row, a password on the 11th
        for (int i = 0; i < 10; i++)
        {
            create.NavigationDown();
            if (i == 7 || i == 9)
            {
                create.NavigationRight();
            }
        }
        create.CreateRoom();
        EnterRace();

        NetworkGame game = NetworkController.InstanceGame;
        Assert.Matches("^@[0-9]{6}$", game.CurrentRoom.Name);
        Assert.Equal("Night Club", game.CurrentRoomOptions.Caption);
        Assert.Equal(prefs.globals.lastRoomTrack, game.CurrentRoomOptions.TrackID);
        Assert.Equal(game.CurrentRoomOptions.TrackID, prefs.globals.lastTrackId);
        Assert.Equal("Night Club", prefs.globals.lastRoomName);
        Assert.True(prefs.globals.lastRoomLocked);
        string preset = game.CurrentRoomOptions.RoomLightPreset;
        Assert.EndsWith("_sunset", preset);
        Light sun = Resources.Load<GameObject>($"Assets/Art/Internal/EnvironmentProfiles/{preset}/{preset}.prefab").GetComponentInChildren<Light>();
        Light shown = SceneLoadController.current.lightVolume.GetComponentInChildren<Light>();
        Assert.Equal((sun.intensity, sun.color), (shown.intensity, shown.color));
    }

    // in a room each game sends the pose of its car; the remote car follows the poses received on the server
    // clock and ignores one older than the last
    [Fact]
    public void PosesGoBothWaysAndMoveTheRemoteCar()
    {
        UINetworkRoomsContext rooms = OpenRooms(GameSession.NewDataFolder());
        Rival cid = Rival.Create("Cid");
        cid.CreateRoom("@535353", "Cid's room");
        JoinByCode(rooms, "535353");
        SyncNetFreerideRaceModeState race = EnterRace();
        NetworkGame game = NetworkController.InstanceGame;

        cid.position = new Vector3(0f, 0f, 20f);
        Assert.True(GameSession.RunUntil(() => game.Players.Any(p => p.userCar != null && p.userCar.isNetworkCar)));
        Transform car = game.Players.Single(p => p != game.LocalPlayer).userCar.transform;
        for (int i = 1; i <= 60; i++)
        {
            cid.position = new Vector3(i * 0.5f, 0f, 20f);
            PlayerLoop.RunFrames(1);
        }
        float x = car.position.x;
        PlayerLoop.RunFrames(30);

        Assert.InRange(x, 10f, 30f);
        Assert.InRange(car.position.x, x, 30f);
        Assert.Equal(20f, car.position.z, 2);
        Assert.Equal(race.userCar.transform.position, cid.received);
        cid.position = null;
        cid.Send(new Vector3(500f, 0f, 500f), 0);
        PlayerLoop.RunFrames(30);
        Assert.InRange(car.position.x, 29f, 30f);
    }

    static RoomUILine Line(string caption)
    {
        return Object.FindObjectsOfType<RoomUILine>().FirstOrDefault(line => line.roomCaption.value == caption);
    }
}
