/*
 * Fetches a Steam user's avatar at a chosen size through Steamworks and turns it into a Unity
 * texture. When Steam returns no image, or bytes matching a bundled default avatar, it hands back
 * a shared addressable default texture instead. Default raw bytes and the default texture handle
 * are static, so every instance shares them. Load runs LoadCoroutine on KeepAliveManager, which
 * awaits the Steam task and then passes a texture to the callback.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace GameOverlay
{
    public class SteamAvatar
    {
        /// <summary>
        /// Raw default avatar bytes for each size, read once; an empty array stands in when a
        /// resource is missing.
        /// </summary>
        private static byte[] m_defaultAvatarRAW;
        private static byte[] m_defaultAvatarRAW_normal;
        private static byte[] m_defaultAvatarRAW_small;
        private static AsyncOperationHandle<Texture2D> m_defaultAvatarHandle;
        private readonly SteamId m_steamId;
        private readonly AvatarSize m_avatarSize;

        public SteamAvatar(SteamId steamId, AvatarSize avatarSize)
        {
            m_steamId = steamId;
            m_avatarSize = avatarSize;
            // Fills the static default bytes before any load can call IsDefaultRaw, which reads
            // all three arrays.
            LoadDefaultAvatar();
        }

        public void Load(Action<Texture2D> onDone)
        {
            KeepAliveManager.instance.StartCoroutine(LoadCoroutine(onDone));
        }

        private void LoadDefaultAvatar()
        {
            if (m_defaultAvatarRAW != null)
            {
                return;
            }
            TextAsset avatarDefaultRAW = Resources.Load("avatarDefaultRAW") as TextAsset;
            m_defaultAvatarRAW = avatarDefaultRAW != null ? avatarDefaultRAW.bytes : new byte[0];
            avatarDefaultRAW = Resources.Load("avatarDefaultRAW_normal") as TextAsset;
            m_defaultAvatarRAW_normal = avatarDefaultRAW != null ? avatarDefaultRAW.bytes : new byte[0];
            avatarDefaultRAW = Resources.Load("avatarDefaultRAW_small") as TextAsset;
            m_defaultAvatarRAW_small = avatarDefaultRAW != null ? avatarDefaultRAW.bytes : new byte[0];
        }

        /// <summary>
        /// Picks a default by byte length, so if lengths coincide the last match (small) wins.
        /// </summary>
        private static bool IsDefaultRaw(byte[] source)
        {
            byte[] rhs = null;
            if (source.Length == m_defaultAvatarRAW.Length)
                rhs = m_defaultAvatarRAW;
            if (source.Length == m_defaultAvatarRAW_normal.Length)
                rhs = m_defaultAvatarRAW_normal;
            if (source.Length == m_defaultAvatarRAW_small.Length)
                rhs = m_defaultAvatarRAW_small;
            if (rhs == null)
            {
                return false;
            }
            float num = 0f;
            // Only the first half of the bytes is compared.
            for (int i = 0; i < source.Length / 2; i++)
            {
                num += Mathf.Abs((float)source[i] - rhs[i]) / 255f;
            }
            // Doubling and dividing by the length gives the mean difference per compared byte,
            // scaled 0 to 1. For example, 4 bytes whose first two differ by 0 and 255 give 2*1/4 =
            // 0.5. An empty source matched against an empty default yields 0/0 = NaN, so it
            // returns false.
            num = 2f * num / (float)source.Length;
            return num < 1E-05f;
        }

        private static void GetDefault(out Texture2D tex)
        {
            // The handle is loaded once and reused by later calls.
            if (!m_defaultAvatarHandle.IsValid())
            {
                m_defaultAvatarHandle = Addressables.LoadAssetAsync<Texture2D>("avatarDefault");
            }
            AsyncOperationHandle<Texture2D> asyncOperationHandle = m_defaultAvatarHandle;
            // Blocks until the addressable texture is loaded.
            tex = asyncOperationHandle.WaitForCompletion();
        }

        private static async Task<Image?> GetAvatar(SteamId steamId, AvatarSize avatarSize)
        {
            AvatarSize avatarSize2 = avatarSize;
            if (avatarSize2 != AvatarSize.Small)
            {
                // Any size other than Small or Large gets the medium avatar.
                if (avatarSize2 != AvatarSize.Large)
                {
                    return await SteamFriends.GetMediumAvatarAsync(steamId);
                }
                return await SteamFriends.GetLargeAvatarAsync(steamId);
            }
            return await SteamFriends.GetSmallAvatarAsync(steamId);
        }

        private static Texture2D LoadAvatar(Image image)
        {
            if (IsDefaultRaw(image.Data))
            {
                Texture2D tex;
                GetDefault(out tex);
                // If the default texture failed to load, falls through and builds the texture from
                // Steam's bytes.
                if (tex)
                {
                    return tex;
                }
            }
            // Steam's data is read as RGBA32 with no mipmaps.
            Texture2D texture2D = new Texture2D((int)image.Width, (int)image.Height, TextureFormat.RGBA32, false);
            texture2D.LoadRawTextureData(image.Data);
            Texture2D texture2D2 = SteamOverlay.FlipTexture(texture2D);
            texture2D2.Apply(true);
            return texture2D2;
        }

        private IEnumerator LoadCoroutine(Action<Texture2D> onDone)
        {
            Task<Image?> avatarTask = SteamAvatar.GetAvatar(m_steamId, m_avatarSize);
            // Waits for the Steam task to finish so that reading Result does not block.
            yield return avatarTask.AsIEnumerator();
            Image? task = avatarTask.Result;
            if (task != null && task.Value.Data != null)
            {
                onDone.Call(LoadAvatar(task.Value));
            }
            else 
            {
                Texture2D texture2D;
                GetDefault(out texture2D);
                onDone.Call(texture2D);
            }
            yield break;
        }
    }
}
