using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace SyncMultiplayer
{
    /// <summary>
    /// Клиент Smartfox, способный взаимодействовать в рамках комнаты (входить, выходить т.д.)
    /// </summary>
    public class SmartfoxRoomClient : ISmartfoxEventsHandler
    {
        /// <summary>
        /// Returned when a room with the requested name already exists. OnRoomCreateError then
        /// joins that room instead of reporting an error.
        /// </summary>
        private const short SAME_ROOM_ALREADY_EXISTS_CODE = 24;

        //встроенный класс функциональности клиента для Smartfox
        private SmartfoxClient m_client;

        //Настройки (предопределенные переменные) текущей комнаты
        public SmartfoxRoomOptions RoomOptions { get; private set; }

        // Если не null, свойство хранит значение Host, куда мы идем
        public string Host { get; private set; }

        // Если не null, свойство хранит значение порта, куда мы идем
        public int Port { get; private set; }

        /// <summary> Состояние подключения к Smartfox </summary>
        public ClientState State => m_client.State;

        /// <summary> Доступ к пользователю клиента Smartfox (к его нику, переменным и т.д.) </summary>
        public User SelfUser => m_client.Sfs.MySelf;

        /// <summary> Доступ к текущей комнате Smartfox </summary>
        public Room CurrentRoom => m_client.Sfs.LastJoinedRoom;

        /// <summary> Последняя комната, в которую вошел клиент </summary>
        public Room LastJoinedRoom => m_client.Sfs.LastJoinedRoom;

        /// <summary> Комнаты на сервере </summary>
        public List<Room> Rooms => m_client.Sfs.RoomList;

        #region Smartfox events

        /// <summary> Событие, сигнализирующее о внутренних ошибках клиента </summary>
        public event InternalErrorReport InternalError;

        /// <summary> Событие, сигнализирующее об ошибках, связанных с аутентификацией </summary>
        public event ErrorDelegate AuthenticationError;

        /// <summary> Возникает, когда изменилось состояние подключения к Smartfox </summary>
        public event StateChanged StateChanged;

        /// <summary> Возникает, когда клиент Smartfox был добавлен в лобби </summary>
        public event ClientEvent JoinedLobby;

        /// <summary> Возникает при получении комнатного сообщения </summary>
        public event RoomMessage RoomMessage;

        public event ServerCommand ServerCommand;

        /// <summary> Возникает, когда игрок был добавлен в комнату </summary>
        public event PlayerEvent PlayerJoined;

        /// <summary> Возникает, когда игрок был убран из комнаты </summary>
        public event PlayerEvent PlayerLeft;

        /// <summary> Возникает, когда клиент был добавлен в комнату </summary>
        public event RoomEvent JoinedRoom;

        public event RoomOptionsEvent RoomOptionsChanged;

        /// <summary> Возникает при обновлении пользовательских переменных в комнате </summary>
        public event UserVariablesUpdate UserVariablesUpdate;

        /// <summary> Ошибка войти в комнату</summary>
        public event ErrorDelegate JoinRoomError;

        /// <summary> Ошибка создания комнаты</summary>
        public event ErrorDelegate CreateRoomError;

        /// <summary> Возникает, когда добавляется новая комната в лобби </summary>
        public event RoomEvent RoomAdded;

        /// <summary> Возникает, когда одна из комнат в лобби была удалена  </summary>
        public event RoomEvent RoomRemoved;

        /// <summary> Возникает при ошибках в сокете </summary>
        public event ErrorDelegate SocketError;

        #endregion

        /// <summary>
        /// Cleared at the start of each targeted Send so one list is reused instead of allocating
        /// per message.
        /// </summary>
        private List<User> m_recipientsCache = new List<User>(16);

        public SmartfoxRoomClient(string nickname, string token, string host, int port, SmartfoxPlayerProperties playerProperties)
        {
            this.m_client = new SmartfoxClient(nickname, token, this, playerProperties);
            this.Host = host;
            this.Port = port;
        }

        public void OnJoinConfirmed()
        {
            // Event processing starts only after the join is confirmed. Destroy removes this
            // registration.
            TickManager.RegisterEarlyUpdate(EarlyUpdate, 10, "SFS_ProcessEvents");
        }

        /// <summary> Происходит в случае, если сокет в состоянии либо потерять все пакеты, либо еще не сообщил об изменении состояния на Disconnected </summary>
        public bool IsConnectionDead()
        {
            // True when the socket is neither connected nor in the middle of connecting.
            return !m_client.Sfs.IsConnected && !m_client.Sfs.IsConnecting;
        }

        public bool IsConnected()
        {
            // Counts as connected only after the lobby has been joined, not when the socket alone
            // is up.
            return this.m_client.State == ClientState.JoinedLobby;
        }

        public Room GetRoomByName(string name)
        {
            return m_client.Sfs.GetRoomByName(name);
        }

        public void Connect(string zone)
        {
            m_client.Connect(this.Host, this.Port, zone);
        }

        public void Disconnect()
        {
            m_client.Disconnect();
        }

        public void Update()
        {
            m_client.Update();
        }

        private void EarlyUpdate()
        {
            m_client.EarlyUpdate();
        }

        #region Public API

        public void SendRAW(IRequest data)
        {
            m_client.Sfs.Send(data);
        }

        public void SendChangedRoomOptions(SmartfoxRoomOptions options)
        {
            // A request is sent only when at least one variable changed.
            var changedVars = options.ToChangedSfsVariables();
            if (changedVars.Count > 0)
            {
                m_client.Sfs.Send(new SetRoomVariablesRequest(changedVars));
            }
        }

        public void SendServerCommand(string cmd, ISFSObject data, out long sentTime)
        {
            m_client.SendServerCommand(cmd, data, out sentTime);
        }

        /// <summary> Отправляет данные всем учасникам, получится только если мы находимся в комнате </summary>
        /// <param name="data">Данные для отправки</param>
        /// <param name="reliable">Даже если сообщение потерялось, пытаться отправить его еще раз?</param>
        public void Send(SmartfoxDataPackage data, bool reliable)
        {
            m_client.Send(data.ToDataPackage(), reliable, null);
        }

        /// <summary> Отправляет данные только указанным участникам по их ID, получится только если мы находимся в комнате </summary>
        /// <param name="data">Данные для отправки</param>
        /// <param name="reliable">Даже если сообщение потерялось, пытаться отправить его еще раз?</param>
        public void Send(SmartfoxDataPackage data, bool reliable, int[] receivers)
        {
            // Transform ids into users
            this.m_recipientsCache.Clear();
            // Ids not found in the current room are skipped.
            for (int i = 0; i < receivers.Length; i++)
            {
                var receiver = CurrentRoom.GetUserById(receivers[i]);
                if (receiver != null)
                    this.m_recipientsCache.Add(receiver);
            }

            // If no known recipient remains, nothing is sent. A null list would mean everyone, so
            // an empty result must not fall through as a broadcast.
            if (this.m_recipientsCache.Count > 0)
                m_client.Send(data.ToDataPackage(), reliable, this.m_recipientsCache);
        }

        /// <summary> Отправляет данные всем участникам и сразу обрабатывает их как полученные от себя </summary>
        public void SendIncludingSelf(SmartfoxDataPackage data, bool reliable)
        {
            m_client.Send(data.ToDataPackage(), reliable, null);
            // Own messages are delivered locally through the same handler as remote ones.
            OnRoomMessage((SFSUser)SelfUser, data);
        }

        #endregion

        #region Overridden events

        // Переопределенные события

        private string m_roomName;

        public void OnJoinRoom(string roomID)
        {
            m_roomName = roomID;
            m_client.JoinRoom(roomID);
        }

        public void OnInternalError(string message)
        {
            // The input lock is released first so the UI does not stay locked after the error.
            UILockInputContext.DisableLock();
            GameLog.Print(AlertLevel.Error, "Multiplayer", "RoomClient internal error: " + message);
            InternalError?.Invoke(message);
        }

        public void OnStateChanged(ClientState previousState, ClientState newState)
        {
            StateChanged?.Invoke(previousState, newState);
        }

        public void OnJoinedLobby(SmartfoxClient client)
        {
            JoinedLobby?.Invoke(client);
        }

        public void OnRoomJoined(Room room)
        {
            // Options are parsed before the join flag is checked, because GetJoinFlag decides from
            // them.
            this.RoomOptions = new SmartfoxRoomOptions(room);
            var flag = NetworkGame.GetJoinFlag(this.RoomOptions);
            // On any mismatch the room is left at once and exactly one error is raised. The checks
            // run in this order: version, cross-play (code 609), track, then the raw flag value as
            // the code.
            if (flag != JOIN_FLAG.NONE)
            {
                m_client.LeaveRoom(room);
                if (flag.HasFlag(JOIN_FLAG.WRONG_V)) JoinRoomError(0, "Error: wrong game version");
                else if (flag.HasFlag(JOIN_FLAG.CROSS_DISABLE)) JoinRoomError(609, LocalizationKeys.wrong_mask.Localized());
                else if (flag.HasFlag(JOIN_FLAG.WRONG_TRACK)) JoinRoomError(0, "Error: wrong track id");
                else JoinRoomError((short)flag, "Error: unknown");
            }
            else JoinedRoom?.Invoke(this, new SmartfoxRoom(room, this.RoomOptions));
        }

        public void OnUserVariablesUpdate(SFSUser user, HashSet<string> changedProps)
        {
            UserVariablesUpdate?.Invoke(this, user, changedProps);
        }

        public void OnRoomVariablesUpdate(Room room, HashSet<string> changedProps)
        {
            // Updates for rooms other than the one currently joined are ignored.
            if (room is null || room != this.CurrentRoom)
            {
                return;
            }

            // Existing options are updated in place from the changed variables. If no room has
            // been joined yet, options are built from scratch.
            if (this.RoomOptions != null)
            {
                this.RoomOptions.GetChangedVars(room, changedProps);
            }
            else
            {
                this.RoomOptions = new SmartfoxRoomOptions(room);
            }

            RoomOptionsChanged?.Invoke(this, this.RoomOptions, changedProps);
        }

        public void OnRoomJoinError(short code, string message)
        {
            JoinRoomError?.Invoke(code, message);
        }

        public void OnRoomCreateError(short code, string message)
        {
            if (code != SAME_ROOM_ALREADY_EXISTS_CODE)
            {
                CreateRoomError?.Invoke(code, message);
            }
            else
            {
                // m_roomName is set by OnJoinRoom, so this joins the room that was just requested.
                m_client.JoinRoom(m_roomName);
            }
        }

        public void OnPlayerJoinedRoom(User user)
        {
            PlayerJoined?.Invoke(user);
        }

        public void OnPlayerLeftRoom(User user)
        {
            PlayerLeft?.Invoke(user);
        }

        public void OnRoomMessage(SFSUser sender, ISFSObject data)
        {
            // Wraps the raw object so remote and self-delivered messages reach RoomMessage in the
            // same form.
            OnRoomMessage(sender, new SmartfoxDataPackage(data));
        }

        public void OnServerCommand(string cmd, ISFSObject parameters)
        {
            this.ServerCommand?.Invoke(cmd, parameters);
        }

        public void OnRoomMessage(SFSUser sender, SmartfoxDataPackage data)
        {
            this.RoomMessage?.Invoke(sender, data);
        }

        public void OnRoomAdded(Room room)
        {
            RoomAdded?.Invoke(this, new SmartfoxRoom(room));
        }

        public void OnRoomRemoved(Room room)
        {
            RoomRemoved?.Invoke(this, new SmartfoxRoom(room));
        }

        public void OnLoginError(short code, string message)
        {
            AuthenticationError?.Invoke(code, message);
        }

        public void OnSocketError(short code, string message)
        {
            SocketError?.Invoke(code, message);
        }

        #endregion

        /// <summary>
        /// Also unregisters the early update added by OnJoinConfirmed.
        /// </summary>
        public void Destroy()
        {
            this.m_client.Destroy();
            TickManager.UnregisterEarlyUpdate(EarlyUpdate);
        }
    }
}
