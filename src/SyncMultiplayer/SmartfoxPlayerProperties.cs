using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;
using System.Collections.Generic;
using System;

namespace SyncMultiplayer
{
    /// <summary>
    /// Класс для работы с настройками игроков (на стороне сервера эти настройки хранятся в виде JSON @aValue = {"1":true,"2":"I1SA8","3":1,"4":"1|1|1||0","5":"1|53"})
    /// </summary>
    public class SmartfoxPlayerProperties
    {
        /// <summary> Ключ для настроек пользователя в Smartfox </summary>
        private const string PLAYER_SETTINGS_KEY = "9";

        /// <summary> Параметр для кодирования ID игрока в Smartfox</summary>
        private const string PARAM_PLAYER_ID = "1";

        /// <summary> Параметр для кодирования выбранного автомобиля игрока в Smartfox </summary>
        private const string PARAM_CARD_ID = "2";

        /// <summary> Параметр кодирования выбранного профиля автомобиля игрока в Smartfox </summary>
        private const string PARAM_PROFILE_ID = "3";

        /// <summary> Параметр кодирования визуальных настроек машины с помощью Smartfox </summary>
        private const string PARAM_VISUAL_SETTINGS = "4";

        /// <summary> Параметр кодирования настроек машины игрока с помощью Smartfox </summary>
        private const string PARAM_PROFILE_SETTINGS = "5";

        /// <summary> Параметр кодирования имени игрока с помощью Smartfox </summary>
        private const string PARAM_PLAYER_NAME = "6";

        /// <summary> Параметр кодирования свапа раллийного директора (0 - никакого, 1 - 1 свап, 2 - 2 свап) </summary>
        private const string PARAM_SWAP_ID = "7";

        /// <summary> Параметр поданого голоса в голосовании (-1 - против, 1 - за)</summary>
        private const string PARAM_VOTE_VALUE = "v";

        /// <summary> Параметр маски доступных платформ для игры </summary>
        public const string CROSS_PLAY_MASK = "x";

        public const string BAN_REASON_TYPE = "rt";

        public const string BAN_REASON_TYPE_EXPIRATION = "rte";

        public const string PARAM_INPUT_DEVICE_TYPE = "idt";

        public const string PARAM_MDB = "mdb";

        /// <summary> Маска платформ, доступных для игры с игроком (от 0 до 7, 0 - кроссплея нет, 7 - со всеми платформами )</summary>
        private int m_crossPlayMask;

        // ID пользователя в смартфоксе
        public GameOverlay.PlayerId PlayerID { get; set; }

        public int CarId { get; set; }

        public int ProfileId { get; set; }

        public int SwapId { get; set; }

        public string Name { get; set; }

        public CarVisualManager.VisualSettings VisualSettings { get; set; }

        public ProfilesInfo.Profile Profile { get; set; }

        public NetPlayerInputSystem.PlayerInputDevice InputDeviceType { get; set; }


        public int CrossPlayMask
        {
            get { return m_crossPlayMask; }
            set { m_crossPlayMask = value; }
        }

        public double BanExpirationTime { get; private set; }

        public bool? Vote { get; set; }

        /// <summary>
        /// Matches on the text of the ban reasons variable. It stays empty until a BAN_REASON_TYPE
        /// variable is seen, so the flag is false until then.
        /// </summary>
        public bool IsShowVinylsDisabled => m_banReasonsList.Contains(AdminBanReason.ACCESS_LIVERY.ToString());

        /// <summary>
        /// Причины бана владельца комнаты/сервера
        /// </summary>
        private string m_banReasonsList = string.Empty;

        public SmartfoxPlayerProperties() { }

        /// <summary>
        /// Конструктор удобен, если мы получили уже готового User из Smartfox (скорее всего мы делаем это при добавлении игрока в комнату
        /// или при обновлении переменных)
        /// </summary>
        public SmartfoxPlayerProperties(User user)
        {
            this.SetFromUser(user);
        }


        /// <summary>
        /// Reused by every ToSfsVariables call. Each call overwrites all the keys it writes.
        /// </summary>
        private SFSObject m_userSettingsSFSObject = new SFSObject();

