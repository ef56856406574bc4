using UnityEngine;

namespace Utils.ColorExtensions
{
    // The hex form of a colour as the paint screens show it: RRGGBBAA, two upper-case digits a channel.
    public static class ColorHex
    {
        public static string ToHex(Color32 color)
        {
            return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
        }

        public static string ToHex(Color color)
        {
            return ToHex((Color32)color);
        }

        // accepts RRGGBB or RRGGBBAA, with or without a leading '#' or "0x"
        public static bool TryParse(string hex, out Color32 color)
        {
            color = new Color32(0, 0, 0, 255);
            if (string.IsNullOrEmpty(hex))
            {
                return false;
            }

            hex = hex.Trim().Replace("0x", "").Replace("#", "");
            if (hex.Length != 6 && hex.Length != 8)
            {
                return false;
            }

            byte[] channels = new byte[] { 0, 0, 0, 255 };
            for (int i = 0; i < hex.Length / 2; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out channels[i]))
                {
                    return false;
                }
            }

            color = new Color32(channels[0], channels[1], channels[2], channels[3]);
            return true;
        }
    }
}
