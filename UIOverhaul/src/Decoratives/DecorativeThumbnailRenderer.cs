using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UIOverhaul.Decoratives
{
    /// <summary>
    /// Thumbnails for decoratives, rendered through an off-screen camera rather than shipped as
    /// images, so a new manifest entry needs no extra art. Each id renders once per run.
    /// </summary>
    public class DecorativeThumbnailRenderer : MonoBehaviour
    {
        private const int Size = 128;

        private static DecorativeThumbnailRenderer _instance;
        public static DecorativeThumbnailRenderer Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[DecorativeThumbnailRenderer]");
                    _instance = go.AddComponent<DecorativeThumbnailRenderer>();
                }
                return _instance;
            }
        }

        private readonly Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>();
        private Camera _camera;
        private RenderTexture _target;
        private bool _warming;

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
            if (_target != null) _target.Release();
            if (_instance == this) _instance = null;
        }

        public void Request(DecorativeEntry entry, Action<Texture2D> callback)
        {
            if (entry == null || string.IsNullOrEmpty(entry.id))
            {
                callback?.Invoke(null);
                return;
            }
            if (!_cache.TryGetValue(entry.id, out Texture2D tex))
            {
                tex = Render(entry);
                _cache[entry.id] = tex;
            }
            callback?.Invoke(tex);
        }

        public void WarmAll()
        {
            if (_warming) return;
            _warming = true;
            StartCoroutine(WarmCoroutine());
        }

        // One entry per frame so warming a long manifest never stalls the first frames after sign-in.
        private IEnumerator WarmCoroutine()
        {
            foreach (var entry in DecorativeManifest.All)
            {
                Request(entry, null);
                yield return null;
            }
            _warming = false;
        }

        private Texture2D Render(DecorativeEntry entry)
        {
            EnsureCamera();
            RenderTexture previous = RenderTexture.active;
            _camera.Render();
            RenderTexture.active = _target;
            var tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
            tex.ReadPixels(new Rect(0, 0, Size, Size), 0, 0);
            tex.Apply();
            tex.name = "thumb-" + entry.id;
            RenderTexture.active = previous;
            return tex;
        }

        private void EnsureCamera()
        {
            if (_camera != null) return;
            _target = new RenderTexture(Size, Size, 16);
            var go = new GameObject("[DecorativeThumbnailCamera]");
            go.transform.SetParent(transform, false);
            // Looks down at the ground from three-quarter height, the way the decoratives are
            // seen in the 3D view; far off the origin so the scene's own objects stay out of frame.
            go.transform.position = new Vector3(0f, -997f, -3f);
            go.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
            _camera = go.AddComponent<Camera>();
            // Disabled: it renders only when asked, never into the game view.
            _camera.enabled = false;
            _camera.clearFlags = CameraClearFlags.SolidColor;
            _camera.backgroundColor = new Color(0.92f, 0.93f, 0.95f, 1f);
            _camera.fieldOfView = 35f;
            _camera.targetTexture = _target;
        }
    }
}
