// The multiplayer path that tests share: the main menu's Rooms button to the lobby, a room joined by its code, its race
// entered and left; and a second player driven as a second SmartFox client.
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

public static class MultiplayerSession
{
    // boots to the room browser connected to the lobby
    public static UINetworkRoomsContext OpenRooms(string data)
    {
        GameSession.Boot(data);
        Assert.True(GameSession.RunUntil(() => Object.FindObjectOfType<GarageCar3dViewContext>().allCarLoaded));
        return EnterLobby();
    }

    // the main menu's Rooms button
    public static UINetworkRoomsContext EnterLobby()
    {
        ((UIMainMenuContext)GameSession.owner.topContext).GoToRoomsList();
        Assert.True(GameSession.RunUntil(() => NetworkController.InstanceGame.State == ClientState.JoinedLobby));
        return (UINetworkRoomsContext)GameSession.owner.topContext;
    }

    public static void JoinByCode(UINetworkRoomsContext rooms, string code)
    {
        rooms.OnJoinPassPress();
        var dialog = GameSession.owner.Get<UIInputDialogContext>();
        dialog.text = code;
        dialog.buttons[0].OnClick();
    }

    // waits for the room's race and leaves its loading screen
    public static SyncNetFreerideRaceModeState EnterRace()
    {
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UILoadingScreenContext loading && loading.loaded.value));
        ((UILoadingScreenContext)GameSession.owner.topContext).OnContinueClick();
        var race = (SyncNetFreerideRaceModeState)States.current;
        Assert.NotNull(race.userCar);
        return race;
    }

    // ends the ride from the pause menu and goes to the lobby from its results
    public static void LeaveToLobby()
    {
        InGameMenuState.Show();
        ((UIInGameMenuContext)GameSession.owner.topContext).OnEndRaceClick();
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UIPostCombatContext));
        ((UIPostCombatContext)GameSession.owner.topContext).GotoLobby();
        Assert.True(GameSession.RunUntil(() => States.current is MultiplayerPCState && NetworkController.InstanceGame.State == ClientState.JoinedLobby));
    }
}

// A second player: another SmartFox client of the process, logged in through the game's lobby with the local
// player's car under his own id and name. In a room he sends his pose each frame, stamped with the server clock
// that the games share, and keeps the last pose he received. A test speaks the game's other packets as him
// through his room client.
public sealed class Rival : MonoBehaviour
{
    private static ulong s_count;
    public Vector3? position;
    public Vector3 received;
    private SmartfoxLobby m_lobby;
    private SmartfoxRoomClient m_room;

    public PlayerId id { get; private set; }

    // his client in the room, for the packets a test sends and receives as him
    public SmartfoxRoomClient room => m_room;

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
        rival.id = player.PlayerID;
        rival.m_lobby = new SmartfoxLobby(player.PlayerID.ToString(), player);
        rival.m_lobby.JoinedRoom += (client, room) => rival.m_room = client;
        rival.m_lobby.Connect();
        Assert.True(GameSession.RunUntil(() => rival.m_lobby.State == ClientState.JoinedLobby));
        return rival;
    }

    public void CreateRoom(string name, string caption, RoomData.RoomSettingFlags flags = RoomData.RoomSettingFlags.DRIFT_ALLOWED)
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
            RoomSettings = flags
        });
        Entered();
    }

    // joins another player's room found in the lobby by its name
    public void JoinRoom(string name)
    {
        m_lobby.FindRoomLobbyInfoRequest(name, info => m_lobby.JoinRoom(info));
        Entered();
    }

    private void Entered()
    {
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
