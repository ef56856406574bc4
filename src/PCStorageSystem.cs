/*
 * Saves models as files under the app's persistent data path, in a folder per Steam user,
 * compressing and encrypting each JSON payload; it can still read an older flat layout. Read
 * prefers the new file and falls back to the old one. It resets the model on any error, or when
 * the stored player id does not match the current player. Save always writes the new layout.
 * Helpers for Steam remote storage compare and copy files, although IsRemoteSupported reports
 * false.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using ArrayExtension;
using PrefsModels;
using UnityEngine;
using Zip;
using Steamworks;
using GameOverlay;

public class PCStorageSystem : IStorageSystem
{
	/// <summary>
	/// Static and rebuilt by every constructor as &lt;persistentDataPath&gt;/Cache/, with a
	/// trailing separator.
	/// </summary>
	private static string m_savePath = null;
	private const string SAVE_EXT = ".sav";

	private static byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 };
	private static byte[] iv = { 1, 2, 3, 4, 5, 6, 7, 8 };

	/// <summary>
	/// 58 characters, leaving out 0, I, O and l; EncodeName maps bytes onto this set.
	/// </summary>
	const string allowed_chars = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";

	private static SymmetricAlgorithm algorithm = DES.Create();
	private bool? m_isCloudEnabled;
	/// <summary>
	/// Set once any model is read from the old flat layout; from then on NeedUpdateRemote always
	/// answers false.
	/// </summary>
	private bool m_loadedOldSaves = false;

	private System.Text.StringBuilder m_sbSavePath;
	private string m_newFilePath;
	/// <summary>
	/// Built on first use and cached, including the empty string returned when the overlay is not a
	/// SteamOverlay.
	/// </summary>
	private string m_newSavePath { get { return m_newFilePath ?? (m_newFilePath = GetNewSavePath()); } }

	public PCStorageSystem()
	{
		m_savePath = Application.persistentDataPath +
			Path.AltDirectorySeparatorChar + "Cache";

		if (!Directory.Exists(m_savePath))
		{
			Directory.CreateDirectory(m_savePath);
		}
		m_savePath += Path.AltDirectorySeparatorChar;

		GameLog.Print(AlertLevel.Notify, "Save", "Inited PCStorageSystem: " + m_savePath);
	}

	/// <summary>
	/// Appends the Steam id as a folder under the cache path and creates it if missing. The
	/// trailing separator is appended only after the existence check, so the check and creation use
	/// the path without it.
	/// </summary>
	string GetNewSavePath()
	{
		if (m_sbSavePath == null)
			m_sbSavePath = new System.Text.StringBuilder();
		m_sbSavePath.Clear();
		var o = Overlay.instance as SteamOverlay;
		if (o == null)
			return string.Empty;
		SteamId id = o.SteamId;
		m_sbSavePath.Append(m_savePath);
		m_sbSavePath.Append((ulong)id);
		string result = m_sbSavePath.ToString();
		if (!Directory.Exists(result))
		{
			Directory.CreateDirectory(result);
		}
		m_sbSavePath.Append(Path.AltDirectorySeparatorChar);
		return m_sbSavePath.ToString();
	}

	public string EncodeName(string name)
	{
		// The bytes of the name's stable hash are followed by the bytes of localUniqId. Each byte
		// becomes one character by taking it modulo 58; for example, byte 200 gives index 26,
		// which is 'T'.
		var hash = System.BitConverter.GetBytes(name.GetStableHashCode()).Add(System.BitConverter.GetBytes(Overlay.instance.localUniqId));
		string str = "";
		foreach (var codeByte in hash)
		{
			str += allowed_chars[codeByte % allowed_chars.Length];
		}
		return str;
	}

	public void Read(BasePrefsModel model)
	{
		try
		{
			string s = null;
			try
			{
				// Old layout: <Cache>/<modelName>, holding encrypted UTF-16 text. New layout:
				// <Cache>/<steam id>/<modelName>.sav, zipped and then encrypted.
				string oldSavePath = m_savePath + model.modelName;
				string newSavePath = m_newSavePath + model.modelName + SAVE_EXT;
				if (System.IO.File.Exists(newSavePath))
				{
					s = DecryptZip(File.ReadAllBytes(newSavePath));
				}
				else if (System.IO.File.Exists(oldSavePath))
				{
					m_loadedOldSaves = true;
					s = Decrypt(File.ReadAllBytes(oldSavePath));
				}
			}
			catch (Exception e)
			{
				GameLog.Print(AlertLevel.Error, "System", "Fail read data: " + e.Message);
				model.ResetByLoadError();
				return;
			}
			// When neither file exists, s stays null and the model keeps its current values.
			if (!string.IsNullOrEmpty(s))
			{
				SimpleJSON.JSON.Parse(s, model);
				// A save whose pid differs from the current player's uid is discarded by resetting
				// the model.
				if (model.pid != Overlay.playerId.uid)
				{
					model.ResetByLoadError();
				}
			}
		}
		catch (Exception e)
		{
			GameLog.Print(AlertLevel.Error, "System", "Data loss: cant load " + model.GetType().Name + " E:" + e.Message);
			model.ResetByLoadError();
		}
	}

	public void Save(string modelName, string data)
	{
		// CryptZip sits outside the try blocks, so compression or encryption errors reach the
		// caller.
		if (string.IsNullOrEmpty(m_savePath))
			throw new Exception("Invalid save path");
		var bytes = CryptZip(data);
		string path = m_newSavePath + modelName + SAVE_EXT;
		try
		{
			// A failed delete is only logged; FileMode.Create below truncates an existing file
			// anyway.
			if (System.IO.File.Exists(path))
				System.IO.File.Delete(path);
		}
		catch (Exception e)
		{
			GameLog.Print(AlertLevel.Error, "System", "The system could not delete the file " + modelName + ": " + e.Message);
		}

		try
		{
			using (System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Create))
			{
				using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs))
				{
					bw.Write(bytes);
				}
			}
		}
		catch (Exception e)
		{
			GameLog.Print(AlertLevel.Error, "System", "Failed to save " + modelName + ": " + e.Message);
			return;
		}
	}

	/// <summary>
	/// Nothing to commit, because Save writes the file directly.
	/// </summary>
	public void FlushSave()
	{
	}

	public bool IsRemoteSupported()
	{
		return false;
	}

	public void ReadFromRemoteStorage(string modelName, out byte[] data)
	{
		int fileSize = SteamRemoteStorage.FileSize(modelName);

		// Returns null unless the remote file has content and the read returns exactly that many
		// bytes.
		if (fileSize > 0)
		{
			data = new byte[fileSize];
			byte[] readData = SteamRemoteStorage.FileRead(modelName);

			if (readData != null && readData.Length == fileSize)
			{
				data = readData;
				return;
			}
		}
		data = null;
	}

	public bool NeedUpdateRemote(BasePrefsModel model, string remoteName)
	{
		if (m_loadedOldSaves)
			return false;

		string localPath = m_savePath + model.modelName + SAVE_EXT;
		DateTime localDate = DateTime.MinValue;
		DateTime remoteDate = DateTime.MinValue;

		// With no remote file there is nothing to pull; a remote file with no local counterpart
		// always needs pulling.
		if (!SteamRemoteStorage.FileExists(remoteName))
			return false;

		if (!System.IO.File.Exists(localPath))
			return true;

		remoteDate = SteamRemoteStorage.FileTime(remoteName);
		localDate = System.IO.File.GetLastWriteTimeUtc(localPath);

		// True only when the remote copy is more than 180 seconds newer. For example, remote 300
		// seconds ahead gives true and 60 seconds ahead gives false; a newer local file gives a
		// negative difference and false.
		if ((float)(remoteDate - localDate).TotalSeconds > 180)
			return true;
		return false;
	}

	public void WriteToRemoteStorage(string modelName, byte[] data)
	{
		// Any existing remote file is deleted before the new data is written.
		bool exists = SteamRemoteStorage.FileExists(modelName);
		if (exists)
			SteamRemoteStorage.FileDelete(modelName);
		SteamRemoteStorage.FileWrite(modelName, data);
	}
	/// <summary>
	/// Crypt and Decrypt handle UTF-16 text without compression, while CryptZip zips before
	/// encrypting and DecryptZip unzips after decrypting. Each call creates a new transform from
	/// the shared algorithm and the static key and iv.
	/// </summary>
	public static byte[] Crypt(string text)
	{

		ICryptoTransform desencrypt = algorithm.CreateEncryptor(key, iv);
		var inputbuffer = Encoding.Unicode.GetBytes(text);
		return desencrypt.TransformFinalBlock(inputbuffer, 0, inputbuffer.Length);
	}

	public static byte[] CryptZip(string text)
	{

		ICryptoTransform desencrypt = algorithm.CreateEncryptor(key, iv);

		var zippedData = SyncMultiplayer.CustomTypes.Zip(text);

		return desencrypt.TransformFinalBlock(zippedData, 0, zippedData.Length);
	}

	public static string Decrypt(byte[] inputbuffer)
	{
		ICryptoTransform desdecrypt = algorithm.CreateDecryptor(key, iv);

		byte[] buffer = desdecrypt.TransformFinalBlock(inputbuffer, 0, inputbuffer.Length);
		return Encoding.Unicode.GetString(buffer);
	}

	public static string DecryptZip(byte[] inputbuffer)
	{
		ICryptoTransform desdecrypt = algorithm.CreateDecryptor(key, iv);

		var buffer = desdecrypt.TransformFinalBlock(inputbuffer, 0, inputbuffer.Length);
		return SyncMultiplayer.CustomTypes.Unzip(buffer);
	}

	/// <summary>
	/// False, so GamePrefs calls ClearGamePrefs after a failed load with this storage.
	/// </summary>
	public bool SkipClearProfileOnReadError()
	{
		return false;
	}
}
