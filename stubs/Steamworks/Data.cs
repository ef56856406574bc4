// Stand-in for Facepunch.Steamworks (Steamworks.Data): plain data structs handed out by the API.
namespace Steamworks.Data
{
    // RGBA pixels, 4 bytes per pixel, as Steam hands out avatars
    public struct Image
    {
        public uint Width;
        public uint Height;
        public byte[] Data;

        public override string ToString()
        {
            return $"{Width}x{Height} ({Data?.Length ?? 0} bytes)";
        }
    }

    public struct DlcInformation
    {
        public AppId AppId { get; internal set; }
        public string Name { get; internal set; }
        public bool Available { get; internal set; }
    }

    public struct Screenshot
    {
        internal uint Value;

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
