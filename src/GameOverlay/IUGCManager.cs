using System;

namespace GameOverlay
{
	// User-generated content of the platform (workshop car packages).
	public interface IUGCManager
	{
		void Init(SteamOverlay overlay);

		void Update();

		// loads the installed packages that the car database has not got yet
		void Flush();

		bool IsPackageInstalled(ulong packageId);

		// asks for a package that a network player uses and that is not here
		void RequestCarPackage(ulong packageId);

		// answers whether the package is published by the local user
		void IsMyCarPackage(ulong packageId, Action<bool> callback);
	}
}
