/*
 * Stores one car's visual customization under per-car names. The local model name is the encoded
 * type name, an underscore and carId. The remote name is "customization", carId and ".dat". Both
 * are built with reused StringBuilders and cached on first use, so changing carId later does not
 * rename either. WriteToRemote compresses the JSON and writes it under the remote name. It does
 * nothing when the storage has no remote support and skips the write if compression fails.
 */
using System.Text;
using Server;
using SimpleJSON;
using SyncMultiplayer;
using UnityEngine;

namespace PrefsModels
{
    public class OneCarSettingsModel : BasePrefsModel
    {
        private readonly string REMOTE_MODEL_NAME = "customization";
        private readonly string REMOTE_MODEL_EXT = ".dat";

        [JsonSerialize] public int carId;

        [JsonSerialize] public CarVisualManager.VisualSettings carVisualSettingsData;

        [JsonSerialize] public CarVilylsInfo carVinylPreset = default;

        [JsonIgnore] public bool hasChanged = false;
        [JsonIgnore] public bool isLoaded = false;

        string m_remoteName = null;

        public string remoteName => m_remoteName ?? (m_remoteName = GetRemoteName());
        
        /// <summary>
        /// For carId 7 this gives the encoded type name followed by "_7".
        /// </summary>
        protected override string GetModelName()
        {
            
            if (m_sbModelName == null)
                m_sbModelName = new StringBuilder();
            
            m_sbModelName.Clear();
            m_sbModelName.Append(BasePrefsModel.storageSystem.EncodeName(GetType().Name));
            m_sbModelName.Append(UNDERSCORE);
            m_sbModelName.Append(carId);
            return m_sbModelName.ToString();
        }

        StringBuilder m_sbModelName;
        StringBuilder m_sbRemoteName;
        
        private const char UNDERSCORE = '_';
        
        private string GetRemoteName()
        {
            if (m_sbRemoteName == null)
                m_sbRemoteName = new StringBuilder();
            
            m_sbRemoteName.Clear();
            m_sbRemoteName.Append(REMOTE_MODEL_NAME);
            // No separator here, so carId 7 gives "customization7.dat".
            m_sbRemoteName.Append(carId);
            m_sbRemoteName.Append(REMOTE_MODEL_EXT);
            return m_sbRemoteName.ToString();
        }

        [JsonIgnore] public bool needWriteToRemote = false;

        public void WriteToRemote(string json)
        {
            if (!m_storageSystem.IsRemoteSupported())
                return;

            byte[] data = null;
            try
            {
                // A compression error is logged and leaves data null, so no remote write follows.
                data = CustomTypes.Zip(json);
            }
            catch (System.Exception e)
            {
                GameLog.Print(AlertLevel.Error, "Save", e.ToString());
                data = null;
            }

            if (data != null)
                m_storageSystem.WriteToRemoteStorage(remoteName, data);
        }
    }
}
