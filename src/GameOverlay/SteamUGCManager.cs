using System;
using System.Collections.Generic;
using System.IO;
using Customization;
using UnityEngine;

namespace GameOverlay
{
	// Steam Workshop car packages. The Steamworks stand-in has no workshop service, so the subscribed and
	// installed items are the folders persistentDataPath/Workshop/<item id>/ (car.xml, and owner.txt with the
	// publisher's Steam id), which is where Steam would install them. Installed packages are loaded into the
	// car database once it is ready for externals, one a frame, and announced with GameEvents.UGCReady.
	public class SteamUGCManager : IUGCManager
	{
		private const string WORKSHOP_FOLDER = "Workshop";
		private const string CAR_FILE = "car.xml";
		private const string OWNER_FILE = "owner.txt";

		private SteamOverlay m_overlay;
		private readonly Dictionary<ulong, UGCDescriptor> m_installed = new Dictionary<ulong, UGCDescriptor>();
		private readonly Queue<UGCDescriptor> m_toLoad = new Queue<UGCDescriptor>();
		private readonly HashSet<ulong> m_loaded = new HashSet<ulong>();
		private readonly HashSet<ulong> m_missingRequested = new HashSet<ulong>();

		public static string workshopPath
		{
			get { return Path.Combine(Application.persistentDataPath, WORKSHOP_FOLDER); }
		}

		public void Init(SteamOverlay overlay)
		{
			m_overlay = overlay;
			m_installed.Clear();
			if (!Directory.Exists(workshopPath))
				return;

			foreach (string dir in Directory.GetDirectories(workshopPath))
			{
				ulong id;
				if (!ulong.TryParse(Path.GetFileName(dir), out id) || id == 0 || !File.Exists(Path.Combine(dir, CAR_FILE)))
					continue;
				var descriptor = new UGCDescriptor { id = id, path = dir };
				m_installed[id] = descriptor;
				m_toLoad.Enqueue(descriptor);
			}
			if (m_installed.Count > 0)
				GameLog.Print(AlertLevel.Notify, "System", $"Workshop: {m_installed.Count} installed item(s)");
		}

		public void Update()
		{
			if (m_toLoad.Count > 0 && CarPartDatabase.isReadyForLoadExternals)
				LoadPackage(m_toLoad.Dequeue());
		}

		public void Flush()
		{
			if (!CarPartDatabase.isReadyForLoadExternals)
				return;
			while (m_toLoad.Count > 0)
				LoadPackage(m_toLoad.Dequeue());
		}

		public bool IsPackageInstalled(ulong packageId)
		{
			return m_installed.ContainsKey(packageId);
		}

		public void RequestCarPackage(ulong packageId)
		{
			UGCDescriptor descriptor;
			if (m_installed.TryGetValue(packageId, out descriptor))
			{
				if (!m_loaded.Contains(packageId) && !m_toLoad.Contains(descriptor))
					m_toLoad.Enqueue(descriptor);
				return;
			}
			if (m_missingRequested.Add(packageId))
				GameLog.Print(AlertLevel.Warning, "System", $"Workshop item {packageId} is not installed");
		}

		public void IsMyCarPackage(ulong packageId, Action<bool> callback)
		{
			UGCDescriptor descriptor;
			bool isMine = false;
			if (m_overlay != null && m_installed.TryGetValue(packageId, out descriptor))
			{
				string ownerFile = Path.Combine(descriptor.path, OWNER_FILE);
				ulong owner;
				isMine = File.Exists(ownerFile) && ulong.TryParse(File.ReadAllText(ownerFile).Trim(), out owner) && owner == (ulong)m_overlay.SteamId;
			}
			callback.SafeCall(isMine);
		}

		private void LoadPackage(UGCDescriptor descriptor)
		{
			if (!m_loaded.Add(descriptor.id))
				return;
			try
			{
				CarPartDatabase.ImportExternalData(descriptor.path, descriptor.id);
				GameEvents.UGCReady(descriptor.id);
			}
			catch (Exception e)
			{
				GameLog.Print(AlertLevel.Error, "System", $"Workshop item {descriptor.id} failed to load: {e.Message}");
			}
		}
	}
}
