using System;
using CodeStage.AntiCheat.ObscuredTypes;

// The game's guarded access to the Anti-Cheat ObscuredPrefs settings: a failure is logged, never thrown
// into the save's start-up (GamePrefs.InitCoroutine).
public static class TryCatchObscuredPrefs
{
	public static ObscuredPrefs.DeviceLockLevel lockToDevice
	{
		get { return ObscuredPrefs.lockToDevice; }
		set
		{
			try
			{
				ObscuredPrefs.lockToDevice = value;
			}
			catch (Exception e)
			{
				GameLog.Print(AlertLevel.Error, "Save", "ObscuredPrefs.lockToDevice: " + e.Message);
			}
		}
	}

	public static void SetNewCryptoKey(string newKey)
	{
		try
		{
			ObscuredPrefs.SetNewCryptoKey(newKey);
		}
		catch (Exception e)
		{
			GameLog.Print(AlertLevel.Error, "Save", "ObscuredPrefs.SetNewCryptoKey: " + e.Message);
		}
	}
}
