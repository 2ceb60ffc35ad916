using System;
using System.Collections.Generic;
using TriLibCore.SFB;
using UIOverhaul.UI;
using UnityEngine;

namespace UIOverhaul.DwgImport
{
    /// <summary>
    /// Holds the one drawing imported into the scene: a new import replaces it, and only a
    /// drawing that reads well does.
    /// </summary>
    public class DwgImportManager : MonoBehaviour
    {
        private static DwgImportManager _instance;
        public static DwgImportManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[DwgImportManager]");
                    _instance = go.AddComponent<DwgImportManager>();
                }
                return _instance;
            }
        }
        public static bool Exists => _instance != null;

        private DwgDrawingRenderer _active;

        public bool HasDrawing => _active != null;
        public DwgDrawingRenderer ActiveDrawing => _active;
        /// <summary>The active drawing's file, which a saved project refers to; null without one.</summary>
        public string ActivePath { get; private set; }
        /// <summary>A drawing was imported or cleared.</summary>
        public event Action OnDrawingChanged;

        private void Awake()
        {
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

        public void ImportFromDialog()
        {
            // The parser reads the drawing's DXF form, so both extensions are offered.
            var filters = new[] { new ExtensionFilter("DWG Drawings", "dwg", "dxf") };
            StandaloneFileBrowser.OpenFilePanelAsync("Import DWG Drawing", null, filters, false, OnFileSelected);
        }

        private void OnFileSelected(IList<ItemWithStream> files)
        {
            if (files == null || files.Count == 0 || files[0] == null) return;
            string path = files[0].Name;
            if (!string.IsNullOrEmpty(path)) Import(path);
        }

        /// <summary>
        /// Reads the drawing and makes it the active one. A file that does not read leaves the
        /// current drawing in place and says so.
        /// </summary>
        public bool Import(string path)
        {
            var data = DwgParser.Parse(path);
            if (data == null)
            {
                ErrorDialog.Show("DWG Import", "Could not read the drawing:\n" + path);
                return false;
            }

            RemoveActive();
            var go = new GameObject("[DwgDrawing] " + System.IO.Path.GetFileName(path));
            _active = go.AddComponent<DwgDrawingRenderer>();
            _active.Init(data);
            ActivePath = path;
            Debug.Log($"[DwgImportManager] Imported '{path}': {data.Shapes.Count} shapes, version {data.Version}");
            OnDrawingChanged?.Invoke();
            return true;
        }

        public void ClearDrawing()
        {
            if (_active == null) return;
            RemoveActive();
            OnDrawingChanged?.Invoke();
        }

        private void RemoveActive()
        {
            if (_active != null) Destroy(_active.gameObject);
            _active = null;
            ActivePath = null;
        }
    }
}
