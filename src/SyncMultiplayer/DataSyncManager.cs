/*
 * Sends shared-knowledge commands to the server through the NetworkGame taken from the owner in
 * Attach: adding or updating a data object by id, and subscribing to it or unsubscribing from it
 * as an owner. Each kind of command refills one reused SFSObject before passing it to
 * SendServerCommand.
 */
using Sfs2X.Entities.Data;
using UnityEngine;

namespace SyncMultiplayer
{
    public class DataSyncManager : BaseNetGameSystem
    {

        /// <summary>
        /// Command names and parameter keys used in the messages below.
        /// </summary>
        public const string KNOWLEDGE_UPDATE = "ku";

        public const string KNOWLEDGE_ADD_OWNER = "kao";

        public const string KNOWLEDGE_REMOVE_OWNER = "kro";

        public const string KNOWLEDGE_REMOVED = "kr";

        public const string KNOWLEDGE_DATA = "kd";

        public const string KNOWLEDGE_ID = "ki";

        public const string KNOWLEDGE_TTL = "kt";

        public const string KNOWLEDGE_GENERATION = "kg";

        private NetworkGame m_game;

        /// <summary>
        /// Must run before any send method, since all of them use m_game.
        /// </summary>
        public override void Attach(NetGameSystemsManager owner)
        {
            base.Attach(owner);

            m_game = owner.host;
        }

        private SFSObject m_addDataSFSObject = new SFSObject();
        private SFSObject m_updateDataSFSObject = new SFSObject();
        private SFSObject m_subscribeSFSObject = new SFSObject();

        /// <summary>
        /// Adding and updating send the same command name; only the add message also carries the
        /// TTL, under KNOWLEDGE_TTL.
        /// </summary>
        public void AddData(string id, int ttl, ISFSObject knowledgeData)
        {
            m_addDataSFSObject.PutUtfString(KNOWLEDGE_ID, id);
            m_addDataSFSObject.PutInt(KNOWLEDGE_TTL, ttl);
            m_addDataSFSObject.PutSFSObject(KNOWLEDGE_DATA, knowledgeData);

            m_game.SendServerCommand(KNOWLEDGE_UPDATE, m_addDataSFSObject);
        }

        public void UpdateData(string id, ISFSObject knowledgeData)
        {
            m_updateDataSFSObject.PutUtfString(KNOWLEDGE_ID, id);
            m_updateDataSFSObject.PutSFSObject(KNOWLEDGE_DATA, knowledgeData);

            m_game.SendServerCommand(KNOWLEDGE_UPDATE, m_updateDataSFSObject);
        }

        /// <summary>
        /// Subscribe and Unsubscribe share one SFSObject and overwrite its id key on each call.
        /// </summary>
        public void Subscribe(string id)
        {
            m_subscribeSFSObject.PutUtfString(KNOWLEDGE_ID, id);

            m_game.SendServerCommand(KNOWLEDGE_ADD_OWNER, m_subscribeSFSObject);
        }

        public void Unsubscribe(string id)
        {
            m_subscribeSFSObject.PutUtfString(KNOWLEDGE_ID, id);

            m_game.SendServerCommand(KNOWLEDGE_REMOVE_OWNER, m_subscribeSFSObject);
        }
    }
}
