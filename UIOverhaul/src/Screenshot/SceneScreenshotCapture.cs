using System.Collections;
using UnityEngine;

namespace UIOverhaul.Screenshot
{
    /// <summary>
    /// Renders the scene into PNG bytes: a clean top-down plan for the report cover, or what the
    /// main camera shows now. Coroutines so callers can yield on them; the result is ResultBytes.
    /// </summary>
    public class SceneScreenshotCapture : MonoBehaviour
    {
        private const int TopDownWidth = 1600;
        private const int TopDownHeight = 1200;
        // Extra room around the placed objects so the outermost ones are not cut at the edge.
        private const float FrameMargin = 1.15f;

        private static SceneScreenshotCapture _instance;
        public static SceneScreenshotCapture Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[SceneScreenshotCapture]");
                    _instance = go.AddComponent<SceneScreenshotCapture>();
                }
                return _instance;
            }
        }

        /// <summary>The last capture's PNG, or null when it failed.</summary>
        public byte[] ResultBytes { get; private set; }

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

        public IEnumerator CaptureTopDown()
        {
            ResultBytes = null;
            // Waiting for the frame's end lets objects placed this frame reach their final place.
            yield return new WaitForEndOfFrame();

            Bounds bounds = SceneBounds();
            var go = new GameObject("[TopDownCaptureCamera]");
            var cam = go.AddComponent<Camera>();
            cam.enabled = false;
            cam.orthographic = true;
            float aspect = (float)TopDownWidth / TopDownHeight;
            cam.orthographicSize = Mathf.Max(bounds.extents.z, bounds.extents.x / aspect) * FrameMargin;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = Color.white;
            float height = bounds.max.y + 100f;
            go.transform.position = new Vector3(bounds.center.x, height, bounds.center.z);
            go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            cam.farClipPlane = height - bounds.min.y + 10f;

            ResultBytes = RenderToPng(cam, TopDownWidth, TopDownHeight);
            Destroy(go);
        }

        public IEnumerator CaptureCurrentView()
        {
            ResultBytes = null;
            yield return new WaitForEndOfFrame();
            Camera cam = Camera.main;
            if (cam == null)
            {
                Debug.LogWarning("[SceneScreenshotCapture] no main camera to capture.");
                yield break;
            }
            ResultBytes = RenderToPng(cam, Mathf.Max(1, Screen.width), Mathf.Max(1, Screen.height));
        }

        private static byte[] RenderToPng(Camera cam, int width, int height)
        {
            RenderTexture rt = RenderTexture.GetTemporary(width, height, 24);
            RenderTexture previousTarget = cam.targetTexture;
            RenderTexture previousActive = RenderTexture.active;
            try
            {
                cam.targetTexture = rt;
                cam.Render();
                RenderTexture.active = rt;
                var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
                tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                tex.Apply();
                byte[] png = tex.EncodeToPNG();
                Destroy(tex);
                return png;
            }
            finally
            {
                // The main camera must get its own target back, or the game view would stop drawing.
                cam.targetTexture = previousTarget;
                RenderTexture.active = previousActive;
                RenderTexture.ReleaseTemporary(rt);
            }
        }

        // Bounds of every visible renderer; an empty scene frames 20 m around the origin.
        private static Bounds SceneBounds()
        {
            bool any = false;
            Bounds b = new Bounds(Vector3.zero, new Vector3(20f, 0f, 20f));
            foreach (var r in FindObjectsByType<Renderer>(FindObjectsSortMode.None))
            {
                if (!r.enabled || !r.gameObject.activeInHierarchy) continue;
                if (!any) { b = r.bounds; any = true; }
                else b.Encapsulate(r.bounds);
            }
            if (any && b.extents.x < 1f && b.extents.z < 1f) b.Expand(2f);
            return b;
        }
    }
}
