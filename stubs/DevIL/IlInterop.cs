// Stand-in for the DevIL image library's native interface (DevIL.IlInterop): a small managed reader in place of
// the native calls. It reads uncompressed or RLE TGA (true colour, grey), binary and ASCII PNM (PPM P6/P3,
// PGM P5/P2, 8-bit samples) and uncompressed BMP (24/32-bit); images are held as 8-bit RGBA.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace DevIL
{
    public static class IlInterop
    {
        public const int IL_TYPE_UNKNOWN = 0x0000;
        public const int IL_BMP = 0x0420;
        public const int IL_PNM = 0x042B;
        public const int IL_TGA = 0x042D;

        public const int IL_ORIGIN_SET = 0x0600;
        public const int IL_ORIGIN_LOWER_LEFT = 0x0601;
        public const int IL_ORIGIN_UPPER_LEFT = 0x0602;

        public const int IL_RGB = 0x1907;
        public const int IL_RGBA = 0x1908;
        public const int IL_LUMINANCE = 0x1909;
        public const int IL_BGR = 0x80E0;
        public const int IL_BGRA = 0x80E1;
        public const int IL_UNSIGNED_BYTE = 0x1401;

        public const int IL_IMAGE_WIDTH = 0x0DE4;
        public const int IL_IMAGE_HEIGHT = 0x0DE5;
        public const int IL_IMAGE_BYTES_PER_PIXEL = 0x0DE8;
        public const int IL_IMAGE_FORMAT = 0x0DEA;
        public const int IL_IMAGE_TYPE = 0x0DEB;

        sealed class Image
        {
            public int width;
            public int height;
            public int format = IL_RGBA;
            public byte[] data = new byte[0];   // rows from the top down
            public IntPtr native = IntPtr.Zero;

            public int channels => format == IL_LUMINANCE ? 1 : format == IL_RGB || format == IL_BGR ? 3 : 4;

            public void FreeNative()
            {
                if (native != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(native);
                    native = IntPtr.Zero;
                }
            }
        }

        static readonly object s_lock = new object();
        static readonly Dictionary<int, Image> s_images = new Dictionary<int, Image>();
        static readonly HashSet<int> s_enabled = new HashSet<int>();
        static int s_nextName = 1;
        static int s_bound;
        static int s_origin = IL_ORIGIN_UPPER_LEFT;

        public static void ilInit()
        {
        }

        public static bool ilEnable(int mode)
        {
            lock (s_lock)
                s_enabled.Add(mode);
            return true;
        }

        public static bool ilOriginFunc(int mode)
        {
            if (mode != IL_ORIGIN_LOWER_LEFT && mode != IL_ORIGIN_UPPER_LEFT)
                return false;
            lock (s_lock)
                s_origin = mode;
            return true;
        }

        public static int ilGenImage()
        {
            lock (s_lock)
            {
                int name = s_nextName++;
                s_images[name] = new Image();
                return name;
            }
        }

        public static void ilBindImage(int image)
        {
            lock (s_lock)
            {
                if (!s_images.ContainsKey(image))
                    s_images[image] = new Image();
                s_bound = image;
            }
        }

        public static void ilDeleteImages(int num, ref int images)
        {
            // the native call takes an array; the callers pass one name by reference
            if (num < 1)
                return;
            lock (s_lock)
            {
                if (s_images.TryGetValue(images, out Image image))
                {
                    image.FreeNative();
                    s_images.Remove(images);
                }
                if (s_bound == images)
                    s_bound = 0;
            }
        }

        // decodes `size` bytes of `lump` into the bound image; the type may be IL_TYPE_UNKNOWN to guess it
        public static bool ilLoadL(int type, byte[] lump, int size)
        {
            byte[] rgba = Decode(lump, size, type, out int width, out int height);
            if (rgba == null)
                return false;
            lock (s_lock)
            {
                Image image = Bound();
                if (image == null)
                    return false;
                image.FreeNative();
                image.width = width;
                image.height = height;
                image.format = IL_RGBA;
                image.data = rgba;
            }
            return true;
        }

        // the decoding without the library's state (safe on any thread): 8-bit RGBA rows from the top down,
        // or null when the data is not in a format this reader understands
        internal static byte[] Decode(byte[] lump, int size, int type, out int width, out int height)
        {
            width = height = 0;
            if (lump == null || size <= 0)
                return null;
            size = Math.Min(size, lump.Length);
            var bytes = new byte[size];
            Buffer.BlockCopy(lump, 0, bytes, 0, size);
            if (type == IL_TYPE_UNKNOWN)
                type = Guess(bytes);
            byte[] rgba;
            bool bottomUp;
            try
            {
                switch (type)
                {
                    case IL_PNM:
                        rgba = ReadPnm(bytes, out width, out height);
                        bottomUp = false;
                        break;
                    case IL_BMP:
                        rgba = ReadBmp(bytes, out width, out height, out bottomUp);
                        break;
                    case IL_TGA:
                        rgba = ReadTga(bytes, out width, out height, out bottomUp);
                        break;
                    default:
                        return null;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is OverflowException)
            {
                return null;
            }
            if (rgba == null)
                return null;
            return bottomUp ? FlipRows(rgba, width, height, 4) : rgba;
        }

        public static bool ilConvertImage(int destFormat, int destType)
        {
            if (destType != IL_UNSIGNED_BYTE)
                return false;
            if (destFormat != IL_RGBA && destFormat != IL_RGB && destFormat != IL_BGRA && destFormat != IL_BGR && destFormat != IL_LUMINANCE)
                return false;
            lock (s_lock)
            {
                Image image = Bound();
                if (image == null)
                    return false;
                if (image.format == destFormat)
                    return true;
                byte[] rgba = ToRgba(image);
                int count = image.width * image.height;
                int channels = destFormat == IL_LUMINANCE ? 1 : destFormat == IL_RGB || destFormat == IL_BGR ? 3 : 4;
                var result = new byte[count * channels];
                for (int i = 0; i < count; i++)
                {
                    byte r = rgba[i * 4], g = rgba[i * 4 + 1], b = rgba[i * 4 + 2], a = rgba[i * 4 + 3];
                    int o = i * channels;
                    switch (destFormat)
                    {
                        case IL_LUMINANCE:
                            result[o] = (byte)((r * 299 + g * 587 + b * 114 + 500) / 1000);
                            break;
                        case IL_RGB:
                            result[o] = r; result[o + 1] = g; result[o + 2] = b;
                            break;
                        case IL_BGR:
                            result[o] = b; result[o + 1] = g; result[o + 2] = r;
                            break;
                        case IL_BGRA:
                            result[o] = b; result[o + 1] = g; result[o + 2] = r; result[o + 3] = a;
                            break;
                        default:
                            result[o] = r; result[o + 1] = g; result[o + 2] = b; result[o + 3] = a;
                            break;
                    }
                }
                image.FreeNative();
                image.format = destFormat;
                image.data = result;
                return true;
            }
        }

        public static int ilGetInteger(int mode)
        {
            lock (s_lock)
            {
                Image image = Bound();
                if (image == null)
                    return 0;
                switch (mode)
                {
                    case IL_IMAGE_WIDTH:
                        return image.width;
                    case IL_IMAGE_HEIGHT:
                        return image.height;
                    case IL_IMAGE_BYTES_PER_PIXEL:
                        return image.channels;
                    case IL_IMAGE_FORMAT:
                        return image.format;
                    case IL_IMAGE_TYPE:
                        return IL_UNSIGNED_BYTE;
                    default:
                        return 0;
                }
            }
        }

        // the bound image's pixels in unmanaged memory (valid until the image is changed or deleted); with
        // IL_ORIGIN_SET enabled and a lower-left origin the bottom row comes first
        public static IntPtr ilGetData()
        {
            lock (s_lock)
            {
                Image image = Bound();
                if (image == null || image.data.Length == 0)
                    return IntPtr.Zero;
                image.FreeNative();
                byte[] data = image.data;
                if (s_enabled.Contains(IL_ORIGIN_SET) && s_origin == IL_ORIGIN_LOWER_LEFT)
                    data = FlipRows(data, image.width, image.height, image.channels);
                image.native = Marshal.AllocHGlobal(data.Length);
                Marshal.Copy(data, 0, image.native, data.Length);
                return image.native;
            }
        }

        static Image Bound()
        {
            return s_images.TryGetValue(s_bound, out Image image) ? image : null;
        }

        static byte[] ToRgba(Image image)
        {
            if (image.format == IL_RGBA)
                return image.data;
            int count = image.width * image.height;
            var rgba = new byte[count * 4];
            for (int i = 0; i < count; i++)
            {
                byte r, g, b, a = 255;
                switch (image.format)
                {
                    case IL_LUMINANCE:
                        r = g = b = image.data[i];
                        break;
                    case IL_RGB:
                        r = image.data[i * 3]; g = image.data[i * 3 + 1]; b = image.data[i * 3 + 2];
                        break;
                    case IL_BGR:
                        b = image.data[i * 3]; g = image.data[i * 3 + 1]; r = image.data[i * 3 + 2];
                        break;
                    default:
                        b = image.data[i * 4]; g = image.data[i * 4 + 1]; r = image.data[i * 4 + 2]; a = image.data[i * 4 + 3];
                        break;
                }
                rgba[i * 4] = r; rgba[i * 4 + 1] = g; rgba[i * 4 + 2] = b; rgba[i * 4 + 3] = a;
            }
            return rgba;
        }

        internal static byte[] FlipRows(byte[] data, int width, int height, int channels)
        {
            int stride = width * channels;
            var flipped = new byte[data.Length];
            for (int y = 0; y < height; y++)
                Buffer.BlockCopy(data, y * stride, flipped, (height - 1 - y) * stride, stride);
            return flipped;
        }

        static int Guess(byte[] bytes)
        {
            if (bytes.Length >= 2 && bytes[0] == 'P' && (bytes[1] == '2' || bytes[1] == '3' || bytes[1] == '5' || bytes[1] == '6'))
                return IL_PNM;
            if (bytes.Length >= 2 && bytes[0] == 'B' && bytes[1] == 'M')
                return IL_BMP;
            // TGA has no signature: check that the header is one this reader understands
            if (bytes.Length >= 18 && bytes[1] == 0)
            {
                int imageType = bytes[2];
                int bits = bytes[16];
                bool trueColour = (imageType == 2 || imageType == 10) && (bits == 24 || bits == 32);
                bool grey = (imageType == 3 || imageType == 11) && bits == 8;
                if (trueColour || grey)
                    return IL_TGA;
            }
            return IL_TYPE_UNKNOWN;
        }

        // --- TGA: 18-byte header, optional id, no colour map; types 2/10 (BGR[A]) and 3/11 (grey), 10/11 RLE
        static byte[] ReadTga(byte[] b, out int width, out int height, out bool bottomUp)
        {
            int idLength = b[0];
            int colourMapType = b[1];
            int imageType = b[2];
            width = b[12] | (b[13] << 8);
            height = b[14] | (b[15] << 8);
            int bits = b[16];
            int descriptor = b[17];
            bottomUp = (descriptor & 0x20) == 0;
            bool rightToLeft = (descriptor & 0x10) != 0;
            if (colourMapType != 0 || width <= 0 || height <= 0)
            {
                width = height = 0;
                return null;
            }
            bool grey = imageType == 3 || imageType == 11;
            bool rle = imageType == 10 || imageType == 11;
            int bytesPerPixel = bits / 8;
            if (grey ? bits != 8 : bits != 24 && bits != 32)
                return null;
            int pixelCount = width * height;
            var raw = new byte[pixelCount * bytesPerPixel];
            int pos = 18 + idLength;
            if (!rle)
            {
                if (pos + raw.Length > b.Length)
                    return null;
                Buffer.BlockCopy(b, pos, raw, 0, raw.Length);
            }
            else
            {
                int written = 0;
                while (written < raw.Length)
                {
                    int header = b[pos++];
                    int run = (header & 0x7F) + 1;
                    if ((header & 0x80) != 0)
                    {
                        for (int i = 0; i < run && written < raw.Length; i++)
                        {
                            Buffer.BlockCopy(b, pos, raw, written, bytesPerPixel);
                            written += bytesPerPixel;
                        }
                        pos += bytesPerPixel;
                    }
                    else
                    {
                        int length = Math.Min(run * bytesPerPixel, raw.Length - written);
                        Buffer.BlockCopy(b, pos, raw, written, length);
                        written += length;
                        pos += run * bytesPerPixel;
                    }
                }
            }
            var rgba = new byte[pixelCount * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int source = (y * width + (rightToLeft ? width - 1 - x : x)) * bytesPerPixel;
                    int o = (y * width + x) * 4;
                    if (grey)
                    {
                        rgba[o] = rgba[o + 1] = rgba[o + 2] = raw[source];
                        rgba[o + 3] = 255;
                    }
                    else
                    {
                        rgba[o] = raw[source + 2];
                        rgba[o + 1] = raw[source + 1];
                        rgba[o + 2] = raw[source];
                        rgba[o + 3] = bytesPerPixel == 4 ? raw[source + 3] : (byte)255;
                    }
                }
            }
            return rgba;
        }

        // --- PNM: P6/P5 binary and P3/P2 ASCII with a maximum sample value up to 255
        static byte[] ReadPnm(byte[] b, out int width, out int height)
        {
            int pos = 2;
            char kind = (char)b[1];
            width = ReadPnmNumber(b, ref pos);
            height = ReadPnmNumber(b, ref pos);
            int max = ReadPnmNumber(b, ref pos);
            if (width <= 0 || height <= 0 || max <= 0 || max > 255)
                return null;
            bool colour = kind == '6' || kind == '3';
            bool binary = kind == '6' || kind == '5';
            int channels = colour ? 3 : 1;
            int samples = width * height * channels;
            var values = new byte[samples];
            if (binary)
            {
                pos++;   // the single whitespace after the header
                if (pos + samples > b.Length)
                    return null;
                for (int i = 0; i < samples; i++)
                    values[i] = Scale(b[pos + i], max);
            }
            else
            {
                for (int i = 0; i < samples; i++)
                    values[i] = Scale(ReadPnmNumber(b, ref pos), max);
            }
            var rgba = new byte[width * height * 4];
            for (int i = 0; i < width * height; i++)
            {
                rgba[i * 4] = values[i * channels];
                rgba[i * 4 + 1] = values[i * channels + (colour ? 1 : 0)];
                rgba[i * 4 + 2] = values[i * channels + (colour ? 2 : 0)];
                rgba[i * 4 + 3] = 255;
            }
            return rgba;
        }

        static byte Scale(int value, int max)
        {
            if (value < 0 || value > max)
                throw new FormatException("PNM sample out of range");
            return max == 255 ? (byte)value : (byte)((value * 255 + max / 2) / max);
        }

        static int ReadPnmNumber(byte[] b, ref int pos)
        {
            while (true)
            {
                if (pos >= b.Length)
                    throw new FormatException("PNM data ends early");
                if (b[pos] == '#')
                {
                    while (pos < b.Length && b[pos] != '\n')
                        pos++;
                }
                else if (char.IsWhiteSpace((char)b[pos]))
                {
                    pos++;
                }
                else
                {
                    break;
                }
            }
            var digits = new StringBuilder();
            while (pos < b.Length && b[pos] >= '0' && b[pos] <= '9')
                digits.Append((char)b[pos++]);
            if (digits.Length == 0)
                throw new FormatException("PNM number expected");
            return int.Parse(digits.ToString());
        }

        // --- BMP: BITMAPINFOHEADER or later, no compression (BI_RGB) or BI_BITFIELDS with BGR(A) masks, 24/32 bits
        static byte[] ReadBmp(byte[] b, out int width, out int height, out bool bottomUp)
        {
            int dataOffset = BitConverter.ToInt32(b, 10);
            int headerSize = BitConverter.ToInt32(b, 14);
            width = BitConverter.ToInt32(b, 18);
            int signedHeight = BitConverter.ToInt32(b, 22);
            int bits = BitConverter.ToInt16(b, 28);
            int compression = BitConverter.ToInt32(b, 30);
            bottomUp = signedHeight > 0;
            height = Math.Abs(signedHeight);
            if (headerSize < 40 || width <= 0 || height <= 0 || (bits != 24 && bits != 32) || (compression != 0 && compression != 3))
                return null;
            if (compression == 3 && (BitConverter.ToUInt32(b, 54) != 0x00FF0000 || BitConverter.ToUInt32(b, 58) != 0x0000FF00 || BitConverter.ToUInt32(b, 62) != 0x000000FF))
                return null;
            int bytesPerPixel = bits / 8;
            int stride = (width * bytesPerPixel + 3) & ~3;
            if (dataOffset + stride * (height - 1) + width * bytesPerPixel > b.Length)
                return null;
            bool alpha = bits == 32 && headerSize >= 56 && BitConverter.ToUInt32(b, 14 + 52) != 0;
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int source = dataOffset + y * stride + x * bytesPerPixel;
                    int o = (y * width + x) * 4;
                    rgba[o] = b[source + 2];
                    rgba[o + 1] = b[source + 1];
                    rgba[o + 2] = b[source];
                    rgba[o + 3] = alpha ? b[source + 3] : (byte)255;
                }
            }
            return rgba;
        }
    }
}
