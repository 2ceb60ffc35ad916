using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using TriLibCore.SFB;
using UIOverhaul.DwgImport;
using UIOverhaul.GroundArea;
using UIOverhaul.Reference;
using UIOverhaul.Safezone;
using UIOverhaul.Selection;
using UIOverhaul.UI;
using UIOverhaul.UI.Shell;
using UnityEngine;

namespace UIOverhaul.SaveLoad
{
    /// <summary>
    /// The open project: its name, its file, and the JSON that holds the scene. Models, images
    /// and the drawing are kept by reference (product code or path), so the file stays small
    /// and opening reads them again.
    /// </summary>
    public class SaveLoadManager : MonoBehaviour
    {
        private static SaveLoadManager _instance;
        public static SaveLoadManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SaveLoadManager]");
                    _instance = go.AddComponent<SaveLoadManager>();
                }
                return _instance;
            }
        }

        private static readonly ExtensionFilter[] ProjectFilter = { new ExtensionFilter("Project", "json") };
        // Enums by name, so reordering GroundMaterial can't change what an old file means.
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = { new StringEnumConverter() },
            Formatting = Formatting.Indented,
        };

        private string _projectName;
        // Null until the project is saved or opened: Save then asks for a path.
        private string _path;

        public string ProjectName
        {
            get => _projectName ??= GenerateDefaultProjectName();
            private set
            {
                _projectName = value;
                // The top bar reads the name once when it is built, so later names are pushed to
                // it; no shell is built just for this.
                if (AppShell.Exists) AppShell.Instance.TopBar.ProjectName = value;
            }
        }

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

        // No colons: the name is also the default file name.
        public static string GenerateDefaultProjectName() =>
            "Project " + DateTime.Now.ToString("yyyy-MM-dd HH-mm", CultureInfo.InvariantCulture);

        public void NewProject()
        {
            ClearScene();
            _path = null;
            ProjectName = GenerateDefaultProjectName();
        }

        public void Save()
        {
            if (_path == null) SaveAs();
            else Write(_path, ProjectName);
        }

        public void SaveAs()
        {
            StandaloneFileBrowser.SaveFilePanelAsync("Save Project", null, ProjectName, ProjectFilter, item =>
            {
                if (item == null || string.IsNullOrEmpty(item.Name)) return;
                string path = item.Name.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? item.Name : item.Name + ".json";
                // The project takes its file's name, as a saved document's title does.
                string name = Path.GetFileNameWithoutExtension(path);
                if (!Write(path, name)) return;
                _path = path;
                ProjectName = name;
            });
        }

        public void Open()
        {
            StandaloneFileBrowser.OpenFilePanelAsync("Open Project", null, ProjectFilter, false, files =>
            {
                if (files != null && files.Count > 0 && !string.IsNullOrEmpty(files[0]?.Name)) Load(files[0].Name);
            });
        }

        private static bool Write(string path, string name)
        {
            try
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(Capture(name), Json));
                Debug.Log($"[SaveLoadManager] Saved '{path}'");
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[SaveLoadManager] Save failed: {e}");
                ErrorDialog.Show("Save Project", "Could not save the project:\n" + e.Message);
                return false;
            }
        }

        private void Load(string path)
        {
            ProjectFile file;
            // Read before the scene is cleared, so a file that doesn't read leaves the work in place.
            try
            {
                file = JsonConvert.DeserializeObject<ProjectFile>(File.ReadAllText(path), Json)
                       ?? throw new InvalidDataException("The file is empty.");
            }
            catch (Exception e)
            {
                Debug.LogError($"[SaveLoadManager] Open failed: {e}");
                ErrorDialog.Show("Open Project", "Could not read the project:\n" + path + "\n" + e.Message);
                return;
            }
            ClearScene();
            _path = path;
            ProjectName = string.IsNullOrEmpty(file.Name) ? Path.GetFileNameWithoutExtension(path) : file.Name;
            Restore(file);
        }

        private static ProjectFile Capture(string name)
        {
            var file = new ProjectFile { Name = name };
            foreach (var obj in SceneObjectRegistry.All)
            {
                var t = obj.transform;
                file.Objects.Add(new PlacedObject
                {
                    Code = obj.ProductCode,
                    Position = ToArray(t.position),
                    Yaw = t.eulerAngles.y,
                    SafezoneFlipped = SafezoneManager.Instance.IsFlipped(obj),
                    Pickable = obj.IsPickable,
                });
            }
            if (GroundAreaManager.Exists)
                foreach (var area in GroundAreaManager.Instance.Areas)
                {
                    var vertices = new List<float[]>();
                    foreach (var v in area.Vertices) vertices.Add(new[] { v.x, v.y });
                    file.Areas.Add(new AreaData { Vertices = vertices, Bezier = area.IsBezier, Open = area.IsOpen, Material = area.Material });
                }
            if (ReferenceImageManager.Exists)
                foreach (var image in ReferenceImageManager.Instance.Images)
                    file.ReferenceImages.Add(new ImageData
                    {
                        Path = image.Path,
                        Position = ToArray(image.Transform.position),
                        Width = image.WorldSize.x,
                        Height = image.WorldSize.y,
                        Yaw = image.Transform.eulerAngles.y,
                    });
            if (DwgImportManager.Exists) file.DwgPath = DwgImportManager.Instance.ActivePath;
            return file;
        }

        private static void Restore(ProjectFile file)
        {
            foreach (var o in file.Objects)
            {
                var obj = SceneObjectFactory.Place(o.Code, ToVector3(o.Position), o.Yaw);
                obj.IsPickable = o.Pickable;
                // Placing applies the flip remembered for the code; the project's own state wins.
                if (!SceneObjectFactory.IsDecorative(o.Code) && SafezoneManager.Instance.IsFlipped(obj) != o.SafezoneFlipped)
                    SafezoneManager.Instance.FlipSafezone(obj);
            }
            // The product list drew its rows as the objects were placed, before their lock state was set.
            SceneObjectRegistry.NotifyChanged();
            foreach (var a in file.Areas)
            {
                var vertices = new List<Vector2>();
                foreach (var v in a.Vertices) vertices.Add(new Vector2(v[0], v[1]));
                GroundAreaManager.Instance.Add(new GroundArea.GroundArea(vertices, a.Material, a.Bezier, a.Open));
            }
            var missing = new List<string>();
            foreach (var image in file.ReferenceImages)
                if (ReferenceImageManager.Instance.LoadImage(image.Path, ToVector3(image.Position), image.Width, image.Height, image.Yaw) == null)
                    missing.Add(image.Path);
            if (missing.Count > 0)
                ErrorDialog.Show("Open Project", "These reference images could not be read:\n" + string.Join("\n", missing));
            // Import reports a drawing it can't read itself.
            if (!string.IsNullOrEmpty(file.DwgPath)) DwgImportManager.Instance.Import(file.DwgPath);
        }

        private static void ClearScene()
        {
            // Destroyed at once, not at the end of the frame: an opened project's objects arrive in
            // this same frame, and the lists and safezone checks must not see the old ones beside them.
            foreach (var obj in new List<SceneObject>(SceneObjectRegistry.All))
                DestroyImmediate(obj.gameObject);
            if (GroundAreaManager.Exists) GroundAreaManager.Instance.Clear();
            if (ReferenceImageManager.Exists) ReferenceImageManager.Instance.ClearAll();
            if (DwgImportManager.Exists) DwgImportManager.Instance.ClearDrawing();
        }

        private static float[] ToArray(Vector3 v) => new[] { v.x, v.y, v.z };
        private static Vector3 ToVector3(float[] a) => new Vector3(a[0], a[1], a[2]);

        // The project file. Positions are [x, y, z]; area vertices are ground [x, z].
        private class ProjectFile
        {
            public string Name;
            public List<PlacedObject> Objects = new List<PlacedObject>();
            public List<AreaData> Areas = new List<AreaData>();
            public List<ImageData> ReferenceImages = new List<ImageData>();
            public string DwgPath;
        }

        private class PlacedObject
        {
            public string Code;
            public float[] Position;
            public float Yaw;
            public bool SafezoneFlipped;
            public bool Pickable = true;
        }

        private class AreaData
        {
            public List<float[]> Vertices;
            public bool Bezier;
            public bool Open;
            public GroundMaterial Material;
        }

        private class ImageData
        {
            public string Path;
            public float[] Position;
            public float Width;
            public float Height;
            public float Yaw;
        }
    }
}
