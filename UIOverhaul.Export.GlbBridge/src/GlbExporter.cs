using System.IO;
using System.Threading.Tasks;
using GLTFast.Export;
using UnityEngine;

namespace UIOverhaul.Export.GlbBridge
{
    /// <summary>Wraps glTFast's GameObjectExport for one-shot GLB dumps.</summary>
    public static class GlbExporter
    {
        /// <summary>Export a single GameObject hierarchy to a .glb file at the given path.</summary>
        public static async Task<bool> ExportToFile(GameObject root, string path)
        {
            var export = new GameObjectExport(new ExportSettings { Format = GltfFormat.Binary });
            export.AddScene(new[] { root });
            bool ok;
            // Writing goes to a sibling ".tmp" file so an existing target is untouched until the
            // save succeeds. FileMode.Create overwrites a leftover temp file from an earlier run.
            using (var stream = new FileStream(path + ".tmp", FileMode.Create))
            {
                ok = await export.SaveToStreamAndDispose(stream);
            }
            // On failure the partial temp file is removed and the original target stays as it was.
            if (!ok) { if (File.Exists(path + ".tmp")) File.Delete(path + ".tmp"); return false; }
            // File.Move throws if the destination exists, so the old file is deleted first.
            if (File.Exists(path)) File.Delete(path);
            File.Move(path + ".tmp", path);
            return true;
        }
    }
}
