// Stand-in for Facepunch.Steamworks (Steamworks.SteamUtils): there is no Steam overlay.
namespace Steamworks
{
    public static class SteamUtils
    {
        public static bool IsOverlayEnabled => false;
    }
}
