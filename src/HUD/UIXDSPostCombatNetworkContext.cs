using Binding;
using Binding.Base;
using GameOverlay;
using SyncMultiplayer;
using UnityEngine;

namespace HUD
{
    /// <summary>
    /// Results of an XDS tandem subroom: for each driver his score as leader and as chaser, the total and why
    /// he was disqualified in either run. Between the two runs (or before a rematch) it shows the runs so far.
    /// </summary>
    [GameHotkeyBlocker(true)]
    public class UIXDSPostCombatNetworkContext : BaseBindingBehaviourTarget, IPostCombatNetworkContext
    {
        private ListProperty   m_playersList = new ListProperty();
        private StringProperty m_subroomMode = new StringProperty();
        private StringProperty m_config = new StringProperty();
        private StringProperty m_raceType = new StringProperty();
        private BoolProperty   m_isFinal = new BoolProperty();
        private BoolProperty   m_showRaceHints = new BoolProperty(true);
        [SerializeField] private UIRaceHintsContext m_hints;

        public class PlayerXDSResultItem : BaseListElementData
        {
            private IntProperty    m_number = new IntProperty();
            private StringProperty m_name = new StringProperty();
            private BoolProperty   m_self = new BoolProperty();
            private BoolProperty   m_winer = new BoolProperty();
            private BoolProperty   m_disqualified = new BoolProperty();
            private StringProperty m_total = new StringProperty();
            private StringProperty m_leaderResult = new StringProperty();
            private StringProperty m_chaserResult = new StringProperty();
            private StringProperty m_leaderDiscard = new StringProperty();
            private StringProperty m_chaserDiscard = new StringProperty();

            public PlayerXDSResultItem(int number, string nickName, ValidatedRoomResult result, bool isLocal, bool isFinal)
            {
                var details = result.result.GetXDSResultDetails();
                bool disqualified = !result.result.isFinished;
                m_number.value = number;
                m_name.value = nickName;
                m_self.value = isLocal;
                m_disqualified.value = disqualified;
                m_winer.value = isFinal && !disqualified && number == 1;
                m_total.value = result.result.asString;
                m_leaderResult.value = details.tl ?? string.Empty;
                m_chaserResult.value = details.tc ?? string.Empty;
                m_leaderDiscard.value = DiscardText(details.drl);
                m_chaserDiscard.value = DiscardText(details.drc);
            }

            private static string DiscardText(DisqualifyReason reason)
            {
                return reason.IsEmpty() ? string.Empty : LocalizationKeys.xds_rsn_.AddLocalized(reason.ToString().ToLower());
            }
        }

        private void Awake()
        {
            if (m_hints == null)
                m_hints = GetComponentInChildren<UIRaceHintsContext>();
        }

        private void Start()
        {
            if (m_hints)
            {
                m_hints.Clear();
                m_hints.AddElement(LocalizationKeys.nav_hint_exit.Localized(), GameInput.ActionType.NavCancelBtnB, Close);
            }
        }

        protected override void OnActivate()
        {
            if (KeepAliveManager.isUIHidden)
            {
                Hide();
                return;
            }
            base.OnActivate();
            BringForwardByDepth();
            if (PlayerCarControl.instance)
            {
                PlayerCarControl.instance.SetBlockControl(true);
            }
        }

        protected override void OnDeactivate()
        {
            if (PlayerCarControl.instance)
            {
                PlayerCarControl.instance.SetBlockControl(false);
            }
            base.OnDeactivate();
        }

        protected override bool OnEscape()
        {
            return true;
        }

        public void Close()
        {
            Hide();
        }

        public void Fill(SubroomInfo info, bool showRaceHints = true, bool top32 = false)
        {
            // final once the room is done; before that the tandem goes on (the second run, or a rematch)
            bool isFinal = info.state >= SubroomState.Finished && info.validatedResults.Count > 0;
            m_isFinal.value = isFinal;
            m_subroomMode.value = LocalizationKeys.network_room_mode_.AddLocalized(info.subroomMode.ToString().ToLower());
            m_config.value = info.pointName;
            m_raceType.value = (info.tandemState == TandemState.SecondRace && isFinal
                ? LocalizationKeys.xds_ui_race2
                : LocalizationKeys.xds_ui_race1).Localized();

            var results = info.GetAllPlayersValidatedResult();
            m_playersList.Clear();
            for (int i = 0; i < results.Count; i++)
            {
                var result = results[i];
                bool isLocal = result.playerId.Equals(Overlay.playerId);
                m_playersList.Add(new PlayerXDSResultItem(i + 1, info.GetFilteredNickName(result.playerId), result, isLocal, isFinal));
            }

            m_showRaceHints.value = showRaceHints;
        }
    }
}
