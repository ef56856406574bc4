/*
 * Shows the result table after a network race and turns the local player's placing into quest
 * progress and reward icons. Fill rebuilds the player list from the subroom's validated results,
 * using list order as finishing position. It then asks CompleteQuests for rewards and hands each
 * one to the reward panel. Each row starts with the default avatar and swaps it when the overlay
 * returns the player's picture. While active, the context blocks the player's car control and
 * unblocks it on deactivation.
 */
using System.Collections.Generic;
using Analytics;
using Binding;
using Binding.Base;
using GameOverlay;
using Quests;
using static Quests.QuestsAsset;
using SyncMultiplayer;
using UnityEngine;

namespace HUD
{
    [GameHotkeyBlocker(true)]
    public class UIPostCombatNetworkContext : BaseBindingBehaviourTarget, IPostCombatNetworkContext
    {
        private ListProperty                     m_playersList = new ListProperty();
        private StringProperty                   m_subroomMode = new StringProperty();
        private StringProperty                   m_config = new StringProperty();
        private BoolProperty                     m_showRaceHints = new BoolProperty(true);
        [SerializeField] private UIRaceHintsContext m_hints;
        [SerializeField] private UIPostCombatRewardContext m_rewards;

        /// <summary>
        /// One row of the result table. A player is marked winner only when placed first and not
        /// disqualified, so a first row whose result is unfinished gets no winner flag.
        /// </summary>
        public class PlayerInRoomResultItem : BaseListElementData
        {
            private StringProperty m_name = new StringProperty();
            private IntProperty    m_number = new IntProperty();
            private BoolProperty   m_self = new BoolProperty();
            private StringProperty m_result = new StringProperty();
            private BoolProperty   m_disqualified = new BoolProperty();
            private BoolProperty   m_showPlatformIcon = new BoolProperty();
            private IntProperty    m_platform = new IntProperty();
            private PlayerId       m_id;
            private SpriteProperty m_avatar = new SpriteProperty();
            private BoolProperty   m_winer = new BoolProperty();

            public PlayerInRoomResultItem(int number, PlayerId playerId, string nickName, string result, bool isLocal, bool disqualified)
            {
                m_number.value = number;
                m_winer.value = !disqualified && (number == 1);
                if (m_id != playerId)
                {
                    m_id = playerId;
                    m_name.value = nickName;
                }
                
                m_result.value = result;
                m_self.value = isLocal;
                m_disqualified.value = disqualified;
    
                // The default avatar is shown immediately, so the row has a picture before the
                // overlay request below answers.
                SetSprite(m_avatar, GameManager.instance.defaultAvatar);
    
                Overlay.instance.RequestUserAvatarAndName(playerId, OnLoadedAvatar, AvatarSize.Small);
            }

            private void OnLoadedAvatar(PlayerId id, string name, Texture2D texture)
            {
                SetSprite(m_avatar, texture);
            }

            private void SetSprite(SpriteProperty property, Texture2D texture)
            {
                // A null texture from the callback falls back to the default avatar. The sprite
                // covers the whole texture, with its pivot at the centre.
                Texture2D tex = texture ?? GameManager.instance.defaultAvatar;
                property.value = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);
            }
        }

        private void Awake()
        {
            // Uses a child hints context when none was assigned in the inspector.
            if (m_hints == null)
                m_hints = GetComponentInChildren<UIRaceHintsContext>();
        }

        private void Start()
        {
            if (m_hints)
            {
                // Clearing first leaves the exit hint as the only entry in this panel.
                m_hints.Clear();
                m_hints.AddElement(LocalizationKeys.nav_hint_exit.Localized(), GameInput.ActionType.NavCancelBtnB, Close);
            }
        }

        protected override void OnActivate()
        {
            // With the UI hidden, the context hides itself at once and skips base activation, so
            // car control is not blocked.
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
            var allRes = info.GetAllPlayersValidatedResult();
            m_subroomMode.value = LocalizationKeys.network_room_mode_.AddLocalized(info.subroomMode.ToString().ToLower());
            m_config.value = info.pointName;
            m_playersList.Clear();
            for (int i = 0; i < allRes.Count; i++)
            {
                var playerResult = allRes[i];
                string nickName = info.GetFilteredNickName(playerResult.playerId);
                bool isLocal = playerResult.playerId.Equals(Overlay.playerId);
                // Position is the index plus one, and a result that is not finished is shown as
                // disqualified. For three results, the second gets number 2.
                var item = new PlayerInRoomResultItem(i + 1, playerResult.playerId, nickName, playerResult.result.asString, isLocal, !playerResult.result.isFinished);
                m_playersList.Add(item);
            }

            m_rewards.Init(string.Empty);

            // Top-32 results skip rewards; otherwise the local player's row must exist and be
            // finished. Example: a local player at index 1 of three in a Challenge room leads to
            // CompleteQuests(false, 2, ...), which reports mp_drift_win with 2.
            if (!top32)
            {
                int meIndex = allRes.FindIndex(r=>r.playerId.Equals(Overlay.playerId));
                if (meIndex != -1)
                {
                    var result = allRes[meIndex];
                    if (result != null && result.result.isFinished)
                    {
                        bool single = allRes.Count == 1;
                        // Rewards
                        var rewards = CompleteQuests(single, meIndex + 1, result, info.subroomMode);
                        if (rewards != null)
                        {
                            foreach (var qr in rewards)
                            {
                                foreach (var reward in qr.Item2)
                                {
                                    m_rewards.AddReward(reward.icon, reward.id, reward.count);
                                }
                            }
                        }
                    }
                }
            }

            m_showRaceHints.value = showRaceHints;
        }
        
        /// <summary>
        /// Returns the completed quests paired with their rewards, or null when no event applies.
        /// XDS reports the run's points even when the player raced alone. Every other mode needs
        /// more than one result and reports the finish position, and modes outside the three listed
        /// return null.
        /// </summary>
        private List<(QuestsAsset.QuestMeta quest, List<QuestsAsset.QuestReward> rewards)> CompleteQuests(bool singlePlayer, int finishPosition, ValidatedRoomResult result, SubroomMode mode)
        {
            if (mode == SubroomMode.XDS)
            {
                return QuestController.EventCompleted("mp_xds_points_single_run", (int)result.result.points);
            }
            
            if (singlePlayer)
            {
                return null;
            }
            
            switch (mode)
            {
                case SubroomMode.Challenge: return QuestController.EventCompleted("mp_drift_win", finishPosition);
                case SubroomMode.ClippingDuel: return QuestController.EventCompleted("mp_duel_win", finishPosition);
                case SubroomMode.Tandem: return QuestController.EventCompleted("mp_tandem_dp_win", finishPosition);
                default: return null;
            }
        }
    }
}
