// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Core.SFSEvent): the event type names raised by the stand-in server.
using System.Collections.Generic;

namespace Sfs2X.Core
{
    public class SFSEvent : BaseEvent
    {
        public const string HANDSHAKE = "handshake";
        public const string UDP_INIT = "udpInit";
        public const string CONNECTION = "connection";
        public const string PING_PONG = "pingPong";
        public const string SOCKET_ERROR = "socketError";
        public const string CONNECTION_LOST = "connectionLost";
        public const string CONNECTION_RETRY = "connectionRetry";
        public const string CONNECTION_RESUME = "connectionResume";
        public const string CONNECTION_ATTEMPT_HTTP = "connectionAttemptHttp";
        public const string CONFIG_LOAD_SUCCESS = "configLoadSuccess";
        public const string CONFIG_LOAD_FAILURE = "configLoadFailure";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string LOGOUT = "logout";
        public const string ROOM_ADD = "roomAdd";
        public const string ROOM_REMOVE = "roomRemove";
        public const string ROOM_CREATION_ERROR = "roomCreationError";
        public const string ROOM_JOIN = "roomJoin";
        public const string ROOM_JOIN_ERROR = "roomJoinError";
        public const string USER_ENTER_ROOM = "userEnterRoom";
        public const string USER_EXIT_ROOM = "userExitRoom";
        public const string USER_COUNT_CHANGE = "userCountChange";
        public const string PUBLIC_MESSAGE = "publicMessage";
        public const string PRIVATE_MESSAGE = "privateMessage";
        public const string MODERATOR_MESSAGE = "moderatorMessage";
        public const string ADMIN_MESSAGE = "adminMessage";
        public const string OBJECT_MESSAGE = "objectMessage";
        public const string EXTENSION_RESPONSE = "extensionResponse";
        public const string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
        public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
        public const string ROOM_GROUP_SUBSCRIBE = "roomGroupSubscribe";
        public const string ROOM_GROUP_UNSUBSCRIBE = "roomGroupUnsubscribe";
        public const string ROOM_GROUP_SUBSCRIBE_ERROR = "roomGroupSubscribeError";
        public const string ROOM_GROUP_UNSUBSCRIBE_ERROR = "roomGroupUnsubscribeError";
        public const string SPECTATOR_TO_PLAYER = "spectatorToPlayer";
        public const string PLAYER_TO_SPECTATOR = "playerToSpectator";
        public const string SPECTATOR_TO_PLAYER_ERROR = "spectatorToPlayerError";
        public const string PLAYER_TO_SPECTATOR_ERROR = "playerToSpectatorError";
        public const string ROOM_NAME_CHANGE = "roomNameChange";
        public const string ROOM_NAME_CHANGE_ERROR = "roomNameChangeError";
        public const string ROOM_PASSWORD_STATE_CHANGE = "roomPasswordStateChange";
        public const string ROOM_PASSWORD_STATE_CHANGE_ERROR = "roomPasswordStateChangeError";
        public const string ROOM_CAPACITY_CHANGE = "roomCapacityChange";
        public const string ROOM_CAPACITY_CHANGE_ERROR = "roomCapacityChangeError";
        public const string ROOM_FIND_RESULT = "roomFindResult";
        public const string USER_FIND_RESULT = "userFindResult";
        public const string INVITATION = "invitation";
        public const string INVITATION_REPLY = "invitationReply";
        public const string INVITATION_REPLY_ERROR = "invitationReplyError";
        public const string CRYPTO_INIT = "cryptoInit";

        public SFSEvent(string type) : base(type, null)
        {
        }

        public SFSEvent(string type, IDictionary<string, object> data) : base(type, data)
        {
        }
    }
}
