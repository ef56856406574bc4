// Stand-in for Facepunch.Steamworks (Steamworks.SteamScreenshots): screenshots go into the folder steam_screenshots under Application.persistentDataPath (raw RGB as binary PPM, added files copied) and are listed in Taken.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Steamworks.Data;
using UnityEngine;

namespace Steamworks
{
    public static class SteamScreenshots
    {
        public sealed class TakenScreenshot
        {
            public uint Handle { get; internal set; }
            public string Path { get; internal set; }
            public int Width { get; internal set; }
            public int Height { get; internal set; }
            public DateTime TimeUtc { get; internal set; }
        }

        static readonly object s_lock = new object();
        static readonly List<TakenScreenshot> s_taken = new List<TakenScreenshot>();
        static uint s_nextHandle = 1;

        // stand-in: every screenshot written or added so far
        public static IReadOnlyList<TakenScreenshot> Taken
        {
            get
            {
                lock (s_lock)
                    return s_taken.ToArray();
            }
        }

        public static string Folder
        {
            get
            {
                string path = System.IO.Path.Combine(Application.persistentDataPath, "steam_screenshots");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // rgb: width * height pixels, 3 bytes each, top row first
        public static Screenshot? WriteScreenshot(byte[] data, int width, int height)
        {
            if (data == null || width <= 0 || height <= 0 || data.Length != (long)width * height * 3)
            {
                Debug.LogWarning($"[Steamworks] WriteScreenshot: {data?.Length ?? 0} bytes do not make a {width}x{height} RGB image");
                return null;
            }

            try
            {
                lock (s_lock)
                {
                    uint handle = s_nextHandle++;
                    string path = System.IO.Path.Combine(Folder, FileName(handle, ".ppm"));
                    using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        byte[] header = Encoding.ASCII.GetBytes($"P6\n{width} {height}\n255\n");
                        stream.Write(header, 0, header.Length);
                        stream.Write(data, 0, data.Length);
                    }
                    return Record(handle, path, width, height);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[Steamworks] WriteScreenshot failed: {e.Message}");
                return null;
            }
        }

        // copies an image file (and its thumbnail, if any) into the library
        public static Screenshot? AddScreenshot(string filename, string thumbnail, int width, int height)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                Debug.LogWarning($"[Steamworks] AddScreenshot: no file '{filename}'");
                return null;
            }

            try
            {
                lock (s_lock)
                {
                    uint handle = s_nextHandle++;
                    string path = System.IO.Path.Combine(Folder, FileName(handle, System.IO.Path.GetExtension(filename)));
                    File.Copy(filename, path, true);

                    if (!string.IsNullOrEmpty(thumbnail) && File.Exists(thumbnail))
                    {
                        string thumbPath = System.IO.Path.Combine(Folder, "thumbnails");
                        Directory.CreateDirectory(thumbPath);
                        File.Copy(thumbnail, System.IO.Path.Combine(thumbPath, FileName(handle, System.IO.Path.GetExtension(thumbnail))), true);
                    }

                    return Record(handle, path, width, height);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[Steamworks] AddScreenshot('{filename}') failed: {e.Message}");
                return null;
            }
        }

        static string FileName(uint handle, string extension)
        {
            return $"{DateTime.UtcNow:yyyyMMddHHmmss}_{handle}{extension}";
        }

        static Screenshot Record(uint handle, string path, int width, int height)
        {
            s_taken.Add(new TakenScreenshot
            {
                Handle = handle,
                Path = path,
                Width = width,
                Height = height,
                TimeUtc = DateTime.UtcNow
            });
            return new Screenshot { Value = handle };
        }
    }
}
