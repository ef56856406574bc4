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
using Object = UnityEngine.Object;

public class MultiplayerTests
{
    // J46: from the lobby a room is joined by its code and its race loads; the other player in it becomes a remote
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

    // J47: the room browser lists another player's room with its track and players and hides it under a filter of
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

    // J48: a room made on the create-room screen with a name and a password (its code) is joined and its race
    // loaded, the choices are kept for the next room; net_start makes a room on a local map and loads that map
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

        rooms.OnCreateRoomPress();
        var create = (UICreateRoomContext)GameSession.owner.topContext;
        create.ChangeRoomName();
        var dialog = GameSession.owner.Get<UIInputDialogContext>();
        dialog.text = "Night Club";
        dialog.buttons[0].OnClick();
        for (int i = 0; i < 10; i++)
        {
            create.NavigationDown();
        }
        create.NavigationRight();
        create.CreateRoom();
        EnterRace();

        NetworkGame game = NetworkController.InstanceGame;
        Assert.Matches("^@[0-9]{6}$", game.CurrentRoom.Name);
        Assert.Equal("Night Club", game.CurrentRoomOptions.Caption);
        Assert.Equal(prefs.globals.lastRoomTrack, game.CurrentRoomOptions.TrackID);
        Assert.Equal(game.CurrentRoomOptions.TrackID, prefs.globals.lastTrackId);
        Assert.Equal("Night Club", prefs.globals.lastRoomName);
        Assert.True(prefs.globals.lastRoomLocked);

        LeaveToLobby();
        GameConsole.UserCommand("net_start 77");
        EnterRace();

        Assert.Equal("#77", NetworkController.InstanceGame.CurrentRoomOptions.ModName);
        Assert.NotNull(GameObject.Find("road").GetComponent<PelvaLix.Surface>());
    }

    // J49: in a room each game sends the pose of its car; the remote car follows the poses received on the server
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

    // boots to the room browser connected to the lobby
    static UINetworkRoomsContext OpenRooms(string data)
    {
        GameSession.Boot(data);
        Assert.True(GameSession.RunUntil(() => Object.FindObjectOfType<GarageCar3dViewContext>().allCarLoaded));
        return EnterLobby();
    }

    // the main menu's Rooms button
    static UINetworkRoomsContext EnterLobby()
    {
        ((UIMainMenuContext)GameSession.owner.topContext).GoToRoomsList();
        Assert.True(GameSession.RunUntil(() => NetworkController.InstanceGame.State == ClientState.JoinedLobby));
        return (UINetworkRoomsContext)GameSession.owner.topContext;
    }

    static RoomUILine Line(string caption)
    {
        return Object.FindObjectsOfType<RoomUILine>().FirstOrDefault(line => line.roomCaption.value == caption);
    }

    static void JoinByCode(UINetworkRoomsContext rooms, string code)
    {
        rooms.OnJoinPassPress();
        var dialog = GameSession.owner.Get<UIInputDialogContext>();
        dialog.text = code;
        dialog.buttons[0].OnClick();
    }

    // waits for the room's race and leaves its loading screen
    static SyncNetFreerideRaceModeState EnterRace()
    {
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UILoadingScreenContext loading && loading.loaded.value));
        ((UILoadingScreenContext)GameSession.owner.topContext).OnContinueClick();
        var race = (SyncNetFreerideRaceModeState)States.current;
        Assert.NotNull(race.userCar);
        return race;
    }

    // ends the ride from the pause menu and goes to the lobby from its results
    static void LeaveToLobby()
    {
        InGameMenuState.Show();
        ((UIInGameMenuContext)GameSession.owner.topContext).OnEndRaceClick();
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UIPostCombatContext));
        ((UIPostCombatContext)GameSession.owner.topContext).GotoLobby();
        Assert.True(GameSession.RunUntil(() => States.current is MultiplayerPCState && NetworkController.InstanceGame.State == ClientState.JoinedLobby));
    }

    // A second player: another SmartFox client of the process, logged in through the game's lobby with the local
    // player's car under his own id and name. In a room he sends his pose each frame, stamped with the server clock
    // that the games share, and keeps the last pose he received.
    private sealed class Rival : MonoBehaviour
    {
        private static ulong s_count;
        public Vector3? position;
        public Vector3 received;
        private SmartfoxLobby m_lobby;
        private SmartfoxRoomClient m_room;

        public static Rival Create(string name)
        {
            GamePrefs prefs = DependencyInjector.Resolve<GamePrefs>();
            int car = prefs.globals.lastCarId;
            int profile = prefs.carSettings.GetProfileIdForCar(car);
            var player = new SmartfoxPlayerProperties
            {
                PlayerID = new PlayerId(UserPlatform.Id.Steam, 76561197960300000UL + ++s_count),
                Name = name,
                CarId = car,
                ProfileId = profile,
                Profile = prefs.carSettings.GetProfileInfo(profile).Copy(),
                VisualSettings = prefs.carSettings.GetVisualForCar(car).Copy().MutateToNetworkParts()
            };
            Rival rival = new GameObject(name).AddComponent<Rival>();
            rival.m_lobby = new SmartfoxLobby(player.PlayerID.ToString(), player);
            rival.m_lobby.JoinedRoom += (client, room) => rival.m_room = client;
            rival.m_lobby.Connect();
            Assert.True(GameSession.RunUntil(() => rival.m_lobby.State == ClientState.JoinedLobby));
            return rival;
        }

        public void CreateRoom(string name, string caption)
        {
            m_lobby.CreateMPRoomAndJoin(new SmartfoxRoomOptions
            {
                Name = name,
                Caption = caption,
                TrackID = 2,
                MaxPlayers = 16,
                Version = GameVersion.networkVersion,
                ModName = ModelValidator.modelName,
                InitialCrossPlayMask = Overlay.playerId.platformMask,
                RoomSettings = RoomData.RoomSettingFlags.DRIFT_ALLOWED
            });
            Assert.True(GameSession.RunUntil(() => m_room != null));
            m_room.RoomMessage += (sender, data) =>
            {
                if (data.PacketIdValue == PacketId.Controls)
                {
                    received = CustomTypes.DeserializePelvalixInputControls(data.Data.GetSFSArray("d").GetByteArray(2).Bytes).position;
                }
            };
        }

        // a controls packet as the game builds it: spawn generation, send time, pose, send time in ms
        public void Send(Vector3 pose, long timeMs)
        {
            byte[] bytes = CustomTypes.SerializePelvalixInputControls(null);
            BitConverter.GetBytes(pose.x).CopyTo(bytes, 10);
            BitConverter.GetBytes(pose.y).CopyTo(bytes, 14);
            BitConverter.GetBytes(pose.z).CopyTo(bytes, 18);
            var data = new SFSArray();
            data.AddByte(0);
            data.AddFloat(timeMs / 1000f);
            data.AddByteArray(new ByteArray(bytes));
            data.AddLong(timeMs);
            var package = new SmartfoxDataPackage(PacketId.Controls);
            package.AddSFSArray("d", data);
            m_room.Send(package, false);
        }

        private void Update()
        {
            m_lobby.Update();
            NetworkGame game = NetworkController.InstanceGame;
            if (position.HasValue && m_room != null && game != null)
            {
                Send(position.Value, game.systems.Get<NetGameSyncTimeSystem>().GetModelFixedTimeMs());
            }
        }

        private void OnDestroy()
        {
            m_lobby.DisconnectFromNodesExcept(null);
        }
    }
}
