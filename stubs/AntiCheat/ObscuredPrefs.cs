// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): ObscuredPrefs settings (device lock level, crypto key); no prefs are stored here.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        public enum DeviceLockLevel : byte
        {
            None,
            Soft,
            Strict,
        }

        const string k_defaultCryptoKey = "e806f6";

        static string s_cryptoKey = k_defaultCryptoKey;

        public static DeviceLockLevel lockToDevice { get; set; } = DeviceLockLevel.None;

        // An empty key falls back to the default one.
        public static void SetNewCryptoKey(string newKey)
        {
            s_cryptoKey = string.IsNullOrEmpty(newKey) ? k_defaultCryptoKey : newKey;
        }
    }
}
