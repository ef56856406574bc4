/*
 * Runs the report dialog for a lobby room or for a player in a room. One of two Show overloads
 * stores the target ids, counts and source type in fields, then pushes the context. OnActivate
 * fills a reason list, and picking a reason by click or submit clears the list and switches to a
 * free-text page. Submitting from that page enters the multiplayer zone and posts the form with
 * JSON room info, plus the vinyl bytes for livery reports, then closes. OnDeactivate unhooks the
 * list events and returns to the rooms list or to the race stats screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Binding;
using Binding.Base;
using GameHUD;
using GUIManagement;
using GameOverlay;
using SimpleJSON;
using SyncMultiplayer;

using Debug = UnityEngine.Debug;
using UnityEngine.EventSystems;
using Rewired;

[GameHotkeyBlocker]
[RaycastBlocker]
public class UIReportContext : BaseBindingBehaviourTarget
{
    [SerializeField] private TMPro.TMP_InputField m_input;
    [SerializeField] private HUD.UIRaceHintsContext m_hintsPanel;
    [SerializeField] private Transform m_backGround;

    /// <summary>
    /// Raised with true when OnActivate takes the hints-panel branch, and with false on each
    /// deactivation.
    /// </summary>
    public Action<bool> showUIReportPanelAction;

    private const string REQUEST_URL = "report/complaintReport";

    private BaseSharingConsole m_vinylsSharing;

    public readonly Property<bool> isReasonPage = new BoolProperty(true);
    public readonly Property<bool> isRoomReport = new BoolProperty();

    public readonly StringProperty m_charsCount = new StringProperty();
    public readonly StringProperty m_playerNickName = new StringProperty();
    public SpriteProperty reportedIcon = new SpriteProperty();

    public readonly Property<bool> showInputField = new BoolProperty(true);
    public readonly Property<bool> needShowAdditionalInfo = new BoolProperty(true);

    /// <summary>
    /// Indexed by the integer value of a ReasonType in AddingItemToList, so the entries must stay
    /// in the same order as the enum values. NONE is skipped before the lookup.
    /// </summary>
    readonly string[] REASON_KEYS = new string[]
    {
        string.Empty,
        "incorrect_room_name_reason",
        "using_cheats_reason",
        "griefing_reason",
        "bad_vinyls_reason"
    };
    
    /// <summary>
    /// Reasons offered for each report kind; NONE entries are skipped when the list is built.
    /// </summary>
    readonly ReasonType[] m_roomReportReasons = new ReasonType[]
    {
        ReasonType.NONE, ReasonType.ROOM_NAME
    };
    
    readonly ReasonType[] m_playerReportReasons = new ReasonType[]
    {
        ReasonType.NONE, ReasonType.CHEATING, ReasonType.GRIEFING, ReasonType.LIVERY
    };
    
    private ListProperty m_reportReasons = new ListProperty();

    private NetworkPlayer m_selectedPlayer;
    private List<string> m_roomPlayers = new List<string>();
    
    private string m_reportedRoomId = string.Empty;
    private string m_reportedPlayerId = string.Empty;
    private string m_roomName = string.Empty;
    
    private BaseEventData m_baseEventData;
    private GameInput.InputManager m_inputManager;
    private ReasonType m_reasonType;
    private SourceType m_sourceType;
    
    private int m_roomPlayersCount;
    private int m_lobbyRoomsCount;
    private int m_lobbyPlayersCount;
    private bool m_needUpdateLayout;
    private bool m_reportFromChamp;
    /// <summary>
    /// Lets a keyboard user press submit once to leave the text field, so that a second press
    /// sends; it is reset on each activation.
    /// </summary>
    private bool m_firstSubmitPress = true;

    /// <summary>
    /// Static, so it outlives the dialog and collects, for the session, the ids whose reports the
    /// server accepted.
    /// </summary>
    public static List<string> alreadyBannedInThisSessionPlayers = new List<string>();
    
    public void Show(ContextOwner owner, Dictionary<string, string> param)
    {
        if (owner == null)
        {
            UIUtils.LogNullReference(nameof(UIReportContext) + ".Show", nameof(owner));
            return;
        }

        m_reportFromChamp = false;
        showInputField.value = true;
        // Lobby reports set isRoomReport to true, which later selects the room-reason list and the
        // return to the rooms screen.
        SetSourceTypeAndUpdateRoomBool(SourceType.LOBBY);
        
        // A missing key or an unparsable number logs the exception and returns without pushing,
        // and fields written so far stay set. For example, roomSize "abc" throws FormatException
        // after the three ids are already stored.
        try
        {
            m_reportedRoomId = param["roomId"];
            m_reportedPlayerId = param["creatorId"];
            m_roomName = param["roomName"];
            m_roomPlayersCount = Convert.ToInt32(param["roomSize"]);
            m_lobbyRoomsCount = Convert.ToInt32(param["lobbyRoomsCount"]);
            m_lobbyPlayersCount = Convert.ToInt32(param["lobbyPlayersCount"]);
        }
        catch (Exception ex)
        {
            GameLog.Print(AlertLevel.Error, "System", ex.ToString());
            return;
        }
        
        owner.Push<UIReportContext>();
    }
    
    public void Show(ContextOwner owner, NetworkPlayer player, string roomName, string roomId, List<string> roomPlayers)
    {
        if (owner == null)
        {
            UIUtils.LogNullReference(nameof(UIReportContext) + ".Show", nameof(owner));
            return;
        }

        showInputField.value = true;
        m_reportFromChamp = false;
        // Room-source reports leave isRoomReport false, so they get the player reasons, the hints
        // panel, and the race stats screen on close.
        SetSourceTypeAndUpdateRoomBool(SourceType.ROOM);

        m_selectedPlayer = player;
        m_reportedPlayerId = player.PlayerId.ToString();
        m_roomName = roomName;
        m_reportedRoomId = roomId;
        m_roomPlayersCount = roomPlayers.Count;
        m_roomPlayers = roomPlayers;
        
        
        m_playerNickName.value = player.FilteredNickNameWithPlatformIcon;
        // The avatar arrives through a callback, and OnLoadedAvatar turns it into the icon sprite.
        Overlay.instance.RequestUserAvatarAndName(player.PlayerId, (id, name, texture) => { OnLoadedAvatar(id, name, texture); },
            AvatarSize.Small);

        owner.Push<UIReportContext>();
    }

    private void SetSourceTypeAndUpdateRoomBool(SourceType currentType)
    {
        switch (currentType)
        {
            // NONE logs a warning and returns early, leaving the previous source type and flag
            // unchanged.
            case SourceType.NONE:
                GameLog.Print(AlertLevel.Warning, "Multiplayer", "Can't get curent report state");
                return;
            case SourceType.ROOM:
                isRoomReport.value = false;
                break; ;
            case SourceType.LOBBY:
                isRoomReport.value = true;
                break;
            default:
                break;
        }
        
        m_sourceType = currentType;
    }

    /// <summary>
    /// Returns null when the player or its visual settings are missing, and SendPlayerReport then
    /// attaches no file. Otherwise the vinyl layers are put into a new preset and serialized
    /// through a sharing console that is created once and reused.
    /// </summary>
    private byte[] GetPlayerVinylForNetwork(NetworkPlayer player)
    {
        if(player == null || player.PlayerProperties == null ||
           player.PlayerProperties.VisualSettings == null)
            return null;
        
        var vinylsInfo = new CarVilylsInfo();
        
        var vinylPreset = vinylsInfo.CreatePreset();
        vinylPreset.layers = player.PlayerProperties.VisualSettings.vinylLayers;
        if (m_vinylsSharing == null)
            m_vinylsSharing = BaseSharingConsole.Create<VinylSharingManager>();
        
        return m_vinylsSharing.GetSaveMemoryStream(vinylPreset).ToArray();
    }
    
    private void ShowHints()
    {
        if (!m_hintsPanel)
        {
            m_hintsPanel = GetComponentInChildren<HUD.UIRaceHintsContext>();
        }
        // Falls back to a child hints panel when none is assigned. OnDeactivate nulls the field,
        // so this lookup repeats on each such activation.
        m_hintsPanel.Clear();
        m_hintsPanel.AddElement(LocalizationKeys.nav_hint_goto_back.Localized(), GameInput.ActionType.NavCancelBtnB, NavigationClose);
    }
    
    private void OnLoadedAvatar(PlayerId id, string name, Texture2D texture)
    {
        SetSprite(reportedIcon, texture);
    }

    private void SetSprite(SpriteProperty property, Texture2D texture)
    {
        // A null texture is replaced by the default avatar; the sprite covers the whole texture
        // with its pivot at the centre (0.5, 0.5).
        var tex = texture != null ? texture : GameManager.instance.defaultAvatar;
        property.value = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), Vector2.one * 0.5f);
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        // Each activation starts on the reason page with an empty input and a fresh submit state.
        isReasonPage.value = true;
        m_firstSubmitPress = true;
        needShowAdditionalInfo.value = true;

        m_inputManager = GameInput.InputManager.instance;
        m_baseEventData = new BaseEventData(EventSystem.current);
        m_input.text = string.Empty;

        InitList();
        
        // Subscribed here and removed in OnDeactivate, so repeated activations do not stack
        // handlers.
        m_reportReasons.OnSelectionChanged += OnListSelectionChangedHandler;
        m_reportReasons.OnClick += OnClickHandler;

        // Room and champ reports are brought forward and use the bottom action-hint panel. Player
        // reports use the hints panel and raise showUIReportPanelAction instead.
        if (isRoomReport.value || m_reportFromChamp)
        {
            BringForwardByDepth();
            ShowBottomPanel(new ActionHintData[]
            {
                new ActionHintData
                {
                    hint = LocalizationKeys.nav_hint_goto_back.Localized(), 
                    type = GameInput.ActionType.NavCancelBtnB, 
                    action = NavigationClose
                }
            });
        }
        else
        {
            ShowHints();
            showUIReportPanelAction.SafeCall(true);
        }
        
        NeedUpdateLayout();
    }

    public void SetFocusInputField()
    {
        m_input.OnSelect(m_baseEventData);

        if (GameInput.InputManager.GetLockedInputObject() != m_input)
        {
            GameInput.InputManager.LockInput(m_input);
        }
    }

    /// <summary>
    /// Releases the global input lock only when this field holds it, leaving any other locked
    /// object alone.
    /// </summary>
    void DeselectInput()
    {
        if (m_input.isFocused)
        {
            m_input.OnDeselect(m_baseEventData);
        }

        if (GameInput.InputManager.GetLockedInputObject() == m_input)
        {
            GameInput.InputManager.LockInput(null);
        }
    }

    protected override void OnDeactivate()
    {
        m_reportReasons.OnSelectionChanged -= OnListSelectionChangedHandler;
        m_reportReasons.OnClick -= OnClickHandler;
        m_reportReasons.Clear();

        if (m_hintsPanel)
        {
            m_hintsPanel.Clear();
            m_hintsPanel = null;
        }
        
        showUIReportPanelAction.SafeCall(false);
        DeselectInput();
        base.OnDeactivate();
        
        if (m_reportFromChamp) return;
        
        if (isRoomReport.value)
        {
            var uiNetworkRooms = owner.Get<UINetworkRoomsContext>();
            if (uiNetworkRooms && uiNetworkRooms.isActive)
            {
                uiNetworkRooms.OnReActivate();
            }
        }
        else
        {
            owner.Push<HUD.UIRaceStatsContext>();
        }
    }

    private void Update()
    {
        if (isReasonPage.value == false)
        {
            // The character count is refreshed only on the text page.
            m_charsCount.value = m_input.text.Length.ToString();
        }

        // The layout rebuild is deferred to Update and runs once per NeedUpdateLayout request.
        if (m_needUpdateLayout)
        {
            LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform);
            NeedUpdateLayout(false);
        }

        // The lock is claimed every frame, then released again when the field is unfocused, or
        // when it is focused and a joystick was the last controller. Only a focused field driven
        // by a non-joystick controller keeps it.
        if (GameInput.InputManager.GetLockedInputObject() != m_input)
        {
            GameInput.InputManager.LockInput(m_input);
        }

        if (m_input.isFocused)
        {
            if (m_inputManager.lastController.type == ControllerType.Joystick)
            {
                GameInput.InputManager.LockInput(null);
            }
            else if (GameInput.InputManager.GetLockedInputObject() != m_input)
            {
                GameInput.InputManager.LockInput(m_input);
            }
        }
        else
        {
            if (GameInput.InputManager.GetLockedInputObject() == m_input)
            {
                GameInput.InputManager.LockInput(null);
            }
        }
    }

    private void InitList()
    {
        if (isRoomReport.value)
        {
            AddingItemToList(m_roomReportReasons);
        }
        else
        {
            AddingItemToList(m_playerReportReasons);
        }
        
        // The first reason starts selected both in the list and on its item, matching what
        // OnListSelectionChangedHandler would set.
        m_reportReasons.Selection(0);
        var firstSelectedItem = m_reportReasons[0] as  ReportReasonItem;
        firstSelectedItem?.SetSelected(true);
        
        // Moving the background to the first sibling keeps it drawn behind the items; a background
        // that is not a RectTransform is left where it is.
        var image = m_backGround as RectTransform;
        if(image != null)
            image.SetAsFirstSibling();
    }
    
    private void AddingItemToList(ReasonType[] reasons)
    {
        foreach (var item in reasons)
        {
            if(item == ReasonType.NONE) continue;
            
            // The key is localized, falling back to the raw key when the result is empty, and
            // ReportReasonItem then passes it through the server localization too.
            var elementData = new ReportReasonItem(GetLocalizedReason(REASON_KEYS[(int)item]), item);
            m_reportReasons.Add(elementData);
        }
    }

    private string GetLocalizedReason(string reason)
    {
        var localization = new LocalizationKeys.Key(reason).Localized();

        return !string.IsNullOrEmpty(localization) ? localization : reason;
    }

    /// <summary>
    /// A null item keeps the previously stored reason type. The list is cleared because the dialog
    /// moves to the text page. With the input field hidden, the additional-info flag is turned off
    /// instead of focusing the field.
    /// </summary>
    private void SelectReason(ReportReasonItem item)
    {
        if (item != null)
        {
            m_reasonType = item.m_reportReasons;
        }
        
        isReasonPage.value = false;
        m_reportReasons.Clear();

        if (showInputField.value)
        {
            ActivateInputField();    
        }
        else
        {
            needShowAdditionalInfo.value = false;
        }
    }

    private void ActivateInputField()
    {
        if (m_input)
        {
            SetFocusInputField();
        }
    }
    
    /// <summary>
    /// Empty text is ignored, and longer text is cut to 250 characters; a 300-character entry keeps
    /// characters 0 to 249.
    /// </summary>
    void OnReceiveInputText(string text)
    {
        if (string.IsNullOrEmpty(text))
            return;

        m_input.text = text;
        
        if (m_input.text.Length > 250)
        {
            m_input.text = m_input.text.Substring(0, 250);
        }
    }
        
    /// <summary>
    /// For player livery reports, the car's vinyl is replaced locally right after the request
    /// starts, without waiting for the reply.
    /// </summary>
    private void SendReport()
    {
        if (isRoomReport.value)
        {
            SendRoomReport(m_reasonType, m_input.text);
        }
        else
        {
            SendPlayerReport(m_reasonType, m_input.text);

            if (m_reasonType == ReasonType.LIVERY && m_selectedPlayer != null && m_selectedPlayer.userCar != null)
            {
                HidePlayerVinyls(m_selectedPlayer.userCar);
            }
        }
    }
    
    private void SendRoomReport(ReasonType reason, string discription)
    {
        // The room is added to the ignored list before the request, so it stays hidden whatever
        // the server answers.
        UINetworkRoomsContext.ignoredRooms.Add(m_reportedRoomId);
        SendPlayerReport(reason, discription);
    }

    /// <summary>
    /// Cars flagged as not supporting vinyls are left as they are; others get the config's default
    /// material texture and default texture.
    /// </summary>
    private void HidePlayerVinyls(RaceCar reportedCar)
    {
        if(reportedCar.vinylsNotSupport == false)
        {
            var vinylSystemConfig = VinylSystem.VinylSystemConfig.config;
            reportedCar.carModel.OverrideVinylWrapTexture(vinylSystemConfig.defaultMaterialTexture,
                vinylSystemConfig.defaultTexture);
        }
    }

    /// <summary>
    /// Builds form fields from the stored ids, source and reason, attaches the vinyl bytes under
    /// data for livery reports, and adds the room details as JSON under info.
    /// </summary>
    private void SendPlayerReport(ReasonType reason, string discription)
    {
        var reporterId = GameOverlay.Overlay.playerId.ToString();

        var data = new Dictionary<string, string>
        {
            {"from", reporterId},
            {"to", m_reportedPlayerId},
            {"sourceType", m_sourceType.ToString()},
            {"reasonType", m_reasonType.ToString()},
            {"description", discription}
        };

        var files = new Dictionary<string, byte[]>();

        if (m_reasonType == ReasonType.LIVERY)
        {
            var vinyl = GetPlayerVinylForNetwork(m_selectedPlayer);
            if (vinyl != null)
            {
                files.Add("data", vinyl);
            }
            
            // The reported id is recorded for livery reports even when no vinyl bytes could be
            // built.
            NetworkGame.reportedByVinylsPlayers.Add(m_reportedPlayerId);
        }

        var reportInfo = new ReportInformation()
        {
            roomName = m_roomName,
            roomId = m_reportedRoomId,
            roomSize = m_roomPlayersCount
        };

        // Room reports carry the player id list and lobby reports carry the lobby counts; the
        // fields not set keep their default values.
        switch (m_sourceType)
        {
            case SourceType.ROOM:
                reportInfo.roomPlayers = m_roomPlayers;
                break;
            
            case SourceType.LOBBY:
                reportInfo.lobbyRoomsCount = m_lobbyRoomsCount;
                reportInfo.lobbyPlayersCount = m_lobbyPlayersCount;
                break;
        }
        
        data.Add("info", JSON.Serialize(reportInfo));

        // The callback closes the dialog and shows the sent message for 3 seconds whether or not
        // the post failed. Only a successful post adds the id to the static session list; a
        // failure is logged.
        GameSync.apiClient.CallPost<ReasonData>(REQUEST_URL, (info, error) =>
        {
            NavigationClose();
            GUICommonGodVoice.ShowText(LocalizationKeys.report_sended.Localized(), 3f);
            
        if (error.type == Error.EType.None)
        {
           alreadyBannedInThisSessionPlayers.Add(m_reportedPlayerId);
        }
        else
        {
           GameLog.Print(AlertLevel.Error, "Multiplayer", "Can't send report: " + error.debugMessage);
        }
        }, null, data, files);
    }

    /// <summary>
    /// Marks as selected only the item equal to the new selection and clears every other one.
    /// </summary>
    void OnListSelectionChangedHandler(BaseListElementData baseListElement)
    {
        for (int i = 0; i < m_reportReasons.count; i++)
        {
            var reportListEl = m_reportReasons[i] as ReportReasonItem;
            reportListEl?.SetSelected(m_reportReasons[i] == baseListElement);
        }
    }
    
    void OnClickHandler(BaseListElementData baseListElement)
    {
        SelectReason(baseListElement as ReportReasonItem);
    }

    /// <summary>
    /// On the reason page this picks the highlighted reason. On the text page it stores and trims
    /// the text and drops focus. A keyboard user's first press only clears m_firstSubmitPress, so
    /// the second press sends, while other devices send on the first press once the field is
    /// unfocused.
    /// </summary>
    [GameHotkey(GameInput.ActionType.NavSelectBtnA)]
    public void NavigationSubmit()
    {
        if (isReasonPage.value)
        {
            SelectReason(m_reportReasons.GetSelected() as ReportReasonItem);
        }
        else
        {
            OnReceiveInputText(m_input.text);
            DeselectInput();
            
            if(m_inputManager.lastActionDevice != GameInput.DeviceType.Keyboard)
            {
                m_firstSubmitPress = false;
            }
            
            if (!m_input.isFocused && !m_firstSubmitPress)
            {
                NavSendReport();
                return;
            }
            m_firstSubmitPress = false;
        }

        NeedUpdateLayout();
    }

    void NeedUpdateLayout(bool value = true)
    {
        m_needUpdateLayout = value;
    }

    /// <summary>
    /// Input stays locked until NavigationClose, which both the post callback and CantSendReport
    /// reach.
    /// </summary>
    public void NavSendReport()
    {
        UILockInputContext.SetLock(owner);
        GameSync.TryEnterToMPZone(SendReport, CantSendReport);
    }
    
    void CantSendReport(string msg)
    {
        // The failure message stays up for 10 seconds before the dialog closes.
        GUICommonGodVoice.ShowText(msg, 10f);
        NavigationClose();
    }

    public void NavigationClose()
    {
        UILockInputContext.DisableLock();
        Hide();
    }
    
    [GameHotkey(GameInput.ActionType.NavDown)]
    public void NavDown()
    {
        // No bounds check is made here; the shifted index goes straight to Selection.
        m_reportReasons.Selection(m_reportReasons.GetSelectedIndex() + 1);
    }

    [GameHotkey(GameInput.ActionType.NavUp)]
    public void NavUp()
    {
        m_reportReasons.Selection(m_reportReasons.GetSelectedIndex() - 1);
    }
    
    /// <summary>
    /// Used only as the response type of CallPost; the callback here does not read it.
    /// </summary>
    public class ReasonData 
    {
        int reasonType;
    }

    /// <summary>
    /// List entry for one reason. SelectReason reads back m_reportReasons, and SetSelected drives
    /// the highlight.
    /// </summary>
    public class ReportReasonItem : BaseListElementData
    {
        public ReasonType m_reportReasons;
        StringProperty m_reasonName = new StringProperty();
        BoolProperty m_isSelected = new BoolProperty(false);
        
        public ReportReasonItem(string reasonName, ReasonType reportReasons)
        {
            var localizedReason = WebConfigManager.GetLocalizedServer(reasonName);
            m_reasonName.value = localizedReason;
            m_reportReasons = reportReasons;
        }

        public void SetSelected(bool selected)
        {
            m_isSelected.value = selected;
        }
    }

    /// <summary>
    /// Serialized to JSON as the info field of the report form.
    /// </summary>
    class ReportInformation
    {
        public string roomName;
        public string roomId;
        public int roomSize;
        public List<string> roomPlayers;
        public int lobbyRoomsCount;
        public int lobbyPlayersCount;
    }
}
