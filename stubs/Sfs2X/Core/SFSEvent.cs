// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Core.SFSEvent): the event type names raised by the stand-in server.
using System.Collections.Generic;

namespace Sfs2X.Core
{
    public class SFSEvent : BaseEvent
    {
        public const string UDP_INIT = "udpInit";
        public const string CONNECTION = "connection";
        public const string PING_PONG = "pingPong";
        public const string SOCKET_ERROR = "socketError";
        public const string CONNECTION_LOST = "connectionLost";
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
        public const string OBJECT_MESSAGE = "objectMessage";
        public const string EXTENSION_RESPONSE = "extensionResponse";
        public const string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
        public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
        public const string ROOM_GROUP_SUBSCRIBE = "roomGroupSubscribe";
        public const string ROOM_GROUP_UNSUBSCRIBE = "roomGroupUnsubscribe";
        public const string ROOM_GROUP_SUBSCRIBE_ERROR = "roomGroupSubscribeError";
        public const string ROOM_GROUP_UNSUBSCRIBE_ERROR = "roomGroupUnsubscribeError";
        public const string CRYPTO_INIT = "cryptoInit";

        public SFSEvent(string type) : base(type, null)
        {
        }

        public SFSEvent(string type, IDictionary<string, object> data) : base(type, data)
        {
        }
    }
}
