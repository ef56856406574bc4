/*
 * Routes incoming master packets to handler delegates keyed by packet id, through one shared
 * instance created on first use. Building that instance scans for types implementing
 * ISingleMasterPacketAutoHandler, creates one object of each with its parameterless constructor
 * and subscribes its Handle method under its OpCode. Handle then looks up the packet's id and
 * calls the subscribed delegates in subscription order. Subscribe can add more delegates later,
 * and several may share one id.
 */
using System;
using System.Collections.Generic;
using Ecs.Core;
using MobAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SyncMultiplayer
{
    public class MasterPacketsHandlerSystem
    {
        private static MasterPacketsHandlerSystem m_Instance;

        public static MasterPacketsHandlerSystem GetInstance()
        {
            if (m_Instance != null)
                return m_Instance;
            return m_Instance = new MasterPacketsHandlerSystem();
        }

        private readonly Dictionary<PacketId, List<PacketHandleDelegate>> m_Handlers;

        private MasterPacketsHandlerSystem()
        {
            m_Handlers = new Dictionary<PacketId, List<PacketHandleDelegate>>();

            var types = DynamicTypesManager.GetInterfacedTypes<ISingleMasterPacketAutoHandler>();


            foreach (var type in types)
            {
                var obj = Activator.CreateInstance(type);

                if (obj != null)
                {
                    var handler = obj as ISingleMasterPacketAutoHandler;

                    Subscribe(handler.OpCode, handler.Handle);

                }
                else
                {
                    Debug.LogError("NetworkHandlers: No handler for " + type.FullName);
                }
            }

        }

        public void Handle(NetworkPlayer sender, SmartfoxDataPackage data)
        {
            // Packets with an empty payload are dropped before any handler runs.
            if (data.Data.Size() == 0)
            {
                return;
            }
            List<PacketHandleDelegate> handlers = null;
            // Ids with no subscribers are ignored silently.
            if (m_Handlers.TryGetValue(data.PacketIdValue, out handlers))
            {
                foreach (var handler in handlers)
                {
                    handler(sender, data);
                }
            }
        }

        public void Subscribe(PacketId id, PacketHandleDelegate handler)
        {
            if (handler == null)
                return;

            List<PacketHandleDelegate> handlers = null;
            // The first subscription for an id creates its list; a delegate added twice is called
            // twice per packet.
            if (!m_Handlers.TryGetValue(id, out handlers))
            {
                handlers = new List<PacketHandleDelegate>();
                m_Handlers.Add(id, handlers);
            }

            handlers.Add(handler);
        }
    }
}
