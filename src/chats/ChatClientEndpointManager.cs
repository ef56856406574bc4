using System.Collections.Generic;

namespace chats
{
    /// <summary>
    /// Hands out the connections to the chat servers: one ChatClientEndpoint per server address, shared by
    /// everyone who gets it and closed when the last one releases it.
    /// </summary>
    public static class ChatClientEndpointManager
    {
        private static readonly Dictionary<string, ChatClientEndpoint> m_endpoints = new Dictionary<string, ChatClientEndpoint>();

        public static ChatClientEndpoint Get(string serverUrl)
        {
            if (string.IsNullOrEmpty(serverUrl))
            {
                return null;
            }
            ChatClientEndpoint endpoint;
            if (!m_endpoints.TryGetValue(serverUrl, out endpoint) || !endpoint.isConnected)
            {
                endpoint?.Disconnect();
                endpoint = new ChatClientEndpoint(serverUrl);
                m_endpoints[serverUrl] = endpoint;
            }
            endpoint.users++;
            return endpoint;
        }

        // closes every connection, whoever holds it (the game starting again)
        public static void DisconnectAll()
        {
            foreach (ChatClientEndpoint endpoint in m_endpoints.Values)
            {
                endpoint.Disconnect();
            }
            m_endpoints.Clear();
        }

        // gives the connection back and clears the caller's reference
        public static void Release(ref ChatClientEndpoint endpoint)
        {
            if (endpoint == null)
            {
                return;
            }
            endpoint.users--;
            if (endpoint.users <= 0)
            {
                endpoint.Disconnect();
                ChatClientEndpoint registered;
                if (m_endpoints.TryGetValue(endpoint.serverUrl, out registered) && registered == endpoint)
                {
                    m_endpoints.Remove(endpoint.serverUrl);
                }
            }
            endpoint = null;
        }
    }
}
