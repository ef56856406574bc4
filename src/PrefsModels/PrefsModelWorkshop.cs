using System.Collections.Generic;

namespace PrefsModels
{
	// Workshop car packages in the save: each package id gets a small local number, kept for good, from which
	// the car database makes the ids of the package's parts ((1000 + local) * 1000 + native id).
	public class PrefsModelWorkshop : BasePrefsModel
	{
		public Dictionary<ulong, int> localIds = new Dictionary<ulong, int>();
		public int lastLocalId;

		public int GetLocalID(ulong packageId)
		{
			int localId;
			if (!localIds.TryGetValue(packageId, out localId))
			{
				localId = ++lastLocalId;
				localIds[packageId] = localId;
				Save();
			}
			return localId;
		}

		// a package got its published id: it keeps its local number
		public void MoveLocalID(ulong oldPackageId, ulong newPackageId)
		{
			int localId;
			if (oldPackageId == newPackageId || !localIds.TryGetValue(oldPackageId, out localId))
				return;
			localIds.Remove(oldPackageId);
			localIds[newPackageId] = localId;
			Save();
		}
	}
}
