/*
 * Downloads product thumbnails with UnityWebRequest and turns each into a sprite, keeping one
 * result per url for the rest of the run. RequestSprite answers from the cache at once, joins a
 * download already running for that url, or starts a new one. When the Download coroutine
 * finishes, it stores the sprite, or null on failure, and calls every waiting callback with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace UIOverhaul.Products
{
    /// <summary>
    /// Product thumbnails by url. Each url is downloaded once per run; rows that ask while the
    /// download runs are queued and all called back when it lands.
    /// </summary>
    public class ImageCache : MonoBehaviour
    {
        private static ImageCache _instance;
        public static ImageCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("[ImageCache]");
                    _instance = go.AddComponent<ImageCache>();
                }
                return _instance;
            }
        }

        // A failed url is kept as null so a list re-render does not hammer a dead link.
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
        /// <summary>
        /// Callbacks per url while its download runs; a key here means a coroutine already owns
        /// that url.
        /// </summary>
        private readonly Dictionary<string, List<Action<Sprite>>> _pending = new Dictionary<string, List<Action<Sprite>>>();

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

        public void RequestSprite(string url, Action<Sprite> callback)
        {
            if (string.IsNullOrEmpty(url))
            {
                // An empty url is answered with null at once and touches neither dictionary.
                callback?.Invoke(null);
                return;
            }
            // TryGetValue also succeeds for a stored null, so a failed url is answered with null
            // and no new download starts.
            if (_sprites.TryGetValue(url, out Sprite cached))
            {
                callback?.Invoke(cached);
                return;
            }
            if (_pending.TryGetValue(url, out var waiting))
            {
                // Several rows asking for one url share a single download.
                waiting.Add(callback);
                return;
            }
            _pending[url] = new List<Action<Sprite>> { callback };
            StartCoroutine(Download(url));
        }

        private IEnumerator Download(string url)
        {
            Sprite sprite = null;
            using (var req = UnityWebRequest.Get(url))
            {
                // Timeout in seconds.
                req.timeout = 15;
                yield return req.SendWebRequest();
                if (req.result == UnityWebRequest.Result.Success)
                {
                    // LoadImage replaces the 2x2 placeholder with the image's own size.
                    var tex = new Texture2D(2, 2);
                    if (tex.LoadImage(req.downloadHandler.data))
                        sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    else
                        Debug.LogWarning("[ImageCache] not an image: " + url);
                }
                else
                {
                    Debug.LogWarning("[ImageCache] download failed: " + url + " (" + req.error + ")");
                }
            }

            // The result is stored and the pending entry removed before any callback runs, so a
            // callback that asks for the url again is answered from the cache.
            _sprites[url] = sprite;
            var callbacks = _pending[url];
            _pending.Remove(url);
            foreach (var cb in callbacks) cb?.Invoke(sprite);
        }
    }
}
