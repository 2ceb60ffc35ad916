using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace UIOverhaul.Screenshot
{
    /// <summary>
    /// The saved screenshots: PNG files in one folder under persistentDataPath, so they survive
    /// restarts and can be picked as a report cover.
    /// </summary>
    public static class ScreenshotGallery
    {
        private static string Folder => Path.Combine(Application.persistentDataPath, "Screenshots");

        /// <summary>Newest first; empty when the folder does not exist yet.</summary>
        public static List<string> List()
        {
            var files = new List<string>();
            if (!Directory.Exists(Folder)) return files;
            foreach (string f in Directory.GetFiles(Folder))
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                if (ext == ".png") files.Add(f);
            }
            // Names carry the save time to the millisecond, so they break ties between files
            // written within the file system's timestamp resolution.
            files.Sort((a, b) =>
            {
                int cmp = File.GetLastWriteTimeUtc(b).CompareTo(File.GetLastWriteTimeUtc(a));
                return cmp != 0 ? cmp : string.CompareOrdinal(Path.GetFileName(b), Path.GetFileName(a));
            });
            return files;
        }

        /// <summary>Writes the PNG and returns its path.</summary>
        public static string Save(byte[] png)
        {
            if (png == null || png.Length == 0) throw new ArgumentException("No image to save.", nameof(png));
            Directory.CreateDirectory(Folder);
            string stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture);
            string path = Path.Combine(Folder, "screenshot-" + stamp + ".png");
            File.WriteAllBytes(path, png);
            return path;
        }
    }
}
