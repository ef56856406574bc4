using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Binding;
using Binding.Elements;
using HUD;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using SplineLogic;
using SyncMultiplayer;
using TMPro;
using TrackLayout;
using UnityEngine;
using Xunit;
using static MultiplayerSession;
using Object = UnityEngine.Object;

public class RoomTests
{
    // a tandem made on the HUD's create screen waits for players, the other player joins, both runs are driven
    // to the finish line and the results screen lists every player as the other player's results do; then a time
    // attack: the HUD's clock runs from the start and the local player's lap is timed as the other player's is
    [Fact]
    public void TandemAndTimeAttackAreRacedAndBothSeeTheSameResults()
    {
        Rival bob = EnterRoomWith("Bob")[0];
        var bobsResults = new Dictionary<string, SubroomInfoRaceResult>();
        JoinCompetitions(bob, bobsResults);
        var hud = GameSession.owner.Get<UIRaceNetworkFreerideModeContext>();
        CreateCompetition(hud, SubroomMode.Tandem);
        Assert.IsType<UIPlayersWaitingContext>(GameSession.owner.topContext);

        var race = (SyncNetFreerideRaceModeState)States.current;
        NetGameSubroomsSystem rooms = hud.roomsController;
        for (int run = 0; run < 2; run++)
        {
            Assert.True(GameSession.RunUntil(() => rooms.myRoom?.state == SubroomState.Race && !race.userCar.lockState));
            DriveLap(race.userCar, () => rooms.myRoom?.state == SubroomState.Race);
        }
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UIPostCombatNetworkContext));

        IEnumerable<BaseListElementData> shown = Private<ListProperty>(GameSession.owner.topContext, "m_playersList").value;
        Assert.Equal(2, bobsResults.Count);
        Assert.Equal("1 500 - 2 000 (3 500)", bobsResults[bob.id.ToString()].asString);
        Assert.Equal(bobsResults.Values.OrderByDescending(r => r.sortOrder).Select(r => r.asString), shown.Select(i => Private<StringProperty>(i, "m_result").value));

        ((UIPostCombatNetworkContext)GameSession.owner.topContext).Close();
        CreateCompetition(hud, SubroomMode.TimeAttack);
        Assert.True(GameSession.RunUntil(() => rooms.myRoom?.state == SubroomState.Race && !race.userCar.lockState, 6000));
        PlayerLoop.RunFrames(2);
        Assert.NotEqual("-:--.---", Private<StringProperty>(hud, "m_time").value);
        DriveLap(race.userCar, () => rooms.myRoom?.state == SubroomState.Race);
        Assert.True(GameSession.RunUntil(() => GameSession.owner.topContext is UIPostCombatNetworkContext));
        SubroomInfoRaceResult own = bobsResults[GameOverlay.Overlay.playerId.ToString()];
        // a lap of 753 m at 100 m/s
        Assert.InRange(own.time, 7f, 8f);
        shown = Private<ListProperty>(GameSession.owner.topContext, "m_playersList").value;
        Assert.Equal(new[] { own.asString, "1:11.250" }, shown.Select(i => Private<StringProperty>(i, "m_result").value));
    }

    // the HUD's player list shows everyone in the room; a player chosen there is watched by the camera, the
    // next one follows, and leaving the watch view gives the camera back to the own car
    [Fact]
    public void PlayerListWatchesTheChosenPlayersCar()
    {
        EnterRoomWith("Bob", "Ann");
        NetworkGame game = NetworkController.InstanceGame;
        UIRaceStatsContext stats = OpenPlayerList();

        var names = stats.playersList.value.Cast<UIRaceStatsContext.PlayerStatsItem>().Select(i => i.nickName.value).ToList();
        Assert.Equal(new[] { "Player", "Bob", "Ann" }, names);
        stats.NavDown();
        stats.NavSelectBtnA();
        var watch = (UIWatchPlayerContext)GameSession.owner.topContext;
        Assert.Equal("Bob", CameraSwitch.instance.GetCar().networkPlayer.FilteredNickName);
        watch.ShowNextCar();
        Assert.Equal("Ann", CameraSwitch.instance.GetCar().networkPlayer.FilteredNickName);
        ClickHint(LocalizationKeys.nav_hint_exit_watch_mode.Localized());
        Assert.Equal(game.LocalPlayer.userCar, CameraSwitch.instance.GetCar());
        Assert.False(watch.isActive);
    }

    // a kick vote started on the HUD's vote screen counts the votes as they come and fails without a majority,
    // passes with it; a map vote that passes changes the room's track and everyone's race reloads on it
    [Fact]
    public void RoomVotesNeedAMajorityAndAMapVoteReloadsTheRace()
    {
        Rival[] rivals = EnterRoomWith("Bob", "Ann");
        NetworkGame game = NetworkController.InstanceGame;
        var votes = game.systems.Get<NetGameServerVoteSystem>();
        for (int i = 0; i < 2; i++)
        {
            UIVoteContext screen = OpenVotes();
            screen.ShowVoteReasonList((int)VoteType.Kick);
            screen.FillPlayersList((int)VoteReason.Griefing);
            ClickHint(LocalizationKeys.nav_hint_select.Localized());
            Vote(rivals[0], false);
            votes.GetVoteStats(out int yes, out int no, out int _, out bool? own);
            Assert.Equal((1, 1, true), (yes, no, own));
            Vote(rivals[1], i == 1);
            Assert.Null(votes.currentVote);
        }
        Assert.Contains(GameConsole.display, line => line.EndsWith(LocalizationKeys.voteresult_ban_no.LocalizedFormat("Bob")));
        Assert.Contains(GameConsole.display, line => line.EndsWith(LocalizationKeys.voteresult_kick_yes.LocalizedFormat("Bob")));

        OpenVotes().FillMapList();
        ClickHint(LocalizationKeys.nav_hint_select.Localized());
        ClickHint(LocalizationKeys.nav_hint_select.Localized());
        Vote(rivals[0], true);
        EnterRace();
        Assert.True(GameSession.RunUntil(() => game.CurrentRoom != null && game.Players.Count == 3));
        Assert.Equal(1, game.CurrentRoomOptions.TrackID);
        Assert.Equal("parking_default", SceneLoadController.current.layout.name);
    }

    // a player chosen on the HUD's player list is reported with a reason and a description; the web backend
    // keeps the report and he can't be reported again in this session; in the lobby his room is reported
    [Fact]
    public void ReportedPlayerReachesTheBackendOnce()
    {
        Rival bob = EnterRoomWith("Bob")[0];
        UIRaceStatsContext stats = OpenPlayerList();
        stats.NavDown();
        stats.NavigationReportPlayer();
        var report = (UIReportContext)GameSession.owner.topContext;
        report.NavDown();
        report.NavigationSubmit();
        Private<TMP_InputField>(report, "m_input").text = "drives backwards";
        report.NavigationSubmit();
        Assert.True(GameSession.RunUntil(() => !report.isActive));

        string stored = File.ReadAllText(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "WebBackend", "reports")).Single());
        Assert.Contains($"\"to\":\"{bob.id}\",\"sourceType\":\"ROOM\",\"reasonType\":\"GRIEFING\",\"description\":\"drives backwards\"", stored);
        Assert.Contains(bob.id.ToString(), UIReportContext.alreadyBannedInThisSessionPlayers);
        stats = OpenPlayerList();
        stats.NavDown();
        stats.NavigationReportPlayer();
        Assert.Same(stats, GameSession.owner.topContext);
        Assert.EndsWith(LocalizationKeys.player_already_reported.Localized(), GameConsole.display.Last());

        LeaveToLobby();
        RoomUILine line = null;
        Assert.True(GameSession.RunUntil(() => (line = Object.FindObjectsOfType<RoomUILine>().FirstOrDefault(l => l.roomCaption.value == "Bob's room")) != null));
        line.OnClick();
        ClickHint(LocalizationKeys.nav_select_report.Localized());
        Assert.True(((UIReportContext)GameSession.owner.topContext).isRoomReport.value);
    }

    // a line typed in the room's chat reaches the other player and his lines show; an empty line is not sent;
    // a private line to him while he is off the chat server answers that he is offline; once ignored, his lines
    // leave the chat, new ones don't show and he is kept in the ignore list
    [Fact]
    public void ChatLinesGoBothWaysButNotEmptyOrIgnored()
    {
        Rival bob = EnterRoomWith("Bob")[0];
        var heard = new List<string>();
        var bobsChat = new chats.Client("Bob's room", bob.id.ToString(), "Bob", chats.ChatClientEndpointManager.Get("ws://localhost/chat"));
        bobsChat.onMessageReceived += (phrase, room) => heard.Add(phrase.Text);
        bobsChat.EnterRoom("room_@616161", null);
        UIChatContext chat = UICommon.chat;
        Say(chat, "hello bob");
        Say(chat, "   ");
        bobsChat.SayPhrase("hi player", GameOverlay.PlayerId.Invalid, null);
        PlayerLoop.RunFrames(5);
        Assert.Equal(new[] { "hello bob", "hi player" }, heard);
        Assert.Contains("</link>]: hi player", Shown(chat));

        chat.OnClickLink(bob.id.ToString(), "Bob", 1);
        chat.OnProcUserMenu((int)UIChatContext.MenuAction.Private);
        Say(chat, "psst");
        Assert.Contains(LocalizationKeys.cht_user_offline.LocalizedFormat("Bob"), Shown(chat));
        chat.OnClickLink(bob.id.ToString(), "Bob", 1);
        chat.OnProcUserMenu((int)UIChatContext.MenuAction.Ignore);
        bobsChat.SayPhrase("spam", GameOverlay.PlayerId.Invalid, null);
        PlayerLoop.RunFrames(5);
        Assert.DoesNotContain("hi player", Shown(chat));
        Assert.DoesNotContain("spam", Shown(chat));
        Assert.Equal("Bob", DI.DependencyInjector.Resolve<GamePrefs>().globals.chatIgnoredPlayers[bob.id]);
        bobsChat.LeaveRoom(null);
    }

    // the other player's name stands over his car on the screen, in full near the camera and fading out with
    // the distance until it is gone
    [Fact]
    public void NicknameOverTheOtherCarFadesWithDistance()
    {
        Rival bob = EnterRoomWith("Bob")[0];
        Transform own = NetworkController.InstanceGame.LocalPlayer.userCar.transform;
        var alphas = new List<float>();
        UICarPlayerName label = null;
        foreach (float ahead in new[] { 10f, 75f, 200f })
        {
            bob.position = own.position + own.forward * ahead;
            PlayerLoop.RunFrames(30);
            label = Object.FindObjectsOfType<UICarPlayerName>().Single();
            alphas.Add(Private<FloatProperty>(label, "m_rootAlpha").value);
        }
        Assert.Equal("Bob", Private<StringProperty>(label, "m_nickName").value);
        Assert.Equal(1f, alphas[0]);
        Assert.InRange(alphas[1], 0.1f, 0.9f);
        Assert.Equal(0f, alphas[2]);
        Assert.Equal(Screen.width / 2f, label.transform.position.x, 1f);
    }

    // boots, joins the room of the other players (the first made it, allowing every competition and vote) and
    // enters its race, where their cars stand
    static Rival[] EnterRoomWith(params string[] names)
    {
        UINetworkRoomsContext rooms = OpenRooms(GameSession.NewDataFolder());
        Rival[] rivals = names.Select(Rival.Create).ToArray();
        rivals[0].CreateRoom("@616161", names[0] + "'s room", RoomData.RoomSettingFlags.ALL);
        for (int i = 0; i < rivals.Length; i++)
        {
            if (i > 0)
                rivals[i].JoinRoom("@616161");
            rivals[i].position = new Vector3(120f + 20f * i, 0f, 10f);
        }
        JoinByCode(rooms, "616161");
        EnterRace();
        Assert.True(GameSession.RunUntil(() => NetworkController.InstanceGame.Players.Count == names.Length + 1
            && NetworkController.InstanceGame.Players.All(p => p.userCar != null)));
        return rivals;
    }

    // the player list from the HUD
    static UIRaceStatsContext OpenPlayerList()
    {
        GameSession.owner.Get<UIRaceNetworkFreerideModeContext>().ShowStatsPanel();
        PlayerLoop.RunFrames(2);
        return (UIRaceStatsContext)GameSession.owner.topContext;
    }

    // a line typed in the chat: Enter opens its input, Enter sends the line
    static void Say(UIChatContext chat, string line)
    {
        Input.SetKey(KeyCode.Return, true);
        PlayerLoop.RunFrames(1);
        Input.SetKey(KeyCode.Return, false);
        Private<TMP_InputField>(chat, "m_inputField").text = line;
        PlayerLoop.RunFrames(1);
        Input.SetKey(KeyCode.Return, true);
        PlayerLoop.RunFrames(1);
        Input.SetKey(KeyCode.Return, false);
        PlayerLoop.RunFrames(5);
    }

    static string Shown(UIChatContext chat)
    {
        return Private<TMPOutput>(chat, "m_output").GetComponent<TextMeshProUGUI>().text;
    }

    // the vote screen from the HUD
    static UIVoteContext OpenVotes()
    {
        GameSession.owner.Get<UIRaceNetworkFreerideModeContext>().ShowVotePanel();
        PlayerLoop.RunFrames(2);
        return (UIVoteContext)GameSession.owner.topContext;
    }

    // the other player's yes or no to the vote in progress
    static void Vote(Rival rival, bool yes)
    {
        rival.room.SendRAW(new SetUserVariablesRequest(new List<UserVariable> { new SFSUserVariable("v", yes) }));
        PlayerLoop.RunFrames(5);
    }

    // The other player in competitions, as his game answers: he asks to join a new one, is ready when let in, and
    // finishes each run when the local player does (a tandem's 1500 points, then 2000; a time attack in 1:11.250);
    // he keeps the final results by player
    static void JoinCompetitions(Rival rival, Dictionary<string, SubroomInfoRaceResult> results)
    {
        SubroomInfo subroom = null;
        string id = null;
        int runs = 0;
        rival.room.RoomMessage += (sender, data) =>
        {
            if (data.PacketIdValue != PacketId.Subroom)
                return;
            var op = (SubroomOperation)data.Data.GetByte("1");
            var answer = new SmartfoxDataPackage(PacketId.Subroom);
            if (op == SubroomOperation.Spawn)
            {
                subroom = CustomTypes.DeserializeSubroom(NetworkController.InstanceGame.systems.Get<NetGameSyncTimeSystem>(), data.Data.GetByteArray("2").Bytes);
                id = subroom.id;
                answer.Add("1", (byte)SubroomOperation.RequestJoin);
                answer.Add("2", id);
                rival.room.Send(answer, true, new[] { sender.Id });
            }
            else if (op == SubroomOperation.Join && data.Data.GetUtfString("3") == rival.id.ToString())
            {
                answer.Add("1", (byte)SubroomOperation.ConfirmReadyToStart);
                answer.Add("2", id);
                answer.Add("3", rival.id.ToString());
                rival.room.Send(answer, true);
            }
            else if (op == SubroomOperation.OtherFinished)
            {
                var own = subroom.subroomMode.IsTime() ? new SubroomInfoRaceResult(71.25f)
                    : ++runs == 1 ? new SubroomInfoRaceResult(1500) : new SubroomInfoRaceResult(1500, 2000);
                results[rival.id.ToString()] = own;
                answer.Add("1", (byte)SubroomOperation.RaceResult);
                answer.Add("2", id);
                answer.Add("3", SimpleJSON.JSON.Serialize(own));
                rival.room.Send(answer, true);
            }
            else if (op == SubroomOperation.RaceResult)
            {
                results[sender.Name] = SimpleJSON.JSON.Parse<SubroomInfoRaceResult>(data.Data.GetText("3"), false);
            }
        };
    }

    // the HUD's create screen: the competition's mode chosen, then made
    static void CreateCompetition(UIRaceNetworkFreerideModeContext hud, SubroomMode item)
    {
        hud.ShowRaceCreatePanel();
        PlayerLoop.RunFrames(1);
        var create = (UICreateCompetitionContext)GameSession.owner.topContext;
        var mode = (SwitcherListElementData<SubroomMode>)Private<ListProperty>(create, "m_settings").GetSelected();
        for (int i = 0; i < 5 && mode.item != item; i++)
        {
            mode.index++;
        }
        create.NavSelectBtnA();
    }

    // drives the car along the track's centre line while the condition holds
    static void DriveLap(RaceCar car, System.Func<bool> driving)
    {
        ISpline line = Track.instance.centerLine;
        for (int i = 0; i < 3000 && driving(); i++)
        {
            line.ProjectPoint(car.transform.position, out float along, out float _);
            line.SamplePoint(along + 15f, out Vector3 ahead);
            car.pelvaLix.velocity = (ahead - car.transform.position).normalized * 100f;
            PlayerLoop.RunFrames(1);
        }
        Assert.False(driving());
    }

    // a click on the shown hint with this text
    static void ClickHint(string hint)
    {
        Object.FindObjectsOfType<Binding.Components.ActionElementBinding>().Single(b => b.isActiveAndEnabled && b.hint.value == hint).OnClickNoEffect();
        PlayerLoop.RunFrames(2);
    }

    static T Private<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }
}
