// Stand-in for the Unity engine (UnityEngine): ColorUtility (real HTML colour parsing and printing) and ISerializationCallbackReceiver.
using System.Globalization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    public static class ColorUtility
    {
        static readonly (string name, Color32 color)[] s_names =
        {
            ("red", new Color32(255, 0, 0, 255)),
            ("cyan", new Color32(0, 255, 255, 255)),
            ("blue", new Color32(0, 0, 255, 255)),
            ("darkblue", new Color32(0, 0, 160, 255)),
            ("lightblue", new Color32(173, 216, 230, 255)),
            ("purple", new Color32(128, 0, 128, 255)),
            ("yellow", new Color32(255, 255, 0, 255)),
            ("lime", new Color32(0, 255, 0, 255)),
            ("fuchsia", new Color32(255, 0, 255, 255)),
            ("white", new Color32(255, 255, 255, 255)),
            ("silver", new Color32(192, 192, 192, 255)),
            ("grey", new Color32(128, 128, 128, 255)),
            ("black", new Color32(0, 0, 0, 255)),
            ("orange", new Color32(255, 165, 0, 255)),
            ("brown", new Color32(165, 42, 42, 255)),
            ("maroon", new Color32(128, 0, 0, 255)),
            ("green", new Color32(0, 128, 0, 255)),
            ("olive", new Color32(128, 128, 0, 255)),
            ("navy", new Color32(0, 0, 128, 255)),
            ("teal", new Color32(0, 128, 128, 255)),
            ("aqua", new Color32(0, 255, 255, 255)),
            ("magenta", new Color32(255, 0, 255, 255))
        };

        // "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a colour name; hex without "#" is refused, as in Unity
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(1f, 1f, 1f, 1f);
            if (string.IsNullOrEmpty(htmlString))
                return false;
            if (htmlString[0] != '#')
            {
                foreach ((string name, Color32 value) in s_names)
                {
                    if (string.Equals(name, htmlString, System.StringComparison.OrdinalIgnoreCase))
                    {
                        color = value;
                        return true;
                    }
                }
                return false;
            }
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                var expanded = new System.Text.StringBuilder();
                foreach (char c in hex)
                    expanded.Append(c).Append(c);
                hex = expanded.ToString();
            }
            if (hex.Length != 6 && hex.Length != 8)
                return false;
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value32))
                return false;
            if (hex.Length == 6)
                value32 = (value32 << 8) | 0xFF;
            color = new Color32((byte)(value32 >> 24), (byte)(value32 >> 16), (byte)(value32 >> 8), (byte)value32);
            return true;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = Clamped(color);
            return $"{c.r:X2}{c.g:X2}{c.b:X2}";
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = Clamped(color);
            return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
        }

        static Color32 Clamped(Color color)
        {
            return new Color32(
                (byte)Mathf.RoundToInt(Mathf.Clamp01(color.r) * 255f),
                (byte)Mathf.RoundToInt(Mathf.Clamp01(color.g) * 255f),
                (byte)Mathf.RoundToInt(Mathf.Clamp01(color.b) * 255f),
                (byte)Mathf.RoundToInt(Mathf.Clamp01(color.a) * 255f));
        }
    }
}
