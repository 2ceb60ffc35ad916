/*
 * Keeps a single SessionManager for the run, created on first use of Instance, and signs the user
 * in by posting the email and password as JSON to the service's login path. SignIn starts a
 * coroutine guarded by _signingIn. On success the coroutine stores the parsed UserProfile as
 * CurrentUser and then raises OnLoginSuccess. On any failure it passes a message for the user to
 * the caller's onError. ReadServiceError pulls that message from the service's JSON body when it
 * has one.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UIOverhaul.Utilities;
using UnityEngine.Networking;

namespace UIOverhaul.Auth
{
    /// <summary>
    /// Holds the signed-in user for the run. Sign-in is a single POST to the auth service; the
    /// session is not remembered between runs.
    /// </summary>
    public class SessionManager : MonoBehaviour
    {
        private const string DefaultBaseUrl = "https://auth.example";

        private static SessionManager _instance;
        public static SessionManager Instance
        {
            get
            {
                // Unity's null check also matches a destroyed component, so a new object is
                // created after the old one is gone.
                if (_instance == null)
                {
                    var go = new GameObject("[SessionManager]");
                    _instance = go.AddComponent<SessionManager>();
                }
                return _instance;
            }
        }

        public static bool Exists => _instance != null;

        public UserProfile CurrentUser { get; private set; }
        private bool _signingIn;

        public event Action OnLoginSuccess;

        private static string BaseUrl => BaseUrlSetting.Read("auth_base_url", DefaultBaseUrl);

        private void Awake()
        {
            // A second component destroys its own object, so the static keeps pointing at the
            // first instance.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the static, so a destroyed duplicate never
            // unregisters the live one.
            if (_instance == this) _instance = null;
        }

        /// <summary>
        /// onError gets a message fit to show the user. A second call while one request runs is
        /// ignored, so a double click on Sign in sends one request.
        /// </summary>
        public void SignIn(string email, string password, Action<string> onError)
        {
            // StartCoroutine runs the coroutine up to its first yield, so _signingIn is already
            // true when this call returns.
            if (_signingIn) return;
            StartCoroutine(SignInCoroutine(email, password, onError));
        }

        private IEnumerator SignInCoroutine(string email, string password, Action<string> onError)
        {
            _signingIn = true;
            string body = JsonConvert.SerializeObject(new { email, password });
            // TrimEnd stops a doubled slash: a base ending in "/" plus "/login" still gives one
            // separator.
            string url = BaseUrl.TrimEnd('/') + "/login";
            UserProfile profile = null;
            string error = null;

            using (var req = UnityWebRequest.Post(url, body, "application/json"))
            {
                req.timeout = 15;
                yield return req.SendWebRequest();

                string text = req.downloadHandler != null ? req.downloadHandler.text : null;
                if (req.result == UnityWebRequest.Result.Success)
                {
                    try { profile = JsonConvert.DeserializeObject<UserProfile>(text); }
                    catch (JsonException) { }
                    // A body that parses but has no email counts as unreadable, so CurrentUser is
                    // never set to a profile without an email.
                    if (profile == null || string.IsNullOrEmpty(profile.email))
                    {
                        profile = null;
                        error = "The sign-in service sent an answer that could not be read.";
                    }
                }
                else
                {
                    // The service explains a refusal in its JSON body; a network failure has no
                    // body, so the transport error is shown instead.
                    error = ReadServiceError(text)
                        ?? (req.result == UnityWebRequest.Result.ProtocolError
                            ? "Sign-in failed (" + req.error + ")."
                            : "Could not reach the sign-in service. Check your connection.");
                }
            }

            // Cleared before either callback runs, so an onError handler can retry at once.
            _signingIn = false;
            if (profile == null)
            {
                Debug.LogWarning("[SessionManager] sign-in failed: " + error);
                onError?.Invoke(error);
                yield break;
            }

            CurrentUser = profile;
            // Raised after CurrentUser is set, so listeners can read the new user.
            OnLoginSuccess?.Invoke();
        }

        private static string ReadServiceError(string text)
        {
            // With no body, null lets the caller fall back to the transport error text.
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                // For example, {"error":"Wrong password"} gives "Wrong password", and a body with
                // no "error" key gives null.
                var msg = JObject.Parse(text)["error"]?.ToString();
                return string.IsNullOrWhiteSpace(msg) ? null : msg;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
