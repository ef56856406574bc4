/*
 * Base for systems attached to a NetGameSystemsManager: Attach stores the manager as owner, and
 * every connection, frame, gizmo, player and master-state hook is an empty virtual method for
 * subclasses to override.
 */
namespace SyncMultiplayer
{
    public class BaseNetGameSystem
    {
        public NetGameSystemsManager owner { get; private set; }
        public virtual void Attach(NetGameSystemsManager owner)
        {
            this.owner = owner;
        }

        public virtual void OnGameConnect() { }
        public virtual void OnReconnect() { }
        public virtual void OnDisconnect() { }
        public virtual void OnRaceLoaded() { }

        public virtual void Update() { }
        public virtual void LateUpdate() { }
        public virtual void FixedUpdate() { }

        public virtual void OnDrawGizmos() { }


        public virtual void DoPlayerEnter(NetworkPlayer player) { }
        public virtual void DoPlayerLeave(NetworkPlayer player) { }
        public virtual void ChangeMasterState(bool isMaster) { }

        /// <summary>
        /// Lets a system reference be used directly as a condition, true whenever it is not null.
        /// </summary>
        public static implicit operator bool(BaseNetGameSystem x) => x != null;
    }
}