        /// <summary>
        /// Задает свои параметры из настроек пользователя в смартфоксе
        /// </summary>
        /// <param name="user"></param>
        public void SetFromUser(User user, HashSet<string> changed = null)
        {
            if (user == null)
            {
                GameLog.Print(AlertLevel.Error, "Multiplayer", "SmartfoxPlayerProperties - user == null");
                return;
            }

            // Each early return below leaves every property as it was, and the ban fields are not
            // read either.
            var userSettingsVariable = user.GetVariable(PLAYER_SETTINGS_KEY);
            if (userSettingsVariable == null)
            {
                GameLog.Print(AlertLevel.Error, "Multiplayer", "Variable PLAYER_SETTINGS_KEY not found!");
                return;
            }

            var userSettings = (SFSObject)userSettingsVariable.Value;
            if (userSettings == null)
            {
                GameLog.Print(AlertLevel.Error, "Multiplayer", "SmartfoxPlayerProperties - userSettings != SFSObject");
                return;
            }

            var banReasons = user.GetVariable(BAN_REASON_TYPE);
            if (banReasons != null)
            {
                this.m_banReasonsList = banReasons.Value.ToString();
            }

            var expiration = user.GetVariable(BAN_REASON_TYPE_EXPIRATION);
            if (expiration != null)
            {
                // Convert.ToInt64 makes the stored expiration a whole number even though the
                // property is double.
                BanExpirationTime = Convert.ToInt64(expiration.Value);
            }

            // PlayerID is read on every call, whatever is in changed. If parsing fails, the
            // previous PlayerID is kept.
            if (GameOverlay.PlayerId.TryParse(userSettings.GetUtfString(PARAM_PLAYER_ID), out GameOverlay.PlayerId playerId))
            {
                this.PlayerID = playerId;
            }

            // When changed is null every field is re-read. Otherwise only the listed keys are
            // read. The keys are the inner settings keys ("2", "3", ...) plus "idt".
            if(IsNeedToChangeParam(changed, PARAM_CARD_ID))
                this.CarId = userSettings.GetInt(PARAM_CARD_ID);
            if (IsNeedToChangeParam(changed, PARAM_PROFILE_ID))
                this.ProfileId = userSettings.GetInt(PARAM_PROFILE_ID);
            if (IsNeedToChangeParam(changed, PARAM_SWAP_ID))
                this.SwapId = userSettings.GetInt(PARAM_SWAP_ID);
            if (IsNeedToChangeParam(changed, PARAM_PLAYER_NAME))
                this.Name = UIUtils.FilterInvalidTags(userSettings.GetText(PARAM_PLAYER_NAME), false);
            // Local part mapping is applied only on read. SerializeCarVS below gets VisualSettings
            // as stored.
            if (IsNeedToChangeParam(changed, PARAM_VISUAL_SETTINGS))
                this.VisualSettings = CustomTypes.DeserializeCarVS(userSettings.GetByteArray(PARAM_VISUAL_SETTINGS).Bytes).MutateToLocalParts();
            if (IsNeedToChangeParam(changed, PARAM_PROFILE_SETTINGS))
                this.Profile = CustomTypes.DeserializeCarProfile(userSettings.GetByteArray(PARAM_PROFILE_SETTINGS).Bytes);
            // Vote is always refreshed. A missing variable means no vote, so the value is reset to
            // null.
            if (user.ContainsVariable(PARAM_VOTE_VALUE))
            {
                this.Vote = user.GetVariable(PARAM_VOTE_VALUE).GetBoolValue();
            }
            else
            {
                this.Vote = null;
            }
            // The input device is taken only when the variable exists and, for partial updates, is
            // listed in changed.
            if(user.ContainsVariable(PARAM_INPUT_DEVICE_TYPE) && IsNeedToChangeParam(changed, PARAM_INPUT_DEVICE_TYPE))
            {
                this.InputDeviceType = (NetPlayerInputSystem.PlayerInputDevice)user.GetVariable(PARAM_INPUT_DEVICE_TYPE).GetIntValue();
            }

            // The mask is always re-read. Zero or a negative value falls back to the platform mask
            // from PlayerID, and ToSfsVariables then publishes that resolved mask.
            this.CrossPlayMask = userSettings.GetInt(CROSS_PLAY_MASK);
            if(this.CrossPlayMask <= 0)
            {
                this.CrossPlayMask = this.PlayerID.platformMask;
            }
        }

        /// <summary>
        /// A null set means a full refresh, so every parameter counts as changed.
        /// </summary>
        private bool IsNeedToChangeParam(HashSet<string> changed, string param)
        {
            if (changed != null)
            {
                if(!changed.Contains(param))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Настройки, котоые сохраняются в переменных peer (Smartfox)
        /// </summary>
        public ICollection<UserVariable> ToSfsVariables()
        {
            m_userSettingsSFSObject.PutUtfString(PARAM_PLAYER_ID, this.PlayerID.ToString());
            m_userSettingsSFSObject.PutInt(PARAM_CARD_ID, this.CarId);
            m_userSettingsSFSObject.PutInt(PARAM_PROFILE_ID, this.ProfileId);
            m_userSettingsSFSObject.PutInt(PARAM_SWAP_ID, this.SwapId);
            m_userSettingsSFSObject.PutInt(CROSS_PLAY_MASK, this.CrossPlayMask);
            m_userSettingsSFSObject.PutUtfString(PARAM_PLAYER_NAME, this.Name);
            m_userSettingsSFSObject.PutByteArray(PARAM_VISUAL_SETTINGS, new ByteArray(CustomTypes.SerializeCarVS(this.VisualSettings)));
            m_userSettingsSFSObject.PutByteArray(PARAM_PROFILE_SETTINGS, new ByteArray(CustomTypes.SerializeCarProfile(this.Profile)));

            var sfsUserVar = new SFSUserVariable(PLAYER_SETTINGS_KEY, m_userSettingsSFSObject)
            { IsPrivate = false };
            var inputDevicesVar = new SFSUserVariable(PARAM_INPUT_DEVICE_TYPE, (int)this.InputDeviceType)
            { IsPrivate = false };

            return new List<UserVariable> { sfsUserVar, inputDevicesVar };
        }
    }
}
