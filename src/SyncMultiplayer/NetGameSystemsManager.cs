/*
 * Keeps a set of game systems indexed by their concrete runtime type and passes lifecycle events,
 * per-frame updates and player enter/leave calls to each one in the order they were added. Systems
 * are registered with Add, and AttachSystems then hands each one this manager. Before ticking,
 * Update and FixedUpdate compare the host's local-player master flag with the cached value and
 * notify every system when it changes. Get and Remove look systems up by exact type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;

namespace SyncMultiplayer
{
    public class NetGameSystemsManager : IEnumerable
    {
        #region Fields
        /// <summary>
        /// Keyed by the system's runtime type, so only one system per concrete type can be held.
        /// </summary>
        private Dictionary<Type, BaseNetGameSystem> m_SystemsIndecies;
        /// <summary>
        /// Insertion order here is the order in which every event below is dispatched.
        /// </summary>
        private List<BaseNetGameSystem> m_Systems;
        private bool m_isMaster;

        public NetworkGame host { get; private set; }
        #endregion

        #region Constructor
        public NetGameSystemsManager(NetworkGame host)
        {
            m_SystemsIndecies = new Dictionary<Type, BaseNetGameSystem>();
            m_Systems = new List<BaseNetGameSystem>();
            this.host = host;
            m_isMaster = false;
        }
        #endregion

        #region Methods
        // Write methods
        public void Add(BaseNetGameSystem system)
        {
            // Dictionary.Add throws on a duplicate type before the list is touched, so the index
            // and list stay in step.
            m_SystemsIndecies.Add(system.GetType(), system);
            m_Systems.Add(system);
        }

        public NetGameSystemsManager AttachSystems()
        {
            for (int i = 0; i < m_Systems.Count; i++)
            {
                // Skips systems already owned by this manager, so a second AttachSystems call
                // after more Adds attaches only the new ones.
                if (m_Systems[i].owner != this as object)
                {
                    m_Systems[i].Attach(this);
                }
            }

            return this;
        }

        /// <summary>
        /// T must be the exact registered type rather than a base class, because Add keys by
        /// GetType(); removing an unregistered type does nothing.
        /// </summary>
        public void Remove<T>() where T : BaseNetGameSystem
        {
            BaseNetGameSystem system = null;
            if (m_SystemsIndecies.TryGetValue(typeof(T), out system))
            {
                m_Systems.Remove(system);
            }
            m_SystemsIndecies.Remove(typeof(T));
        }
        #endregion

        #region ReadMethods
        public T Get<T>() where T : BaseNetGameSystem
        {
            var type = typeof(T);
            // Throws KeyNotFoundException when no system of exactly type T was added.
            return m_SystemsIndecies[type] as T;
        }
        #endregion

        #region Events
        public void OnGameConnect()
        {
            for (int i = 0; i < m_Systems.Count; i++)
            {
                m_Systems[i].OnGameConnect();
            }
        }

        public void OnReconnect()
        {
            for (int i = 0; i < m_Systems.Count; i++)
            {
                m_Systems[i].OnReconnect();
            }
        }

        public void GameLost()
        {
            for (int i = 0; i < m_Systems.Count; i++)
            {
                m_Systems[i].OnDisconnect();
            }
        }

        public void LateUpdate()
        {
            for (int i = 0; i < m_Systems.Count; i++)
            {
                m_Systems[i].LateUpdate();
            }
        }

        public void Update()
        {
            // m_isMaster starts false, so a master client gets ChangeMasterState(true) on
            // whichever of Update or FixedUpdate runs first. Each of the two tick loops repeats
            // the check so systems see the new role before ticking.
            if (host.LocalPlayer.IsMasterClient != m_isMaster)
            {
                m_isMaster = host.LocalPlayer.IsMasterClient;
                for (int i = 0; i < m_Systems.Count; i++)
                    m_Systems[i].ChangeMasterState(m_isMaster);
            }

            for (int i = 0; i < m_Systems.Count; i++)
            {
                m_Systems[i].Update();
            }
        }

        public void FixedUpdate()
        {
            if (host.LocalPlayer.IsMasterClient != m_isMaster)
            {
                m_isMaster = host.LocalPlayer.IsMasterClient;
                for (int i = 0; i < m_Systems.Count; i++)
                    m_Systems[i].ChangeMasterState(m_isMaster);
            }

            for (int i = 0; i < m_Systems.Count; i++)
            {
                m_Systems[i].FixedUpdate();
            }
        }

        public void DoPlayerEnter(NetworkPlayer player)
        {
            // Players whose NetworkID is -1 are not forwarded to any system.
            if (player.NetworkID == -1)
                return;

            for (int i = 0; i < m_Systems.Count; i++)
                m_Systems[i].DoPlayerEnter(player);
        }

        public void DoPlayerLeave(NetworkPlayer player)
        {
            if (player.NetworkID == -1)
                return;

            for (int i = 0; i < m_Systems.Count; i++)
                m_Systems[i].DoPlayerLeave(player);
        }

        /// <summary>
        /// Lets callers write if (manager) as a null test.
        /// </summary>
        public static implicit operator bool(NetGameSystemsManager x)
        {
            return x != null;
        }

        #endregion

        #region Interface implementations

        public IEnumerator GetEnumerator()
        {
            return m_Systems.GetEnumerator();
        }

        #endregion

        #region (!)FullMP------------

        #region XDSRace Callbacks

        public void OnRaceLoaded()
        {
            // Handled in NetworkRace in NetworkRace::Init at the moment
            for (int i = 0; i < m_Systems.Count; i++)
                m_Systems[i].OnRaceLoaded();
        }
        #endregion

        #region Unity Callbacks
        public void OnDrawGizmos()
        {
            if (m_Systems != null)
            {
                for (int i = 0; i < m_Systems.Count; i++)
                    m_Systems[i].OnDrawGizmos();
            }
        }

        #endregion
        #endregion
    }
}
