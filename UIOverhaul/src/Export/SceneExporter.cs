/*
 * Exports the scene's registered objects to a GLB or FBX file the user picks. A request first
 * checks that no export is running and that the registry holds objects, then opens a save panel.
 * Once a path is chosen, a coroutine builds a temporary root of mesh-only copies and hands it to
 * the GLB or FBX exporter. It waits frame by frame for the asynchronous GLB task, destroys the
 * root, and reports the result through the shared loading bar or an error dialog.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using TriLibCore.SFB;
using UIOverhaul.Export.FbxBridge;
using UIOverhaul.Export.GlbBridge;
using UIOverhaul.SaveLoad;
using UIOverhaul.Selection;
using UIOverhaul.UI;
using UnityEngine;

namespace UIOverhaul.Export
{
    /// <summary>
    /// Writes the placed products and decoratives as a GLB or FBX file. The exporters are given a
    /// temporary root of copies holding only the models' meshes, so colliders, safezone outlines,
    /// the camera and the managers' objects stay out of the file.
    /// </summary>
    public class SceneExporter : MonoBehaviour
    {
        private static SceneExporter _instance;
        public static SceneExporter Instance
        {
            get
            {
                // Made on first access when no instance is registered; the new component's Awake
                // then registers itself.
                if (_instance == null)
                {
                    var go = new GameObject("[SceneExporter]");
                    _instance = go.AddComponent<SceneExporter>();
                }
                return _instance;
            }
        }

        // One export at a time: a second would share the loading bar.
        private bool _isExporting;

        private void Awake()
        {
            // A second copy destroys itself so static calls keep reaching the first one.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }

        public void ExportGlb() => Export("GLB", "glb");
        public void ExportFbx() => Export("FBX", "fbx");

        private void Export(string format, string extension)
        {
            // A request made while a routine runs is dropped silently.
            if (_isExporting) return;
            if (SceneObjectRegistry.All.Count == 0)
            {
                ErrorDialog.Show(format + " Export", "There are no objects in the scene to export.");
                return;
            }
            var filter = new[] { new ExtensionFilter(format + " File", extension) };
            StandaloneFileBrowser.SaveFilePanelAsync("Export " + format, null, SaveLoadManager.Instance.ProjectName, filter, item =>
            {
                // A cancelled panel gives a null item or an empty name, and nothing happens.
                if (item == null || string.IsNullOrEmpty(item.Name)) return;
                // Example: "plan" becomes "plan.glb", while "plan.GLB" is kept as is since the
                // check ignores case.
                string path = item.Name.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase)
                    ? item.Name : item.Name + "." + extension;
                StartCoroutine(ExportRoutine(format, path));
            });
        }

        private IEnumerator ExportRoutine(string format, string path)
        {
            _isExporting = true;
            var bar = GlobalLoadingBar.Instance;
            bar.Show("Exporting " + format + "...");
            GameObject root = null;
            Task<bool> glbTask = null;
            bool ok = false;
            string error = null;
            // A yield cannot sit inside a try that has a catch, so only the synchronous part is
            // guarded and the wait on the GLB task follows after it.
            try
            {
                root = BuildExportRoot();
                // GLB runs as a task and finishes later; FBX writes here and returns its success
                // directly.
                if (format == "GLB") glbTask = GlbExporter.ExportToFile(root, path);
                else ok = RuntimeFbxExporter.Export(root, path);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            if (glbTask != null)
            {
                while (!glbTask.IsCompleted) yield return null;
                // The message comes from the innermost exception rather than the task's
                // AggregateException wrapper.
                if (glbTask.IsFaulted) error = glbTask.Exception.GetBaseException().Message;
                else ok = glbTask.Result;
            }
            // The root is destroyed only after the exporter is done with it; its copies only
            // reference the scene's meshes and materials, so those stay in place.
            if (root != null) Destroy(root);
            _isExporting = false;

            if (!ok)
            {
                bar.Hide();
                Debug.LogError($"[SceneExporter] {format} export to '{path}' failed: {error}");
                // Without a message, as when an exporter returns false, the dialog names the path
                // instead.
                ErrorDialog.Show(format + " export failed", error ?? "The file could not be written:\n" + path);
                yield break;
            }
            Debug.Log($"[SceneExporter] Exported {format} to '{path}'");
            bar.SetProgress(1f, format + " exported!");
            // The success message stays up for a second before the bar hides.
            yield return new WaitForSeconds(1f);
            bar.Hide();
        }

        // Hidden products are exported too: hiding them is a view setting, not part of the plan.
        private static GameObject BuildExportRoot()
        {
            var root = new GameObject("[ExportRoot]");
            // Each registered object becomes one child named by its product code, so several
            // copies of one product appear as siblings with the same name.
            foreach (var obj in SceneObjectRegistry.All)
            {
                var copy = new GameObject(obj.ProductCode);
                copy.transform.SetParent(root.transform, false);
                CopyMeshes(obj.transform, copy.transform);
            }
            return root;
        }

        private static void CopyMeshes(Transform source, Transform target)
        {
            // Only local values are copied: the top copy sits under a root at the origin, so it
            // repeats the source's placement relative to its own parent.
            target.localPosition = source.localPosition;
            target.localRotation = source.localRotation;
            target.localScale = source.localScale;
            var filter = source.GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                // sharedMesh and sharedMaterials pass references, so no mesh or material data is
                // duplicated.
                target.gameObject.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
                // A renderer is copied only alongside a mesh; a node without a mesh stays an empty
                // transform so its children keep their offsets.
                var renderer = source.GetComponent<MeshRenderer>();
                if (renderer != null) target.gameObject.AddComponent<MeshRenderer>().sharedMaterials = renderer.sharedMaterials;
            }
            // Every child is walked, but no components other than mesh filters and renderers are
            // copied, so colliders never reach the file.
            foreach (Transform child in source)
            {
                var copy = new GameObject(child.name);
                copy.transform.SetParent(target, false);
                CopyMeshes(child, copy.transform);
            }
        }
    }
}
