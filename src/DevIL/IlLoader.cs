/*
 * Decodes an in-memory image with the native DevIL library and converts it into a Unity RGBA32
 * texture, with no mipmaps. The out texture stays null and the method returns false when the data
 * cannot be decoded or any step throws.
 */
using System.Runtime.InteropServices;

using UnityEngine;

namespace DevIL
{
    public static class IlLoader
    {
        public static bool LoadTexture2DFromByteArray(byte[] bytes, int length, out Texture2D texture2D)
        {
            texture2D = null;
            var result = false;
            try
            {
                IlInterop.ilInit();
                IlInterop.ilEnable(IlInterop.IL_ORIGIN_SET);
                // Chooses the origin mode that loaded images are oriented to, by a numeric value.
                IlInterop.ilOriginFunc(1537);
                int image;
                image = IlInterop.ilGenImage();
                IlInterop.ilBindImage(image);
                // IL_TYPE_UNKNOWN makes the library detect the format from the bytes themselves,
                // and only the first length bytes are read.
                if (IlInterop.ilLoadL(IlInterop.IL_TYPE_UNKNOWN, bytes, length))
                {
                    // After conversion each pixel takes exactly 4 bytes, which matches RGBA32 and
                    // the size computed below; a 2x3 image gives 24 bytes.
                    IlInterop.ilConvertImage(IlInterop.IL_RGBA, IlInterop.IL_UNSIGNED_BYTE);
                    var width = IlInterop.ilGetInteger(IlInterop.IL_IMAGE_WIDTH);
                    var height = IlInterop.ilGetInteger(IlInterop.IL_IMAGE_HEIGHT);
                    var size = width * height * 4;
                    var intPtr = IlInterop.ilGetData();
                    var data = new byte[size];
                    Marshal.Copy(intPtr, data, 0, size);
                    texture2D = new Texture2D(width, height, TextureFormat.RGBA32, false);
                    texture2D.LoadRawTextureData(data);
                    texture2D.Apply();
                    result = true;
                }

                // The native image is freed only after its pixels were copied into the managed
                // array.
                IlInterop.ilDeleteImages(1, ref image);
            }
            catch
            {
                // ignored
            }

            return result;
        }
    }
}
